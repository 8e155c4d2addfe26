using System;
using System.Linq;
using RenneDex.AndroidHost;
using RenneDex.DataAccess.Services;
using RenneDex.Views;
using Xamarin.Essentials;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The reminders the app sets at sign-in (from the user's settings on the server) are alarms the OS forgets on a
    // reboot: the boot receiver schedules the reschedule job, which sets them again from the app's database and the
    // server's reminder texts, and the alarm receiver posts the reminder when it is due. A tapped reminder opens the
    // app, running or closed, as launched from a notification. A reboot is a new process of the app, so the reminder
    // tapped after it starts the app again signed in (no first launch ever to wipe the sign-in).
    [Collection(PhoneCollection.Name)]
    public class RebootTest
    {
        [Fact]
        public void RemindersSetAtSignInAreSetAgainAfterARebootAndPostedWhenDue()
        {
            var email = $"ann.{Guid.NewGuid():N}@example.com";
            Phone.Register(email, "Secret-123",
                @"{ ""Reminders"": [ { ""Enabled"": true, ""ReminderTime"": ""09:00:00"", ""ReminderType"": ""BalanceTraining"", ""DaysOfWeek"": [ ""Monday"" ] } ] }");
            var device = Phone.Fresh();
            var phone = PhoneSession.Start(port: 0);
            phone.Type("Branelin username", email);
            phone.Tap("Login");
            phone.Type("Password", "Secret-123");   // the keyboard's done key signs in
            var set = Assert.Single(device.AlarmManager.Pending);

            // The reminder is posted while the app is open, and tapped: the app is told it was opened from a reminder.
            device.AlarmManager.DeliverDue(set.When);
            phone.TapNotification();
            Assert.True(Preferences.Get(App.LaunchFromNotification, false));
            Preferences.Set(App.LaunchFromNotification, false);   // as the balance home does once it has recorded it

            phone.Reboot();

            var again = Assert.Single(device.AlarmManager.Pending);
            Assert.Equal((1001, DayOfWeek.Monday, 9), (again.Operation.RequestCode, again.When.LocalDateTime.DayOfWeek, again.When.LocalDateTime.Hour));
            Assert.Equal(set.When, again.When);
            Assert.Empty(device.NotificationManager.Posted);

            device.AlarmManager.DeliverDue(again.When);
            var posted = Assert.Single(device.NotificationManager.Posted);
            Assert.Equal((1001, "Branelin"), (posted.Id, posted.ChannelId));
            Assert.Contains(posted.Text, Phone.Api.Store.Seed.DailyReminders.Select(r => (string)r["text"]));

            // Tapped with the app closed, it starts the app, which is told the same and signs in by itself.
            phone.TapNotification();
            Assert.True(Preferences.Get(App.LaunchFromNotification, false));
            Assert.NotEqual(typeof(WelcomeToBranelinView), ScreenReader.FrontPage().GetType());
            Assert.Equal(email, AutoFacResolver.Resolve<IDataCache>().Me?.Account.Username);
        }
    }
}
