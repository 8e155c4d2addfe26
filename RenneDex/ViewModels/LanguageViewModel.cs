/*
 * Lets the user pick the app language during new registration and then moves the registration flow
 * on. The constructor fills Languages with English and Spanish, adds Swahili only when
 * HttpServiceUtils.IsTestServer is true, and preselects the first entry. NextCommand applies the
 * chosen culture to AppResources and sends the culture code to the cloud API with the cached
 * token. It then records LanguageState as the previous registration state and fires NextState on
 * the registration sub-machine. IsExecuting stays true for the whole run, so the command cannot
 * start again until that run finishes or throws.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;

namespace RenneDex.ViewModels
{
    public class LanguageViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;

        private readonly NewRegistrationStateMachine _registrationStateMachine;

        private readonly BranelinCloudAPI _branelinCloudApi;

        private LanguageModel _selectedLanguage;

        public ObservableCollection<LanguageModel> Languages { get; } = new ObservableCollection<LanguageModel>();

        private bool _isExecuting;

        public LanguageViewModel(
            NewRegistrationStateMachine registrationStateMachine,
            BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache)
        {
            _registrationStateMachine = registrationStateMachine;
            _branelinCloudApi = branelinCloudApi;
            _dataCache = dataCache;

            // The command's enabled state is refreshed only because the IsExecuting setter calls
            // ChangeCanExecute; this lambda alone would not be re-evaluated.
            NextCommand = new AsyncCommand(
                execute: ExecuteNextCommandAsync,
                canExecute: () => !IsExecuting);

            Languages.Add(new LanguageModel(AppResources.SelectLanguage_English, "en-US"));
            Languages.Add(new LanguageModel(AppResources.SelectLanguage_Spanish, "es-US"));
            if (HttpServiceUtils.IsTestServer)
            {
                Languages.Add(new LanguageModel(AppResources.SelectLanguage_Swahili, "sw"));
            }

            // Languages[0] is English here, so en-US is selected until the user picks another
            // entry.
            SelectedLanguage = Languages[0];
        }

        public ICommand NextCommand { get; }

        public LanguageModel SelectedLanguage
        {
            get => _selectedLanguage;
            set => Set(ref _selectedLanguage, value);
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        private async Task ExecuteNextCommandAsync()
        {
            IsExecuting = true;

            try
            {
                // The local culture is switched before the API call, so if SetUserSettings throws,
                // the app strings already use the new language, the state machine is not advanced,
                // and finally still resets IsExecuting.
                AppResources.Culture = new CultureInfo(SelectedLanguage.CultureCode);

                // set culture on api
                await _branelinCloudApi.SetUserSettings(_dataCache.Token, new UserSettings()
                {
                    CultureCode = SelectedLanguage.CultureCode
                });

                // PreviousState is assigned before Fire so it already holds LanguageState when the
                // NextState transition runs.
                _registrationStateMachine.PreviousState = NewRegistrationStateMachine.NewRegistrationState.LanguageState;
                await _registrationStateMachine.SubMachineStates.Fire(StateEvent.NextState);
            }
            finally
            {
                IsExecuting = false;
            }
        }
    }
}
