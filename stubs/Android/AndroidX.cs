// Stand-in for the AndroidX libraries the head uses (AndroidX.Core, .Activity, .AppCompat, .Core.SplashScreen; no
// Android here): permission requests answered by the phone's user (Application.UserGrants) on the main loop, the
// notification builder and manager, the back-press dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Asks the user; the answer comes later on the main loop, to the activity's OnRequestPermissionsResult.
        /// A permission the phone's Android version doesn't know (notifications below 13) is denied without asking.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            var app = Android.App.Application.Instance;
            app.PermissionRequests.Add(permissions);
            Looper.MainLooper.Post(() =>
            {
                var results = permissions.Select(p =>
                {
                    if (p == Android.Manifest.Permission.PostNotifications && (int)Build.VERSION.SdkInt < 33)
                    {
                        return Permission.Denied;
                    }
                    if (app.GrantedPermissions.Contains(p) || app.UserGrants(p))
                    {
                        app.GrantedPermissions.Add(p);
                        return Permission.Granted;
                    }
                    return Permission.Denied;
                }).ToArray();
                activity.DeliverPermissionsResult(requestCode, permissions, results);
            });
        }
    }

    public sealed class NotificationManagerCompat
    {
        private readonly NotificationManager manager;
        private NotificationManagerCompat(NotificationManager manager) { this.manager = manager; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(NotificationManager.FromContext(context));

        public bool AreNotificationsEnabled() => manager.AreNotificationsEnabled();
        public void Notify(int id, Notification notification) => manager.Notify(id, notification);
        public void Cancel(int id) => manager.Cancel(id);
    }

    public static class NotificationCompat
    {
        public sealed class Builder : Java.Lang.Object
        {
            private readonly Notification notification;

            public Builder(Context context, string channelId) { notification = new Notification { ChannelId = channelId }; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Build returns the same Notification object every time, so setter calls made after
            /// Build change notifications already built. AndroidX makes a new Notification on each
            /// call.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => Android.App.Application.Instance.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.SplashScreen
{
    public sealed class SplashScreen : Java.Lang.Object
    {
        private SplashScreen(Android.App.Activity activity) { Activity = activity; }
        public Android.App.Activity Activity { get; }
        /// <summary>
        /// No splash screen is shown and no theme is applied here; the object only holds the
        /// activity.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Android.App.Activity activity) => new SplashScreen(activity);
    }
}

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(bool enabled) { Enabled = enabled; }
        public bool Enabled { get; set; }
        public abstract void HandleOnBackPressed();
    }

    public sealed class OnBackPressedDispatcher : Java.Lang.Object
    {
        private readonly List<OnBackPressedCallback> callbacks = new List<OnBackPressedCallback>();
        public void AddCallback(OnBackPressedCallback onBackPressedCallback) => callbacks.Add(onBackPressedCallback);
        public bool HasEnabledCallbacks => callbacks.Any(c => c.Enabled);
        /// <summary>
        /// When no callback is enabled, nothing runs here. AndroidX instead runs the dispatcher's
        /// fallback, which is the activity's own back handling.
        /// </summary>
        public void OnBackPressed() => callbacks.LastOrDefault(c => c.Enabled)?.HandleOnBackPressed();
    }

    public class ComponentActivity : Android.App.Activity
    {
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; } = new OnBackPressedDispatcher();

        /// <summary>From Android 13 the back gesture goes to the dispatcher's callbacks when there are any.</summary>
        public override void PressBack()
        {
            if ((int)Build.VERSION.SdkInt >= 33 && OnBackPressedDispatcher.HasEnabledCallbacks)
            {
                OnBackPressedDispatcher.OnBackPressed();
            }
            else
            {
                OnBackPressed();
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Activity.ComponentActivity { }
}
