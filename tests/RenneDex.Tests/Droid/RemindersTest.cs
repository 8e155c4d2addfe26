using System;
using System.Linq;
using Android.OS;
using RenneDex.Droid.Services;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // Reminders are alarms (request code = reminder id) that reach ScheduledAlarmHandler when due, which posts them.
    [Collection(PhoneCollection.Name)]
    public class RemindersTest
    {
        [Fact]
        public void ScheduledReminderIsPostedWhenItsAlarmIsDue()
        {
            var phone = Phone.Fresh();
            var notifications = new LocalNotificationsImplementation();

            notifications.Show("Branelin", "Time to train", 1001, DateTime.Now.AddHours(1));
            notifications.Show("Branelin", "Keep it up", 1003, DateTime.Now.AddDays(2));

            Assert.Equal(new[] { 1001, 1003 }, phone.AlarmManager.Pending.Select(a => a.Operation.RequestCode));
            Assert.Empty(phone.NotificationManager.Posted);

            Assert.Equal(1, phone.AlarmManager.DeliverDue(SystemClock.Now.AddHours(2)));

            var posted = Assert.Single(phone.NotificationManager.Posted);
            Assert.Equal((1001, "Branelin", "Time to train", "Branelin"), (posted.Id, posted.Title, posted.Text, posted.ChannelId));
        }

        [Fact]
        public void CancelledReminderNeverFiresAndRescheduleReplacesTheAlarm()
        {
            var phone = Phone.Fresh();
            var notifications = new LocalNotificationsImplementation();
            notifications.Show("Branelin", "Old text", 1001, DateTime.Now.AddHours(1));
            notifications.Show("Branelin", "New text", 1001, DateTime.Now.AddHours(3));
            notifications.Show("Branelin", "Wednesday", 1003, DateTime.Now.AddHours(2));

            notifications.Cancel(1003);
            phone.AlarmManager.DeliverDue(SystemClock.Now.AddDays(1));

            var posted = Assert.Single(phone.NotificationManager.Posted);
            Assert.Equal("New text", posted.Text);
        }
    }
}
