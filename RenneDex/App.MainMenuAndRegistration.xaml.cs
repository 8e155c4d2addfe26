/*
 * Screens for terms and conditions, the main menu, the registration flow and the pain picker are
 * shown in response to state-machine events. Each handler resolves its view through
 * AutoFacResolver, or reuses a copy cached in an App field, and then either pops the navigation
 * stack back to that page or pushes it. Handlers then set the header, the title and the
 * back-button behaviour. Registration handlers also read and write the shared _dataCache (token,
 * password, Me), call the cloud API, and save a Settings row. They advance the
 * NewRegistrationStateMachine by firing NextState or PreviousState on its SubMachineStates.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;
using RenneDex.Models.DB;
using System.Linq;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Menu;
using RenneDex.ViewModels.Registration;
using RenneDex.Views;
using RenneDex.Views.BodyPain;
using RenneDex.Views.Login;
using RenneDex.Views.Menu;
using RenneDex.Views.Registration;
using Microsoft.AppCenter.Crashes;
using RenneDex.Extensions;
using static RenneDex.Services.BranelinCloudAPI;
using RenneDex.Utilities;
using System.Collections.Generic;
using RenneDex.Models.BranelinAPI;
using RenneDex.AppTracking;

namespace RenneDex
{
    public partial class App : Application
    {
        private async void LoginStateMachine_OnTandCState(object sender, EventArgs e)
        {
            // A fresh terms view is resolved on each entry to this state rather than reused from a
            // field.
            var termsAndConditionsView = AutoFacResolver.Resolve<TandCView>();

            var loginStateMachine = AutoFacResolver.Resolve<LoginStateMachine>();
            // The view model gets the login machine's SubMachineStates so that the terms screen
            // can fire the login flow's next transition itself.
            var termsAndConditionsViewModel = (TandCViewModel)termsAndConditionsView.BindingContext;
            termsAndConditionsViewModel.Init(loginStateMachine.SubMachineStates);

            await Application.Current.MainPage.Navigation.PushAsync(termsAndConditionsView).ConfigureAwait(true);
        }

        private async void TandCStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // PopModalAsync is only attempted when a modal is present, so an empty modal stack
            // makes this handler do nothing.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync().ConfigureAwait(true);
            }
        }

        private async Task GoToMainMenu()
        {
            // When the menu page is already on top, navigation is skipped and only the back button
            // is rewired.
            if (!TopOfStack(typeof(MainMenuView), out _))
            {
                await PopToPage(mainMenuView).ConfigureAwait(true);
            }

            // The back button is rebound on every entry, whether or not navigation happened.
            EnableBackButton(mainMenuView, mainMenuViewModel);
        }

        private async Task GoToBalanceMenu()
        {
            if (!TopOfStack(typeof(BalanceMenuView), out _))
            {
                await PopToPage(balanceMenuView).ConfigureAwait(true);
            }

            EnableBackButton(balanceMenuView, balanceMenuViewModel);
        }

        /// <summary>
        /// The main menu and launchpad settings states both lead to the same page with the same
        /// profile title; only the machine state differs.
        /// </summary>
        private async Task MainMenuStateMachine_OnMainMenuViewState(object sender, EventArgs e)
        {
            await GoToMainMenu();
            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            SetPageTitle(mainMenuView, AppResources.MainMenu_Profile, fontFamily: "BoldFont");
        }

        private async Task MainMenuStateMachine_OnLaunchpadSettingsViewState(object sender, EventArgs e)
        {
            await GoToMainMenu();
            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            SetPageTitle(mainMenuView, AppResources.MainMenu_Profile, fontFamily: "BoldFont");
        }

        private async Task MainMenuStateMachine_OnBalanceTrainingSettingsViewState(object sender, EventArgs e)
        {
            // The old balance view model is disposed and the field cleared before a new view is
            // resolved, so each entry to this state works on a new view and view model.
            balanceMenuViewModel?.Dispose();
            balanceMenuViewModel = null;

            balanceMenuView = AutoFacResolver.Resolve<BalanceMenuView>();
            // The view model is read from the new view's BindingContext; GoToBalanceMenu then uses
            // both fields for navigation and back-button wiring.
            balanceMenuViewModel = (BalanceMenuViewModel)balanceMenuView.BindingContext;

            await GoToBalanceMenu();
            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            SetPageTitle(balanceMenuView, AppResources.MainMenu_BalanceSettings, fontFamily: "BoldFont");
        }

        private async Task MainMenuStateMachine_OnBladderProgramSettingsViewState(object sender, EventArgs e)
        {
            await GoToMainMenu();
            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            // Bladder settings reuse the main menu page, but with its own title.
            SetPageTitle(mainMenuView, AppResources.MainMenu_BladderSettings, fontFamily: "BoldFont");
        }

        private async void MainMenuStateMachine_OnBackClicked(object sender, EventArgs e)
        {
            var mainMenuStateMachine = AutoFacResolver.Resolve<MainMenuStateMachine>();
            // Any back press on a main menu page fires NextState on the main menu machine, which
            // picks the following state.
            await mainMenuStateMachine.SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);
        }

        private async Task MainMenuStateMachine_OnLanguageSettingsState(object sender, EventArgs e)
        {
            // The language settings view is created once and cached, and its view model is re-read
            // from it on each entry.
            if (settingsLanguageView == null)
            {
                settingsLanguageView = AutoFacResolver.Resolve<Views.Menu.LanguageSettingsView>();
            }

            settingsLanguageViewModel = settingsLanguageView.ViewModel;
            if (!TopOfStack(typeof(Views.Menu.LanguageSettingsView), out _))
            {
                await PopToPage(settingsLanguageView);
            }

            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            SetPageTitle(settingsLanguageView, AppResources.Language, fontFamily: "BoldFont");
            // Back is handled by the view model's own OnBackClicked and not by a state-machine
            // event.
            EnableBackButton(settingsLanguageView, settingsLanguageViewModel.OnBackClicked);
            // The title-setting callback is handed to the view model after the page is shown, so
            // the view model can change the title later, for example after a language change.
            settingsLanguageViewModel.SetPageTitle = SetLanguagePageTitle;
        }

        private async Task MainMenuStateMachine_OnAccountDeleteState(object sender, EventArgs e)
        {
            if (settingsAccountDeletionView == null)
            {
                settingsAccountDeletionView = AutoFacResolver.Resolve<AccountDeletionView>();
            }

            // The cast throws InvalidCastException if the cached view's BindingContext is not an
            // AccountDeletionViewModel.
            settingsAccountDeletionViewModel = (AccountDeletionViewModel)settingsAccountDeletionView.BindingContext;
            if (!TopOfStack(typeof(AccountDeletionView), out _))
            {
                await PopToPage(settingsAccountDeletionView).ConfigureAwait(true);
            }

            SetTopHeaderColor(balanceMenuView, Color.Transparent, Color.Black, Color.Black, pageTitleFamily: "HeaderBold");
            SetPageTitle(settingsAccountDeletionView, AppResources.Settings_AccountTitle, fontFamily: "BoldFont");
            // The back button is turned off on the account deletion page, so leaving it depends on
            // the page's own controls.
            DisableBackButton(settingsAccountDeletionView);
        }

        /// <summary>
        /// The MainMenu state machine has ended so the ViewModels that are currently in memory need to be
        /// disposed of.
        /// </summary>
        private void MainMenuStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // This throws NullReferenceException if mainMenuViewModel was never assigned before
            // the machine finished.
            mainMenuViewModel.Dispose();
        }

        private async void NewRegistrationStateMachine_OnInitialState(object sender, EventArgs e)
        {
            // When the data cache reports a new state machine, the welcome screen is not shown at
            // all.
            if (_dataCache.HaveNewStateMachine)
            {
                return;
            }
            
            if (_welcomeView == null)
            {
                _welcomeView = AutoFacResolver.Resolve<WelcomeView>();
            }

            if (!TopOfStack(typeof(WelcomeView), out _))
            {
                // A WelcomeView that is lower in the stack is returned to by popping, so it is
                // never pushed a second time.
                if (PageOnStack(typeof(WelcomeView), out var _))
                {
                    await PopToPage(_welcomeView).ConfigureAwait(true);
                }
                else
                {
                    // The cached page is detached from any previous parent before it is pushed
                    // again.
                    _welcomeView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_welcomeView).ConfigureAwait(true);
                }
            }
        }
        
        private async void NewRegistrationStateMachine_OnWelcomeState(object sender, EventArgs e)
        {
            // The welcome state uses the same guard and navigation as the initial state, so both
            // end on one cached WelcomeView.
            if (_dataCache.HaveNewStateMachine)
            {
                return;
            }
            
            if (_welcomeView == null)
            {
                _welcomeView = AutoFacResolver.Resolve<WelcomeView>();
            }

            if (!TopOfStack(typeof(WelcomeView), out _))
            {
                if (PageOnStack(typeof(WelcomeView), out Page _))
                {
                    await PopToPage(_welcomeView).ConfigureAwait(true);
                }
                else
                {
                    _welcomeView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_welcomeView).ConfigureAwait(true);
                }
            }
        }

        //Blank View
        private async Task NewRegistrationStateMachine_OnActivateUserState(object sender, EventArgs e)
        {

            // A new blank page is pushed on each activation, with no check of what is already on
            // the stack.
            var blankView = new BlankBackgroundView();
            await Application.Current.MainPage.Navigation.PushAsync(blankView).ConfigureAwait(true);          

        }

        private async Task NewStateMachine_OnLongFormViewState(object sender, EventArgs e)
        {
            // The long form view is cached. Its back button fires PreviousState through the shared
            // registration back handler.
            if (_longFormView == null)
            {
                _longFormView = AutoFacResolver.Resolve<RegistrationLongFormView>();
            }
            if (!TopOfStack(typeof(RegistrationLongFormView), out _))
            {
                if (PageOnStack(typeof(RegistrationLongFormView), out Page _))
                {
                    await PopToPage(_longFormView);
                }
                else
                {
                    _longFormView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_longFormView);
                }
            }
            
            EnableBackButton(_longFormView, NewRegistrationStateMachine_BackButtonClicked);
        }

        private async Task NewRegistrationStateMachine_OnCompanyCodeViewState(object sender, EventArgs e)
        {
            if (_companyCodeView == null)
            {
                _companyCodeView = AutoFacResolver.Resolve<CompanyCodeView>();
            }

            // Here the stack check runs first: a page already on the stack is popped to only if it
            // is not on top, and is pushed otherwise.
            if (PageOnStack(typeof(CompanyCodeView), out Page _))
            {
                if (!TopOfStack(typeof(CompanyCodeView), out _))
                {
                    await PopToPage(_companyCodeView).ConfigureAwait(true);
                }
            }
            else
            {
                _companyCodeView.Parent = null;
                await Application.Current.MainPage.Navigation.PushAsync(_companyCodeView).ConfigureAwait(true);
            }

            EnableBackButton(_companyCodeView, NewRegistrationStateMachine_BackButtonClicked);
        }

        private async Task NewRegistrationStateMachine_OnNotEligibleViewState(object sender, object args)
        {
            if (_notEligibleView == null)
            {
                _notEligibleView = AutoFacResolver.Resolve<NotEligibleView>();
            }

            if (!TopOfStack(typeof(NotEligibleView), out _))
            {
                if (PageOnStack(typeof(NotEligibleView), out Page _))
                {
                    await PopToPage(_notEligibleView).ConfigureAwait(true);
                }
                else
                {
                    _notEligibleView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_notEligibleView).ConfigureAwait(true);
                }
            }

            // The view model is read after navigation, so the text below is set on the page that
            // is now shown.
            var _notEligibleViewModel = (NotEligibleViewModel) _notEligibleView.BindingContext;


            // The header and body text are replaced only when args carries a
            // UserEligibilityErrorModel; any other args leave the earlier text on the reused view.
            if (args is UserEligibilityErrorModel UserEligibilityErrorModel)
            {
               _notEligibleViewModel.SetText(UserEligibilityErrorModel.ErrorHeader, UserEligibilityErrorModel.ErrorBody);
            }

            DisableBackButton(_notEligibleView);

            // The analytics payload records the screen name, the API location, a test-server flag
            // and the device's local time zone id.
            var analyticsEvent = new Dictionary<string, object>
            {
                {"name", "onboarding - not eligible"},
                { "Location", HttpServiceUtils.APILocation},
                { "TestServer", HttpServiceUtils.IsTestServer},
                { "Tz", TimeZoneInfo.Local.Id}
            };
            _eventService.TrackEvent("app_screen_viewed", analyticsEvent);
        }

        private async Task NewRegistrationStateMachine_OnPasswordViewState(object sender,  EventArgs e)
        {
            // The activity popup covers the token fetch, the password reset and the profile
            // reload; each exit path hides it.
            await _popupService.ShowActivityPopup(false, false);

            if (string.IsNullOrEmpty(_dataCache.Token))
            {
                // The registration reference is split into its first four characters and the rest.
                // For "ABCD1234" that gives "ABCD" and "1234". A non-null reference shorter than
                // four characters makes Substring throw, and a null reference passes null for both
                // parts.
                var accessToken = await _cloudApi.GetUserTokenAsync(
                    _dataCache.Reference?.Substring(0, 4),
                    _dataCache.Reference?.Substring(4)).ConfigureAwait(true);

                if (accessToken != null)
                {
                    // Accesstoken is preferred; Token is used only when Accesstoken is null.
                    _dataCache.Token = accessToken.Accesstoken ?? accessToken.Token;
                    _dataCache.RefreshToken = accessToken.RefreshToken;
                    // A missing ExpiresIn defaults to 3600 seconds, so the token counts as valid
                    // for one hour from now.
                    _dataCache.TokenExpires = DateTime.Now.AddSeconds(accessToken.ExpiresIn ?? 3600);
                }
            }

            var stateMachine =
                AutoFacResolver.Resolve<NewRegistrationStateMachine>();
            // A token that is still empty after the fetch goes to the else branch, which shows an
            // error and fires PreviousState.
            if (!String.IsNullOrEmpty(_dataCache.Token))
            {
                await _cloudApi.SetAnonymousUserInfo(_dataCache.Token, AnonymousUserCentId);

                // Demo user emails get a fixed password; every other account gets a generated
                // 10-character password.
                var generatedPassword = _dataCache.RegisteringUsername.IsDemoUserEmail()
                    ? "DEMO_USER_PASSWORD"
                    : PasswordUtility.GeneratePassword(10);

                // The reset sends the same value as the new password and its confirmation, using
                // the account email from the cached Me.
                await _cloudApi.ResetPasswordAsync(_dataCache.Me.Account.Email, _dataCache.Token, generatedPassword,
                    generatedPassword);

                // refresh the Me object from the server since we know we have a good account.
                _dataCache.Me = await _cloudApi.GetMeAsync(_dataCache.Token);
                // If Me cannot be reloaded, the user sees an error and the app is closed through
                // IQuitService instead of going on with registration.
                if (_dataCache.Me == null)
                {
                    await _popupService.HideActivityPopup();
                    await _popupService.DisplayMessage(AppResources.CreatePassword_MeErrorTitle, AppResources.CreatePassword_MeErrorMessage, AppResources.CreatePassword_MeErrorOK);
                    DependencyService.Get<IQuitService>().QuitApp();
                }
                else
                {
                    _dataCache.Password = generatedPassword;
                    var settingsRepository = AutoFacResolver.Resolve<BranelinRepository>();
                    var settings = await settingsRepository.GetSettingsAsync().ConfigureAwait(true);
                    // An existing stored Settings row is updated in place; a new one is created
                    // only when none is stored.
                    if (settings == null)
                    {
                        settings = new Models.DB.Settings();
                    }

                    settings.Id = _dataCache.Me.Id;
                    settings.Username = _dataCache.Me.Account.Username;
                    // The password is written to the cache and to the stored settings together, so
                    // both hold the generated value.
                    _dataCache.Password = settings.Password = generatedPassword;
                    settings.Token = _dataCache.Token;
                    settings.Location = HttpServiceUtils.APILocation;
                    settings.LocationServer = _cloudApi.ApiServerUrl;
                    settings.TargetServer = (int)HttpServiceUtils.CurrentApiServer;
                    await settingsRepository.InsertSettingsAsync(settings).ConfigureAwait(true);
                
                    _dataCache.LoggedOut = false;
                
                    // This call is not awaited, so the state transition below does not wait for
                    // the app version to reach the server.
                    _cloudApi.SetUserSettings(_dataCache.Token, new UserSettings(){ AppVersion = ReflectionStuff.SoftwareVersion()});
                
                    // NextState is fired only once the settings are saved and the user is marked
                    // logged in.
                    await stateMachine.SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);
                }
            }
            else
            {
                await _popupService.HideActivityPopup();
                await _popupService.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.CreatePassword_MeErrorMessage, AppResources.CreatePassword_MeErrorOK).ConfigureAwait(true);
                await stateMachine.SubMachineStates.Fire(StateEvent.PreviousState);
            }
            await _popupService.HideActivityPopup();
        }
        
        private async Task SaveRegistrationStateMachine_OnSaveUserState(object sender, EventArgs e)
        { 
            await _popupService.ShowActivityPopup(false, false);
            
            // The update sends the cached profile, the password and the token. A null Gender is
            // sent as the enum value for 0.
            var (saveUserSuccess, error) = await _cloudApi.UpdateAccountInfoAsync(
                _dataCache.Me.FirstName,
                _dataCache.Me.LastName,
                _dataCache.Me.Account.Email,
                _dataCache.Me.Account.Phone,
                _dataCache.Password,
                (Services.BranelinCloudAPI.Gender)_dataCache.Me.Gender.GetValueOrDefault(0),
                _dataCache.Token).ConfigureAwait(true);   
            
            if (saveUserSuccess)
            {
                var settingsRepository = AutoFacResolver.Resolve<BranelinRepository>();
                // A new Settings record is built from the cached profile and server details rather
                // than loaded from storage.
                var settings = new Models.DB.Settings()
                {
                    Id = _dataCache.Me.Id,
                    Username = _dataCache.Me.Account.Username,
                    Password = _dataCache.Password,
                    Location = HttpServiceUtils.APILocation,
                    LocationServer = _cloudApi.ApiServerUrl,
                    TargetServer = (int)HttpServiceUtils.CurrentApiServer
                };
                await settingsRepository.InsertSettingsAsync(settings).ConfigureAwait(true);
                // Enroll the user in communications
                await _cloudApi.EnrollUserCommunications(_dataCache.Me?.Id).ConfigureAwait(true);

                var featureFlags = await _cloudApi.GetFeatureFlagsAsync(_dataCache.Token).ConfigureAwait(true);
                // A null response leaves the existing flags in place; otherwise the store is
                // cleared and refilled, so flags absent from the response are dropped.
                if (featureFlags != null)
                {
                    FeatureFlagsStore.FeatureFlags.Clear();
                    foreach (KeyValuePair<string, bool> flag in featureFlags)
                    {
                        FeatureFlagsStore.FeatureFlags.Add(flag.Key, flag.Value);
                    }
                }

                // Ethnicity is sent only when the profile has one. A failed update is logged with
                // the user id and does not stop registration.
                if (!string.IsNullOrEmpty(_dataCache.Me.Ethnicity))
                {
                    var (update, ethnicityError) = await _cloudApi.UpdateEthnicityAsync(
                        _dataCache.Me.Ethnicity, _dataCache.Token);
                    if (!update)
                    {
                        _debugService.TrackError(new Exception("Error saving Ethnicity"), new Dictionary<string, string>{ {"UserID", _dataCache?.Me?.Id} });
                    }
                }

                var stateMachine =
                    AutoFacResolver.Resolve<NewRegistrationStateMachine>();
                // NextState is fired only after a successful account update; on failure the user
                // stays on this state and sees the error.
                await stateMachine.SubMachineStates.Fire(StateEvent.NextState);
            }
            else
            {
                // The server's message is shown when it has text; a blank message falls back to
                // the generic server error string.
                await _popupService.DisplayMessage(AppResources.FLEPView_ErrorLoginTitle, string.IsNullOrWhiteSpace(error.Message) ? AppResources.GenericServerError : error.Message, null, AppResources.FLEPView_ErrorCancelButton).ConfigureAwait(true);
            }
            await _popupService.HideActivityPopup();
        }

        private async Task NewRegistrationStateMachine_OnSupportViewState(object sender, object args)
        {
            if (_branelinSupportView == null)
            {
                _branelinSupportView = AutoFacResolver.Resolve<BranelinSupportView>();
            }

            if (!TopOfStack(typeof(BranelinSupportView), out _))
            {
                if (PageOnStack(typeof(BranelinSupportView), out Page _))
                {
                    await PopToPage(_branelinSupportView).ConfigureAwait(true);
                }
                else
                {
                    _branelinSupportView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_branelinSupportView).ConfigureAwait(true);
                }
            }

            // The reference is passed to the support view only when args is a string; otherwise
            // the view keeps its earlier reference.
            if (args is string reference)
            {
                _branelinSupportView.Initialize(reference);
            }
            
            var analyticsEvent = new Dictionary<string, object>
            {
                {"name", "onboarding - couldn't find you"},
                { "Location", HttpServiceUtils.APILocation},
                { "TestServer", HttpServiceUtils.IsTestServer},
                { "Tz", TimeZoneInfo.Local.Id}
            };
            _eventService.TrackEvent("app_screen_viewed", analyticsEvent);
        }

        private async Task NewRegistrationStateMachine_OnSupportView2State(object sender, EventArgs e)
        {
            if (_branelinSupportView2 == null)
            {
                _branelinSupportView2 = AutoFacResolver.Resolve<BranelinSupportView2>();
            }

            if (!TopOfStack(typeof(BranelinSupportView2), out _))
            {
                if (PageOnStack(typeof(BranelinSupportView2), out Page _))
                {
                    await PopToPage(_branelinSupportView2).ConfigureAwait(true);
                }
                else
                {
                    _branelinSupportView2.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_branelinSupportView2).ConfigureAwait(true);
                }
            }
        }

        private async Task NewRegistrationStateMachine_OnFinalCongratsViewState(object sender, EventArgs e)
        {
            if (_finalCongratsView == null)
            {
                _finalCongratsView = AutoFacResolver.Resolve<FinalCongratsView>();
            }

            // The registration machine's SubMachineStates are handed to the view model before
            // navigation, so the congrats page can fire transitions itself.
            if (_finalCongratsView.BindingContext is FinalCongratsViewModel viewModel)
            {
                viewModel.SubMachineStates = AutoFacResolver.Resolve<NewRegistrationStateMachine>().SubMachineStates;
            }

            if (!TopOfStack(typeof(FinalCongratsView), out _))
            {
                if (PageOnStack(typeof(FinalCongratsView), out Page _))
                {
                    await PopToPage(_finalCongratsView).ConfigureAwait(true);
                }
                else
                {
                    _finalCongratsView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_finalCongratsView).ConfigureAwait(true);
                }
            }

            // A checkpoint is posted each time this state is entered, after the page is shown,
            // with the user id (null when Me is missing) and the anonymous id.
            await _cloudApi.PostInAppCheckpointAsync(_dataCache.Me?.Id, "RenneDex Final Congrats", AnonymousId).ConfigureAwait(true);
        }

        private async void NewRegistrationStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            // The page is popped before PreviousState fires, so the previous state's handler finds
            // its page already on top and skips its own navigation.
            await Application.Current.MainPage.Navigation.PopAsync().ConfigureAwait(true);
            var stateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
            await stateMachine.SubMachineStates.Fire(StateEvent.PreviousState).ConfigureAwait(true);
        }

        private async Task NewRegistrationStateMachine_LanguageView(object sender, EventArgs e)
        {
            if (_languageView == null)
            {
                _languageView = AutoFacResolver.Resolve<LanguageView>();
            }

            if (!TopOfStack(typeof(LanguageView), out _))
            {
                if (PageOnStack(typeof(LanguageView), out Page _))
                {
                    await PopToPage(_languageView).ConfigureAwait(true);
                }
                else
                {
                    _languageView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_languageView).ConfigureAwait(true);
                }
            }

            // The language page is the one registration page here with no back button.
            DisableBackButton(_languageView);
        }

        private async Task NewRegistrationStateMachine_OnGeneralInfoViewState(object sender, EventArgs e)
        {
            // GeneralInfoView is resolved on every entry rather than cached in a field.
            var generalInfoView = AutoFacResolver.Resolve<GeneralInfoView>();
            if (!TopOfStack(typeof(GeneralInfoView), out _))
            {
                generalInfoView.Parent = null;
                // The activity popup is shown only when the page still has to be pushed.
                await _popupService.ShowActivityPopup(false, false);
                await Application.Current.MainPage.Navigation.PushAsync(generalInfoView);
            }

            // Back is offered only when multi-language is enabled; otherwise the back button is
            // turned off.
            if(FeatureFlagsStore.IsMultiLanguageEnabled)
            {
                EnableBackButton(generalInfoView, NewRegistrationStateMachine_BackButtonClicked);
            }
            else
            {
                DisableBackButton(generalInfoView);
            }
        }

        private async Task NewRegistrationStateMachine_OnPrivacyPolicyViewState(object sender, EventArgs e)
        {
            if (_privacyPolicyView == null)
            {
                _privacyPolicyView = AutoFacResolver.Resolve<PrivacyPolicyView>();
            }

            var viewModel = (PrivacyPolicyViewModel)_privacyPolicyView.BindingContext;
            // Both flags are set on every entry, before navigation, so the reused view always
            // shows its continue button and review prompt in the registration flow.
            viewModel.IsContinueVisible = true;
            viewModel.IsPleaseReviewVisible = true;

            if (!TopOfStack(typeof(PrivacyPolicyView), out _))
            {
                if (PageOnStack(typeof(PrivacyPolicyView), out Page _))
                {
                    await PopToPage(_privacyPolicyView);
                }
                else
                {
                    _privacyPolicyView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_privacyPolicyView);
                }
            }

            // The back button fires PreviousState through the shared registration back handler.
            EnableBackButton(_privacyPolicyView, NewRegistrationStateMachine_BackButtonClicked);
        }

        private async Task NewRegistrationStateMachine_OnAgreementLinksViewState(object sender, EventArgs e)
        {
            if (_agreementLinksView == null)
            {
                _agreementLinksView = AutoFacResolver.Resolve<AgreementLinksView>();
            }

            if (!TopOfStack(typeof(AgreementLinksView), out _))
            {
                if (PageOnStack(typeof(AgreementLinksView), out Page _))
                {
                    await PopToPage(_agreementLinksView);
                }
                else
                {
                    _agreementLinksView.Parent = null;
                    await Application.Current.MainPage.Navigation.PushAsync(_agreementLinksView);
                }
            }

            EnableBackButton(_agreementLinksView, NewRegistrationStateMachine_BackButtonClicked);
        }

        public PainPickerView PainPickerView { get; set; }

        /// <summary>
        /// Going to a PainPicker step can come from frontpain or backpain
        /// </summary>
        private async void PainPickerStateMachine_OnPainPicker(object sender, EventArgs e)
        {
            // When no PainPickerView is on the stack, a new one is resolved, stored in the
            // property, pushed, and given the back handler.
            if (!PageOnStack(typeof(PainPickerView), out Page page))
            {
                PainPickerView = AutoFacResolver.Resolve<PainPickerView>();
                await Application.Current.MainPage.Navigation.PushAsync(PainPickerView).ConfigureAwait(true);

                EnableBackButton(PainPickerView, BackButton_Pressed);
            }
            else
            {
                if (!TopOfStack(typeof(PainPickerView), out _))
                {
                    // When the picker is lower in the stack, the stack is popped back to the
                    // instance held in the property.
                    await PopToPage(PainPickerView);
                }
                else
                {
                    // When the picker is already on top, the property is pointed at that page so
                    // it refers to the instance on screen.
                    PainPickerView = (PainPickerView)page;
                }
            }
        }
    }

}
