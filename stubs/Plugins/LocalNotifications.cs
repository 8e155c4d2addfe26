// Stand-in for Plugin.LocalNotifications (CrossLocalNotifications.Current): the phone's notification service.
// As the plugin does on a phone, Current is the platform's implementation: the one the Android head registers with
// Forms' DependencyService. Where no platform registered one, an in-memory one keeps each notification shown or
// scheduled by id until cancelled, where tests can read it.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.LocalNotifications.Abstractions;
using Xamarin.Forms;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);

        void Show(string title, string body, int id, DateTime notifyTime);

        void Cancel(int id);
    }

    public class LocalNotification
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        // When it is due; null for one shown at once.
        public DateTime? NotifyTime { get; set; }
    }
}

namespace Plugin.LocalNotifications
{
    public class LocalNotificationsImplementation : ILocalNotifications
    {
        readonly Dictionary<int, LocalNotification> notifications = new Dictionary<int, LocalNotification>();

        public IReadOnlyList<LocalNotification> Notifications
        {
            get
            {
                lock (notifications)
                    return notifications.Values.ToList();
            }
        }

        public void Show(string title, string body, int id = 0) => Keep(new LocalNotification { Id = id, Title = title, Body = body });

        public void Show(string title, string body, int id, DateTime notifyTime) =>
            Keep(new LocalNotification { Id = id, Title = title, Body = body, NotifyTime = notifyTime });

        public void Cancel(int id)
        {
            lock (notifications)
                notifications.Remove(id);
        }

        void Keep(LocalNotification notification)
        {
            lock (notifications)
                notifications[notification.Id] = notification;
        }
    }

    public static class CrossLocalNotifications
    {
        static readonly Lazy<ILocalNotifications> inMemory = new Lazy<ILocalNotifications>(() => new LocalNotificationsImplementation());

        public static ILocalNotifications Current => Platform() ?? inMemory.Value;

        static ILocalNotifications Platform()
        {
            try
            {
                return DependencyService.Get<ILocalNotifications>();
            }
            catch (InvalidOperationException)
            {
                // Forms has no platform yet (Forms.Init not called).
                return null;
            }
        }
    }
}
