using System.IO;
using System.Xml.Serialization;
using Android.App;
using Android.Content;

namespace RenneDex.Droid.Services
{
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Plugin Broadcast Receiver")]
    public class ScheduledAlarmHandler : BroadcastReceiver
    {
        public const string LocalNotificationKey = "LocalNotification";

        // This handler listens for Android to notify it when the time comes for it to
        // deliver a local notification (which may have been pre-scheduled).
        public override void OnReceive(Context context, Intent intent)
        {
            string notificationString = intent.GetStringExtra(LocalNotificationKey);
            LocalNotification notification = DeserializeNotification(notificationString);

            // Send it to the NotificationManager
            var notificationProvider = new LocalNotificationsImplementation();
            notificationProvider.Show(notification.Title, notification.Body, notification.Id);
        }

        LocalNotification DeserializeNotification(string notificationString)
        {
            var xmlSerializer = new XmlSerializer(typeof(LocalNotification));
            using (var stringReader = new StringReader(notificationString))
            {
                var notification = (LocalNotification)xmlSerializer.Deserialize(stringReader);
                return notification;
            }
        }
    }
}
