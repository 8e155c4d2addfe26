/*
 * Shows the countdown-time setting as one step of a state machine flow and saves it if it changed.
 * The state machine drives it through events. On entering the countdown state, the stored
 * preference is loaded into Time and kept as a baseline. The view reports slider moves through
 * OnCountdownTimeChanged into a separate pending value. On the done state, that pending value is
 * tracked and saved when it differs from the baseline, and then the main menu state machine is
 * advanced.
 */
#pragma warning disable IDE0060 // Remove unused parameter; because UI gets confused with event handlers that don't have args and we'd rather not have UI have to worry about these issues.
using System;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.Forms;
using System.Collections.Generic;
using RenneDex.DeviceInterface;
using System.Globalization;
using RenneDex.BranelinShared;

namespace RenneDex.ViewModels
{

    public class CountdownTimerViewModel : ViewModel, IDisposable
    {

        /// <summary>
        /// Source of the countdown and done events; it is assigned only when the constructor
        /// receives a non-null machine, and Dispose uses it to detach the same handlers.
        /// </summary>
        private readonly CountdownTimerStateMachine countdownTimerStateMachine;
        private readonly BranelinRepository settingsRepository;
        private readonly IEventService _eventService;
        /// <summary>
        /// Value loaded from preferences when the countdown state is entered; it is the baseline
        /// the done handler compares against.
        /// </summary>
        private int currentSetting;
        /// <summary>
        /// Pending value written only by OnCountdownTimeChanged; it is kept apart from Time, which
        /// this class sets only from stored preferences.
        /// </summary>
        private int newSetting;
        private string instructionsText;
        private int time;
        /// <summary>
        /// A new Command is built on each read; both this command and OnBackClicked end by firing
        /// NextState on the sub-machine.
        /// </summary>
        public ICommand BackCommand => new Command(async () => {
            await countdownTimerStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        });

        public string InstructionsText
        {
            get => instructionsText;
            set => Set(ref instructionsText, value);
        }
        public int Time
        {
            get => time;
            set => Set(ref time, value);
        }
        public string BackText { get => AppResources.MainMenu_Back; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="repository"></param>
        /// <param name="eventService"></param>
        public CountdownTimerViewModel(CountdownTimerStateMachine stateMachine, BranelinRepository repository, IEventService eventService, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            _eventService = eventService;
            if (stateMachine != null)
            {
                stateMachine.OnCountdownTimerState += StateMachine_OnCountdownTimerState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                countdownTimerStateMachine = stateMachine;
            }
            if (repository != null)
                settingsRepository = repository;
        }

        private async void StateMachine_OnCountdownTimerState(object sender, EventArgs e)
        {
            InstructionsText = AppResources.MainMenu_CountdownInstructions;
            // Retrieve Preference and use value to populate local field
            var prefs = await settingsRepository.GetPreferencesAsync(DataService.Me?.Id).ConfigureAwait(true);
            // The chained assignment gives the displayed Time and the baseline the same value,
            // e.g. a stored 5 makes both 5.
            currentSetting = Time = prefs.CountdownTime;
        }

        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // if they are different, we need to save the update
            if (newSetting != currentSetting)
            {
                // Reached only when the pending value differs from the baseline, e.g. baseline 5
                // and pending 8 records and then saves 8; the value is reported to two trackers
                // before the repository update.
                Dictionary<string, string> eventAttributes = new Dictionary<string, string>() { { "NewValue", newSetting.ToString(CultureInfo.CurrentCulture) } };
                _eventService.TrackEvent($"NewCountdown",eventAttributes);
                DependencyService.Get<ICleverTapService>().TrackEvent("Changed Countdown", "New Value", newSetting.ToString(CultureInfo.CurrentCulture));
                await settingsRepository.UpdateCountdownTimeAsync(DataService.Me?.Id, newSetting).ConfigureAwait(true);
            }

            // Runs whether or not a save happened, handing control back to the main menu machine
            // resolved from the container.
            await AutoFacResolver.Resolve<MainMenuStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);

        }
        internal void OnCountdownTimeChanged(double value)
        {
            // The cast truncates the fraction, e.g. 7.9 becomes 7.
            newSetting = (int)value;
        }
        public override void OnBackClicked(object sender, EventArgs e)
        {
            BackCommand.Execute(null);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Removing the handlers stops the machine's events from holding this instance and
            // calling into it after disposal.
            if (disposing && countdownTimerStateMachine != null)
            {
                countdownTimerStateMachine.OnCountdownTimerState -= StateMachine_OnCountdownTimerState;
                countdownTimerStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
        #endregion
    }

}
