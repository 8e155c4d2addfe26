/*
 * Backs the registration ethnicity step. A picker supplies the choice through
 * SelectedIndexChanged, and the Next command saves it to the server with the stored token. A
 * successful save fires the next state on the registration state machine. A failed save shows the
 * server's message, or a generic error, and leaves the user on this screen. Either way, a
 * checkpoint and an analytics event then record the tap, and Next is enabled again.
 */
using RenneDex.DeviceInterface;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Registration;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class EthnicityViewModel : ViewModel, IDisposable
    {
        private readonly NewRegistrationStateMachine newRegistrationStateMachine;
        /// <summary>
        /// Empty or null until a real choice is made; the Next check requires it to be non-empty.
        /// </summary>
        private string selectedEthnicity;

        private bool executeNext;
        public bool ExecuteNext
        {
            get => executeNext;
            set
            {
                Set(ref executeNext, value);
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        public ICommand NextButtonCommand { get; private set; }

        public async Task NextButtonTask()
        {
            // Disable Next during the save; it is enabled again at the end whether or not the save
            // succeeded.
            executeNext = false;
            (NextButtonCommand as Command).ChangeCanExecute();

            PopupServices.ShowActivityPopup(Strings.AppResources.FLEP_Saving, false, true);

            // On success SaveData fires the state transition itself, so the checkpoint and event
            // below run after the transition.
            await SaveData().ConfigureAwait(true);

            var id = AutoFacResolver.Resolve<App>().GetDeviceId;
            await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id, "RenneDex Next Button", id).ConfigureAwait(true);

            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "DeviceId", id },
                { "Ethnicity", selectedEthnicity }
            };

            DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Next on Ethnicity screen", parameters);

            PopupServices.HideActivityPopup();

            executeNext = true;
            (NextButtonCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Platform-specific prompt, also used to restore the picker title; platforms other than
        /// Android and iOS get an empty string.
        /// </summary>
        public string Placeholder
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return Strings.AppResources.Registration_EthnicityPlaceholder_Android;
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    return Strings.AppResources.Registration_EthnicityPlaceholder_iOS;
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Created empty in the constructor; this class adds no choices to it.
        /// </summary>
        public ObservableCollection<string> EthnicityChoices { get; }

        public EthnicityViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                newRegistrationStateMachine = stateMachine;
            }

            EthnicityChoices = new ObservableCollection<string>();

            NextButtonCommand = new Command(async () =>
            {
                await NextButtonTask().ConfigureAwait(true);
            },
            () =>
            {
                return executeNext && !string.IsNullOrEmpty(selectedEthnicity);
            });
        }

        /// <summary>
        /// Picking the scroll-placeholder item acts as a reset: it clears the selection, sets the
        /// picker back to no selection and restores its title. Any other item becomes the
        /// selection. Either way, the Next check is re-queried.
        /// </summary>
        internal void SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var picker = (Picker)sender;
                string newItem = picker.SelectedItem as string;

                if (newItem == Strings.AppResources.Registration_PickerScroll_Placeholder)
                {
                    selectedEthnicity = string.Empty;
                    picker.SelectedIndex = -1;
                    picker.Title = this.Placeholder;
                }
                else
                {
                    selectedEthnicity = newItem;
                }

                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        private async Task SaveData()
        {
            // ErrorMessage is read only when the save fails, and its Message is shown only when it
            // is not blank.
            var (Success, ErrorMessage) = await _cloudApi.UpdateEthnicityAsync(selectedEthnicity, DataService.Token).ConfigureAwait(true);

            if (Success)
            {
                await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            else
            {
                // The failure message has a cancel-style button only, and the state machine is not
                // advanced.
                await PopupServices.DisplayMessage(Strings.AppResources.FLEPView_ErrorLoginTitle,
                    string.IsNullOrWhiteSpace(ErrorMessage.Message) ? Strings.AppResources.GenericServerError : ErrorMessage.Message, null,
                    Strings.AppResources.FLEPView_ErrorCancelButton, false).ConfigureAwait(true);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
