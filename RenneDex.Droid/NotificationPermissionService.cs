using System.Threading.Tasks;
using Android.OS;
using RenneDex.DeviceInterface;
using Xamarin.Essentials;
using AppCompat = AndroidX.Core.Content.ContextCompat;
using ActivityCompat = AndroidX.Core.App.ActivityCompat;
using NotificationResult = RenneDex.DeviceInterface.INotificationPermissionService;
using Android.Graphics.Drawables;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.NotificationPermissionService))]

namespace RenneDex.Droid
{
    public class NotificationPermissionService : INotificationPermissionService
    {
       
        public Task<bool> RequestNotificationPermission()
        {
            // Only need to ask on Android 13 (Android 12 & below isn't allowed to ask)
            if (Build.VERSION.SdkInt <= BuildVersionCodes.S) // Android 12 is 31
            {
                return Task.FromResult(true);
            }

            var activity = (MainActivity)MainActivity.ActivityContext;
            activity.PermissionsResponded = new TaskCompletionSource<bool>();

            ActivityCompat.RequestPermissions(
                MainActivity.ActivityContext,
                new string[] { Android.Manifest.Permission.PostNotifications },
                MainActivity.RequestNotificationsCode
            );

            return activity.PermissionsResponded.Task;
        }

        public Task<NotificationResult.StatusResult> CheckPermissionStatus()
        {
            if (Build.VERSION.SdkInt <= BuildVersionCodes.S) // Android 12 is 31
            {
                return Task.FromResult(new NotificationResult.StatusResult { 
                    Granted = true, 
                    Reason = NotificationResult.ResultReason.Granted 
                });
            }

            var reason = NotificationResult.ResultReason.Denied;
            var status = AppCompat.CheckSelfPermission(MainActivity.ActivityContext, Android.Manifest.Permission.PostNotifications);
            if ((int)status == (int)Android.Content.PM.Permission.Granted)
                reason = NotificationResult.ResultReason.Granted;
            return Task.FromResult(new NotificationResult.StatusResult { Granted = (int)status == (int)Android.Content.PM.Permission.Granted, Reason = reason });
        }

        public void ClearBadgeCount()
        {
        }

        public bool IsPowerSaveModeOn()
        {
            PowerManager powerManager = PowerManager.FromContext(Android.App.Application.Context);

            if (powerManager == null)
                return false;

            return powerManager.IsPowerSaveMode;
        }

        public void NavigateToDeviceNotificationSettings()
        {
            AppInfo.ShowSettingsUI();
        }
    }
}
