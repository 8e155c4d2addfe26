/*
 * Handles the reset-password screen. The save command trims and validates both entries, requires
 * them to match, and only then calls the cloud API with the cached account email and token. On
 * success it rewrites the stored login settings with the new password and current server details,
 * flags the cache, and advances the reset sub-machine. On failure it shows a popup and changes
 * nothing. Dispose must be called to drop the event subscription made in the constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RenneDex.ViewModels
{
    public class ResetPasswordViewModel : ViewModel, IDisposable
    {

        private readonly RenneDex.StateMachine.ResetPassStateMachine resetPassStateMachine;
        private readonly Repositories.BranelinRepository settingsRepository;
        private readonly Services.BranelinCloudAPI _cloudApi;
        private readonly Services.IPopupService _popupService;
        private readonly DataAccess.Services.IDataCache _dataCache;

        #region events
        public ICommand SavePasswordCommand => new AsyncCommand(async () =>
        {
            // Trimmed copies go into the backing fields, so validation, the equality check and the
            // server call all see the same values without raising change notifications.
            password1 = Password1?.Trim();
            password2 = Password2?.Trim();

            //check passwords confirm w/ validator
            var allValidators = new Services.Validators.PasswordValidationCollection();

            // Each entry is validated on its own and the match check is separate, so two equal but
            // invalid entries still fail.
            var result1 = allValidators.Validate(new Services.Validators.ValidPassword { Password = password1 });
            var result2 = allValidators.Validate(new Services.Validators.ValidPassword { Password = password2 });

            if (!result1.IsValid || !result2.IsValid || password1 != password2)
            {
                await _popupService.DisplayMessage(Strings.AppResources.LoginView_ErrorLoginTitle, Strings.AppResources.ResetPassword_ErrorLoginMessage,
                                                           cancelButton: Strings.AppResources.ResetPassword_ErrorLoginCancelButton);
                return;
            }

            // The activity popup covers the server round trip and is hidden before the result is
            // examined, so it closes whether the call reports success or failure.
            await _popupService.ShowActivityPopup(false, false);

            var result = await _cloudApi.ResetPasswordAsync(_dataCache.Me.Account.Email, _dataCache.Token, password1, password2);

            await _popupService.HideActivityPopup();

            // Item1 is the success flag; Item2 carries the error whose Message is shown on
            // failure.
            if (result.Item1)
            {
                //update settings to match whatever the server accepted
                var oldsettings = await settingsRepository.GetSettingsAsync();
                // Settings are loaded, overwritten field by field and inserted back, so any stored
                // field not set here keeps its old value.
                oldsettings.Id = _dataCache.Me.Id;
                oldsettings.Username = _dataCache.Me.Account.Username;
                // The chained assignment puts the new password into both the cache and the saved
                // settings.
                _dataCache.Password = oldsettings.Password = password1;
                oldsettings.Token = _dataCache.Token;
                oldsettings.Location = Services.HttpServiceUtils.APILocation;
                oldsettings.LocationServer = _cloudApi.ApiServerUrl;
                oldsettings.TargetServer = (int)Services.HttpServiceUtils.CurrentApiServer;
                await settingsRepository.InsertSettingsAsync(oldsettings);

                _dataCache.PasswordReset = true;
                
                // Advancing the reset sub-machine can reach its done state, which
                // StateMachine_OnDoneState turns into a step of the login state machine.
                await resetPassStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
            }
            else
            {
                var error = result.Item2;
                // An empty or whitespace server message falls back to the generic error text.
                await _popupService.DisplayMessage(Strings.AppResources.LoginView_ErrorLoginTitle, string.IsNullOrWhiteSpace(error.Message) ? Strings.AppResources.GenericServerError : error.Message,
                                                           cancelButton: Strings.AppResources.ResetPassword_ErrorLoginCancelButton);
            }
        });
        #endregion

        #region properties
        public string TitleText => Strings.AppResources.ResetPassword_Title;

        string password1;
        public string Password1
        {
            get => password1;
            set => Set(ref password1, value);
        }

        string password2;
        public string Password2
        {
            get => password2;
            set => Set(ref password2, value);
        }
        public string Password1Placeholder => Strings.AppResources.ResetPassword_Password1Placeholder;
        public string Password2Placeholder => Strings.AppResources.ResetPassword_Password2Placeholder;
        public string SavePasswordButton => Strings.AppResources.ResetPassword_SavePassword;

        bool isPassword1;
        public bool IsPassword1
        {
            get => isPassword1;
            set => Set(ref isPassword1, value);
        }

        bool isPassword2;
        public bool IsPassword2
        {
            get => isPassword2;
            set => Set(ref isPassword2, value);
        }
        #endregion
        public ResetPasswordViewModel(RenneDex.StateMachine.ResetPassStateMachine stateMachine, Repositories.BranelinRepository settingsRepository, Services.BranelinCloudAPI branelinCloudApi, Services.IPopupService popupService, DataAccess.Services.IDataCache dataCache)
        {
            _cloudApi = branelinCloudApi;
            _popupService = popupService;
            _dataCache = dataCache;

            if (stateMachine != null)
            {
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                resetPassStateMachine = stateMachine;
            }
            if (settingsRepository != null)
            {
                this.settingsRepository = settingsRepository;
            }
        }

        /// <summary>
        /// Resolves the login state machine from the container and fires NextState without
        /// awaiting, because the event handler returns void.
        /// </summary>
        private void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            var machine = AutoFacResolver.Resolve<StateMachine.LoginStateMachine>();
            _ = machine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor so the state machine no longer
                // references this view model.
                if (resetPassStateMachine != null)
                {
                    resetPassStateMachine.OnDoneState -= StateMachine_OnDoneState;
                }
            }
        }
        #endregion
    }
}
