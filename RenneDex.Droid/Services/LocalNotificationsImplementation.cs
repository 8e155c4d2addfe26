/*
 * Implements ILocalNotifications for Android and registers it with the DependencyService.
 * Immediate notifications are built with NotificationCompat and posted under the caller's id.
 * Scheduled ones go through AlarmManager and are posted later by ScheduledAlarmHandler. Cancel
 * clears both the pending alarm and any shown notification with that id.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using RenneDex.DeviceInterface;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.Services.LocalNotificationsImplementation))]

namespace RenneDex.Droid.Services
{
    /// <summary>
    /// Shows the app's local notifications on the "Branelin" channel, now or at a set time: a scheduled one is an
    /// alarm (request code = id) whose intent carries the serialized LocalNotification to ScheduledAlarmHandler.
    /// </summary>
    public class LocalNotificationsImplementation : ILocalNotifications
    {
        private const string ChannelId = "Branelin";

        /// <summary>
        /// Calls that leave out the id all share id 0, so each one replaces the notification the
        /// previous call posted.
        /// </summary>
        public void Show(string title, string body, int id = 0)
        {
            var context = Application.Context;
            var builder = new NotificationCompat.Builder(context, ChannelId)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetAutoCancel(true);

            // GetLaunchIntentForPackage can return null, and then the notification is shown with
            // no tap action.
            var launchIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            if (launchIntent != null)
            {
                launchIntent.PutExtra(App.LaunchFromNotification, true);
                // The id doubles as the request code, so each id gets its own PendingIntent.
                // UpdateCurrent refreshes the extras on one that already exists.
                builder.SetContentIntent(PendingIntent.GetActivity(context, id, launchIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent));
            }

            NotificationManagerCompat.From(context).Notify(id, builder.Build());
        }

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            var notification = new LocalNotification
            {
                Title = title,
                Body = body,
                Id = id,
                IconId = Resource.Mipmap.icon,
                NotifyTime = notifyTime
            };

            var alarmIntent = new Intent(Application.Context, typeof(ScheduledAlarmHandler));
            alarmIntent.PutExtra(ScheduledAlarmHandler.LocalNotificationKey, SerializeNotification(notification));

            // Extras play no part in PendingIntent matching, so an alarm is identified by the
            // handler component plus the id. CancelCurrent drops an earlier alarm intent for the
            // same id, so the new extras win.
            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, id, alarmIntent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
            // A DateTime of Local or Unspecified kind is read as local time and a Utc one at
            // offset zero. It is then turned into milliseconds since the Unix epoch, the form
            // AlarmManager expects for an Rtc alarm.
            var triggerAtMillis = new DateTimeOffset(notifyTime).ToUnixTimeMilliseconds();
            // RtcWakeup with SetAndAllowWhileIdle fires at that wall-clock time even while the
            // device is idle, and wakes it.
            GetAlarmManager().SetAndAllowWhileIdle(AlarmType.RtcWakeup, triggerAtMillis, pendingIntent);
        }

        public void Cancel(int id)
        {
            // This rebuilds the same component and request code that Show used, so
            // AlarmManager.Cancel matches the scheduled alarm. The extras are left out because
            // matching ignores them.
            var alarmIntent = new Intent(Application.Context, typeof(ScheduledAlarmHandler));
            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, id, alarmIntent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
            GetAlarmManager().Cancel(pendingIntent);

            // This also removes a notification with this id that is already on screen, whether it
            // was shown directly or by an alarm.
            NotificationManagerCompat.From(Application.Context).Cancel(id);
        }

        private static AlarmManager GetAlarmManager()
        {
            return (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
        }

        private static string SerializeNotification(LocalNotification notification)
        {
            // XML is used so the whole notification travels as a single string extra in the alarm
            // intent.
            var xmlSerializer = new XmlSerializer(typeof(LocalNotification));
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, notification);
                return stringWriter.ToString();
            }
        }
    }
}
