using System;
using Android.OS;
using RenneDex.Droid.Services;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // Reminders are alarms (request code = reminder id) that reach ScheduledAlarmHandler when due, which posts them
    // (RebootTest follows one from sign-in to the shade); the same id replaces the alarm, and a cancelled one never fires.
    [Collection(PhoneCollection.Name)]
    public class RemindersTest
    {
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
