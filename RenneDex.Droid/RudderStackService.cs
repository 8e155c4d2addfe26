/*
 * Forwards analytics to the shared RudderStack client and sets the Braze user. Each tracked event
 * gets the app version added to its properties. When a feature flag is on, the same event is also
 * sent to the debug service as an error named after the event. SwitchSourceDestination rebuilds
 * the client only when the required write key differs from the current one.
 */
using Android.Content;
using RenneDex.AppTracking;
using RenneDex.DeviceInterface;
using RenneDex.Services;
using RudderStack;
using RudderStack.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable 1998

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.RudderStackService))]

namespace RenneDex.Droid
{
    public class RudderStackService : IRudderStackService
    {
        public void TrackEvent(string userId, string eventName, Dictionary<string, object> properties, RudderOptions options = null)
        {
            // Adds to the caller's own dictionary, so a dictionary that already holds this key
            // makes Add throw. Null properties skip this step, and the event is sent with no
            // properties.
            properties?.Add("training_app_version", ReflectionStuff.SoftwareVersion());
            RudderAnalytics.Client.Track(userId, eventName, properties, options);

            if (FeatureFlagsStore.IsRudderToAppCenterEnabled)
            {
                var debugService = AutoFacResolver.Resolve<IDebugService>();
                var dict = new Dictionary<string, string>();
                if (properties != null)
                {
                    foreach (var prop in properties)
                    {
                        // Values are turned into strings with ToString, and a null value stays
                        // null.
                        dict.Add(prop.Key, prop.Value?.ToString());
                    }
                }

                // The Exception only carries the event name into the debug service's error log; it
                // is never thrown.
                debugService.TrackError(new Exception(eventName), dict);
            }
        }

        public void Identify(string userId, Dictionary<string, object> traits, RudderOptions options = null)
        {
            RudderAnalytics.Client.Identify(userId, traits, options);
        }

        public void SetCurrentUser(string userId)
        {
            // The id is upper-cased before it goes to Braze; a null id is passed as null.
            Com.Braze.Braze.GetInstance(Android.App.Application.Context).ChangeUser(userId?.ToUpper());
        }

        public async Task SwitchSourceDestination(bool isTest = false)
        {
            // Any exception from flushing or re-initialising is swallowed, so callers never see a
            // failure.
            try
            {
                var writeKey = isTest ? App.RudderStackTestWriteKey : App.RudderStackProdWriteKey;

                // A null client gives a null WriteKey, which differs from the chosen key, so the
                // client gets initialised.
                if (RudderAnalytics.Client?.WriteKey != writeKey)
                {
                    if (RudderAnalytics.Client != null)
                    {
                        // Queued events are flushed to the old destination before it is disposed.
                        await RudderAnalytics.Client.FlushAsync();
                    }

                    RudderAnalytics.Dispose();
                    RudderAnalytics.Initialize(writeKey, new RudderConfig("https://dataplane.example"));
                }
            }
            #pragma warning disable CA1031
            catch (Exception)
            #pragma warning restore CA1031
            {
            }
        }
    }
}
