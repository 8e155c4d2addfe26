/*
 * Backs a balance-game settings menu in which each command either hands off to shared helpers for
 * feedback and logout or starts the settings state machine at a chosen event. One IsExecuting flag
 * gates the countdown, difficulty and feedback commands. Back navigation reads the current program
 * from the data cache and either enters the bladder home flow or fires the previous-state event.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using static RenneDex.StateMachine.BranelinStateMachine;

namespace RenneDex.ViewModels
{
    public class BalanceMenuViewModel : ViewModel, IDisposable
    {
        private readonly BalanceSettingsStateMachine _settingsStateMachine;
        private readonly IDataCache _dataCache;
        private bool _isExecuting;
        private ICommand _logoutCommand;
        private ICommand _sendFeedbackCommand;
        private ICommand _countdownTimeCommand;
        private ICommand _gameDifficultyCommand;
        private string _softwareVersion;

        /// <summary>
        /// Every set asks the gated commands to re-query CanExecute, so bound buttons disable while
        /// a state-machine start is running.
        /// </summary>
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (SendFeedbackCommand as AsyncCommand)?.ChangeCanExecute();
                (CountdownTimeCommand as Command)?.ChangeCanExecute();
                (GameDifficultyCommand as Command)?.ChangeCanExecute();
            }
        }

        public ICommand SendFeedbackCommand => _sendFeedbackCommand ?? (_sendFeedbackCommand = new AsyncCommand(BranelinUtils.OnSendFeedbackItem, canExecute: _ => !IsExecuting));

        public ICommand CountdownTimeCommand => _countdownTimeCommand ?? (_countdownTimeCommand = new Command(ExecuteCountdownTimeCommand, () => !IsExecuting));

        /// <summary>
        /// StartMachine is called synchronously, so the flag is true only for the length of that
        /// call and a tap during it is refused by the canExecute check.
        /// </summary>
        private void ExecuteCountdownTimeCommand()
        {
            IsExecuting = true;
            _settingsStateMachine.StartMachine(BalanceSettingsStateMachine.SettingsStateEvents.CountdownTime);
            IsExecuting = false;
        }

        public ICommand GameDifficultyCommand => _gameDifficultyCommand ?? (_gameDifficultyCommand = new Command(ExecuteGameDifficultyCommand, () => !IsExecuting));

        private void ExecuteGameDifficultyCommand()
        {
            IsExecuting = true;
            _settingsStateMachine.StartMachine(BalanceSettingsStateMachine.SettingsStateEvents.GameDifficulty);
            IsExecuting = false;
        }

        private ICommand MakeLogoutCommand => new AsyncCommand(BranelinUtils.OnLogoutItem);

        /// <summary>
        /// Built on first read and cached, so bindings keep one instance, as are the other
        /// commands.
        /// </summary>
        public ICommand LogoutCommand => _logoutCommand ?? (_logoutCommand = MakeLogoutCommand);

        public string SoftwareVersion
        {
            get => _softwareVersion;
            set => Set(ref _softwareVersion, value);
        }

        public BalanceMenuViewModel(BalanceSettingsStateMachine settingsStateMachine, IDataCache dataCache)
        {
            _dataCache = dataCache;

            if (settingsStateMachine != null)
            {
                _settingsStateMachine = settingsStateMachine;
            }

            // The version text is set once here and is not refreshed later.
            SoftwareVersion = string.Format(CultureInfo.CurrentCulture, AppResources.SoftwareVersion, ReflectionStuff.SoftwareVersion());
        }

        public override async void OnBackClicked(object sender, EventArgs e)
        {
            var nsm = AutoFacResolver.Resolve<BranelinStateMachine>();

            if (_dataCache.CurrentProgram == BranelinProgram.BedwettingTraining)
            {
                await AutoFacResolver.Resolve<BladderStateMachine>().StartMachineAsync(BladderStateMachine.BladderStateEvents.HomeEducation);
            }
            else
            {
                // The custom machine's previous-state event is used when one is active; when
                // neither machine has a previous event, the back press does nothing.
                var lastState = nsm.CustomStateMachine == null ? nsm.EventToPreviousState : nsm.CustomStateMachine.EventToPreviousState;

                if (lastState != null)
                {
                    await nsm.Branelin.Fire(lastState);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds nothing to release and serves as the virtual hook of the dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
