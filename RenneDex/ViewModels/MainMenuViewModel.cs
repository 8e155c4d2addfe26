/*
 * Drives the main settings menu by turning taps into events on the main-menu sub-machine or into
 * starts of other machines resolved from the container. All gated commands share one IsExecuting
 * flag, so only one runs at a time. Two event subscriptions connect it to state changes: entering
 * the menu state refreshes the server colour, version and tracking, and the end of the what's-new
 * flow advances the sub-machine. Going home or back fires the previous-state event and then
 * NextState. Dispose removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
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
using static RenneDex.StateMachine.MainMenuStateMachine;
using static RenneDex.StateMachine.BranelinStateMachine;

namespace RenneDex.ViewModels
{
    public class MainMenuViewModel : ViewModel, IDisposable
    {
        private readonly MainMenuStateMachine _mainMenuStateMachine;
        private readonly WhatsNewStateMachine _whatsNewStateMachine;
        private readonly IDebugService _debugService;
        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        private bool _isExecuting;
        private ICommand _shareCommand;
        private Color _emailBackColor;
        private string _nameText;
        private string _softwareVersion;

        private ICommand _whatsNewCommand;
        private ICommand _accountDeleteCommand;
        private ICommand _sendFeedbackCommand;
        private ICommand _notificationSettingCommand;
        private ICommand _languageCommand;
        private ICommand _homeCommand;
        private ICommand _logoutCommand;
        /// <summary>
        /// Feature flags are read on each get, and ShowOther has no flag of its own and simply
        /// follows ShowSharing.
        /// </summary>
        public bool ShowLanguage => FeatureFlagsStore.IsMultiLanguageEnabled;
        public bool ShowSharing => FeatureFlagsStore.IsAppSharingEnabled;
        public bool ShowOther => ShowSharing;
        /// <summary>
        /// ShareCommand has no canExecute and is not in this list, so it stays enabled while
        /// another command runs, although it sets the flag itself.
        /// </summary>
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (AccountDeleteCommand as AsyncCommand)?.ChangeCanExecute();
                (SendFeedbackCommand as AsyncCommand)?.ChangeCanExecute();
                (WhatsNewCommand as AsyncCommand)?.ChangeCanExecute();
                (NotificationSettingCommand as AsyncCommand)?.ChangeCanExecute();
                (LanguageCommand as AsyncCommand)?.ChangeCanExecute();
                (HomeCommand as AsyncCommand)?.ChangeCanExecute();
                (LogoutCommand as AsyncCommand)?.ChangeCanExecute();
                (NeedHelpCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public ICommand AccountDeleteCommand => _accountDeleteCommand ?? (_accountDeleteCommand = new AsyncCommand(ExecuteAccountDeleteCommandAsync, canExecute: _ => !IsExecuting));

        /// <summary>
        /// The flag stays set for the whole awaited transition, so repeated taps cannot queue a
        /// second AccountDelete event.
        /// </summary>
        private async Task ExecuteAccountDeleteCommandAsync()
        {
            IsExecuting = true;
            await _mainMenuStateMachine.SubMachineStates.Fire(MainMenuStateEvent.AccountDelete);
            IsExecuting = false;
        }

        public ICommand SendFeedbackCommand => _sendFeedbackCommand ?? (_sendFeedbackCommand = new AsyncCommand(BranelinUtils.OnSendFeedbackItem, canExecute: _ => !IsExecuting));

        public ICommand NotificationSettingCommand => _notificationSettingCommand ?? (_notificationSettingCommand = new AsyncCommand(ExecuteNotificationSettingCommandAsync, canExecute: _ => !IsExecuting));

        private async Task ExecuteNotificationSettingCommandAsync()
        {
            IsExecuting = true;
            // Reminders live in a separate machine resolved from the container on each call, not
            // in the main-menu sub-machine.
            await AutoFacResolver.Resolve<RemindersStateMachine>().StartMachineAsync(RemindersStateMachine.RemindersStateEvent.NotificationSetting);
            IsExecuting = false;
        }

        public ICommand LanguageCommand => _languageCommand ?? (_languageCommand = new AsyncCommand(ExecuteLanguageCommandAsync, canExecute: _ => !IsExecuting));

        private async Task ExecuteLanguageCommandAsync()
        {
            IsExecuting = true;
            await _mainMenuStateMachine.SubMachineStates.Fire(MainMenuStateEvent.Language);
            IsExecuting = false;
        }

        public ICommand HomeCommand => _homeCommand ?? (_homeCommand = new AsyncCommand(ExecuteHomeCommand, canExecute: _ => !IsExecuting));

        /// <summary>
        /// Returns the user to where they came from by firing the previous-state event on the main
        /// machine and then moves the menu sub-machine on with NextState; when no previous event is
        /// recorded, nothing is fired and only the flag toggles.
        /// </summary>
        private async Task ExecuteHomeCommand()
        {
            IsExecuting = true;
            _debugService.TrackEvent("Navigated Home from Menu");
            var nsm = AutoFacResolver.Resolve<BranelinStateMachine>();
            // When a custom machine is present it owns the previous-state event; otherwise the
            // main machine's event is used.
            var lastState = nsm.CustomStateMachine == null ? nsm.EventToPreviousState : nsm.CustomStateMachine.EventToPreviousState;

            if (lastState != null)
            {
                await nsm.Branelin.Fire(lastState);
                await _mainMenuStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }

            IsExecuting = false;
        }

        public ICommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new AsyncCommand(BranelinUtils.OnLogoutItem, canExecute: _ => !IsExecuting));

        /// <summary>
        /// Assigned from outside rather than built here; while it is null, the conditional call in
        /// IsExecuting skips it.
        /// </summary>
        public ICommand NeedHelpCommand  { get; set; }

        private ICommand MakeShareCommand => new AsyncCommand(ExecuteShareCommandAsync);

        /// <summary>
        /// Created once and cached so the binding keeps a single instance.
        /// </summary>
        public ICommand ShareCommand => _shareCommand ?? (_shareCommand = MakeShareCommand);

        public Color EmailBackColor
        {
            get => _emailBackColor;
            set => Set(ref _emailBackColor, value);
        }

        /// <summary>
        /// Padded with a space on each side; with no user, account or email the result is three
        /// spaces rather than null.
        /// </summary>
        public string Email => $" {_dataCache.Me?.Account?.Email ?? " "} ";

        public string NameText
        {
            get => _nameText;
            set => Set(ref _nameText, value);
        }

        public string SoftwareVersion
        {
            get => _softwareVersion;
            set => Set(ref _softwareVersion, value);
        }

        public StackLayout StackLayout { get; set; }

        /// <summary>
        /// Null machines are tolerated: the matching subscription is skipped here, and Dispose
        /// applies the same null checks.
        /// </summary>
        public MainMenuViewModel(MainMenuStateMachine stateMachine,
            WhatsNewStateMachine whatsNewStateMachine,
            IDebugService debugService,
            IPopupService popupService,
            IDataCache dataCache,
            IEventService eventService)
        {
            _debugService = debugService;
            _popupService = popupService;
            _dataCache = dataCache;
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnMainMenuState += StateMachine_OnMainMenuState;
                _mainMenuStateMachine = stateMachine;
            }

            if (whatsNewStateMachine != null)
            {
                _whatsNewStateMachine = whatsNewStateMachine;
                _whatsNewStateMachine.OnDoneState += StateMachine_OnWhatsNewDoneState;
            }

            // Missing first or last names become empty strings before formatting.
            NameText = string.Format(CultureInfo.CurrentCulture, AppResources.HomeStandard_Name, _dataCache.Me?.FirstName ?? string.Empty, _dataCache.Me?.LastName ?? string.Empty);
        }

        private void StateMachine_OnMainMenuState(object sender, EventArgs e)
        {
            // Runs each time the menu state is entered, so the colour for the current API server
            // and the version are recomputed on every visit.
            EmailBackColor = HttpServiceUtils.GetServerColor(HttpServiceUtils.CurrentApiServer, (Color)Application.Current.Resources["view_background"]);
            SoftwareVersion = string.Format(CultureInfo.CurrentCulture, AppResources.SoftwareVersion, ReflectionStuff.SoftwareVersion());
            // The user id is sent as null when Me is null.
            _debugService.TrackEvent("Main Menu", new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
        }

        private async Task StateMachine_OnWhatsNewDoneState(object sender, EventArgs e)
        {
            // After the what's-new machine reports done, NextState moves the menu sub-machine on.
            await _mainMenuStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// This is async void because it is an event handler, so exceptions from the awaited fires
        /// cannot be observed by the caller.
        /// </summary>
        public override async void OnBackClicked(object sender, EventArgs e)
        {
            var nsm = AutoFacResolver.Resolve<BranelinStateMachine>();

            // Bedwetting training has its own home flow, so back starts the bladder machine at
            // HomeEducation instead of returning to a previous state.
            if (_dataCache.CurrentProgram == BranelinProgram.BedwettingTraining)
            {
                await AutoFacResolver.Resolve<BladderStateMachine>().StartMachineAsync(BladderStateMachine.BladderStateEvents.HomeEducation);
            }
            else
            {
                var lastState = nsm.CustomStateMachine == null ? nsm.EventToPreviousState : nsm.CustomStateMachine.EventToPreviousState;

                // With no recorded previous event there is nowhere to return to, so the main
                // machine is sent ReLogin.
                if (lastState == null)
                {
                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin);
                }
                else
                {
                    await nsm.Branelin.Fire(lastState);
                    // After the return, NextState moves the menu sub-machine on, as
                    // ExecuteHomeCommand does.
                    await _mainMenuStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
            }
        }

        /// <summary>
        /// Cached like the other gated commands, so each read returns the same instance.
        /// </summary>
        private ICommand MakeWhatsNewCommand => new AsyncCommand(ExecuteWhatsNewCommand, canExecute: _ => !IsExecuting);

        public ICommand WhatsNewCommand => _whatsNewCommand ?? (_whatsNewCommand = MakeWhatsNewCommand);

        private async Task ExecuteWhatsNewCommand()
        {
            IsExecuting = true;
            _debugService.TrackEvent("Viewed Whats New");
            await _mainMenuStateMachine.SubMachineStates.Fire(MainMenuStateEvent.WhatsNew);
            IsExecuting = false;
        }

        private async Task ExecuteShareCommandAsync()
        {
            IsExecuting = true;

            try
            {
                // The tap is recorded before the popup opens, so it is counted even if sharing
                // does not complete.
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                {
                    ["screen"] = "settings",
                    ["type"] = "button",
                    ["purpose"] = "open sharing"
                });

                await _popupService.ShowSharing();
            }
            finally
            {
                // The finally block clears the flag even if tracking or the popup throws.
                IsExecuting = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes from both machines so they no longer call into this instance after
        /// disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_mainMenuStateMachine != null)
                {
                    _mainMenuStateMachine.OnMainMenuState -= StateMachine_OnMainMenuState;
                }

                if (_whatsNewStateMachine != null)
                {
                    _whatsNewStateMachine.OnDoneState -= StateMachine_OnWhatsNewDoneState;
                }
            }
        }
    }
}
