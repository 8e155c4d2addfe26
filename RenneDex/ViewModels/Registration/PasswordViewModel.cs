/*
 * Backs a registration screen where the user types a new password twice and confirms it. The Next
 * command trims both entries, checks that they match and that each passes the password validation
 * rules, and on failure shows an error popup and re-enables the button. On success it gets a token
 * if none is held, resets the password, reloads the user record, saves settings locally and moves
 * the registration state machine on. The executeNext flag and the two password fields together
 * decide whether Next can run. A separate command toggles masking and swaps the eye icon.
 */
namespace RenneDex.ViewModels.Registration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using FluentValidation.Results;
    using RenneDex.DeviceInterface;
    using RenneDex.Models.BranelinAPI;
    using RenneDex.Repositories;
    using RenneDex.Services;
    using RenneDex.Services.Validators;
    using RenneDex.StateMachine.Registration;
    using RenneDex.Strings;
    using Xamarin.Forms;

    public class PasswordViewModel : ViewModel, IDisposable
    {
        readonly NewRegistrationStateMachine newRegistrationStateMachine;
        readonly BranelinRepository settingsRepository;
        /// <summary>
        /// Starts false, so Next stays disabled until something sets ExecuteNext to true;
        /// NextButtonTask itself sets it back to true only on its error paths.
        /// </summary>
        bool executeNext = false;
        /// <summary>
        /// The setter also re-evaluates the command's CanExecute so a bound button picks up the new
        /// enabled state.
        /// </summary>
        public bool ExecuteNext
        {
            get
            {
                return executeNext;
            }
            set
            {
                Set(ref executeNext, value);
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        ICommand _nextButtonCommand;
        public ICommand NextButtonCommand
        {
            get
            {
                // Created lazily and kept, so every setter that casts NextButtonCommand to Command
                // refreshes the same instance; the first such cast creates it.
                if (_nextButtonCommand == null)
                {
                    _nextButtonCommand = new Command(
                        async () => await NextButtonTask().ConfigureAwait(true),
                        () => {
                            // Whitespace-only entries count as non-empty here; they are trimmed
                            // only when the command runs.
                            return executeNext && !string.IsNullOrEmpty(password1) && !string.IsNullOrEmpty(password2);
                        });
                }
                return _nextButtonCommand;
            }
        }
        public async Task NextButtonTask()
        {
            // Clearing the flag and refreshing CanExecute before any await disables Next for the
            // whole run, so a second tap cannot start a parallel submission.
            executeNext = false;
            (NextButtonCommand as Command).ChangeCanExecute();
            PopupServices.ShowActivityPopup(AppResources.ResetPassword_Saving, false, true);
            // Trimmed values go straight into the backing fields, so the property setters and
            // their CanExecute refresh are skipped; for example " abc " becomes "abc" before
            // comparison and validation.
            password1 = Password1?.Trim();
            password2 = Password2?.Trim();
            var deviceId = AutoFacResolver.Resolve<App>().GetDeviceId;
            await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceId, "RenneDex Next Button").ConfigureAwait(true);

            // Both entries are validated with the same rule set; the results are computed up front
            // but only consulted when the two entries match.
            var validPassword1 = new ValidPassword() { Password = password1 };
            var validPassword2 = new ValidPassword() { Password = password2 };
            var validationRules = new PasswordValidationCollection();
            ValidationResult pass1Validation = validationRules.Validate(validPassword1);
            ValidationResult pass2Validation = validationRules.Validate(validPassword2);
            // Mismatch is checked first, so a pair that differs gets the match message even if
            // either entry would also fail validation.
            if (password1 != password2)
            {
                await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceId, "RenneDex Password Error").ConfigureAwait(true);
                DependencyService.Get<ICleverTapService>().TrackEvent("Password mismatch error", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
                PopupServices.HideActivityPopup();

                await PopupServices.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.Registration_Password_Match, null, AppResources.ResetPassword_ErrorLoginCancelButton, false).ConfigureAwait(true);
                // Re-enabled only after the user dismisses the popup, so Next cannot be tapped
                // while the message is showing.
                executeNext = true;
                (NextButtonCommand as Command).ChangeCanExecute();
                return;
            }
            else if (!pass1Validation.IsValid || !pass2Validation.IsValid)
            {
                await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceId, "RenneDex Password Error").ConfigureAwait(true);
                // This event passes its properties as a dictionary, while the other tracking calls
                // pass a single key and value.
                var pwdMap = new Dictionary<string, object>() { { "DeviceId", deviceId } };
                DependencyService.Get<ICleverTapService>().TrackEvent("Password error", pwdMap);
                PopupServices.HideActivityPopup();
                await PopupServices.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.Registration_Password_Min, null, AppResources.ResetPassword_ErrorLoginCancelButton, false).ConfigureAwait(true);
                executeNext = true;
                (NextButtonCommand as Command).ChangeCanExecute();
                return;
            }
            else
            {
                DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Next on Password screen", "DeviceId", deviceId);
                // Get Token
                if (string.IsNullOrEmpty(DataService.Token))
                {
                    // The stored reference is split into its first four characters and the
                    // remainder, so "ABCD1234" is sent as "ABCD" and "1234"; this needs a
                    // reference of at least four characters, and a null reference sends null for
                    // both.
                    AccessToken token = await _cloudApi.GetUserTokenAsync(DataService.Reference?.Substring(0, 4), DataService.Reference?.Substring(4)).ConfigureAwait(true);
                    if (token != null)
                    {
                        // Accesstoken is preferred and Token is used only when it is null; the GMT
                        // expiry is kept in local time.
                        DataService.Token = token.Accesstoken ?? token.Token;
                        DataService.RefreshToken = token.RefreshToken;
                        DataService.TokenExpires = token.ExpiresGMT.ToLocalTime();
                    }
                }

                // Still empty here means no token was held and none was obtained, which leads to
                // the error popup further down. The reset call reads the email from the current Me
                // record, so that record must already be loaded.
                if (!string.IsNullOrEmpty(DataService.Token))
                {
                    // Set the password to the New Password.
                    await _cloudApi.ResetPasswordAsync(
                        DataService.Me.Account.Email,
                        DataService.Token,
                        password1,
                        password2).ConfigureAwait(true);

                    // retrieve me with new token
                    DataService.Me = await _cloudApi.GetMeAsync(DataService.Token).ConfigureAwait(true);
                    // A null reload is treated as failure; executeNext is set back to true, and
                    // the shared ChangeCanExecute after the branches makes that visible.
                    if (DataService.Me is null)
                    {
                        PopupServices.HideActivityPopup();
                        await PopupServices.DisplayMessage(AppResources.CreatePassword_MeErrorTitle, AppResources.CreatePassword_MeErrorMessage, AppResources.CreatePassword_MeErrorOK).ConfigureAwait(true);
                        executeNext = true;
                    }
                    else
                    {
                        DataService.Password = password1;

                        // Update settings in database.
                        var settings = await this.settingsRepository.GetSettingsAsync().ConfigureAwait(true);
                        // With no stored row a fresh Settings object is filled in;
                        // InsertSettingsAsync is called in both cases.
                        if (settings is null)
                        {
                            settings = new Models.DB.Settings();
                        }
                        // Id and username come from the freshly reloaded Me record, not from
                        // earlier state.
                        settings.Id = DataService.Me.Id;
                        settings.Username = DataService.Me.Account.Username;
                        DataService.Password = settings.Password = password1;
                        settings.Token = DataService.Token;
                        settings.Location = HttpServiceUtils.APILocation;
                        settings.LocationServer = HttpServiceUtils.APIServerLocation;
                        // The current API server is stored as its integer value together with both
                        // location strings.
                        settings.TargetServer = (int)HttpServiceUtils.CurrentApiServer;
                        await this.settingsRepository.InsertSettingsAsync(settings).ConfigureAwait(true);

                        DataService.LoggedOut = false;
                        await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id, "RenneDex Password", deviceId).ConfigureAwait(true);

                        DependencyService.Get<ICleverTapService>().TrackEvent("User Enrolled (Password Set)", "DeviceId", deviceId);

                        // A null or false IsLatestTandCAccepted means the latest terms are not
                        // accepted. Then TandCAgreed decides the route: false fires TandCEvent,
                        // true fires NextState. When the terms are accepted, NextState fires
                        // regardless of TandCAgreed.
                        if (DataService.Me is null || !DataService.Me.IsLatestTandCAccepted.HasValue || DataService.Me.IsLatestTandCAccepted == false)
                        {
                            if (!DataService.TandCAgreed)
                            {
                                await newRegistrationStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.TandCEvent).ConfigureAwait(true);
                            }
                            else
                            {
                                await newRegistrationStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                            }
                        }
                        else
                        {
                            await newRegistrationStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                        }
                    }
                }
                else
                {
                    PopupServices.HideActivityPopup();
                    await PopupServices.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.CreatePassword_MeErrorMessage, AppResources.CreatePassword_MeErrorOK).ConfigureAwait(true);
                    executeNext = true;
                }
                // Runs after every branch of the valid-password path, including the error branches
                // that already hid the popup, so the popup is gone before the command is
                // refreshed.
                PopupServices.HideActivityPopup();
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property; toggling IsPassword first means
        /// the branch below sees the new value.
        /// </summary>
        public ICommand ShowCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        IsPassword = !IsPassword;
                        // The true branch loads the open-eye icon and the show text, and the false
                        // branch loads the locked-eye icon and the hide text, so the label always
                        // offers the opposite of the current state.
                        if (IsPassword)
                        {
                            EyeSVG = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye.svg").ConfigureAwait(true);
                            ShowHideText = AppResources.Registration_ShowPassword;

                            DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Hide Password", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
                        }
                        else
                        {
                            EyeSVG = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.eye_locked.svg").ConfigureAwait(true);
                            ShowHideText = AppResources.Registration_HidePassword;
                            DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Show Password", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
                        }
                    });
            }
        }

        private string eyeSVG;
        public string EyeSVG
        {
            get { return eyeSVG; }
            set { Set(ref eyeSVG, value); }
        }


        string password1 = null;
        public string Password1
        {
            get
            {
                return password1;
            }
            set
            {
                Set(ref password1, value);
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        string password2 = null;
        public string Password2
        {
            get
            {
                return password2;
            }
            set
            {
                Set(ref password2, value);
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Starts false, which matches the hide text the constructor sets as the initial label.
        /// </summary>
        private bool isPassword = false;
        public bool IsPassword
        {
            get { return isPassword; }
            set { Set(ref isPassword, value); }
        }

        private string showHideText;
        public string ShowHideText
        {
            get
            {
                return showHideText;
            }
            set
            {
                Set(ref showHideText, value);
            }
        }

        /// <summary>
        /// Lets the entry background show which API server the app is using.
        /// </summary>
        private Color textBackColor;
        public Color TextBackColor
        {
            get
            {
                return textBackColor;
            }
            set
            {
                Set(ref textBackColor, value);
            }
        }

        public PasswordViewModel(NewRegistrationStateMachine stateMachine, BranelinRepository branelinRepository, BranelinCloudAPI branelinCloudApi)
            : base(branelinCloudApi)
        {
            // A null argument leaves the matching field at its default.
            if (stateMachine != null)
            {
                this.newRegistrationStateMachine = stateMachine;
            }
            if (branelinRepository != null)
            {
                this.settingsRepository = branelinRepository;
            }

            ShowHideText = AppResources.Registration_HidePassword;
            // The test server is checked before pre-production, so if both flags are true the test
            // colour wins; any other server gets white.
            if (HttpServiceUtils.IsTestServer)
            {
                TextBackColor = Color.PaleVioletRed;
            }
            else
            if (HttpServiceUtils.IsPreProdServer)
            {
                TextBackColor = Color.PaleTurquoise;
            }
            else
            {
                TextBackColor = Color.White;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// The usual dispose pattern; the protected overload has an empty body, so disposing
        /// releases nothing and only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
