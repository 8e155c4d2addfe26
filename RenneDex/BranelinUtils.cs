using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using Markdig;
using RenneDex.BranelinShared;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RenneDex.Extensions;
using RenneDex.Models.BranelinAPI;
using RenneDex.Models.DB;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.Essentials;
using Preferences = RenneDex.Models.DB.Preferences;
using ILocalNotifications = Plugin.LocalNotifications.Abstractions.ILocalNotifications;

namespace RenneDex
{
    /// <summary>
    /// The app's shared helpers: the training reminders (scheduled through the app's
    /// ILocalNotifications), the menu's send-feedback and log-out items, PIN detection in the
    /// sign-in fields, commitment levels, the Markdown pipeline and opening e-mail or web links.
    /// </summary>
    public static class BranelinUtils
    {
        // Notification ids of the balance reminders: prefix + day of the week.
        private const int BalancePrefix = 1000;

        // A PIN is the 4 digits of the phone followed by the 6 of the code (HttpServiceUtils.TryPinLogin).
        private const int PinLength = 10;

        private static readonly IReadOnlyCollection<DayOfWeek> DefaultReminderDays =
            new[] { DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Friday };

        /// <summary>
        /// The Markdown pipeline the dialogs and lessons render with.
        /// </summary>
        public static MarkdownPipeline MarkdownPipelineInstance { get; } =
            new MarkdownPipelineBuilder().UseEmphasisExtras().Build();

        #region Reminders

        /// <summary>
        /// Schedules one reminder for each chosen day at the time kept in the preferences, each
        /// with a reminder text from the server, and stores the days. Reminders already set are
        /// cancelled first. A day that is today is scheduled for next week.
        /// </summary>
        public static async Task SetRemindersAsync(IRepository settingsRepository, ILocalNotifications localNotifications,
            BranelinCloudAPI cloudApi, string userId = null, IReadOnlyCollection<DayOfWeek> days = null)
        {
            if (settingsRepository == null || localNotifications == null || cloudApi == null)
            {
                return;
            }

            Preferences preferences = await settingsRepository.GetPreferencesAsync(userId).ConfigureAwait(true);
            if (preferences == null)
            {
                return;
            }

            days ??= preferences.ReminderDays?.Split(',').ParseEnumList<DayOfWeek>();
            await CancelRemindersAsync(settingsRepository, localNotifications, preferences.Id).ConfigureAwait(true);

            if (days == null)
            {
                days = DefaultReminderDays;
            }

            if (days.Count == 0 || string.IsNullOrEmpty(preferences.DailyReminder)
                || !DateTime.TryParse(preferences.DailyReminder, CultureInfo.InvariantCulture, DateTimeStyles.None, out var reminderTime))
            {
                return;
            }

            var reminderTexts = await cloudApi.GetMeRemindersAsync().ConfigureAwait(true);
            if (reminderTexts == null || reminderTexts.Count == 0)
            {
                return;
            }

            var today = DateTime.Today.Add(reminderTime.TimeOfDay);
            var random = new Random();
            var remaining = new List<DailyReminders>(reminderTexts);
            foreach (DayOfWeek day in days)
            {
                int daysAhead = day - today.DayOfWeek;
                var when = today.AddDays(daysAhead <= 0 ? daysAhead + 7 : daysAhead);
                int index = random.Next(remaining.Count);

                localNotifications.Show(AppResources.RenneDex, remaining[index].Text, BalancePrefix + (int)day, when);

                remaining.RemoveAt(index);
                if (remaining.Count == 0)
                {
                    remaining = new List<DailyReminders>(reminderTexts);
                }
            }

            await settingsRepository.SaveNewReminderSettingsAsync(preferences.Id, days).ConfigureAwait(true);
        }

        /// <summary>
        /// Cancels the reminders set for the user and clears the stored days.
        /// </summary>
        public static async Task CancelRemindersAsync(IRepository settingsRepository, ILocalNotifications localNotifications, string userId = null)
        {
            if (settingsRepository == null || localNotifications == null)
            {
                return;
            }

            Preferences preferences = await settingsRepository.GetPreferencesAsync(userId).ConfigureAwait(true);
            if (preferences == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(preferences.ReminderDays))
            {
                for (int i = (int)DayOfWeek.Sunday; i <= (int)DayOfWeek.Saturday + 1; i++)
                {
                    localNotifications.Cancel(i);
                    localNotifications.Cancel(BalancePrefix + i);
                }
            }

            await settingsRepository.ClearExistingReminderSettingsAsync(preferences.Id).ConfigureAwait(true);
        }

        /// <summary>
        /// Reads the balance-training reminder from the user's settings on the server and sets the
        /// reminders to match, or cancels them when it is off.
        /// </summary>
        public static async Task UpdateAndSetRemindersFromBackEndAsync(IRepository settingsRepository, ILocalNotifications localNotifications, BranelinCloudAPI cloudApi)
        {
            var dataCache = AutoFacResolver.Resolve<IDataCache>();
            string userId = dataCache.Me?.Id;
            if (settingsRepository == null || cloudApi == null || string.IsNullOrEmpty(userId))
            {
                return;
            }

            UserSettings settings = await cloudApi.GetUserSettings(dataCache.Token).ConfigureAwait(true);
            var reminder = settings?.Reminders?.FirstOrDefault(x => x.ReminderType == UserReminderType.BalanceTraining);
            if (reminder?.Enabled == true)
            {
                await settingsRepository.UpdateDailyReminderTimeAsync(userId, $"{reminder.ReminderTime.Hours}:{reminder.ReminderTime.Minutes:00}").ConfigureAwait(true);
                await SetRemindersAsync(settingsRepository, localNotifications, cloudApi, userId, reminder.DaysOfWeek).ConfigureAwait(true);
            }
            else
            {
                await settingsRepository.UpdateDailyReminderTimeAsync(userId, null).ConfigureAwait(true);
                await CancelRemindersAsync(settingsRepository, localNotifications, userId).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The user is training now: sets the reminders again on the stored days, so that
        /// today's reminder moves to next week.
        /// </summary>
        public static Task DelayReminderAsync(IRepository settingsRepository, ILocalNotifications localNotifications, BranelinCloudAPI cloudApi)
        {
            return SetRemindersAsync(settingsRepository, localNotifications, cloudApi, AutoFacResolver.Resolve<IDataCache>().Me?.Id);
        }

        /// <summary>
        /// A reminder time picked in half hours (9.5 is half past nine) as "H:mm", or "h:mm" with
        /// AM/PM when not on the 24-hour clock.
        /// </summary>
        public static string ConvertOnTheHourOrHalf(double time, bool twentyFourHour, bool showAmPm)
        {
            int hour = (int)Math.Floor(time) % 24;
            string minutes = time - Math.Floor(time) >= 0.5 ? "30" : "00";
            int shownHour = twentyFourHour ? hour : (hour % 12 == 0 ? 12 : hour % 12);
            string text = $"{shownHour}:{minutes}";
            return showAmPm ? text + (hour < 12 ? " AM" : " PM") : text;
        }

        #endregion Reminders

        #region Menu items

        /// <summary>
        /// Opens the mail composer addressed to support.
        /// </summary>
        public static async Task OnSendFeedbackItem()
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = AppResources.Support_EmailSubject,
                    Body = AppResources.Support_EmailBody,
                    To = new List<string> { AppResources.SupportEmail }
                }).ConfigureAwait(true);
            }
            catch (FeatureNotSupportedException)
            {
                await AutoFacResolver.Resolve<IPopupService>().DisplayMessage(AppResources.Support_EmailErrorTitle,
                    AppResources.Support_EmailErrorMessage, AppResources.Support_EmailErrorOK).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Logs the user out: the token goes, the session is marked logged out and the main machine
        /// goes back to login.
        /// </summary>
        public static async Task OnLogoutItem()
        {
            var dataCache = AutoFacResolver.Resolve<IDataCache>();
            dataCache.Token = null;
            dataCache.LoggedOut = true;
            dataCache.HaveNewStateMachine = false;
            SecureStorage.Remove("password");
            SecureStorage.Remove("token");
            await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin).ConfigureAwait(true);
        }

        #endregion Menu items

        /// <summary>
        /// Text typed or pasted into a sign-in field that is a PIN (10 digits, spaces aside) signs
        /// the user in: onHavePin gets the PIN, whether the test server is the one in use, and
        /// false for the feature-flag login.
        /// </summary>
        public static bool CheckStringForPin(string text, Func<string, bool, bool, Task> onHavePin)
        {
            string pin = text?.Replace(" ", string.Empty);
            if (pin == null || pin.Length != PinLength || !pin.All(char.IsDigit))
            {
                return false;
            }

            _ = onHavePin?.Invoke(pin, HttpServiceUtils.IsTestServer, false);
            return true;
        }

        /// <summary>
        /// The name of the commitment level for a number of training days a week: 5 and more is
        /// Fast Track, 3 and 4 Keep It Steady, fewer Take It Easy. No commitment yet counts as 3.
        /// </summary>
        public static string ConvertCommitmentDaysToLevel(int? days)
        {
            int commitment = days ?? 3;
            if (commitment >= 5)
            {
                return AppResources.CommitmentLevel_FastTrack;
            }

            return commitment >= 3 ? AppResources.CommitmentLevel_KeepItSteady : AppResources.CommitmentLevel_TakeItEasy;
        }

        /// <summary>
        /// The days of the usage history as calendar dates with their status; null when there is
        /// no history.
        /// </summary>
        public static Task<Dictionary<DateTime, string>> SetUsageHistory(Dictionary<DateTime, string> usageHistory)
        {
            if (usageHistory == null)
            {
                return Task.FromResult<Dictionary<DateTime, string>>(null);
            }

            var history = new Dictionary<DateTime, string>();
            foreach (var day in usageHistory)
            {
                history[day.Key.Date] = day.Value;
            }

            return Task.FromResult(history);
        }

        /// <summary>
        /// A mailto: link opens the mail composer. Another link is returned as web-view data when
        /// a state machine will show it, else it opens in the browser.
        /// </summary>
        public static async Task<URLDataForWebView> LaunchEmail(this string url, IAsyncStateMachine<IComparable, IComparable> subMachineStates = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                string address = Uri.UnescapeDataString(url.Substring("mailto:".Length).Split('?')[0]);
                await Email.ComposeAsync(new EmailMessage { To = new List<string> { address } }).ConfigureAwait(true);
                return null;
            }

            if (subMachineStates != null)
            {
                return new URLDataForWebView { SubMachineStates = subMachineStates, Site = url };
            }

            await Launcher.OpenAsync(new Uri(url)).ConfigureAwait(true);
            return null;
        }
    }
}
