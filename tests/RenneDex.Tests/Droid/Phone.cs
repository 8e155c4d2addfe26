using System;
using System.IO;
using Android.App;
using Android.OS;
using RenneDex.AndroidHost;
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
        // user allowed notifications. Its data folder is a new one.
        public static Application Fresh()
        {
            Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
            var app = Application.Reset(Path.Combine(Path.GetTempPath(), "RenneDex.Tests", Guid.NewGuid().ToString("N")));
            app.GrantedPermissions.Add(Android.Manifest.Permission.PostNotifications);
            app.NotificationManager.CreateNotificationChannel(new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High));
            return app;
        }

        // The API stand-in, started once for the test run on a free port, with the phone's network pointed at it.
        public static CloudApiServer Api => PhoneSession.StartServer(0);
    }
}
