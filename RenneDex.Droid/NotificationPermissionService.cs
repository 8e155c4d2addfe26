/*
 * Android side of the shared notification-permission interface, registered with Xamarin.Forms
 * DependencyService by the assembly attribute. On API 31 and below, both the request and the check
 * report granted without asking the OS. On newer versions the request goes to the OS through
 * ActivityCompat, and the check reads the current grant. The request's task comes from a
 * completion source stored on MainActivity, so the answer arrives only when that source is
 * completed.
 */
using System.Threading.Tasks;
using Android.OS;
using RenneDex.DeviceInterface;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using ActivityCompat = AndroidX.Core.App.ActivityCompat;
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
            // A new completion source is stored before the OS dialog is requested, so the result
            // for this request completes this call's task. Any earlier source held in the field is
            // replaced.
            activity.PermissionsResponded = new TaskCompletionSource<bool>();

            ActivityCompat.RequestPermissions(
                MainActivity.ActivityContext,
                new string[] { Android.Manifest.Permission.PostNotifications },
                MainActivity.RequestNotificationsCode
            );

            // The task stays pending until something sets a result on PermissionsResponded.
            // Nothing in this method completes it.
            return activity.PermissionsResponded.Task;
        }

        public Task<INotificationPermissionService.StatusResult> CheckPermissionStatus()
        {
            if (Build.VERSION.SdkInt <= BuildVersionCodes.S) // Android 12 is 31
            {
                return Task.FromResult(new INotificationPermissionService.StatusResult { 
                    Granted = true, 
                    Reason = INotificationPermissionService.ResultReason.Granted 
                });
            }

            // Starts as Denied and becomes Granted only when the OS reports Granted. Any other
            // status gives Denied with Granted false.
            var reason = INotificationPermissionService.ResultReason.Denied;
            var status = ContextCompat.CheckSelfPermission(MainActivity.ActivityContext, Android.Manifest.Permission.PostNotifications);
            if (status == Android.Content.PM.Permission.Granted)
                reason = INotificationPermissionService.ResultReason.Granted;
            return Task.FromResult(new INotificationPermissionService.StatusResult { Granted = status == Android.Content.PM.Permission.Granted, Reason = reason });
        }

        /// <summary>
        /// Intentionally empty on Android.
        /// </summary>
        public void ClearBadgeCount()
        {
        }

        public bool IsPowerSaveModeOn()
        {
            PowerManager powerManager = PowerManager.FromContext(Android.App.Application.Context);

            // A missing PowerManager is reported as power-save off.
            if (powerManager == null)
                return false;

            return powerManager.IsPowerSaveMode;
        }

        public void NavigateToDeviceNotificationSettings()
        {
            // Opens the app's general system settings screen, not a page just for notifications.
            AppInfo.ShowSettingsUI();
        }
    }
}
