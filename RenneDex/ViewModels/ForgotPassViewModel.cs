/*
 * Backs the forgot-password screen. One command asks for an e-mail address and requests a reset
 * mail. Text typed into the code field goes to BranelinUtils.CheckStringForPin with OnHavePin as
 * the callback. OnHavePin exchanges the pin for a token, and LogIn loads the user into IDataCache,
 * then fires SuccessfulLogin on the forgot-password state machine. This view model handles that
 * machine's events: on successful login it stores settings and moves the login machine to
 * ResetPass, and on done or back it fires NextState.
 */
using System;
using RenneDex.StateMachine;
using RenneDex.Controls;
using RenneDex.Strings;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.Models.BranelinAPI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.DataAccess.Services;
using RenneDex.DataAccess.Models;

namespace RenneDex.ViewModels
{
    public class ForgotPassViewModel : ViewModel, IDisposable
    {
        private readonly ForgotPassStateMachine forgotPassStateMachine;
        private readonly BranelinRepository branelinRepository;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;

        private string authCode;
        /// <summary>
        /// Expression-bodied, so every read creates a new AsyncCommand. A cancelled or empty prompt
        /// does nothing; otherwise the busy popup covers the reset request, and the confirmation
        /// follows once the request completes, without reading its result.
        /// </summary>
        public ICommand RequestPasswordCommand => new AsyncCommand(async () =>
        {
            var result = await _popupService.DisplayPrompt(AppResources.ForgotPass_RequestTitle, AppResources.ForgotPass_RequestInstructions, AppResources.ForgotPass_RequestPlaceholder, AppResources.ForgotPass_RequestOKButton, AppResources.ForgotPass_RequestCancelButton, Keyboard.Email);
            if (result.Ok && !String.IsNullOrEmpty(result.Text))
            {
                await _popupService.ShowActivityPopup();
                await HttpServiceUtils.RequestPasswordResetAsync(result.Text, _cloudApi);
                await _popupService.HideActivityPopup();
                
                await _popupService.DisplayMessage(AppResources.ForgotPass_RequestDoneTitle, AppResources.ForgotPass_RequestDoneMessage, AppResources.ForgotPass_RequestOKButton);
            }
            
        });
        public string AuthCode
        {
            get => authCode;
            set => Set(ref authCode, value);
        }
        
        /// <summary>
        /// A null repository or state machine leaves the matching field null, and for a null
        /// machine no handlers are attached.
        /// </summary>
        public ForgotPassViewModel(BranelinRepository repository, ForgotPassStateMachine stateMachine, BranelinCloudAPI branelinCloudApi, IPopupService popupService, IDataCache dataCache)
        {
            _cloudApi = branelinCloudApi;
            _popupService = popupService;
            _dataCache = dataCache;
            if (repository != null)
            {
                branelinRepository = repository;
            }

            if (stateMachine != null)
            {
                stateMachine.OnSuccessfulLogin += StateMachine_OnSuccessfulLogin;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                forgotPassStateMachine = stateMachine;
            }

        }

        /// <summary>
        /// async void event handler. It reads Me and Token from the cache, which LogIn fills before
        /// firing SuccessfulLogin, saves them with the current API location and server, and only
        /// then moves the login machine to ResetPass.
        /// </summary>
        private async void StateMachine_OnSuccessfulLogin(object sender, EventArgs e)
        {
            MeObject me = _dataCache.Me;
            await branelinRepository.InsertSettingsAsync(new Settings()
            {
                Id = me.Id,
                Username = me.Account.Username,
                Location = HttpServiceUtils.APILocation,
                LocationServer = _cloudApi.ApiServerUrl,
                Token = _dataCache.Token,
                TargetServer = (int)HttpServiceUtils.CurrentApiServer
            });

            await AutoFacResolver.Resolve<LoginStateMachine>().SubMachineStates.Fire(LoginStateMachine.LoginStateEvent.ResetPass);
        }

        /// <summary>
        /// Done and back both return control to the login machine with NextState.
        /// </summary>
        private void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            AutoFacResolver.Resolve<LoginStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }



        /// <summary>
        /// isTest is passed to the token request. A null response hides the busy popup and shows
        /// the auth-code error; otherwise Accesstoken is preferred, with Token as the fallback.
        /// </summary>
        private async Task OnHavePin(string pin, bool isTest, bool isFeatureFlag)
        {
            await _popupService.ShowActivityPopup();

            AccessToken access = await HttpServiceUtils.GetApiTokenWithPinAsync(pin, isTest, _cloudApi);
            if (access != null)
            {
                await LogIn(access.Accesstoken ?? access.Token);
            }
            else
            {
                await _popupService.HideActivityPopup();
                
                await DisplayLoginError();
            }
        }

        /// <summary>
        /// Shows the busy popup again on entry. Success needs both a non-empty token and a non-null
        /// Me, and every path ends at the final hide, including the failure paths that hide and
        /// show the error first.
        /// </summary>
        private async Task LogIn(string token)
        {
            await _popupService.ShowActivityPopup();

            //can't log in if we don't have a token
            if (!string.IsNullOrEmpty(token))
            {
                _dataCache.Me = await _cloudApi.GetMeAsync(token);

                if (_dataCache.Me != null)
                {
                    // Summary, pin flag and token are cached before the machine is fired, because
                    // the OnSuccessfulLogin handler reads from this cache.
                    _dataCache.Me.HomeSummary = await _cloudApi.GetProgramTrainingSummary(token);
                    _dataCache.UsedPinToLogin = true;
                    _dataCache.Token = token;
                    
                    await forgotPassStateMachine!.SubMachineStates.Fire(ForgotPassStateMachine.ForgotPassStateEvent.SuccessfulLogin);
                }
                else
                {
                    await _popupService.HideActivityPopup();
                    
                    await DisplayLoginError();
                }
            }
            else
            {
                await _popupService.HideActivityPopup();
                
                await DisplayLoginError();
            }

            await _popupService.HideActivityPopup();
        }

        private async Task DisplayLoginError()
        {
            await _popupService.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.RequestPassword_AuthCodeError, null, AppResources.LoginView_ErrorLoginCancelButton);
        }

        /// <summary>
        /// Meant as a TextChanged handler: sender is cast to Entry, so any other sender type
        /// throws. Null text is ignored, and the full text is passed on after each change.
        /// </summary>
        internal void AuthCodeChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != null)
            {
                var text = ((Entry)sender).Text;
                if (text != null)
                {
                    BranelinUtils.CheckStringForPin(text, OnHavePin);
                }
            }
        }

        public override void OnBackClicked(object sender, EventArgs e)//back button
        {
            AutoFacResolver.Resolve<LoginStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        public void Dispose()
        {
            Dispose(true);
            
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && forgotPassStateMachine != null)
            {
                //IMPORTANT
                //If you don't unbind events then the viewmodel is never destroyed and there is a memory leak
                forgotPassStateMachine.OnSuccessfulLogin -= StateMachine_OnSuccessfulLogin;
                forgotPassStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
    }
}
