/*
 * Drives the app's sign-in screens as a view model tied to a login state machine. The constructor
 * subscribes to eight state machine events. Each handler either reshapes the shared entry form for
 * the email or password step, or runs one login phase and then fires the next event. Email,
 * location and password input go through NextCommand into CheckUserCredentialsAsync, which either
 * checks eligibility or stores the password before advancing. LogIn gets a token from stored
 * credentials or a pin and retries failures with a counter; after success the handlers save
 * settings, sync reminders and load a server-built training state machine. State is shared through
 * the injected data cache and HttpServiceUtils statics, so the order of steps is set by the state
 * machine's event order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Appccelerate.StateMachine.AsyncMachine;
using FluentValidation.Results;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RenneDex.Extensions;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.Services.Validators;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Registration;
using RenneDex.Views;
using RenneDex.Strings;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// The email and password steps use one form whose visibility flags, labels, icon and colors
    /// are reset by EmailScreen and PasswordScreen.
    /// </summary>
    public class WelcomeToBranelinViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// _username and _password hold the credentials that LogIn uses. CheckUserCredentialsAsync
        /// fills them from the form and CanAutoLogInAsync fills them from saved settings. Both are
        /// emptied after a pin login.
        /// </summary>
        string _username;
        string _password;
        readonly BranelinRepository settingsRepository;
        /// <summary>
        /// Set when the submitted email differs from the one last shown. It forces the eligibility
        /// lookup, blocks auto login and makes PasswordScreen start with an empty password.
        /// EmailScreen clears it.
        /// </summary>
        bool clearPassword;
        readonly LoginStateMachine loginStateMachine;
        readonly IDataCache _dataCache;
        readonly IDebugService _debugService;
        readonly BranelinCloudAPI _cloudApi;
        readonly IPopupService _popupService;
        readonly IEventService _eventService;

        /// <summary>
        /// The setter raises ChangeCanExecute on NextCommand, so the button re-queries
        /// CanExecuteNextCommand.
        /// </summary>
        bool _executeNext;
        bool ExecuteNext
        {
            get { return _executeNext; }

            set
            {
                Set(ref _executeNext, value);
                (NextCommand as AsyncCommand<string>)?.ChangeCanExecute();

            }
        }

        /// <summary>
        /// Becomes true the first time a non-Normal eligibility result sends the user to email
        /// confirmation. On a later non-Normal result the user is routed to account activation
        /// instead, and a Normal result then clears RegisteringUsername.
        /// </summary>
        bool _userHasConfirmedAlready;
        /// <summary>
        /// Counts login retries across LogIn calls. It is reset on successful login and after a
        /// final failure; LogIn shows how it is compared with MaxGetMeAttempts.
        /// </summary>
        int getMeAttempts;
        /// <summary>
        /// Saved settings row, loaded when the email step starts. CanAutoLogInAsync and LogIn read
        /// it for stored credentials, and EmailScreen uses its Username to prefill the form.
        /// </summary>
        Settings settings;
        private const int MaxGetMeAttempts = 3;

        /// <summary>
        /// Set as LabelId on the email and password screens respectively, alongside the matching
        /// forgot label text.
        /// </summary>
        private const string ForgotUsernameLink = "username";
        private const string ForgotPasswordLink = "password";

        enum ScreenStatesEnum { Username, Password }

        /// <summary>
        /// Chooses which branch CheckUserCredentialsAsync and CanAutoLogInAsync take. It is set at
        /// the start of EmailScreen and PasswordScreen.
        /// </summary>
        ScreenStatesEnum _screenState;
        ScreenStatesEnum ScreenState
        {
            get { return _screenState; }
            set { _screenState = value; }
        }


        bool isNotLoading;
        public bool IsNotLoading
        {
            get { return isNotLoading; }
            set { Set(ref isNotLoading, value); }
        }

        string emailText;
        public string EmailText
        {
            get { return emailText; }
            set
            {
                Set(ref emailText, value);
                ((AsyncCommand<string>)NextCommand).ChangeCanExecute();
            }
        }

        string passwordText;
        public string PasswordText
        {
            get { return passwordText; }
            set
            {
                Set(ref passwordText, value);
                ((AsyncCommand<string>)NextCommand).ChangeCanExecute();
            }
        }



        bool isPassword;
        public bool IsPassword
        {
            get { return isPassword; }
            set { Set(ref isPassword, value);}
        }

        bool showEyeSVG;
        public bool ShowEyeSVG
        {
            get { return showEyeSVG; }
            set { Set(ref showEyeSVG, value); }
        }

        string eyeSVG;
        public string EyeSVG
        {
            get { return eyeSVG; }
            set { Set(ref eyeSVG, value); }
        }

        ClearButtonVisibility showClearButton;
        public ClearButtonVisibility ShowClearButton
        {
            get { return showClearButton; }
            set { Set(ref showClearButton, value); }
        }

      


        string labelId;
        public string LabelId
        {
            get { return labelId; }
            set { Set(ref labelId, value); }
        }

        string labelText;
        public string LabelText
        {
            get { return labelText; }
            set { Set(ref labelText, value); }
        }

		string showText;
		public string ShowText
		{
			get { return showText; }
			set { Set(ref showText, value); }
		}

        Color textBackColor;
        public Color TextBackColor
        {
            get { return textBackColor; }
            set { Set(ref textBackColor, value);}
        }

        bool forgotVisible;
        public bool ForgotVisible
        {
            get { return forgotVisible; }
            set { Set(ref forgotVisible, value);}
        }


        /// <summary>
        /// Keys are normalized server names. A name missing from this table is shown as is by
        /// GetMappedLocationDisplayName.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> apiLocationDisplayNameMapping =
                new Dictionary<string, string>
                {
                    { "United States", AppResources.LoginView_Location_US },
                    { "New Zealand", AppResources.LoginView_Location_NZ },
                    { "Other", AppResources.LoginView_Location_Other },
                };

        /// <summary>
        /// Country codes here are compared with the device locale to preselect a location. Other
        /// shares US with United States, and GetMappedCountryCode also maps unknown names to US.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> apiLocationCountryCodeMapping =
                new Dictionary<string, string>
                {
                    { "United States", "US" },
                    { "New Zealand", "NZ" },
                    { "Other", "US" },
                };

        ApiLocationData _selectedLocation;
        public ObservableCollection<ApiLocationData> Locations { get; }
        int _selectedLocationIndex;
        /// <summary>
        /// An index inside the list also stores that location and points
        /// HttpServiceUtils.APILocation at its server name. An index of -1 leaves the previous
        /// location in place and makes CanExecuteNextCommand return false.
        /// </summary>
        public int SelectedLocationIndex
        {
            get { return _selectedLocationIndex; }
            set
            {
                Set(ref _selectedLocationIndex, value);
                if(value > -1 && value < Locations.Count)
                {
                    _selectedLocation = Locations[_selectedLocationIndex];
                    HttpServiceUtils.APILocation = _selectedLocation.ServerName;
                }
                ((AsyncCommand<string>)NextCommand).ChangeCanExecute();
            }
        }

        bool _locationPickerVisible;
        public bool LocationPickerVisible
        {
            get { return _locationPickerVisible; }
            set { Set(ref _locationPickerVisible, value); }
        }

        bool _emailInputVisible;
        public bool EmailInputVisible
        {
            get { return _emailInputVisible; }
            set { Set(ref _emailInputVisible, value); }
        }

        bool _passwordInputVisible;
        public bool PasswordInputVisible
        {
            get { return _passwordInputVisible; }
            set { Set(ref _passwordInputVisible, value); }
        }

        bool _isEmailInvalid;
        public bool IsEmailInvalid
        {
            get { return _isEmailInvalid; }
            set { Set(ref _isEmailInvalid, value); }
        }

        bool buttonVisible;
        public bool ButtonVisible
        {
            get { return buttonVisible; }
            set { Set(ref buttonVisible, value); }
        }
        /// <summary>
        /// Trimmed email that was last shown or submitted; comparing against it detects a changed
        /// username.
        /// </summary>
        string origUsername = string.Empty;
		public SVGControl Logo { get; set; }

        /// <summary>
        /// Each read of this property builds a new command. Executing it fires ForgotPassword on
        /// the sub-machine, whatever parameter is passed.
        /// </summary>
        public ICommand ForgotCommand { get => new AsyncCommand<string>(
            async _ =>
            {
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ForgotPassword);
            });
        }

        /// <summary>
        /// Toggles masking first, then swaps the eye icon to match the new IsPassword value.
        /// </summary>
        public ICommand ShowCommand { get => new AsyncCommand(
			async () =>
			{
				IsPassword = !IsPassword;
				await UpdateEyeSvg();
			});
		}

		/// <summary>
		/// Created in the constructor with CanExecuteNextCommand as its predicate. The EmailText,
		/// PasswordText, SelectedLocationIndex and ExecuteNext setters call ChangeCanExecute on it
		/// through a cast to AsyncCommand&lt;string&gt;.
		/// </summary>
		public IAsyncCommand<string> NextCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// ExecuteNext is lowered while the check runs, then set from the predicate. The button
        /// state therefore matches whichever screen the check left behind.
        /// </summary>
        async Task ExecuteNextCommandAsync(string email)
        {
            ExecuteNext = false;
            await CheckUserCredentialsAsync(email);
            ExecuteNext = CanExecuteNextCommand();
        }

        bool CanExecuteNextCommand()
        {
            return PasswordInputVisible ? !String.IsNullOrWhiteSpace(PasswordText) : !String.IsNullOrWhiteSpace(EmailText) && SelectedLocationIndex > -1;
        }

        /// <summary>
        /// With a null state machine no handlers are attached and loginStateMachine stays unset.
        /// Locations and NextCommand are created after the handlers are wired.
        /// </summary>
        public WelcomeToBranelinViewModel(
            LoginStateMachine stateMachine,
            BranelinRepository repo,
            IDataCache dataCache,
            IDebugService debugService,
            BranelinCloudAPI branelinCloudApi,
            IPopupService popupService,
            IEventService eventService)
        {
            this.settingsRepository = repo;
            this._dataCache = dataCache;
            this._debugService = debugService;
            this._cloudApi = branelinCloudApi;
            this._popupService = popupService;
            this._eventService = eventService;
            if (stateMachine != null)
            {
                stateMachine.OnBranchStateMachine += StateMachine_OnBranchStateMachine;
                stateMachine.OnEmail += StateMachine_OnEmail;
                stateMachine.OnPassword += StateMachine_OnPassword;
                stateMachine.OnLogUserIn += StateMachine_OnLogUserIn;
                stateMachine.OnSuccessfulLogin += StateMachine_OnSuccessfulLogin;
                stateMachine.OnDualTasks += StateMachine_OnDualTasks;
                stateMachine.OnCheckNewInstall += StateMachine_OnCheckNewInstall;
                stateMachine.OnUpdateStateMachine += StateMachine_OnUpdateStateMachine;
                loginStateMachine = stateMachine;
            }
            Locations = new ObservableCollection<ApiLocationData>();
            NextCommand = new AsyncCommand<string>(ExecuteNextCommandAsync, CanExecuteNextCommand);
        }

        /// <summary>
        /// Moves straight on unless a server-built state machine is loaded and a token exists. In
        /// that case it fetches Me only when none is cached, refreshes its home summary and fires
        /// RefreshMe. Any failure shows the API error and quits the app.
        /// </summary>
        async void StateMachine_OnBranchStateMachine(object sender, EventArgs e)
        {
            if(!_dataCache.HaveNewStateMachine || _dataCache.Token == null)
            {
                await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                return;
            }
            try
            {
                _dataCache.Me ??= await _cloudApi.GetMeAsync(_dataCache.Token);
                _dataCache.Me.HomeSummary = await _cloudApi.GetProgramTrainingSummary(_dataCache.Token);
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.RefreshMe);
            } catch (Exception ex) {
                _debugService.TrackError(ex);
                await _popupService.HideActivityPopup();
                await DisplayLoginError(false);
                DependencyService.Get<IQuitService>().QuitApp();
            }
        }

        /// <summary>
        /// Settings must be loaded before EmailScreen, because the auto-login check and the
        /// username prefill read the settings field.
        /// </summary>
        async void StateMachine_OnEmail(object sender, EventArgs e)
        {
            settings = await settingsRepository.GetSettingsAsync();
            await EmailScreen();
        }

        async void StateMachine_OnPassword(object sender, EventArgs e)
        {
            await PasswordScreen();
        }

        async void StateMachine_OnLogUserIn(object sender, EventArgs e)
        {
            await LogIn();
        }

        /// <summary>
        /// Runs once a token and Me are in place. It resets per-session cache values, saves
        /// credentials, token and server choice, and loads feature flags and training setup before
        /// routing on. Me is dereferenced directly here, so it must already be set.
        /// </summary>
        async void StateMachine_OnSuccessfulLogin(object sender, EventArgs e)
        {
            getMeAttempts = 0;
            _dataCache.AuthCode = string.Empty;
            _dataCache.CurrentSortIndex = 0;
            _dataCache.CurrentExerciseIndex = 0;

            // A fresh login after a logout forgets the previously chosen program; a login without
            // a logout keeps it.
            if (_dataCache.LoggedOut)
            {
                _dataCache.CurrentProgram = BranelinProgram.Unknown;
            }
            _dataCache.LoggedOut = false;

            _dataCache.PerformingInAppReg = false;
            // reset bladder data
            _dataCache.BladderFirstTimeInstructionsComplete = false;
            _dataCache.BladderLaunchInfo = null;
            _dataCache.BladderLaunchScreens?.Clear();
            _dataCache.BladderOnboardingComplete = false;
            _dataCache.BladderFirstTimeInstructionsComplete = false;

            MeObject meData = _dataCache.Me;

            // Stored under the Me id. The username and password from this session win over those
            // in Me and the cache whenever they are non-null.
            await settingsRepository.InsertSettingsAsync(
                new Settings
                {
                    Id =meData.Id,
                    Username = _username ?? meData.Account.Username,
                    Password = _password ?? _dataCache.Password,
                    Location = HttpServiceUtils.APILocation,
                    LocationServer = _cloudApi.ApiServerUrl,
                    Token = _dataCache.Token,
                    TargetServer = (int)HttpServiceUtils.CurrentApiServer
                }
            );

            // Records the active UI culture, falling back to the device culture when AppResources
            // has none.
            await settingsRepository.UpdateLanguageSettingAsync(meData.Id, AppResources.Culture?.Name ?? CultureInfo.CurrentCulture.Name);

            Dictionary<string, bool> flags = await _cloudApi.GetFeatureFlagsAsync(_dataCache.Token);
            // A null response keeps the flags already in the store. Otherwise the store is
            // replaced wholesale, so flags the server no longer sends disappear.
            if (flags != null)
            {
                FeatureFlagsStore.FeatureFlags.Clear();
                foreach(var flag in flags)
                {
                    FeatureFlagsStore.FeatureFlags.Add(flag.Key, flag.Value);
                }
            }

            _dataCache.UserTrainingSetupModel = await _cloudApi.GetUserTrainingSetupAsync(_dataCache.Token);

            // Newer payloads carry Blurbs, which get a default action label when theirs is empty.
            // Older payloads carry only plain strings, which are wrapped into BlurbModel items
            // without action text.
            if (meData?.HomeSummary?.Blurbs != null)
            {
                foreach (BlurbModel blurb in meData.HomeSummary.Blurbs)
                {
                    if (string.IsNullOrEmpty(blurb.NextActionText))
                    {
                        blurb.NextActionText = AppResources.Blurb_DefaultNext;
                    }
                }
            }
            else if (meData?.HomeSummary?.ObsoleteBlurbs != null)
            {
                meData.HomeSummary.Blurbs = new List<BlurbModel>();
                foreach(string blurb in meData.HomeSummary.ObsoleteBlurbs)
                {
                    meData.HomeSummary.Blurbs.Add(new BlurbModel { Text = blurb });
                }
            }
 
            // A pin login goes to the reset-password step instead of the normal path. Any stored
            // deep link is left in preferences for a later login.
            if (_dataCache.UsedPinToLogin)
            {
                ExecuteNext = false;
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ResetPass);

            } else
            {
                // A pending link is read and reported, then removed after the switch whatever the
                // outcome, so it is acted on at most once.
                string deepLink = Xamarin.Essentials.Preferences.Get("DeepLink",string.Empty);
                bool deeplinkFollowed = false;
                if(!string.IsNullOrEmpty(deepLink))
                {
                    _eventService.TrackEvent("app_notification", new Dictionary<string, object> {
                        { "type", "deeplink" },
                        { "parameter", deepLink }
                    });
                    await _popupService.HideActivityPopup();

                    // Launchpad tiles are queued with FollowOnLaunchpad and leave deeplinkFollowed
                    // false, so the normal flow still runs and brings up the launchpad. Reminders
                    // and sharing start their own machines and skip NextState. Unknown links, and
                    // links whose feature flag is off, fall through to NextState.
                    switch (deepLink)
                    {
                        case "LaunchBalance":
                            FollowOnLaunchpad(launchpad => launchpad.LaunchBalanceCommand);
                            break;
                        case "LaunchBladder":
                            if(!FeatureFlagsStore.IsBladderEnabled)
                            {
                                break;
                            }
                            FollowOnLaunchpad(launchpad => launchpad.LaunchBladderCommand);
                            break;
                        case "LaunchReminders":
                            RemindersStateMachine remindersStateMachine = AutoFacResolver.Resolve<RemindersStateMachine>();
                            await remindersStateMachine.StartMachineAsync(RemindersStateMachine.RemindersStateEvent.NotificationSetting);
                            deeplinkFollowed = true;
                            break;
                        case "LaunchSharing":
                            if(FeatureFlagsStore.IsAppSharingEnabled)
                            {
                                MainMenuStateMachine mainMenu = AutoFacResolver.Resolve<MainMenuStateMachine>();
                                await mainMenu.StartMachineAsync(MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
                                await _popupService.ShowSharing();
                                deeplinkFollowed = true;
                            }
                            break;
                    }
                    Xamarin.Essentials.Preferences.Remove("DeepLink");
                }
                if (!deeplinkFollowed)
                {
                    await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
            }

            // Accessibility and permission observations gathered before login are sent now that
            // the user id is known.
            if (LoggingData.NotificationPermissionOff)
            {
                var notificationUserDict = new Dictionary<string, string>
                {
                    { "USERID", _dataCache.Me?.Id }

                };

                _debugService.TrackEvent("NotificationPermissions", notificationUserDict);
                LoggingData.NotificationPermissionOff = false;

            }

            if (LoggingData.FontScaled)
            {
                var fontScalingDict = new Dictionary<string, string> {
                    { "USERID", _dataCache.Me?.Id }
                };

                _debugService.TrackEvent("FontScaled", fontScalingDict);
                LoggingData.FontScaled = false;
            }

            if (LoggingData.HighContrastText)
            {
                var textTypeDict = new Dictionary<string, string> {
                    { "USERID", _dataCache.Me?.Id }
                };

                _debugService.TrackEvent("HighContrastText", textTypeDict);
            }

            if (LoggingData.HighContrastDetectFailed)
            {
                var highContrastDetectFailed = new Dictionary<string, string> {
                    { "USERID", _dataCache.Me?.Id }
                };

                _debugService.TrackEvent("HighContrastDetectFailed", highContrastDetectFailed);
                LoggingData.HighContrastDetectFailed = false;
            }

            // Later analytics events are tagged with the user only when Me has an id.
            if (!string.IsNullOrEmpty(_dataCache.Me?.Id))
            {
                _eventService.SetCurrentUser(_dataCache.Me.Id);
            }
            DependencyService.Get<INotificationPermissionService>().ClearBadgeCount();
        }

        // A program's link is followed as that program's tile on the launchpad, once the rest of the sign-in has brought the app there.
        static void FollowOnLaunchpad(Func<LaunchpadViewModel, ICommand> tile)
        {
            // The handler is declared before it is assigned so the lambda can unsubscribe itself.
            // It ignores other pages and runs the tile command once, on the first LaunchpadView to
            // appear.
            EventHandler<Page> onAppearing = null;
            onAppearing = (sender, page) =>
            {
                if (page is LaunchpadView launchpad)
                {
                    Application.Current.PageAppearing -= onAppearing;
                    tile(launchpad.ViewModel).Execute(null);
                }
            };
            Application.Current.PageAppearing += onAppearing;
        }

        /// <summary>
        /// Shows a busy popup while dual tasks are fetched, forcing a refresh if the language
        /// changed. It then clears that request and advances.
        /// </summary>
        async void StateMachine_OnDualTasks(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false);
            await HttpServiceUtils.GetDualTasks(settingsRepository, _dataCache.LanguageRefresh);
            _dataCache.LanguageRefresh = false;
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

        }

        /// <summary>
        /// Pauses for terms acceptance when Me has not accepted the latest terms, has a gender set,
        /// and the terms were not agreed in this session. Otherwise, in the flow without a
        /// server-built machine, it syncs reminders and countdown from the server before advancing.
        /// </summary>
        async void StateMachine_OnCheckNewInstall(object sender, EventArgs e)
        {
            // Check for TandC, if necessary to complete
            if(_dataCache.Me != null && _dataCache.Me.IsLatestTandCAccepted != true
                && _dataCache.Me.Gender.HasValue
                && !_dataCache.TandCAgreed)
            {
                await _popupService.HideActivityPopup();
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.TandCEvent);
                return;
            }
            else if(_dataCache.Me != null && !_dataCache.HaveNewStateMachine)
            {
                var localNotifications = DependencyService.Get<ILocalNotifications>();

                // Make sure we're up to date with notifications and preferences
                UserSettings settings = await _cloudApi.GetUserSettings(_dataCache.Token);
                var daysOfTheWeek = new List<DayOfWeek>();
                // Only the balance-training reminder is mirrored locally. When enabled, its time
                // is stored as hours:minutes (18 h 30 min becomes "18:30") and device reminders
                // are set for its days. When it is missing or disabled, the time is cleared and
                // reminders are cancelled.
                var broomstacking = settings?.Reminders?.FirstOrDefault(x => x.ReminderType == UserReminderType.BalanceTraining);
                if (broomstacking?.Enabled == true)
                {
                    var days = broomstacking.DaysOfWeek;
                    await settingsRepository.UpdateDailyReminderTimeAsync(_dataCache.Me.Id, $"{broomstacking.ReminderTime.Hours}:{broomstacking.ReminderTime.Minutes}");
                    await BranelinUtils.SetRemindersAsync(settingsRepository, localNotifications, _cloudApi, _dataCache.Me?.Id, broomstacking.DaysOfWeek);
                }
                else
                {
                    await settingsRepository.UpdateDailyReminderTimeAsync(_dataCache.Me.Id, null);
                    await BranelinUtils.CancelRemindersAsync(settingsRepository, localNotifications, _dataCache.Me?.Id);
                }

                // Set countdown time
                await settingsRepository.UpdateCountdownTimeAsync(_dataCache.Me.Id, settings?.CountdownTime == null ? 7 : settings.CountdownTime.Value);
            }
            // Every path except the terms prompt ends here; a countdown the server left null was
            // stored as 7.
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// With no server-built machine yet, fetches and builds one. On success the login machine
        /// is finished, the definition is handed to BranelinStateMachine, and the busy popup is
        /// left showing. A missing or unbuildable definition leads to a retry-or-logout prompt.
        /// </summary>
        async void StateMachine_OnUpdateStateMachine(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false);
            bool succeeded = true;
            if (!_dataCache.HaveNewStateMachine)
            {
                NTAStateMachineDefinition definition = await _cloudApi.GetMeTrainingStatesAsync(_dataCache.Token);
                // builder is null both when no definition came back and when StateMachineBuilder
                // returns none.
                StateMachineDefinitionBuilder<IComparable, IComparable> builder = definition is not null ? StateMachineBuilder.BuildStateMachine(definition) : null;
                if (builder is not null)
                {
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.Done);
                    _dataCache.HaveNewStateMachine = true;
                    AutoFacResolver.Resolve<BranelinStateMachine>().UpdateStateMachine(builder, _dataCache, null);
                    return;
                }
                else
                {
                    succeeded = false;
                }
            }

            if (succeeded)
            {
                await _popupService.HideActivityPopup();

                // Users with no recorded training see education first, unless it was already
                // shown. A blank page is placed behind the content, and if ShowEduContent reports
                // false the next machine is started here instead.
                if ((_dataCache.Me == null || _dataCache.Me.LatestTraining == null) && !_dataCache.EducationShown)
                {
                    Application.Current.MainPage = new NavigationPage(new BlankBackgroundView());
                    if (!(await ShowEduContent(_cloudApi, _popupService, loginStateMachine.SubMachineStates, NTAStateEnums.StateEvent.NextStateMachine)))
                    {
                        await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextStateMachine);
                    }
                }
                else
                {
                    await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextStateMachine);
                }
            }
            else
            {
                // Show displayalert and try again if they pass in true to retry it
                if (await _popupService.DisplayMessage(
                           "",
                           AppResources.Refresh_Error,
                           AppResources.Refresh_ErrorRetry,
                           AppResources.Refresh_ErrorLogout)
                  )
                {
                    // Retry re-enters through RefreshMe, which leads back to this handler.
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.RefreshMe);
                }
                else
                {
                    // Logout drops the token and the built machine, so the next login fetches
                    // everything again.
                    _dataCache.Token = null;
                    _dataCache.LoggedOut = true;
                    _dataCache.HaveNewStateMachine = false;

                    await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.ReLogin);
                }
            }
        }

        /// <summary>
        /// Takes the submitted text. In the username step it picks the API server, validates the
        /// email and may branch into registration; in the password step it stores the password.
        /// Both steps end by firing NextState unless a branch returned early.
        /// </summary>
        public async Task CheckUserCredentialsAsync(string email)
        {
            if(ScreenState == ScreenStatesEnum.Username)
            {
                await _popupService.ShowActivityPopup(false, false);
                // The server for the chosen location is applied before any API call, because the
                // lookup and the later token request both use it.
                KeyValuePair<string, string> servername = HttpServiceUtils.GetServer(HttpServiceUtils.APILocation);
                _cloudApi.SetApiUrl(servername.Value);

                if (!string.IsNullOrEmpty(email)) { EmailText = email; }

                if (!origUsername.Equals(EmailText?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    clearPassword = true;
                }
                origUsername = EmailText?.Trim();

                // The value returned by CheckAndRemoveBackDoor, not the typed text, is validated
                // and becomes the login username.
                _username = await HttpServiceUtils.CheckAndRemoveBackDoor(EmailText?.Trim(), _cloudApi);
                // Outside the local server, the analytics destination is switched between test and
                // live on a background task, and that task is awaited before going on.
                if(HttpServiceUtils.CurrentApiServer != HttpServiceUtils.ApiTarget.Local)
                {
                    await Task.Run(async () =>
                    {
                        var rudderService = DependencyService.Get<IRudderStackService>();
                        if (rudderService is not null)
                        {
                            await rudderService.SwitchSourceDestination(HttpServiceUtils.IsTestServer);
                        }
                    });
                }

                // Validate email
                ValidationResult result = await new EmailValidationCollection().ValidateAsync(
                    new Services.Validators.Email
                    {
                        EmailAddress = _username
                    });

                // The entry is cleared whether or not the email is valid. An invalid address must
                // therefore be retyped, and Next stays disabled until it is.
                EmailText = string.Empty;

                // If it is a valid email, move on to Password screen
                if (!result.IsValid)
                {
                    IsEmailInvalid = true;
                    ExecuteNext = CanExecuteNextCommand();
                    await _popupService.HideActivityPopup();
                    return;
                }

                // Once they have entered a different username than the one they last had, or this is first time
                // only do this if not a quick login
                if (clearPassword || string.IsNullOrEmpty(origUsername))
                {
                    await _popupService.ShowActivityPopup(false, false);
                    EligibilityCheckResponse matchStateResponse = await _cloudApi.LookupUserStatusAsync(_username);
                    // Cases are matched in order. Confirmed and Preliminary go to quick
                    // registration at different steps. Any other non-Normal result, including a
                    // null response, first asks for email confirmation and on a later submit
                    // starts account activation with a stub Me. Normal falls through to NextState,
                    // clearing RegisteringUsername once a confirmation was seen.
                    switch (matchStateResponse?.MatchType)
                    {
                        
                        case UserEligibilityMatchType.Confirmed:
                            _dataCache.Reference = matchStateResponse.Reference;
                            _dataCache.RegisteringUsername = this._username;
                            // Existing eligible companies are replaced only when the response
                            // lists some.
                            if(matchStateResponse.EligibilityCompanies?.Count > 0)
                            {
                                _dataCache.EligibleCompanies.Clear();
                                _dataCache.EligibleCompanies.AddRange(matchStateResponse.EligibilityCompanies);
                            }
                            await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.QuickRegister, ExternalRegistrationStateMachine.RegistrationStateEvent.UserIdentified);
                            await _popupService.HideActivityPopup();
                            return;
                        case UserEligibilityMatchType.Preliminary:
                            _dataCache.Reference = matchStateResponse.Reference;
                            _dataCache.RegisteringUsername = this._username;

                            await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.QuickRegister, ExternalRegistrationStateMachine.RegistrationStateEvent.ConfirmDateOfBirth);
                            await _popupService.HideActivityPopup();
                            return;
                        case not UserEligibilityMatchType.Normal when !_userHasConfirmedAlready:
                            _dataCache.RegisteringUsername = _username;
                            _userHasConfirmedAlready = true;
                            await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.QuickRegister, ExternalRegistrationStateMachine.RegistrationStateEvent.ConfirmEmail);
                            await _popupService.HideActivityPopup();
                            return;
                        case UserEligibilityMatchType.Normal when _userHasConfirmedAlready:
                            _dataCache.RegisteringUsername = string.Empty;
                            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                            await _popupService.HideActivityPopup();
                            return;
                        case not UserEligibilityMatchType.Normal:

                            _dataCache.ActivateUsername = _username;

                            _dataCache.Me = new MeObject {
                                Account = new Account {
                                    Username = _username,
                                    Email = _username
                                }
                            };

                            await AutoFacResolver.Resolve<NewRegistrationStateMachine>().StartMachineAsync(NewRegistrationStateMachine.NewRegistrationStateEvent.ActivateUserEvent);
                            await _popupService.HideActivityPopup();
                            return;
                    }

                }
            }
            else if(ScreenState == ScreenStatesEnum.Password)
            {
                // The trimmed password goes to both the field and the cache, and the entry is then
                // cleared.
                _password = PasswordText?.Trim();
                _dataCache.Password = _password;
                PasswordText = string.Empty;
            }

            await _popupService.HideActivityPopup();

            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

        }

		/// <summary>
		/// Shows the locked eye while the text is masked and the open eye while it is shown.
		/// </summary>
		private async Task UpdateEyeSvg()
		{
            if(IsPassword)
			{
				EyeSVG = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye_locked.svg");
			}
			else
			{
				EyeSVG = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye.svg");
			}
		}

		/// <summary>
		/// Tries shortcuts in order before showing the form: an invite username is submitted at
		/// once, saved credentials trigger LoginUser with the saved culture, and a pending auth
		/// code is tried as a pin. The email form and location list are built only when none
		/// applies. The code after the try runs only in that case or after a failure.
		/// </summary>
		async Task EmailScreen()
        {
            ScreenState = ScreenStatesEnum.Username;
			try
			{
				// Let's see if it is an invite registration
				if (!string.IsNullOrEmpty(_dataCache.ReturningUsername))
				{
					EmailText = _dataCache.ReturningUsername;
					_dataCache.ReturningUsername = null;
					await CheckUserCredentialsAsync(null);
					return;
				}

				// Let's see if we can just go straight to login
				if (await CanAutoLogInAsync())
                {
                    Models.DB.Preferences settings = await settingsRepository.GetPreferencesAsync();
                    if(!string.IsNullOrEmpty(settings?.CultureCode))
                    {
                        string cultureCode = settings.CultureCode;
                        CultureInfo.CurrentCulture = new CultureInfo(cultureCode);
                        AppResources.Culture = new CultureInfo(cultureCode);
                    }
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginUser);
					return;
				}

				// Let's see if a magic number was passed in
				if (!string.IsNullOrEmpty(_dataCache.AuthCode))
				{
					// A pin that yields no token drops through to the normal form.
					if (await OnHavePin(_dataCache.AuthCode, HttpServiceUtils.IsTestServer, false))
					{
						return;
					}
				}

				await _popupService.HideActivityPopup();

				ShowClearButton = ClearButtonVisibility.WhileEditing;
				IsEmailInvalid = false;

				ForgotVisible = false;

				ShowEyeSVG = false;
                LocationPickerVisible = true;
				ButtonVisible = true;

                IsPassword = false;
                ForgotVisible = false;
                LocationPickerVisible = true;
                EmailInputVisible = true;
                PasswordInputVisible = false;
                ExecuteNext = CanExecuteNextCommand();

                Locations.Clear();

                var localeService = DependencyService.Get<ILocaleService>();
                var countryCode = localeService?.GetLocale();
                if(string.IsNullOrEmpty(countryCode))
                {
                    countryCode = "US";
                }

                // Adds one entry per live server name, shown through the display table and tagged
                // with a country code.
                foreach (var ss in HttpServiceUtils.UniqueLiveServerNames)
                {
                    Locations.Add(new ApiLocationData { DisplayName = GetMappedLocationDisplayName(ss), ServerName = ss.FirstLetterToUpperCaseOrConvertNullToEmptyString(), CountryCode = GetMappedCountryCode(ss) });
                }

                // Preselection keeps the location picked earlier in this view model, matched by
                // server name ignoring case. Otherwise it takes the first entry whose country code
                // equals the device locale, and index 0 when nothing matches. Example: locale NZ
                // over US, NZ, Other gives 1; locale FR gives 0.
                var selectedIdx = 0;
                if(_selectedLocation != null)
                {
                    var existingLocation = Locations.FirstOrDefault(l =>
                        string.Equals(l.ServerName, _selectedLocation.ServerName, StringComparison.InvariantCultureIgnoreCase));
                    if(existingLocation != null)
                    {
                        selectedIdx = Locations.IndexOf(existingLocation);
                    }
                }
                else
                {
                    var selectedLocation = Locations.FirstOrDefault(l =>
                        l.CountryCode == countryCode);
                    if(selectedLocation != null)
                    {
                        selectedIdx = Locations.IndexOf(selectedLocation);
                    }
                }
                SelectedLocationIndex = selectedIdx;

                _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> {
                    { "screen", "onboarding - select location" }
                });
            }
			catch (Exception ex)
			{
                // If building the list fails, three fixed locations are offered with the first one
                // selected, so the user can still continue.
                _debugService.TrackError(ex);
                await _popupService.HideActivityPopup();
                Locations.Clear();
                Locations.Add(new ApiLocationData { DisplayName = AppResources.LoginView_Location_US, ServerName = "United States", CountryCode = "US" });
                Locations.Add(new ApiLocationData { DisplayName = AppResources.LoginView_Location_NZ, ServerName = "New Zealand", CountryCode = "NZ" });
                Locations.Add(new ApiLocationData { DisplayName = AppResources.LoginView_Location_Other, ServerName = "United States", CountryCode = "US" });
                SelectedLocationIndex = 0;
                if(Locations.Count > 0)
                {
                    _selectedLocation = Locations[SelectedLocationIndex];
                    HttpServiceUtils.APILocation = _selectedLocation.ServerName;
                }
                else
                {
                    HttpServiceUtils.APILocation = "United States";
                }
            }

            // The background color reflects the current API server target.
            TextBackColor =
				HttpServiceUtils.GetServerColor(HttpServiceUtils.CurrentApiServer);

			// Prefill order: a pending auth code first, then the saved username when none was
			// entered, then the username from this session.
			if (!string.IsNullOrEmpty(_dataCache.AuthCode))
			{
				EmailText = _dataCache.AuthCode;
				_dataCache.AuthCode = string.Empty;
			}
			else if (string.IsNullOrEmpty(_username))
			{
                EmailText = settings != null ? settings.Username : "";
            }
			else
			{
				EmailText = _username;
			}

			// The prefilled text counts as unchanged, so resubmitting it without edits skips the
			// eligibility lookup.
			origUsername = EmailText.Trim();
			clearPassword = false;

			LabelId = ForgotUsernameLink;
			LabelText = AppResources.LoginView_ForgotUsername;
			ShowText = "";

			// An invite username present at this point is submitted with clearPassword set, which
			// forces the lookup.
			if (!string.IsNullOrEmpty(_dataCache.ReturningUsername))
			{
				EmailText = origUsername = _dataCache.ReturningUsername;
				clearPassword = true;
				await CheckUserCredentialsAsync(null);
				_dataCache.ReturningUsername = null;
			}
		}

		/// <summary>
		/// Auto login is tried again on the password step, where the entered username must equal
		/// the saved one; otherwise the form switches to password mode.
		/// </summary>
		async Task PasswordScreen()
        {
            ScreenState = ScreenStatesEnum.Password;
            if(await CanAutoLogInAsync())
            {
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginUser);
                return;
            }

            TextBackColor =
				HttpServiceUtils.GetServerColor(HttpServiceUtils.CurrentApiServer);

			IsPassword = false;
			// The eye toggle is hidden right after a logout.
			ShowEyeSVG = !_dataCache.LoggedOut;
			EyeSVG = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye.svg");

			ForgotVisible = true;
			ShowClearButton = ClearButtonVisibility.Never;
            LocationPickerVisible = false;
            EmailInputVisible = false;
            PasswordInputVisible = true;
			ButtonVisible = true;
            ExecuteNext = true;

			// Prefill order: a pending auth code first; empty when the username changed or no
			// password is known; otherwise the stored password, masked.
			if (!string.IsNullOrEmpty(_dataCache.AuthCode))
			{
				PasswordText = _dataCache.AuthCode;
				_dataCache.AuthCode = string.Empty;
			}
			else if(clearPassword)
			{
				PasswordText = string.Empty;
			}
			else if (string.IsNullOrEmpty(_password))
			{
				PasswordText = string.Empty;
				IsPassword = false;
			}
			else
			{
				PasswordText = _password;
				IsPassword = true;
			}

			LabelId = ForgotPasswordLink;
			LabelText = AppResources.LoginView_ForgotPassword;
			ShowText = AppResources.LoginView_ShowPassword;
		}

        /// <summary>
        /// Normalizes the name before the lookup and returns the normalized name when the table has
        /// no entry.
        /// </summary>
        string GetMappedLocationDisplayName(string serverName)
        {
            var normalizedServerName = serverName.FirstLetterToUpperCaseOrConvertNullToEmptyString();
            apiLocationDisplayNameMapping.TryGetValue(normalizedServerName, out var mappedDisplayName);
            return mappedDisplayName ?? normalizedServerName;
        }

        /// <summary>
        /// Unmapped names default to US.
        /// </summary>
        string GetMappedCountryCode(string serverName)
        {
            apiLocationCountryCodeMapping.TryGetValue(serverName.FirstLetterToUpperCaseOrConvertNullToEmptyString(), out var mappedCountryCode);
            return mappedCountryCode ?? "US";
        }

		/// <summary>
		/// Swaps a pin for a token. On success it clears the typed credentials, caches the token,
		/// refresh token and expiry, runs LogIn with the token and returns true. A blank pin or no
		/// token returns false.
		/// </summary>
		async Task<bool> OnHavePin(string pin, bool isTest, bool isFeatureFlag)
		{
			await _popupService.ShowActivityPopup(false, false);
			if (!string.IsNullOrEmpty(pin))
			{
				AccessToken tokenData = await HttpServiceUtils.GetApiTokenWithPinAsync(pin, isTest, _cloudApi);
				if (tokenData != null)
				{
					_username = string.Empty;
					_password = string.Empty;

					_dataCache.Token = tokenData.Accesstoken ?? tokenData.Token;
					_dataCache.RefreshToken = tokenData.RefreshToken;
					// A missing lifetime counts as 3600 seconds, so the token expires one hour
					// from now.
					_dataCache.TokenExpires = DateTime.Now.AddSeconds(tokenData.ExpiresIn ?? 3600);

					await LogIn(_dataCache.Token);
					await _popupService.HideActivityPopup();

					// We have the token, we're good to go
					return true;
				}
			}

			await _popupService.HideActivityPopup();

			return false;
		}

		/// <summary>
		/// Returns true and loads saved credentials when the user can skip typing them. On the
		/// email step after a logout it always returns false.
		/// </summary>
		async Task<bool> CanAutoLogInAsync()
        {
            await _popupService.ShowActivityPopup(true, false);
            // Don't automatically log them in...we don't want to log them in.
            if (ScreenState == ScreenStatesEnum.Username && _dataCache.LoggedOut)
			{
				return false;
			}

			bool usernameValidCheck = true;
            if (ScreenState == ScreenStatesEnum.Username)
            {
                // On the email step this applies only when nothing was entered yet or a password
                // reset just happened; the reset flag is consumed either way.
                usernameValidCheck = string.IsNullOrEmpty(_username) || _dataCache.PasswordReset;
                _dataCache.PasswordReset = false;
            }
            else // Password
            {
                // On the password step the entered username must match the saved one.
                usernameValidCheck = _username == settings?.Username;
            }

            if (usernameValidCheck && !clearPassword && settings != null &&
				!string.IsNullOrEmpty(settings.Username) &&
				!string.IsNullOrEmpty(settings.Password))
			{
				_username = settings.Username;
				_dataCache.Password = _password = settings.Password;

                // Server APIs are initialized from saved settings before LogIn uses them.
                await HttpServiceUtils.InitServerAPIs(settingsRepository, _cloudApi);

				if (HttpServiceUtils.CurrentApiServer != HttpServiceUtils.ApiTarget.Local)
				{
					await Task.Run(async () =>
					{
						var rudderService = DependencyService.Get<IRudderStackService>();
						if (rudderService is not null)
						{
							await rudderService.SwitchSourceDestination(HttpServiceUtils.IsTestServer);
						}
					});
				}

				await _popupService.HideActivityPopup();

				return true;
            }

			await _popupService.HideActivityPopup();

			return false;
		}
        
        /// <summary>
        /// Uses the pin-derived token when one is passed, otherwise requests a token with the
        /// stored credentials. It then loads Me and fires SuccessfulLogin; failures either retry or
        /// end in an error dialog and a failure event.
        /// </summary>
        async Task LogIn(string tokenFromPin = null)
        {
            await _popupService.ShowActivityPopup(false, false);
            // CheckUserCredentialsAsync Must be called before calling GetApiTokenAsync to switch APIs
            AccessToken token = null;
            string clientToken = string.Empty;
            bool fromPin = false;

            if(string.IsNullOrEmpty(tokenFromPin))
            {
                token = await _cloudApi.GetApiTokenAsync(_username, _password);
            } else
            {
                fromPin = true;
                clientToken = tokenFromPin;
            }

            // Only status 200 is accepted; any other response leaves clientToken empty unless a
            // pin token was passed.
            if (token != null && token.StatusCode == 200)
            {
                _dataCache.Token = token.Accesstoken ?? token.Token;
                _dataCache.RefreshToken = token.RefreshToken;
                _dataCache.TokenExpires = DateTime.Now.AddSeconds(token.ExpiresIn ?? 3600);
                clientToken = token.Accesstoken ?? token.Token;
            }

            if (!string.IsNullOrEmpty(clientToken))
            {
                // HttpServiceUtils.GetMe decides success. After that, the app version is reported
                // and the server's culture may be adopted.
                if (await HttpServiceUtils.GetMe(clientToken, fromPin))
                {
                    await _cloudApi.SetUserSettings(clientToken, new UserSettings { AppVersion = ReflectionStuff.SoftwareVersion() });
                    UserSettings settings = await _cloudApi.GetUserSettings(clientToken);

                    // The server culture is adopted when it does not contain the current
                    // two-letter language. Example: server fr-FR with current en switches to
                    // French and saves it, while current fr keeps it. With no culture set, "en-US"
                    // is searched for, so en-GB switches.
                    if(!string.IsNullOrEmpty(settings?.CultureCode) && !settings.CultureCode.Contains(AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US"))
                    {
                        AppResources.Culture = new CultureInfo(settings.CultureCode);
                        await settingsRepository.UpdateLanguageSettingAsync(_dataCache.Me?.Id, settings.CultureCode);
                    }

                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.SuccessfulLogin);
                }
                else if (getMeAttempts < MaxGetMeAttempts)
                {
                    // With MaxGetMeAttempts at 3, a failing Me request retries at counts 0, 1 and
                    // 2; the fourth failure shows the API error.
                    getMeAttempts++;
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ReAttemptLogin);
                }
                else
                {
                    await _popupService.HideActivityPopup();
                    await DisplayLoginError(false);
                    _dataCache.LoggedOut = true;
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ApiFailure);
                    getMeAttempts = 0;
                }
            }
            else if (token?.StatusCode != 400
                && !string.IsNullOrEmpty(settings?.Username)
                && !string.IsNullOrEmpty(settings?.Password)
                && getMeAttempts <= MaxGetMeAttempts)
            {
                // Without a usable token, a non-400 result (including a null token) retries after
                // one second when saved credentials exist. Counts 0 to 3 pass this check, so up to
                // four retries run before the final branch.
                getMeAttempts++;
                await Task.Delay(1000);
                await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ReAttemptLogin);
            }
            else
            {
                await _popupService.HideActivityPopup();
                _dataCache.LoggedOut = true;

                // A 400 with a saved password drops that password and asks for it again, while a
                // 400 without one shows the login error. Other failures show the API error.
                if (token != null && token.StatusCode == 400)
                {
                    if (!string.IsNullOrEmpty(settings?.Password))
                    {
                        _dataCache.Password = _password = settings.Password = string.Empty;

                        await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.RequirePassword);
                    }
                    else
                    {
                        await DisplayLoginError(true);
                        await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.LoginFailure);
                    }
                }
                else
                {
                    await DisplayLoginError(false);
                    await loginStateMachine.SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ApiFailure);
                }
                getMeAttempts = 0;
            }
        }

        /// <summary>
        /// Both variants use the same cancel button and no accept button. true selects the
        /// bad-credentials text and false the API text.
        /// </summary>
        async Task DisplayLoginError(bool loginFailure)
        {
            if (loginFailure)
            {
                await _popupService.DisplayMessage(
                                        AppResources.LoginView_ErrorLoginTitle,
                                        AppResources.LoginView_ErrorLoginMessage,
                                        null,
                                        AppResources.LoginView_ErrorLoginCancelButton);
            }
            else
            {
                await _popupService.DisplayMessage(
                            AppResources.LoginView_ErrorAPITitle,
                            AppResources.LoginView_ErrorAPIBody,
                            null,
                            AppResources.LoginView_ErrorLoginCancelButton);
            }
        }

        /// <summary>
        /// Every non-empty edit goes to CheckStringForPin with OnHavePin as the callback. Clearing
        /// the field unmasks it and shows the open eye.
        /// </summary>
        public void PasswordTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender != null)
			{
				string text = ((Entry)sender).Text;

				if (!string.IsNullOrEmpty(text))
				{
					BranelinUtils.CheckStringForPin(text, OnHavePin);
				}
				else
				{
					ShowEyeSVG = true;
					IsPassword = false;
                    UpdateEyeSvg();
                }
			}
		}

		/// <summary>
		/// Uses the same pin detection as the password field, without the eye handling.
		/// </summary>
		public void EmailTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender != null)
			{
				string text = ((Entry)sender).Text;

				if (!string.IsNullOrEmpty(text))
				{
					BranelinUtils.CheckStringForPin(text, OnHavePin);
				}
			}
		}

		/// <summary>
		/// Back moves the sub-machine to its previous state.
		/// </summary>
		public override async void OnBackClicked(object sender, EventArgs e)
		{
            await loginStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
        }

        #region IDisposable Support
        /// <summary>
        /// Detaches the eight handlers attached in the constructor, so a discarded view model stops
        /// reacting to the shared state machine.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                loginStateMachine.OnBranchStateMachine -= StateMachine_OnBranchStateMachine;
                loginStateMachine.OnEmail -= StateMachine_OnEmail;
                loginStateMachine.OnPassword -= StateMachine_OnPassword;
                loginStateMachine.OnLogUserIn -= StateMachine_OnLogUserIn;
                loginStateMachine.OnSuccessfulLogin -= StateMachine_OnSuccessfulLogin;
                loginStateMachine.OnDualTasks -= StateMachine_OnDualTasks;
                loginStateMachine.OnCheckNewInstall -= StateMachine_OnCheckNewInstall;
                loginStateMachine.OnUpdateStateMachine -= StateMachine_OnUpdateStateMachine;

            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
