/*
 * Rebuilds the weekly reminder notifications without the UI. It opens the app's SQLite file
 * directly, reads preferences and settings, and fetches reminder texts from the cloud API at the
 * stored server. It then cancels pending reminders, clears the stored reminder settings, and
 * schedules one notification per chosen weekday. The text for each is drawn at random, with no
 * repeat until the pool runs out, and the days used are saved back. Any exception is logged and
 * ends the run part-way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.DeviceInterface;
using RenneDex.Repositories;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.Extensions;
using RenneDex.Services;
using SQLite;

namespace RenneDex.Droid.Services
{
    public class ReScheduler
    {
        /// <summary>
        /// A notification id is BalancePrefix plus the DayOfWeek value, so Wednesday (3) gets 1003.
        /// </summary>
        private const int BalancePrefix = 1000;
        private const int BladderPrefix = 2000;

        public async Task ScheduleReminders()
        {
            try
            {
                string dbPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string dbFile = Path.Combine(dbPath,"Branelin.db");
                // Stored DateTimes are read as ticks.
                var dbConnection = new SQLiteAsyncConnection(dbFile, storeDateTimeAsTicks: true);

                var settingsRepository = new BranelinRepository(dbConnection, debugService: null);

                var preferences = await settingsRepository.GetPreferencesAsync();
                // Without preferences or settings, nothing is cancelled or scheduled.
                if (preferences == null)
                {
                    System.Console.WriteLine("Branelin: preferences == null");
                    return;
                }
                var settings = await settingsRepository.GetSettingsAsync();
                if (settings == null)
                {
                    System.Console.WriteLine("Branelin: settings == null");
                    return;
                }

                var cacher = new DataCache();
                var debug = new RenneDex.AppTracking.AppCenter.DebugService();

                var cloudApi = new BranelinCloudAPI(cacher, debug, settings.LocationServer);
                if (cloudApi == null)
                {
                    System.Console.WriteLine("Branelin: cloudApi == null");
                    return;
                }
                System.Console.WriteLine("Branelin: Using server {0}", settings.LocationServer);

                var reminderList = await cloudApi.GetMeRemindersAsync();
                // If the API returns no list, existing notifications and settings are left as they
                // are.
                if (reminderList != null)
                {
                    var localNotificationProvider = new LocalNotificationsImplementation();
                    // Day names are read from a comma-separated string; a null ReminderDays leaves
                    // this null.
                    IReadOnlyCollection<DayOfWeek> reminderDays = preferences.ReminderDays?.Split(',').ParseEnumList<DayOfWeek>();
                    // Cancelling runs before the fallback below, so it gets the parsed days even
                    // when they are null.
                    await CancelRemindersAsync(settingsRepository, localNotificationProvider, preferences.Id, reminderDays);

                    if (reminderDays == null)
                    {
                        // With no stored days, the default is Monday, Wednesday and Friday.
                        reminderDays = new List<DayOfWeek>()
                        {
                            DayOfWeek.Monday,
                            DayOfWeek.Wednesday,
                            DayOfWeek.Friday
                        };
                    }

                    DateTime reminderTime;
                    // This needs at least one text and a parseable DailyReminder. If either fails,
                    // reminders already cancelled and cleared above are not scheduled again.
                    if (reminderList.Any() && !String.IsNullOrEmpty(preferences.DailyReminder) && DateTime.TryParse(preferences.DailyReminder, out reminderTime))
                    {
                        var random = new Random();
                        var remainingReminders = new List<DailyReminders>(reminderList);

                        foreach (DayOfWeek day in reminderDays)
                        {
                            // Moves forward to the next matching weekday, always strictly later.
                            // From Wednesday (3) to Monday (1): -2 + 7 = 5 days. The same weekday
                            // gives 0 + 7 = 7 days. Friday gives 2 days. The time of day comes
                            // from the parsed DailyReminder.
                            var when = reminderTime.AddDays(day - reminderTime.DayOfWeek <= 0 ? day - reminderTime.DayOfWeek + 7 : day - reminderTime.DayOfWeek);
                            int index = random.Next(remainingReminders.Count);

                            localNotificationProvider.Show(
                                "Branelin",
                                remainingReminders[index].Text,
                                BalancePrefix + (int)day,
                                when
                            );

                            // Drawing without replacement and refilling when empty spreads the
                            // texts. With 2 texts and 3 days, the third day draws again from the
                            // full list.
                            remainingReminders.RemoveAt(index);
                            if (remainingReminders.Count == 0)
                            {
                                remainingReminders = new List<DailyReminders>(reminderList);
                            }
                        }

                        // Saves the days actually scheduled, including the default set.
                        await settingsRepository.SaveNewReminderSettingsAsync(preferences.Id, reminderDays);
                    }
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Branelin: Caught exception in ReSchedule::ScheduleReminders {0}; {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-reads the preferences for userId itself. If they hold reminder days, it cancels ids 0
        /// to 7 and 1000 to 1007, since the loop runs from Sunday (0) to Saturday + 1 (7). The
        /// stored reminder settings are cleared whenever both dependencies are non-null, even when
        /// no days were set.
        /// </summary>
        private static async Task CancelRemindersAsync(IRepository settingsRepository, ILocalNotifications crossLocalNotifications, string userId, IReadOnlyCollection<DayOfWeek> days = null)
        {
            if (settingsRepository != null && crossLocalNotifications != null)
            {
                Preferences preferences = await settingsRepository.GetPreferencesAsync(userId).ConfigureAwait(true);

                // If the user has existing reminders configured, remove the pending alarms
                if (!string.IsNullOrEmpty(preferences?.ReminderDays))
                {
                    for (int i = (int)DayOfWeek.Sunday; i <= (int)DayOfWeek.Saturday + 1; i++)
                    {
                        crossLocalNotifications.Cancel(i);
                    }
                }

                // If the user has existing reminders configured, remove the pending alarms
                if (!string.IsNullOrEmpty(preferences?.ReminderDays))
                {
                    for (int i = (int)DayOfWeek.Sunday; i <= (int)DayOfWeek.Saturday + 1; i++)
                    {
                        crossLocalNotifications.Cancel(BalancePrefix + i);
                    }
                }

                await settingsRepository.ClearExistingReminderSettingsAsync(userId);
            }
        }
    }
}
