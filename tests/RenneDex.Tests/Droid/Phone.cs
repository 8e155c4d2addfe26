using Android.App;
using Android.OS;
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
    }
}
