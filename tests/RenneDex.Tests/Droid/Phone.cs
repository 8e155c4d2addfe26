using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using RenneDex.CloudApi;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The Android head's tests share the one phone the stand-in plays, so they run one at a time.
    [CollectionDefinition(Name)]
    public class PhoneCollection
    {
        public const string Name = "Phone";
    }

    public static class Phone
    {
        // A freshly set-up Android 13 phone on which the app was started once before: its channel exists and the
        // user allowed notifications.
        public static Application Fresh()
        {
            Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
            var app = Application.Reset();
            app.GrantedPermissions.Add(Android.Manifest.Permission.PostNotifications);
            app.NotificationManager.CreateNotificationChannel(new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High));
            return app;
        }

        // The API stand-in, started once for the test run on a free port, and the phone's network pointed at it.
        private static readonly Lazy<CloudApiServer> server = new Lazy<CloudApiServer>(() =>
        {
            var started = Task.Run(() => CloudApiServer.StartAsync(0)).GetAwaiter().GetResult();
            FlurlLoopback.Redirect(started.Port);
            return started;
        });

        public static CloudApiServer Api => server.Value;
    }
}
