/*
 * Drives the welcome part of sign-up by reacting to two registration state machine events. On the
 * compatibility event it checks the network, configures the API location and server, and asks the
 * cloud API whether this app version is allowed. It then advances, retries, offers an update or
 * forces one. On the welcome event it applies the saved culture and chooses the next registration
 * event from the cached auth code, activation username and profile. The constructor subscribes
 * both handlers and Dispose removes them.
 */
using System;
using System.Text.RegularExpressions;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppResources = RenneDex.Strings.AppResources;

namespace RenneDex.ViewModels.Registration
{
    public class WelcomeViewModel : ViewModel, IDisposable
    {
        private const int MaxAttempts = 3;
        /// <summary>
        /// Counts rechecks fired for Error results over this instance's lifetime; the shown code
        /// never resets it.
        /// </summary>
        private int _checkCompatAttempts;
        private readonly NewRegistrationStateMachine _newRegStateMachine;
        private readonly BranelinRepository _settingsRepository;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;

        public WelcomeViewModel(NewRegistrationStateMachine stateMachine, BranelinRepository repository, BranelinCloudAPI branelinCloudApi, IPopupService popupService, IDataCache dataCache)
        {
            this._cloudApi = branelinCloudApi;
            this._popupService = popupService;
            this._dataCache = dataCache;

            if (stateMachine != null)
            {
                // The handlers run whenever the state machine raises these events, so the view
                // model reacts to state changes instead of being called directly.
                stateMachine.OnCheckCompatState += this.StateMachine_OnCheckCompatState;
                stateMachine.OnWelcomeState += this.StateMachine_OnWelcomeState; ;
                this._newRegStateMachine = stateMachine;
            }

            if (repository != null)
            {
                _settingsRepository = repository;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler; ConfigureAwait(true) makes later
        /// steps resume on the captured context, typically the UI thread.
        /// </summary>
        private async void StateMachine_OnCheckCompatState(object sender, EventArgs e)
        {
            // Without internet the popup is shown and no state event is fired, so the flow stays
            // where it is.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await this._popupService.ShowNoInternet(InternetConnectionViewModel.LocalState.AtStartup);
                return;
            }

            // The compatibility check runs only when no new state machine is flagged and no
            // activation username is cached; otherwise the final else goes straight to the next
            // state.
            if (!this._dataCache.HaveNewStateMachine && string.IsNullOrEmpty(this._dataCache.ActivateUsername))
            {
                await this._popupService.ShowActivityPopup();

                // Android reports the Android product string; every other platform, not only iOS,
                // reports the iOS one.
                var product = "NTA-iOS";
                if (Device.RuntimePlatform == Device.Android)
                {
                    product = "NTA-Android";
                }

                var settings = await this._settingsRepository.GetSettingsAsync().ConfigureAwait(true);
                if (settings != null)
                {
                    // Uses the stored location if it is set, else keeps a location already on
                    // HttpServiceUtils, else falls back to the US location resource; an empty
                    // stored location with no current value yields the US location.
                    HttpServiceUtils.APILocation = string.IsNullOrEmpty(settings.Location)
                                                ? string.IsNullOrEmpty(HttpServiceUtils.APILocation)
                                                ? AppResources.LoginView_Location_US
                                                : HttpServiceUtils.APILocation
                                                : settings.Location;
                    HttpServiceUtils.CurrentApiServer = (HttpServiceUtils.ApiTarget)settings.TargetServer;
                    await HttpServiceUtils.InitServerAPIs(this._settingsRepository, this._cloudApi).ConfigureAwait(true);
                }
                else
                {
                    // With no stored settings the US location and the live server are used, and
                    // the base address is passed explicitly because there is no repository.
                    HttpServiceUtils.APILocation = AppResources.LoginView_Location_US;
                    HttpServiceUtils.CurrentApiServer = HttpServiceUtils.ApiTarget.Live;
                    await HttpServiceUtils.InitServerAPIs(null, this._cloudApi, "https://api.sample-service.example/").ConfigureAwait(true);
                }
                // Sends the product string and the running software version; the result selects
                // one of four branches below.
                BranelinCloudAPI.AppCompatibilityEnum appCompat =
                    await this._cloudApi.CheckAppCompatibilityAsync(product, ReflectionStuff.SoftwareVersion()).ConfigureAwait(true);
                if (appCompat == BranelinCloudAPI.AppCompatibilityEnum.OK)
                {
                    await this._newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                }
                else if (appCompat == BranelinCloudAPI.AppCompatibilityEnum.Black)
                {
                    await this._popupService.HideActivityPopup();

                    // A Black result forces an update. Accepting opens the platform store page,
                    // and on Android a message is shown if the store link can't be opened. The app
                    // quits after this if block, whichever button was chosen.
                    if (await this._popupService.DisplayMessage(AppResources.AppCompat_ForceUpgradeTitle,
                                                                AppResources.AppCompat_ForceUpgradeText,
                                                                AppResources.AppCompat_ForceUpgradeUpdate,
                                                                AppResources.AppCompat_ForceUpgradeQuit, false).ConfigureAwait(true))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/us/app/sample-app/id0000000000")).ConfigureAwait(true);
                        }
                        else if (await Launcher.CanOpenAsync(new Uri("market://details?id=com.example.app")))
                        {
                            await Launcher.OpenAsync(new Uri("market://details?id=com.example.app")).ConfigureAwait(true);
                        }
                        else
                        {
                            await this._popupService.DisplayMessage(AppResources.AppCompat_NoPlayTitle,
                                                                    AppResources.AppCompat_NoPlayMessage,
                                                                    null,
                                                                    AppResources.AppCompat_ErrorLoginCancelButton, true).ConfigureAwait(true);
                        }
                    }

                    DependencyService.Get<IQuitService>().QuitApp();
                }
                else if (appCompat == BranelinCloudAPI.AppCompatibilityEnum.Error)
                {
                    // An Error result triggers a recheck while the counter is 0, 1 or 2. The
                    // fourth Error result, seen with the counter at 3, shows the server error and
                    // quits.
                    if (this._checkCompatAttempts < MaxAttempts)
                    {
                        this._checkCompatAttempts++;
                        // This fires the recheck event instead of advancing, and the activity
                        // popup is left showing.
                        await this._newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ReCheckAppCompat).ConfigureAwait(true);
                    }
                    else
                    {
                        await this._popupService.HideActivityPopup();

                        await this._popupService.DisplayMessage(AppResources.LoginView_ErrorLoginTitle,
                                                                AppResources.GenericServerError,
                                                                null,
                                                                AppResources.AppCompat_ErrorLoginCancelButton).ConfigureAwait(true);

                        DependencyService.Get<IQuitService>().QuitApp();
                    }
                }
                else
                {
                    // Any other result is treated as an optional update: accepting opens the store
                    // and then quits, while declining continues to the next state on the current
                    // version.
                    await this._popupService.HideActivityPopup();

                    if (await this._popupService.DisplayMessage(AppResources.AppCompat_UpgradeTitle,
                                                                AppResources.AppCompat_UpgradeText,
                                                                AppResources.AppCompat_UpgradeYes,
                                                                AppResources.AppCompat_UpgradeNo).ConfigureAwait(true))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/us/app/sample-app/id0000000000")).ConfigureAwait(true);
                        }
                        else if (await Launcher.CanOpenAsync(new Uri("market://details?id=com.example.app")))
                        {
                            await Launcher.OpenAsync(new Uri("market://details?id=com.example.app")).ConfigureAwait(true);
                        }
                        else
                        {
                            await this._popupService.DisplayMessage(AppResources.AppCompat_NoPlayTitle,
                                                                    AppResources.AppCompat_NoPlayMessage,
                                                                    null,
                                                                    AppResources.AppCompat_ErrorLoginCancelButton, true).ConfigureAwait(true);
                        }

                        DependencyService.Get<IQuitService>().QuitApp();
                    }
                    else
                    {
                        await this._newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                    }
                }
            }
            else
            {
                await this._newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Feature flags are initialised and the culture is applied before any routing decision is
        /// made.
        /// </summary>
        private async void StateMachine_OnWelcomeState(object sender, EventArgs e)
        {
            await this._popupService.ShowActivityPopup(false);

            await FeatureFlagsStore.Init();

            var preferences = await this._settingsRepository.GetPreferencesAsync();
            // The saved culture is applied only when it does not contain the current two-letter
            // language code. For example, saved fr-FR with current en switches to fr-FR, and saved
            // en-GB with current en is left alone. With no current culture the test uses en-US, so
            // en-GB would be applied.
            if (!string.IsNullOrEmpty(preferences?.CultureCode))
            {
                if (!preferences.CultureCode.Contains(AppResources.Culture?.TwoLetterISOLanguageName ??"en-US"))
                    AppResources.Culture = new System.Globalization.CultureInfo(preferences.CultureCode);
            }

            var isAuthCode = false;
            if (!string.IsNullOrWhiteSpace(this._dataCache.AuthCode))
            {
                // Accepts an optional leading tilde followed by exactly ten digits, such as
                // 0123456789 or ~0123456789; 12345 or any code with letters fails.
                Regex sampleRegex = new Regex("^[~]?[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]$");

                isAuthCode = sampleRegex.IsMatch(this._dataCache.AuthCode);
                if (!isAuthCode)
                {
                    // A cached value that fails the pattern is cleared so later checks treat it as
                    // absent.
                    this._dataCache.AuthCode = string.Empty;
                }
            }

            if (isAuthCode)
            {
                await this._popupService.HideActivityPopup();
                await this._newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.AuthCodeUserEvent);
            }
            else
            {
                // With no activation username, an existing profile whose Gender is null or 0 goes
                // to activation. A missing profile, or one with a gender set, goes to the
                // returning-user login event.
                if (string.IsNullOrEmpty(this._dataCache.ActivateUsername))
                {
                    if (this._dataCache.Me != null && (this._dataCache.Me.Gender == null || this._dataCache.Me.Gender == 0))
                    {
                        await this._popupService.HideActivityPopup();
                        await this._newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ActivateUserEvent);
                    }
                    else
                    {
                        await this._newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.LogInReturningPressedEvent);
                    }
                }
                else if (!string.IsNullOrEmpty(this._dataCache.ActivateUsername))
                {
                    // Builds a minimal profile that uses the activation username as both username
                    // and email, then clears the cached username so it is used only once.
                    this._dataCache.Me = new MeObject { Account = new Account { Username = this._dataCache.ActivateUsername, Email = this._dataCache.ActivateUsername } };
                    this._dataCache.ActivateUsername = string.Empty;

                    await this._popupService.HideActivityPopup();
                    await this._newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ActivateUserEvent);
                }
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the handlers added in the constructor so the state machine stops calling into
        /// this instance; this happens only when the flag is true, as on the public Dispose path.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            if (dispose && this._newRegStateMachine != null)
            {
                this._newRegStateMachine.OnCheckCompatState -= this.StateMachine_OnCheckCompatState;
                this._newRegStateMachine.OnWelcomeState -= this.StateMachine_OnWelcomeState;
            }
        }
        #endregion
    }
}
