/*
 * Backs the privacy policy step of new registration by choosing which policy URL to show and
 * advancing the registration flow on continue. The constructor picks the URL from
 * HttpServiceUtils.APILocation, and ContinueCommand fires NextState on the registration
 * sub-machine.
 */
using System;
using System.Windows.Input;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class PrivacyPolicyViewModel : ViewModel
    {
        private readonly NewRegistrationStateMachine _newRegStateMachine;

        private string _privacyPolicyUrl = String.Empty;

        public string PrivacyPolicyUrl
        {
            get => _privacyPolicyUrl;
            set => Set(ref _privacyPolicyUrl, value);
        }

        private bool _isPleaseReviewVisible;
        public bool IsPleaseReviewVisible
        {
            get => _isPleaseReviewVisible;
            set => Set(ref _isPleaseReviewVisible, value);
        }

        private bool _isContinueVisible;
        public bool IsContinueVisible
        {
            get => _isContinueVisible;
            set => Set(ref _isContinueVisible, value);
        }

        public ICommand ContinueCommand { get; }

        public PrivacyPolicyViewModel(NewRegistrationStateMachine newRegStateMachine)
        {
            _newRegStateMachine = newRegStateMachine;

            ContinueCommand = new Command(ExecuteContinueCommand);

            // The comparison ignores case, so New Zealand in any casing selects the NZ URL; any
            // other value, including null, gets the default URL.
            PrivacyPolicyUrl =
                string.Equals(HttpServiceUtils.APILocation, "New Zealand", StringComparison.OrdinalIgnoreCase) ?
                AppResources.PrivacyPolicyUrl_nz : AppResources.PrivacyPolicyUrl;
        }

        /// <summary>
        /// Command takes a plain Action, so this handler is async void and the command does not
        /// wait for Fire to finish.
        /// </summary>
        private async void ExecuteContinueCommand()
        {
            await _newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
    }
}
