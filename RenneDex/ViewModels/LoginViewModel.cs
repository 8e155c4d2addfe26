/*
 * Drives the multi-step sign-in screen. One entry field, picker and button are reconfigured for
 * the username, password or server-location step, while a LoginStateMachine decides which step
 * comes next. The constructor subscribes handlers to the state machine's events; each handler
 * updates the bindable properties or does work (token retrieval, profile loading, reminders, state
 * machine replacement) and then fires the sub-machine's next event, so control passes back and
 * forth between this class and the state machine. Credentials and the chosen location are kept in
 * fields, mirrored into the shared DataService and HttpServiceUtils statics, and persisted through
 * the repository after a successful login.
 */
namespace RenneDex.ViewModels
{
    #region Using Directives

    using RenneDex.Extensions;
    using RenneDex.BranelinShared;
    using RenneDex.Models;
    using RenneDex.Models.DB;
    using RenneDex.Models.BranelinAPI;
    using RenneDex.DataAccess.Models;
    using RenneDex.DataAccess.Services;
    using RenneDex.Repositories;
    using RenneDex.Services;
    using RenneDex.Services.Validators;
    using RenneDex.StateMachine;
    using RenneDex.Strings;
    using RenneDex.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Plugin.LocalNotifications;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using Preferences = RenneDex.Models.DB.Preferences;
    using AppTracking;
    using static RenneDex.Services.FeatureFlagsStore;
    using DeviceInterface;
    #endregion

    /// <summary>
    /// Implements IDisposable so the owner can detach the state machine event handlers; while
    /// subscribed, the state machine keeps this instance reachable through those delegates.
    /// </summary>
    public class LoginViewModel : ViewModel, IDisposable
    {
        #region Fields

        /// <summary>
        /// Which input the shared entry or picker currently represents. NextTask branches on it,
        /// and EmailScreen, PasswordScreen and LocationScreen set it when they reconfigure the
        /// view.
        /// </summary>
        private enum ScreenStates
        {
            Username,
            Password,
            Location
        }

        /// <summary>
        /// Credentials and location collected so far. They survive moving between steps, so
        /// returning to a screen can refill the entry from them, and they are written to Settings
        /// after a successful login.
        /// </summary>
        private string Username;
        private string Password;
        private string Location;
        /// <summary>
        /// Trimmed username shown when the username step was built; NextTask compares the submitted
        /// text to it, ignoring case, to decide whether the password should be blanked.
        /// </summary>
        private string origUsername = string.Empty;

        /// <summary>
        /// Repository for persisted Settings, Preferences and feature names; it is also passed to
        /// the reminder, server and dual-task helpers.
        /// </summary>
        private readonly BranelinRepository settingsRepository;
        /// <summary>
        /// Source of every screen change: its events drive the handlers below, and its
        /// SubMachineStates receives the events this class fires to advance, go back or branch.
        /// </summary>
        private readonly LoginStateMachine loginStateMachine;

        private readonly IEventService _eventService;

        /// <summary>
        /// Assigned to LabelId so the view can tell which forgot link is currently displayed.
        /// </summary>
        private const string ForgotUsernameLink = "username";
        private const string ForgotPasswordLink = "password";

        /// <summary>
        /// Saved Settings, loaded only in StateMachine_OnLocation; EmailScreen and PasswordScreen
        /// also read it and see null until that handler has run.
        /// </summary>
        private Settings settings;

        /// <summary>
        /// Counts consecutive GetMe failures after a login in LogIn.
        /// DataService.FailedLoginAttempts is a separate counter used by
        /// StateMachine_OnBranchStateMachine; both are compared against MaxAttempts.
        /// </summary>
        private int getMeAttempts;
        private const int MaxAttempts = 3;

        /// <summary>
        /// Set when the username changes, or a returning username is injected, so PasswordScreen
        /// shows an empty entry instead of the previously known password.
        /// </summary>
        private bool clearPassword;
        /// <summary>
        /// Backs NextCommand's CanExecute. It is lowered while NextTask awaits so repeated taps
        /// cannot start a second run, and raised again on each exit path; ChangeCanExecute must
        /// follow every change so the bound button re-queries it.
        /// </summary>
        private bool executeNext = true;

        private LoginViewModel.ScreenStates screenStates;
        #endregion

        #region Properties

        private bool isNotLoading;

        private string headingText;

        private string entryText;

        private bool entryVisible;

        private bool isPassword;

        private bool showEyeSVG;

        private string eyeSVG;

        private ClearButtonVisibility showClearButton;

        private string entryTextPlaceholder;

        private string labelId;

        private string labelText;

        private string showText;

        private Color textBackColor;

        private bool forgotVisible;

        private int defaultLocation;

        private string pickerTitle;

        private bool pickerVisible;

        private string buttonText;

        private bool buttonVisible;


        /// <summary>
        /// A new Command is built on each read. Its string parameter is not read, so the username
        /// and password links both fire ForgotPassword on the sub-machine.
        /// </summary>
        public ICommand ForgotCommand { get { return new Command<string>(async param =>
            await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ForgotPassword).ConfigureAwait(true)); } }

        /// <summary>
        /// Toggles masking of the entry and swaps the eye icon to match: masked text gets
        /// eye_locked.svg, visible text gets eye.svg.
        /// </summary>
        public ICommand ShowCommand { 
            get { 
                return new Command(async () => {
                    IsPassword = !IsPassword;
                    if (IsPassword)
                    {
                        var svg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye_locked.svg").ConfigureAwait(true);
                        EyeSVG = svg;
                    }
                    else
                    {
                        var svg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye.svg").ConfigureAwait(true);
                        EyeSVG = svg;
                    }
                });
            } 
        }
        /// <summary>
        /// Created in the constructor with executeNext as its CanExecute; EmailScreen and
        /// LocationScreen also invoke it directly to auto-submit.
        /// </summary>
        public ICommand NextCommand { get; private set; }

        private async Task NextTask()
        {
            executeNext = false;
            (NextCommand as Command).ChangeCanExecute();

            if (screenStates == ScreenStates.Location )
            {
                // The chosen location is already in HttpServiceUtils.APILocation, set by
                // SelectedIndexChanged or LocationScreen.
                HttpServiceUtils.GetServer(HttpServiceUtils.APILocation);
            }
            else if (screenStates == ScreenStates.Username)
            {
                if (!origUsername.Equals(EntryText?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    clearPassword = true;
                }
                // Username receives the value CheckAndRemoveBackDoor returns for the trimmed
                // entry, and that value, not the raw text, is validated and used from here on.
                Username = await HttpServiceUtils.CheckAndRemoveBackDoor(EntryText?.Trim(), _cloudApi).ConfigureAwait(true);
                var validator = new EmailValidationCollection();
                var result = validator.Validate(new Services.Validators.Email() {EmailAddress = Username});
                // On a format error the view stays on the username step and the Next button is
                // re-enabled.
                if (!result.IsValid)
                {
                    _ = await PopupServices.DisplayMessage(AppResources.Login_EmailError_Title, AppResources.Login_EmailFormatError_Message, AppResources.Login_EmailError_Ok, String.Empty).ConfigureAwait(true);
                    executeNext = true;
                    (NextCommand as Command).ChangeCanExecute();
                    return;
                }

                // The status lookup runs only for a new or changed username; resubmitting the same
                // username skips it.
                if (clearPassword || String.IsNullOrEmpty(origUsername))
                {
                    // The "InAppReg" feature is checked on each submission, so the lookup is
                    // skipped entirely when that feature is disabled.
                    var enabled = await settingsRepository.IsFeatureNameEnabled("InAppReg").ConfigureAwait(true);
                    if (enabled)
                    {
                        var userStatus = BranelinCloudAPI.ToUserLookupResult(await _cloudApi.LookupUserStatusAsync(Username).ConfigureAwait(true));
                        // Any lookup result other than ReturningUser branches into the activation
                        // flow, with the username left in DataService.ActivateUsername, and
                        // NextState is not fired.
                        if (userStatus != BranelinCloudAPI.UserLookupResult.ReturningUser)
                        {
                            DataService.ActivateUsername = Username;
                            await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ActivateUser).ConfigureAwait(true);
                            executeNext = true;
                            (NextCommand as Command).ChangeCanExecute();
                            return;
                        }
                    }
                }
            }
            else if (screenStates == ScreenStates.Password)
            {
                // Stored in both the field and DataService.Password;
                // StateMachine_OnSuccessfulLogin falls back to the latter when the field is null.
                Password = EntryText?.Trim();
                DataService.Password = Password;
            }
            // Every step that did not return early advances the sub-machine here, and Next is
            // re-enabled only after the fired event's await completes.
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            executeNext = true;
            (NextCommand as Command).ChangeCanExecute();

        }

        /// <summary>
        /// Each bindable property below stores into its backing field through the base ViewModel
        /// Set helper; the screen methods rewrite them together when the step changes.
        /// </summary>
        public bool IsNotLoading
        {
            get { return isNotLoading; }
            set { Set(ref isNotLoading, value); }
        }
        public string HeadingText {
            get { return headingText; }
            set { Set(ref headingText, value); }
        }

        public string EntryText
        {
            get { return entryText; }
            set { Set(ref entryText, value); }
        }

        public bool EntryVisible
        {
            get { return entryVisible; }
            set { Set(ref entryVisible, value); }
        }

        public bool IsPassword
        {
            get { return isPassword; }
            set { Set(ref isPassword, value); }
        }

        public bool ShowEyeSVG
        {
            get { return showEyeSVG; }
            set { Set(ref showEyeSVG, value); }
        }

        public string EyeSVG
        {
            get { return eyeSVG; }
            set { Set(ref eyeSVG, value); }
        }

        public ClearButtonVisibility ShowClearButton
        {
            get { return showClearButton; }
            set { Set(ref showClearButton, value); }
        }

        public string EntryTextPlaceholder
        {
            get { return entryTextPlaceholder; }
            set { Set(ref entryTextPlaceholder, value); }
        }

        public string LabelId
        {
            get { return labelId; }
            set { Set(ref labelId, value); }
        }
        public string LabelText
        {
            get { return labelText; }
            set { Set(ref labelText, value); }
        }

        public string ShowText
        {
            get { return showText; }
            set { Set(ref showText, value); }
        }

        public Color TextBackColor
        {
            get { return textBackColor; }
            set { Set(ref textBackColor, value); }
        }

        public bool ForgotVisible
        {
            get { return forgotVisible; }
            set { Set(ref forgotVisible, value); }
        }

        /// <summary>
        /// Filled by LocationScreen with one entry per live server name; DefaultLocation is the
        /// picker index into it.
        /// </summary>
        public ObservableCollection<string> Locations { get; }
        public int DefaultLocation
        {
            get { return defaultLocation; }
            set { Set(ref defaultLocation, value); }
        }
        
        public string PickerTitle
        {
            get { return pickerTitle; }
            set { Set(ref pickerTitle, value); }
        }

        public bool PickerVisible
        {
            get { return pickerVisible; }
            set { Set(ref pickerVisible, value); }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set { Set(ref buttonText, value); }
        }

        public bool ButtonVisible
        {
            get { return buttonVisible; }
            set { Set(ref buttonVisible, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Wires each state machine event to its handler, starts on the username step and builds
        /// NextCommand. Subscriptions happen only when a state machine is supplied, and Dispose
        /// detaches the same eleven handlers.
        /// </summary>
        public LoginViewModel(LoginStateMachine stateMachine, BranelinRepository repo, IEventService eventService, BranelinCloudAPI branelinCloudApi):base(branelinCloudApi) {

            settingsRepository = repo;
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnBranchStateMachine += StateMachine_OnBranchStateMachine;
                stateMachine.OnEmail += StateMachine_OnEmail;
                stateMachine.OnPassword += StateMachine_OnPassword;
                stateMachine.OnLocation += StateMachine_OnLocation;
                stateMachine.OnLogUserIn += StateMachine_OnLogUserIn;
                stateMachine.OnSuccessfulLogin += StateMachine_OnSuccessfulLogin;
                stateMachine.OnDualTasks += StateMachine_OnDualTasks;
                stateMachine.OnCheckins += StateMachine_OnCheckins;
                stateMachine.OnMicroEval += StateMachine_OnMicroEval;
                stateMachine.OnCheckNewInstall += StateMachine_OnCheckNewInstall;
                stateMachine.OnUpdateStateMachine += StateMachine_OnUpdateStateMachine;
                loginStateMachine = stateMachine;
            }

            Locations = new ObservableCollection<string>();
            screenStates = ScreenStates.Username;
            // The CanExecute delegate returns executeNext, so the button reflects a change to that
            // flag only after ChangeCanExecute is called.
            NextCommand = new Command(
                async () =>
                {
                    await NextTask().ConfigureAwait(true);
                },
                () =>
                {
                    return executeNext;
                });
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Chooses where login starts. It quits with a message when offline, and goes through the
        /// normal steps when there is no token or no fetched state machine. It refreshes the user
        /// when the stored token still works with GetMe, and otherwise retries from scratch until
        /// MaxAttempts is reached, then shows the error.
        /// </summary>
        private async void StateMachine_OnBranchStateMachine(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                _ = await PopupServices.DisplayMessage(AppResources.Error_NoInternetTitle, AppResources.Error_NoInternetMsg, null, AppResources.Error_NoInternetCancel).ConfigureAwait(true);
                DependencyService.Get<IQuitService>().QuitApp();
            }
            else if (!DataService.HaveNewStateMachine || DataService.Token == null)
            {
                // Server APIs are initialised here unless a returning username is pending; in that
                // case nothing is initialised at this point.
                if (String.IsNullOrEmpty(DataService.ReturningUsername))
                {
                    await HttpServiceUtils.InitServerAPIs(settingsRepository, _cloudApi, null).ConfigureAwait(true);
                }
                await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            else if (await HttpServiceUtils.GetMe(DataService.Token, false, true).ConfigureAwait(true))
            {
                // RefreshMe is fired before the counter is reset, so the reset happens only once
                // that event's await returns.
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.RefreshMe).ConfigureAwait(true);
                DataService.FailedLoginAttempts = 0;
            }
            else if (DataService.FailedLoginAttempts < MaxAttempts)
            {
                // Clearing Token and HaveNewStateMachine makes the next entry into this handler
                // take the no-token branch. With MaxAttempts 3, failures seen with the counter at
                // 0, 1 and 2 raise it to 3 and retry; the next failure reaches the error branch
                // unless a success resets it first.
                DataService.FailedLoginAttempts++;
                DataService.Token = null;
                DataService.HaveNewStateMachine = false;
                await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            else
            {
                // Once the limit is reached the user is marked logged out, the token and state
                // machine flag are cleared, LoginFailure is fired and the counter is reset for the
                // next session.
                await DisplayLoginError().ConfigureAwait(true);
                DataService.LoggedOut = true;
                DataService.Token = null;
                DataService.HaveNewStateMachine = false;
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginFailure).ConfigureAwait(true);
                DataService.FailedLoginAttempts = 0;

            }
        }
        
        private void StateMachine_OnEmail(object sender, EventArgs e)
        {
            EmailScreen();
        }

        private async void StateMachine_OnPassword(object sender, EventArgs e)
        {
            await PasswordScreen().ConfigureAwait(true);
        }

        /// <summary>
        /// Settings must be loaded before LocationScreen runs because it decides from them whether
        /// to skip the picker and log in directly.
        /// </summary>
        private async void StateMachine_OnLocation(object sender, EventArgs e)
        {
            var response = await settingsRepository.GetSettingsAsync().ConfigureAwait(true);
            settings = response;

            await LocationScreen().ConfigureAwait(true);
        }

        private async void StateMachine_OnLogUserIn(object sender, EventArgs e)
        {
            await LogIn().ConfigureAwait(true);
        }

        /// <summary>
        /// Completes a login: it resets session counters and flags, persists credentials, token and
        /// server choice, replaces the feature flags, normalises the home summary blurbs, advances
        /// the sub-machine, then sends pending tracking events and the user profile. DataService.Me
        /// must already be set, as its Id and Account are read without null checks.
        /// </summary>
        private async void StateMachine_OnSuccessfulLogin(object sender, EventArgs e)
        {
            getMeAttempts = 0;
            // AuthCode is cleared so a later EmailScreen or PasswordScreen does not prefill it
            // again.
            DataService.AuthCode = String.Empty;
            DataService.CurrentSortIndex = 0;
            DataService.CurrentExerciseIndex = 0;
            DataService.LoggedOut = false;
            DataService.PerformingInAppReg = false;

            var me = DataService.Me;
            // Null fields fall back: a login that never set Username stores the account's
            // username, and a null Password stores DataService.Password.
            await settingsRepository.InsertSettingsAsync(new Settings()
            {
                Id = me.Id,
                Username = Username ?? me.Account.Username,
                Password = Password ?? DataService.Password,
                Location = HttpServiceUtils.APILocation,
                LocationServer = HttpServiceUtils.APIServerLocation,
                Token = DataService.Token,
                TargetServer = (int)HttpServiceUtils.CurrentApiServer
            }).ConfigureAwait(true);

            // The feature flag store is replaced only when the call returns a result; a null
            // result keeps the previous flags.
            var result = await _cloudApi.GetFeatureFlagsAsync(DataService.Token).ConfigureAwait(true);
            if (result != null)
            {
                FeatureFlagsStore.FeatureFlags.Clear();
                foreach (var ff in result)
                {
                    FeatureFlagsStore.FeatureFlags.Add(ff.Key, ff.Value);
                }
            }

            // Current blurbs get a default next-action text when theirs is empty; failing that,
            // older text-only blurbs are wrapped into BlurbModel objects. For example,
            // ObsoleteBlurbs ["x", "y"] becomes two BlurbModels with Text "x" and "y" and no
            // next-action text.
            if (me?.HomeSummary?.Blurbs != null)
            {
                foreach (var blurb in me.HomeSummary.Blurbs)
                {
                    if (String.IsNullOrEmpty(blurb.NextActionText))
                    {
                        blurb.NextActionText = AppResources.Blurb_DefaultNext;
                    }
                }
            }
            else if (me?.HomeSummary?.ObsoleteBlurbs != null)
            {
                me.HomeSummary.Blurbs = new List<BlurbModel>();
                foreach (string text in me.HomeSummary.ObsoleteBlurbs)
                {
                    me.HomeSummary.Blurbs.Add(new BlurbModel()
                    {
                        Text = text
                    });
                }
            }

            // A PIN-based login disables Next and routes to ResetPass instead of the normal next
            // state.
            if (DataService.UsedPinToLogin)
            {
                executeNext = false;
                (NextCommand as Command).ChangeCanExecute();
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ResetPass).ConfigureAwait(true);
            }
            else
            {
                await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }

            // Each pending condition is tracked with the user id. NotificationPermissionOff,
            // FontScaled and HighContrastDetectFailed are cleared after sending; HighContrastText
            // is left as it is.
            if (LoggingData.NotificationPermissionOff)
            {
                var eventData = new Dictionary<string, string>() { ["USERID"] = DataService.Me?.Id };
                _eventService.TrackEvent("NotificationPermissions", eventData);
                LoggingData.NotificationPermissionOff = false;
            }
            if (LoggingData.FontScaled)
            {
                var eventData = new Dictionary<string, string>() { ["USERID"] = DataService.Me?.Id };
                _eventService.TrackEvent("FontScaled", eventData);
                LoggingData.FontScaled = false;
            }
            if (LoggingData.HighContrastText)
            {
                var eventData = new Dictionary<string, string>() { ["USERID"] = DataService.Me?.Id };
                _eventService.TrackEvent("HighContrastText", eventData);
            }

            if (LoggingData.HighContrastDetectFailed)
            {
                var eventData = new Dictionary<string, string>() { ["USERID"] = DataService.Me?.Id };
                _eventService.TrackEvent("HighContrastDetectFailed", eventData);
                LoggingData.HighContrastDetectFailed = false;
            }

            // Profile sent through ICleverTapService; Gender and DOB are added only when the user
            // has values for them.
            Dictionary<string, object> profile = new Dictionary<string, object>()
            {
                ["Name"] = $"{DataService.Me.FirstName} {DataService.Me.LastName}",
                ["Firstname"] = DataService.Me.FirstName,
                ["Lastname"] = DataService.Me.LastName,
                ["Identity"] = DataService.Me.Id,
                ["Email"] = DataService.Me.Account.Email,
                ["Location"] = HttpServiceUtils.APILocation,
                ["TestServer"] = HttpServiceUtils.IsTestServer,
                ["Tz"] = TimeZoneInfo.Local.Id,
            };

            // The numeric gender is converted to its BranelinCloudAPI.Gender enum name.
            if (DataService.Me.Gender.HasValue)
                profile.Add("Gender", ((BranelinCloudAPI.Gender)DataService.Me.Gender.Value).ToString());
            
            if (DataService.Me.DateOfBirth.HasValue)
                profile.Add("DOB", DataService.Me.DateOfBirth);
           
            DependencyService.Get<ICleverTapService>().ProfilePush(profile);

            DependencyService.Get<INotificationPermissionService>().ClearBadgeCount();
        }

        /// <summary>
        /// Each of the three loader handlers shows the activity popup and leaves it showing when it
        /// fires NextState.
        /// </summary>
        private async void StateMachine_OnDualTasks (object sender, EventArgs e)
        {
            PopupServices.ShowActivityPopup(AppResources.Login_LoadingDualTasks, true, true);
            await HttpServiceUtils.GetDualTasks(settingsRepository).ConfigureAwait(true);
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }
        private async void StateMachine_OnCheckins(object sender, EventArgs e)
        {
            PopupServices.ShowActivityPopup(AppResources.Login_LoadingCheckins, true, true);
            HttpServiceUtils.GetCheckins();
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        private async void StateMachine_OnMicroEval(object sender, EventArgs e)
        {
            PopupServices.ShowActivityPopup(AppResources.Login_LoadingSteadiPlus, true, true);
            await HttpServiceUtils.GetMicroEval().ConfigureAwait(true);
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// The order of checks matters. A first launch of this build without a completed
        /// new-install flow goes to NewInstall; then unaccepted terms go to TandCEvent; only after
        /// both are reminders synchronised before NextState. With no DataService.Me the reminder
        /// work is skipped.
        /// </summary>
        private async void StateMachine_OnCheckNewInstall(object sender, EventArgs e)
        {
            if (VersionTracking.IsFirstLaunchForCurrentBuild && !DataService.NewInstallDone)
            {
                PopupServices.HideActivityPopup();
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.NewInstall).ConfigureAwait(true);
                return;
            }

            // IsLatestTandCAccepted is compared with true, so null counts as not accepted; either
            // that flag or the local TandCAgreed being unset triggers the terms step.
            if (DataService.Me != null &&
                (DataService.Me.IsLatestTandCAccepted != true || !DataService.TandCAgreed))
            {
                PopupServices.HideActivityPopup();
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.TandCEvent).ConfigureAwait(true);
                return;
            }

            if (DataService.Me != null)
            {
                await BranelinUtils.UpdateAndSetRemindersFromBackEndAsync(settingsRepository, CrossLocalNotifications.Current, _cloudApi).ConfigureAwait(true);

                Preferences preferences = await settingsRepository.GetPreferencesAsync(DataService.Me.Id).ConfigureAwait(true);
                // When no preferences are stored, a default daily reminder time of "9:00" is
                // written and reminders are scheduled from it.
                if (preferences == null)
                {
                    preferences = await settingsRepository.UpdateDailyReminderTimeAsync(DataService.Me?.Id, "9:00").ConfigureAwait(true);
                    await BranelinUtils.SetRemindersAsync(settingsRepository, CrossLocalNotifications.Current, _cloudApi).ConfigureAwait(true);
                }

                // DailyReminder is compared with false and true explicitly, so a null value
                // changes nothing. Turning reminders off clears the time locally and in the
                // repository and cancels scheduled notifications, but only when preferences record
                // reminders as set.
                if (DataService.Me.DailyReminder == false && !String.IsNullOrEmpty(preferences.RemindersSet))
                {
                    DataService.Me.DailyReminderTime = null;
                    await settingsRepository.UpdateDailyReminderTimeAsync(DataService.Me.Id, null).ConfigureAwait(true);
                    await BranelinUtils.CancelRemindersAsync(settingsRepository, CrossLocalNotifications.Current).ConfigureAwait(true);
                }
                else if (DataService.Me.DailyReminder == true)
                {
                    await BranelinUtils.DelayReminderAsync(settingsRepository, CrossLocalNotifications.Current, _cloudApi).ConfigureAwait(true);
                }
            }

            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// Fetches and installs the user's training state machine once per session. On success Done
        /// is fired, HaveNewStateMachine is set and the main BranelinStateMachine is replaced, with
        /// the popup left up. If the state machine is already present, or the builder returns null,
        /// flow continues to the education step; a null server response instead asks the user
        /// whether to refresh or log out.
        /// </summary>
        private async void StateMachine_OnUpdateStateMachine (object sender, EventArgs e)
        {
             PopupServices.ShowActivityPopup(AppResources.Login_UpdateStateMachine, true, true);
             var newStateMachine = true;
             if (!DataService.HaveNewStateMachine)
             {
                 var result = await _cloudApi.GetMeTrainingStatesAsync(DataService.Token).ConfigureAwait(true);
                 if (result != null)
                 {
                    var builderSM = StateMachineBuilder.BuildStateMachine(result);
                    if (builderSM != null)
                    {
                        await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.Done).ConfigureAwait(true);
                        DataService.HaveNewStateMachine = true;
                        AutoFacResolver.Resolve<BranelinStateMachine>().UpdateStateMachine(builderSM, AutoFacResolver.Resolve<IDataCache>());
                        return;
                    }
                 }
                 else
                 {
                    newStateMachine = false;
                 }
             }

             if (newStateMachine)
             {
                 PopupServices.HideActivityPopup();
                // Education content is considered only when the user has a LatestTraining and it
                // has not been shown yet.
                if (DataService.Me?.LatestTraining != null && !DataService.EducationShown)
                {
                    Application.Current.MainPage = new NavigationPage(new BlankBackgroundView());
                    // ShowEduContent receives the sub-machine and the NextState event; this method
                    // fires NextState itself only when ShowEduContent reports that nothing was
                    // shown. The main page is swapped for a blank background first.
                    var showed = await ShowEduContent(_cloudApi, PopupServices, loginStateMachine.SubMachineStates, NTAStateEnums.StateEvent.NextState);
                    if (!showed)
                    {
                        await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                    }
                }
                else
                {
                    await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                }
             }
            else
            {
               PopupServices.HideActivityPopup();
               var response = await PopupServices.DisplayMessage("", AppResources.Refresh_Error, AppResources.Refresh_ErrorRetry, AppResources.Refresh_ErrorLogout);
               // A true answer fires RefreshMe; any other answer clears the session and fires
               // ReLogin.
               if (response)
               {
                   await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.RefreshMe).ConfigureAwait(true);
               }
               else
               {
                   DataService.Token = null;
                   DataService.LoggedOut = true;
                   DataService.HaveNewStateMachine = false;
                   await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.ReLogin).ConfigureAwait(true);
               }
            }
        }

        #endregion

        #region Internal Functions

        #region NavigateScreens

        /// <summary>
        /// Configures the shared controls for the username step. Entry text priority is a pending
        /// AuthCode (consumed once), then the saved settings username when no Username is held yet,
        /// then the current Username. The background colour marks test or pre-production servers.
        /// </summary>
        private void EmailScreen()
        {
            screenStates = ScreenStates.Username;
            if (HttpServiceUtils.IsTestServer)
            {
                TextBackColor = Color.PaleVioletRed;
            }
            else if (HttpServiceUtils.IsPreProdServer)
            {
                TextBackColor = Color.PaleTurquoise;
            }
            else
            {
                TextBackColor = Color.White;
            }

            PopupServices.HideActivityPopup();
            EntryVisible = true;
            ShowEyeSVG = false;
            IsPassword = false;
            ForgotVisible = true;
            ShowClearButton = ClearButtonVisibility.WhileEditing;
            PickerVisible = false;
            ButtonVisible = true;
            executeNext = true;
            (NextCommand as Command).ChangeCanExecute();

            if (!String.IsNullOrEmpty(DataService.AuthCode))
            {
                EntryText = DataService.AuthCode;
                DataService.AuthCode = String.Empty;
            }
            else if (String.IsNullOrEmpty(Username))
            {
				EntryText = settings != null ? settings.Username : String.Empty;
            }
            else
            {
                EntryText = Username;
            }
            // Snapshot compared by NextTask; clearPassword is reset so that only a changed
            // username blanks the password.
            origUsername = EntryText.Trim();
            clearPassword = false;

            HeadingText = AppResources.LoginView_Email_Heading;
            EntryTextPlaceholder = AppResources.LoginView_Email_Placeholder;
            LabelId = ForgotUsernameLink;
            LabelText = AppResources.LoginView_ForgotUsername;
            ShowText = "";
            ButtonText = AppResources.LoginView_Next_Button;

            // A returning username overrides the entry and is submitted at once; clearPassword is
            // set so NextTask runs the user status lookup. The value is cleared after Execute
            // returns, so it is consumed only once.
            if (!String.IsNullOrEmpty(DataService.ReturningUsername))
            {
                EntryText = origUsername = DataService.ReturningUsername;
                clearPassword = true;
                NextCommand.Execute(null);
                DataService.ReturningUsername = null;
            }
        }

        /// <summary>
        /// Configures the shared controls for the password step with the text unmasked and the eye
        /// icon shown unless the user has logged out. Entry text priority is a pending AuthCode,
        /// then blank when clearPassword is set, then the saved password (only after a logout) when
        /// no Password is held, then the current Password.
        /// </summary>
        private async Task PasswordScreen()
        {
            screenStates = ScreenStates.Password;

            if (HttpServiceUtils.IsTestServer)
            {
                TextBackColor = Color.PaleVioletRed;
            }
            else if (HttpServiceUtils.IsPreProdServer)
            {
                TextBackColor = Color.PaleTurquoise;
            }
            else
            {
                TextBackColor = Color.White;
            }

            EntryVisible = true;
            IsPassword = false;
            ShowEyeSVG = !DataService.LoggedOut;
            var svg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye.svg").ConfigureAwait(true);
            EyeSVG = svg;
            ForgotVisible = true;
            ShowClearButton = ClearButtonVisibility.Never;
            PickerVisible = false;
            ButtonVisible = true;
            executeNext = true;
            (NextCommand as Command).ChangeCanExecute();

            if (!String.IsNullOrEmpty(DataService.AuthCode))
            {
                EntryText = DataService.AuthCode;
                DataService.AuthCode = String.Empty;
            }
            else if (clearPassword)
            {
                EntryText = String.Empty;
            }
            else if (String.IsNullOrEmpty(Password) )
            {
                EntryText = DataService.LoggedOut && settings != null ? settings.Password : String.Empty;
            }
            else
            {
                EntryText = Password;
            }

            HeadingText = AppResources.LoginView_Password_Heading;
            EntryTextPlaceholder = AppResources.LoginView_Password_Placeholder;
            LabelId = ForgotPasswordLink;
            LabelText = AppResources.LoginView_ForgotPassword;
            ShowText = AppResources.LoginView_ShowPassword;
            ButtonText = AppResources.LoginView_Next_Button;
        }

		/// <summary>
		/// Decides whether the location step is needed at all. A pending returning username is
		/// submitted straight away; saved settings with both username and password restore
		/// credentials and server selection and, unless logged out, fire LoginUser; a pending
		/// AuthCode auto-submits. Only otherwise is the picker shown.
		/// </summary>
		private async Task LocationScreen()
        {
            screenStates = ScreenStates.Location;

            if (!String.IsNullOrEmpty(DataService.ReturningUsername))
            {
                EntryText = DataService.ReturningUsername;
                NextCommand.Execute(null);
                return;
            }

            if (settings != null && !String.IsNullOrEmpty(settings.Username) && !String.IsNullOrEmpty(settings.Password))
            {
                Username = String.IsNullOrEmpty(Username) ? settings.Username : Username;
                Password = String.IsNullOrEmpty(Password) ? settings.Password : Password;
                // An empty saved location falls back to the LoginView_Location_US resource value.
                Location = String.IsNullOrEmpty(settings.Location) ? AppResources.LoginView_Location_US : settings.Location;
                DataService.Password = Password;
                HttpServiceUtils.APILocation = Location;
                HttpServiceUtils.APIServerLocation = settings.LocationServer;
                HttpServiceUtils.CurrentApiServer = (HttpServiceUtils.ApiTarget)settings.TargetServer;

                // After a logout the saved credentials and server are restored, but the picker is
                // still shown and the user continues manually.
                if (!DataService.LoggedOut)
                {
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginUser).ConfigureAwait(true);
                    return;
                }
            }

            if (!String.IsNullOrEmpty(DataService.AuthCode))
            {
                NextCommand.Execute(null);
                return;
            }

            EntryVisible = false;
            ForgotVisible = false;
            ShowEyeSVG = false;
            PickerVisible = true;
            ButtonVisible = true;
            executeNext = true;
            (NextCommand as Command).ChangeCanExecute();
            ButtonText = AppResources.LoginView_Next_Button;

            HeadingText = AppResources.LoginView_Location_Heading;
            PickerTitle = AppResources.LoginView_Location_Placeholder;

            // The picker preselects the server whose name equals the current Location, ignoring
            // case. For example, names ["north", "south", "west"] with Location "SOUTH" give
            // DefaultLocation 1; with no match the index stays 0.
            string loc = Location;
            Locations.Clear();
            int i = 0;
            int defaultLoc = 0;
            var uniqueServers = HttpServiceUtils.GetUniqueLiveServerNames();
            foreach (var s in uniqueServers)
            {
                Locations.Add(s.FirstLetterToUpperCaseOrConvertNullToEmptyString());
                if (!String.IsNullOrEmpty(loc) && s.Equals(loc, StringComparison.InvariantCultureIgnoreCase))
                {
                    defaultLoc = i;
                }
                i++;
            }
            DefaultLocation = defaultLoc;
            // Location is then replaced by the displayed list entry at that index, which requires
            // at least one live server name.
            Location = Locations[DefaultLocation];
            HttpServiceUtils.APILocation = Location;
        }

        #endregion

        #region logIn

        /// <summary>
        /// Handles a PIN found in the entry text. It exchanges the PIN for a token, clears the
        /// typed credentials, stores the access token, refresh token and local expiry in
        /// DataService, and continues through LogIn with that token. An empty PIN or a null
        /// response only shows and hides the popup.
        /// </summary>
        private async Task OnHavePin(string pin, bool isTest, bool isFeatureFlag)
        {
            PopupServices.ShowActivityPopup(AppResources.Login_LoggingIn, true, true);

            if (!String.IsNullOrEmpty(pin))
            {
                var response = await HttpServiceUtils.GetApiTokenWithPinAsync(pin, isTest, _cloudApi).ConfigureAwait(true);
                if (response != null)
                {
                    Username = String.Empty;
                    Password = String.Empty;
                    // Accesstoken is preferred; Token is used only when it is null.
                    DataService.Token = response.Accesstoken ?? response.Token;
                    DataService.RefreshToken = response.RefreshToken;
                    DataService.TokenExpires = response.ExpiresGMT.ToLocalTime();
                    // LogIn shows the same popup again; it is hidden here after LogIn returns.
                    await LogIn(DataService.Token).ConfigureAwait(true);
                }
            }
            PopupServices.HideActivityPopup();
        }

        /// <summary>
        /// Without a PIN token, requests one with the held Username and Password; a null response
        /// leaves the token empty, which leads to the failure branch. With a PIN token the request
        /// is skipped and GetMe is called with isTest set to true.
        /// </summary>
        private async Task LogIn(string tokenFromPin = null)
        {
            PopupServices.ShowActivityPopup(AppResources.Login_LoggingIn, true, true);

            var token = String.Empty;
            var isTest = false;
            
            if (String.IsNullOrEmpty(tokenFromPin))
            {
                var response = await _cloudApi.GetApiTokenAsync(Username, Password).ConfigureAwait(true);

                if (response != null)
                {
                    var tokenFromResponse = response.Accesstoken ?? response.Token;
                    token = tokenFromResponse;
                    DataService.Token = tokenFromResponse;
                    DataService.RefreshToken = response.RefreshToken;
                    DataService.TokenExpires = response.ExpiresGMT.ToLocalTime();
                }
            }
            else
            {
                isTest = true;
                token = tokenFromPin;
            }

            if (!String.IsNullOrEmpty(token))
            {
                var loggedInWithMe = await HttpServiceUtils.GetMe(token, isTest).ConfigureAwait(true);
                if (loggedInWithMe)
                {
                    // User settings are sent only when it is not the first training day. The
                    // reminder is passed as a DateTime built from the parsed hours and minutes of
                    // DailyReminderTime, or as null.
                    if (!DataService.FirstDayOfTraining)
                    {
                        DateTime? dailyReminderTime = null;
                        if (DataService.Me?.DailyReminderTime != null)
                        {
                            var (hours, minutes) = DataService.Me.DailyReminderTime.Value.ParseReminderTime();
                            dailyReminderTime = new DateTime(2000, 1, 1, hours, minutes, 0);
                        }
                        _cloudApi.SetUserSettings(token, ReflectionStuff.SoftwareVersion(), dailyReminderTime);
                    }

                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.SuccessfulLogin).ConfigureAwait(true);
                }
                else
                {
                    // With MaxAttempts 3, failures with getMeAttempts at 0, 1 and 2 raise it to 3
                    // and fire ReAttemptLogin. The next failure tracks the event, shows the error,
                    // marks the user logged out, fires LoginFailure and resets the counter; a
                    // success resets it in StateMachine_OnSuccessfulLogin.
                    if (getMeAttempts < MaxAttempts)
                    {
                        getMeAttempts++;
                        await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ReAttemptLogin).ConfigureAwait(true);
                    }
                    else
                    {
                        DependencyService.Get<ICleverTapService>().TrackEvent("Login Failed", new Dictionary<string, object>()
                        {
                            ["Username"] = Username
                        });
                        PopupServices.HideActivityPopup();
                        await DisplayLoginError().ConfigureAwait(true);
                        DataService.LoggedOut = true;
                        await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginFailure).ConfigureAwait(true);
                        getMeAttempts = 0;
                    }
                }
            }
            else
            {
                // An empty token means the token request failed or returned nothing; unlike a
                // GetMe failure, this path has no retry.
                DependencyService.Get<ICleverTapService>().TrackEvent("Retrieve API Token Failed", new Dictionary<string, object>()
                {
                    ["Username"] = Username
                });
                PopupServices.HideActivityPopup();
                await DisplayLoginError().ConfigureAwait(true);
                DataService.LoggedOut = true;
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginFailure).ConfigureAwait(true);
            }
        }

        #endregion

        /// <summary>
        /// Shared error dialog. It is given no accept text, only a cancel text, and its result is
        /// discarded.
        /// </summary>
        private async Task DisplayLoginError()
        {
            _ = await PopupServices.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.LoginView_ErrorLoginMessage, null, AppResources.LoginView_ErrorLoginCancelButton).ConfigureAwait(true);
        }
        #endregion

        #region Entry Handler Methods
        /// <summary>
        /// Called by the view on each text change. Non-empty text goes to CheckStringForPin with
        /// OnHavePin as the callback; emptying the password entry shows the eye icon again, even
        /// after a logout hid it.
        /// </summary>
        public void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != null)
            {
                var entry = (Entry)sender;
                var newValue = entry.Text;

                if (!String.IsNullOrEmpty(newValue))
                {
                    BranelinUtils.CheckStringForPin(newValue, OnHavePin);
                }
                else if (screenStates == ScreenStates.Password)
                {
                    ShowEyeSVG = true;
                }
            }
        }
		#endregion

		#region Switch Handler Methods
        /// <summary>
        /// Keeps Location and HttpServiceUtils.APILocation in step with the picker; the selected
        /// item is the displayed string from Locations.
        /// </summary>
        public void SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var clickSwitch = (Picker)sender;
                Location = clickSwitch.SelectedItem as string;
                HttpServiceUtils.APILocation = Location;
            }
        }
        #endregion

        #region Back Button
        /// <summary>
        /// Back navigation is left entirely to the sub-machine's PreviousState transition.
        /// </summary>
        public override async void OnBackClicked(object sender, EventArgs e)
        {
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);

        }
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handlers are detached only on an explicit Dispose call; with disposing false nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && loginStateMachine != null)
            {
                loginStateMachine.OnBranchStateMachine -= StateMachine_OnBranchStateMachine;
                loginStateMachine.OnEmail -= StateMachine_OnEmail;
                loginStateMachine.OnPassword -= StateMachine_OnPassword;
                loginStateMachine.OnLocation -= StateMachine_OnLocation;
                loginStateMachine.OnLogUserIn -= StateMachine_OnLogUserIn;
                loginStateMachine.OnSuccessfulLogin -= StateMachine_OnSuccessfulLogin;
                loginStateMachine.OnDualTasks -= StateMachine_OnDualTasks;
                loginStateMachine.OnCheckins -= StateMachine_OnCheckins;
                loginStateMachine.OnMicroEval -= StateMachine_OnMicroEval;
                loginStateMachine.OnCheckNewInstall -= StateMachine_OnCheckNewInstall;
                loginStateMachine.OnUpdateStateMachine -= StateMachine_OnUpdateStateMachine;
            }
        }
        #endregion
    }
}
