/*
 * Sends analytics data from the Android app to CleverTap through the client on
 * MainActivity.ActivityContext, which is looked up again on every call rather than cached.
 * NetToAndroidConverter copies dictionaries of .NET values into Java-object dictionaries before
 * each push. Profile pushes also add a demo-user flag, chosen by email suffix, and a
 * push-permission flag from AreNotificationsEnabled. When the context or client is missing,
 * ProfilePush and both TrackEvent overloads throw and catch a NullReferenceException and report it
 * to App Center Crashes instead of passing it to the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Java.Lang;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using RenneDex.DeviceInterface;
using Android.OS;
using AndroidX.Core.App;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.Services.CleverTapService))]

namespace RenneDex.Droid.Services
{
    /// <summary>
    /// Registered as a Xamarin.Forms dependency, so shared code reaches it through
    /// ICleverTapService; it keeps no state of its own.
    /// </summary>
    public class CleverTapService : ICleverTapService
    {
        /// <summary>
        /// Pushes updates to the User profile. Eg: user.EmailAddress
        /// </summary>
        /// <param name="profile">Dictionary of string values passed into the Profile.</param>
        public void ProfilePush(Dictionary<string, object> profile)
        {
            try
            {
                // A null profile goes through the same catch block as a missing client, so it is
                // logged rather than thrown to the caller.
                if (profile == null)
                {
                    throw new NullReferenceException("Null Profile");
                }

                MainActivity ctx = (MainActivity)MainActivity.ActivityContext;

                if (ctx != null && (ctx.CleverTap != null))
                {
                    // Add throws on an existing key and only NullReferenceException is caught, so
                    // the input must not already contain isDemoUser or MSG-push, nor two Email
                    // keys that differ only in case and both match a listed suffix.
                    Dictionary<string, Java.Lang.Object> currentProfile = new Dictionary<string, Java.Lang.Object>();
                    foreach (KeyValuePair<string, object> item in profile)
                    {
                        currentProfile.Add(item.Key, this.NetToAndroidConverter(item.Value));
                        if (item.Key.Equals("Email", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A non-string email gives null here, and the null-conditional calls
                            // then yield null, which 'is true' treats as no match; the test is a
                            // case-insensitive suffix check against three fixed domains.
                            string email = item.Value as string;
                            if (email?.EndsWith("appsite.example", StringComparison.InvariantCultureIgnoreCase) is true
                                || email?.EndsWith("demoaccounts.example", StringComparison.InvariantCultureIgnoreCase) is true
                                || email?.EndsWith("testaccounts.example", StringComparison.InvariantCultureIgnoreCase) is true)
                            {
                                currentProfile.Add("isDemoUser", true);
                            }
                        }
                    }

                    // Add in a flag for the push notification status.
                    currentProfile.Add("MSG-push", this.AreNotificationsEnabled());
                    ctx.CleverTap.PushProfile(currentProfile);
                }
                else
                {
                    throw new NullReferenceException("Null CleverTap");
                }
            }
            catch (NullReferenceException exc)
            {
                // The property tags the report with the operation name, while event failures carry
                // the event name instead.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "CleverTap Failure", "ProfilePush" }
                };
                Crashes.TrackError(exc, properties);
                // Cannot handle a failure. Not relevant to user.
                // Check logs later to discover what went wrong.
            }
        }

        /// <summary>
        /// On Android O and later this returns false when notifications are off for the whole app;
        /// otherwise it returns true only if no channel has importance None. An empty channel list
        /// or a null manager counts as enabled, because All over no items is true.
        /// </summary>
        private bool AreNotificationsEnabled()
        {
            // Android O and above require notification channels to be enabled.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);
                if (notificationManager != null && !notificationManager.AreNotificationsEnabled())
                {
                    return false;
                }

                IList<NotificationChannel> channels = notificationManager?.NotificationChannels;
                if (channels != null)
                {
                    return channels.All(channel =>
                      channel.Importance != NotificationImportance.None);
                }
                else
                {
                    return true;
                }
            }

            // Lesser versions just need the whole set of notifications enabled.
            return NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled();
        }

        /// <summary>
        /// Disables Notifications after notifications have been enabled.
        /// </summary>
        public void DisableNotifications()
        {
            MainActivity ctx = (MainActivity)MainActivity.ActivityContext;

            // Unlike the other public methods, a missing context or client here is silently
            // ignored: nothing is pushed and nothing is logged.
            if (ctx != null && (ctx.CleverTap != null))
            {
                // Only the MSG-push key is sent, set to false, so the email-based demo flag is not
                // recomputed.
                Dictionary<string, Java.Lang.Object> updatedProfile = new Dictionary<string, Java.Lang.Object>
                {
                    { "MSG-push", false }
                };
                ctx.CleverTap.PushProfile(updatedProfile);
            }
        }

        /// <summary>
        /// Track an analytics event.
        /// </summary>
        /// <param name="eventStr">Event string.</param>
        public void TrackEvent(string eventStr, string eventActionName = null, object eventActionData = null)
        {
            try
            {
                // This is the core call from mobile to CleverTap.
                MainActivity ctx = (MainActivity)MainActivity.ActivityContext;

                if (ctx != null && (ctx.CleverTap != null))
                {
                    // With an action name, the event carries a one-entry property map whose value
                    // is null when the data's type is not converted; without a name, any
                    // eventActionData is ignored.
                    if (!string.IsNullOrEmpty(eventActionName))
                    {
                        Dictionary<string, Java.Lang.Object> extraData = new Dictionary<string, Java.Lang.Object>
                    {
                        { eventActionName, this.NetToAndroidConverter(eventActionData) }
                    };
                        ctx.CleverTap.PushEvent(eventStr, extraData);
                    }
                    else
                    {
                        ctx.CleverTap.PushEvent(eventStr);
                    }
                }
                else
                {
                    throw new NullReferenceException("Null CleverTap");
                }
            }
            catch (NullReferenceException exc)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "CleverTap Failure", eventStr }
                };
                Crashes.TrackError(exc, properties);
                // Cannot handle a failure. Not relevant to user.
                // Check logs later to discover what went wrong.
            }
        }

        public void TrackEvent(string eventStr, Dictionary<string, object> extraData)
        {
            try
            {
                // Null extra data falls back to the first overload with no action name, which
                // pushes the bare event; that call has its own catch, so a failure there is logged
                // once.
                if (extraData == null)
                {
                    this.TrackEvent(eventStr);
                    return;
                }

                MainActivity ctx = (MainActivity)MainActivity.ActivityContext;

                if (ctx != null && (ctx.CleverTap != null))
                {
                    // Every key is kept even when its value converts to null, so unsupported types
                    // arrive as keys with null values.
                    Dictionary<string, Java.Lang.Object> currentProfile = new Dictionary<string, Java.Lang.Object>();
                    foreach (KeyValuePair<string, object> item in extraData)
                    {
                        currentProfile.Add(item.Key, this.NetToAndroidConverter(item.Value));
                    }
                    ctx.CleverTap.PushEvent(eventStr, currentProfile);
                }
                else
                {
                    throw new NullReferenceException("Null CleverTap");
                }
            }
            catch (NullReferenceException exc)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "CleverTap Failure", eventStr }
                };
                Crashes.TrackError(exc, properties);
                // Cannot handle a failure. Not relevant to user.
                // Check logs later to discover what went wrong.
            }
        }

        /// <summary>
        /// Converts the .Net forms object into something that CleverTap can handle.
        /// </summary>
        /// <param name="objectToConvert">The object to be converted.</param>
        private Java.Lang.Object NetToAndroidConverter(object objectToConvert)
        {
            if (objectToConvert != null)
            {
                // Types are compared exactly, so only these seven are converted; others such as
                // decimal, short or enums fall through to null.
                if (objectToConvert.GetType().Equals(typeof(string)))
                {
                    return new Java.Lang.String((string)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(int)))
                {
                    return new Integer((int)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(long)))
                {
                    return new Long((long)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(double)))
                {
                    return new Java.Lang.Double((double)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(float)))
                {
                    return new Float((float)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(bool)))
                {
                    return new Java.Lang.Boolean((bool)objectToConvert);
                }
                else if (objectToConvert.GetType().Equals(typeof(System.DateTime)))
                {
                    // The time of day and DateTime.Kind are dropped; for example, year 1999
                    // becomes 99 and month 12 becomes 11, while the day stays as it is.
                    System.DateTime date = (System.DateTime)objectToConvert;
                    // Jave dates are years since 1900. Dates months are 0-indexed.
                    return new Date(date.Year - 1900, date.Month - 1, date.Day);
                }
            }
            // Will return 'null', which is also a Java 'undefined'
            // If it cannot convert, or we don't know this data type.
            return null;
        }
    }
}
