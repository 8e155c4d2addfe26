/*
 * Runs the terms-and-conditions agreement step of new registration. Two commands push the terms
 * page or the privacy-policy page onto the main navigation stack, and each page gets a back
 * handler that removes it again. The third command posts acceptance to the cloud API using the
 * cached token. Its result decides which event the registration sub-machine fires next.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Registration;
using RenneDex.Views;
using RenneDex.Views.Login;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class AgreementLinksViewModel : ViewModel
    {
        public ICommand ShowTermsAndConditionsCommand { get; }
        public ICommand ShowPrivacyPolicyCommand { get; }
        public ICommand AgreeCommand { get; }

        private readonly NewRegistrationStateMachine _newRegStateMachine;
        private readonly BranelinCloudAPI _branelinCloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;

        public AgreementLinksViewModel(BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache, NewRegistrationStateMachine newRegStateMachine, IPopupService popupService)
        {
            _branelinCloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _newRegStateMachine = newRegStateMachine;
            _popupService = popupService;

            ShowTermsAndConditionsCommand = new Command(ExecuteShowTermsAndConditionsCommand);
            ShowPrivacyPolicyCommand = new Command(ExecuteShowPrivacyPolicyCommand);
            AgreeCommand = new Command(ExecuteAgreeCommand);
        }

        private async void ExecuteShowTermsAndConditionsCommand()
        {
            // The page is pushed first and only then given a back-button handler, which removes
            // that same page instance from the navigation stack.
            var tAndCView = AutoFacResolver.Resolve<TermsAndConditionsView>();
            await Application.Current.MainPage.Navigation.PushAsync(tAndCView);
            AutoFacResolver.Resolve<App>().EnableBackButton(tAndCView, (_, _) =>
            {
                Application.Current.MainPage.Navigation.RemovePage(tAndCView);
            });
        }

        private async void ExecuteShowPrivacyPolicyCommand()
        {
            var privacyPolicyView = AutoFacResolver.Resolve<PrivacyPolicyView>();
            ((PrivacyPolicyViewModel)privacyPolicyView.BindingContext).IsContinueVisible = false;
            await Application.Current.MainPage.Navigation.PushAsync(privacyPolicyView);
            AutoFacResolver.Resolve<App>().EnableBackButton(privacyPolicyView, (_, _) =>
            {
                Application.Current.MainPage.Navigation.RemovePage(privacyPolicyView);
            });
        }

        private async void ExecuteAgreeCommand()
        {
            // The popup goes up before the network call, and ProcessCloudResult receives the same
            // popup service.
            await _popupService.ShowActivityPopup(false, false);

            var result = await _branelinCloudApi.PostTandCAccepted(_dataCache.Token).ConfigureAwait(true);

            // On success, TandCAgreed is cached before NextState fires, so the next state already
            // sees it as true. Any failed result fires ReLogin on the sub-machine instead.
            if (await ProcessCloudResult(_popupService, result).ConfigureAwait(true))
            {
                _dataCache.TandCAgreed = true;
                await _newRegStateMachine.SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.NextState)
                    .ConfigureAwait(true);
            }
            else
            {
                // Log back in in the hope that the sever's crashed state will have gone away...
                await _newRegStateMachine.SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.ReLogin)
                    .ConfigureAwait(true);
            }
        }
    }
}
