/*
 * Drives the first-run setup screens for a test sound and a daily reminder time, reacting to
 * events raised by a state machine. Entering the test-sound state refreshes reminders from the
 * back end and loads the saved reminder into Time as an hour value where .5 means half past. The
 * daily-reminder state only sets its instruction text. The save state converts Time to a clock
 * string, stores it on the account both locally and in the cloud, refreshes reminders, and then
 * advances the sub-machine. The done state marks setup finished and advances the login machine.
 * Dispose detaches all four handlers.
 */
#pragma warning disable IDE0060 // Remove unused parameter; because UI gets confused with event handlers that don't have args and we'd rather not have UI have to worry about these issues.
using System;
using System.Collections.Generic;
using System.Linq;
using RenneDex.Services;
using RenneDex.StateMachine;
using Xamarin.Forms;
using RenneDex.Repositories;
using RenneDex.Strings;
using System.Windows.Input;
using RenneDex.DeviceInterface;
using Plugin.LocalNotifications;
using System.Globalization;
using RenneDex.BranelinShared;
using System.Threading.Tasks;

namespace RenneDex.ViewModels
{
    public class NewInstallViewModel : ViewModel, IDisposable
    {

        private readonly NewInstallStateMachine newInstallStateMachine;
        private readonly BranelinRepository branelinRepository;
        private string instructionText;
        private string reminderInstructionText;
        private string explanationText;
        /// <summary>
        /// Reminder time in hours; a fractional .5 marks half past the hour, the only fraction the
        /// test-sound handler produces.
        /// </summary>
        private double time;

        public ICommand SoundCommand => new Command(() => {
            SoundServices.PlayWelcome2Branelin();
            DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Test Sound");
        });
        /// <summary>
        /// Advances the sub-machine; the returned task is not awaited, so the command returns
        /// before the transition completes.
        /// </summary>
        public ICommand NextCommand => new Command(() => {

            newInstallStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

        });

        public string InstructionsText
        {
            get => instructionText;
            set => Set(ref instructionText, value);
        }
        public string ReminderInstructionsText
        {
            get => reminderInstructionText;
            set => Set(ref reminderInstructionText, value);
        }
        public string ExplanationText
        {
            get => explanationText;
            set => Set(ref explanationText, value);
        }

        public double Time {
            get => time;
            set => Set(ref time, value);
        }

        public string SoundButtonText { get => AppResources.NewInstall_SoundButton; }
        public string NextText { get => AppResources.NewInstall_NextButton; }

        /// <summary>
        /// The four handlers are attached only when a machine is supplied, and the same four are
        /// removed in Dispose.
        /// </summary>
        public NewInstallViewModel(NewInstallStateMachine stateMachine, BranelinRepository repository, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {

            if (stateMachine != null)
            {
                stateMachine.OnTestSound += StateMachine_OnTestSound;
                stateMachine.OnDailyReminders += StateMachine_OnDailyReminders;
                stateMachine.OnSave += StateMachine_OnSave;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                newInstallStateMachine = stateMachine;
            }
            if (repository != null)
                branelinRepository = repository;
        }

        private async void StateMachine_OnTestSound(object sender, EventArgs e)
        {
            // Reminders are refreshed first, so the preferences read next reflect the back end's
            // current reminder.
            await BranelinUtils.UpdateAndSetRemindersFromBackEndAsync(branelinRepository, CrossLocalNotifications.Current, _cloudApi).ConfigureAwait(true);
            // set the settings to display for the timer the minute, and other settings that need to be changed.
            var prefs = await branelinRepository.GetPreferencesAsync(DataService.Me?.Id).ConfigureAwait(true);
            if(prefs != null)
            {
                if(!string.IsNullOrEmpty(prefs.DailyReminder))
                {
                    // The string is parsed twice with the current culture; e.g. "7:30" gives hour
                    // 7 and minute 30, so Time becomes 7.5, while "7:15" gives 7 because any
                    // minute other than 30 is dropped.
                    var hour = DateTime.Parse(prefs.DailyReminder, CultureInfo.CurrentCulture).Hour;
                    var minute = DateTime.Parse(prefs.DailyReminder, CultureInfo.CurrentCulture).Minute;
                    Time = hour;
                    if(minute == 30)
                    {
                        Time += 0.5;
                    }
                }
                else
                {
                    // A missing reminder string and missing preferences both fall back to 9.
                    Time = 9;
                }
            }
            else
            {
                Time = 9;
            }
            InstructionsText = AppResources.NewInstall_SoundInstructions;
            ExplanationText = AppResources.NewInstall_SoundExplanation;
            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Test Sound screen");
        }

        private void StateMachine_OnDailyReminders(object sender, EventArgs e)
        {
            // Each "[RET]" token in the resource becomes two line breaks, giving a blank line
            // between paragraphs.
            ReminderInstructionsText = AppResources.NewInstall_ReminderInstructions.Replace("[RET]", "\r\n\r\n");
            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Daily Reminder screen");
        }

        private async void StateMachine_OnSave(object sender, EventArgs e)
        {
            // The notification permission request comes before the saving popup is shown.
            DependencyService.Get<INotificationPermissionService>().RequestNotificationPermission();

            // turn the popup on
            PopupServices.ShowActivityPopup(AppResources.ReminderSaving, false, true);

            // okay we have the amount of minutes selected, now we need to convert it to usable format
            string hourToRemind = BranelinUtils.ConvertOnTheHourOrHalf(Time, true, false);
            // The converted string is expected to hold one colon separating hour and minute, which
            // the next steps rely on.
            DependencyService.Get<ICleverTapService>().TrackEvent("Reminder Time Set", "Time", hourToRemind);
            // Removing the colon and parsing gives a single number, e.g. "7:30" becomes 730; this
            // is what gets stored as DailyReminderTime and sent to UpdateMeAsync.
            int min = Convert.ToInt32(hourToRemind.Remove(hourToRemind.IndexOf(':'), 1), CultureInfo.InvariantCulture);

            // save the reminder time to the DataService( the DataService will get saved with the preferences)
            DataService.Me.DailyReminder = true;
            // These local values are set before the try block, so they stay changed even if the
            // cloud calls below throw.
            DataService.Me.DailyReminderTime = min;

            try
            {
                // save the change to the account object in the cloud
                await _cloudApi.UpdateMeAsync(DataService.Me, DataService.Token, null, true, min).ConfigureAwait(true);

                // convert the hourToSend back into int values for the hour and the minute
                var times = hourToRemind.Split(':').Select(t => Convert.ToInt32(t)).ToArray();
                // send user settings to target new on the back end using the new Settin Dto
                var myNewSetting = new DateTime(2000, 01, 01, times[0], times[1], 0);
                // The split turns e.g. "7:30" into 7 and 30; only the time of day matters here,
                // since the calendar date in the DateTime is fixed.
                await _cloudApi.SetUserSettings(DataService.Token, ReflectionStuff.SoftwareVersion(), myNewSetting);

                // Update the reminders from the backend and process the reminders
                await BranelinUtils.UpdateAndSetRemindersFromBackEndAsync(branelinRepository, CrossLocalNotifications.Current, _cloudApi).ConfigureAwait(true);

                // we should be good to change the machine to the next state now
                await newInstallStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // On any failure the exception is only written to debug output, and the
                // sub-machine is not advanced, so the screen stays on the save step; the finally
                // block hides the popup on both paths.
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                // turn the popup off
                PopupServices.HideActivityPopup();
            }
        }
        private void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // The flag is set before the login machine is advanced; Fire is not awaited, so the
            // handler returns before that transition completes.
            DataService.NewInstallDone = true;
            AutoFacResolver.Resolve<LoginStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

#region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Removing all four handlers keeps the machine from calling into this instance after
            // disposal.
            if (disposing && newInstallStateMachine != null)
            {
                newInstallStateMachine.OnTestSound -= StateMachine_OnTestSound;
                newInstallStateMachine.OnDailyReminders -= StateMachine_OnDailyReminders;
                newInstallStateMachine.OnSave -= StateMachine_OnSave;
                newInstallStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
#endregion
    }

}
