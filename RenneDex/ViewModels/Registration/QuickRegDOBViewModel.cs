/*
 * Backs the date-of-birth step of a quick registration flow. The view sets DobPicker, and
 * NextCommand stays disabled until the picker's view model is valid and no lookup is running.
 * Running the command looks up a verified user by the cached registering username and the entered
 * date. A found reference, and any eligible companies, go into the shared IDataCache, and the
 * external registration machine advances. Otherwise a new registration machine starts, with the
 * event depending on the API location.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.DataAccess.Services;
using RenneDex.Controls;

namespace RenneDex.ViewModels.Registration
{
    public class QuickRegDOBViewModel : ViewModel, IDisposable
    {
        private readonly BranelinCloudAPI _cloudApi;
        private readonly ExternalRegistrationStateMachine _stateMachine;
        private readonly IDataCache _dataCache;

        private bool _isExecuting;
        private AsyncCommand _nextCommand;

        public DatePickerControl DobPicker { get; set; }

        public string UserCulture => HttpServiceUtils.CurrentUserCulture;

        /// <summary>
        /// The command is built once on first access. A null DobPicker or picker view model keeps
        /// it disabled, so the view must assign the picker first.
        /// </summary>
        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new AsyncCommand(ExecuteNextCommandAsync, 
            canExecute: () => !IsExecuting && DobPicker?.ViewModel != null && DobPicker.ViewModel.IsValid));



        private bool IsExecuting
        {
            get { return _isExecuting; }
            set
            {
                // Re-querying canExecute after each change disables the command while a lookup is
                // in flight, which stops duplicate submissions.
                Set(ref _isExecuting, value);
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public QuickRegDOBViewModel(BranelinCloudAPI cloudApi, ExternalRegistrationStateMachine stateMachine, IDataCache dataCache)
        {
            _cloudApi = cloudApi;
            _stateMachine = stateMachine;
            _dataCache = dataCache;
        }

        private async Task ExecuteNextCommandAsync()
        {
            IsExecuting = true;

            // Check if User is Eligible
            var response = await _cloudApi.LookupUserVerifiedAsync(_dataCache.RegisteringUsername,
                                                 firstName: null,
                                                 lastName: null,
                                                 dob: DobPicker.ViewModel.EnteredDate);

            // A null response, or a null or empty reference, counts as not found and takes the
            // new-registration branch.
            if (!string.IsNullOrEmpty(response?.Reference))
            {
                _dataCache.Reference = response.Reference;

                // The cached list is replaced only when the response has at least one company, so
                // an empty or null list leaves any earlier entries in place.
                if (response.EligibilityCompanies?.Count > 0)
                {
                    _dataCache.EligibleCompanies.Clear();
                    _dataCache.EligibleCompanies.AddRange(response.EligibilityCompanies);
                }

                await _stateMachine.SubMachineStates.Fire(ExternalRegistrationStateMachine.RegistrationStateEvent.UserIdentified);
            }
            else
            {
                var newRegMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();

                if (string.Equals(HttpServiceUtils.APILocation, "New Zealand", StringComparison.OrdinalIgnoreCase))
                {
                    newRegMachine.StartMachine(NewRegistrationStateMachine.NewRegistrationStateEvent.OopsCantFindYou);
                }
                else
                {
                    // The cache receives the entered date and a MeObject whose username and email
                    // are both the registering username, before the streamlined-failure flow
                    // starts.
                    _dataCache.UserDateOfBirth = DobPicker.ViewModel.EnteredDate;
                    _dataCache.Me = new RenneDex.DataAccess.Models.MeObject()
                    {
                        Account = new DataAccess.Models.Account()
                        {
                            Username = _dataCache.RegisteringUsername,
                            Email = _dataCache.RegisteringUsername
                        }
                    };
                    newRegMachine.StartMachine(NewRegistrationStateMachine.NewRegistrationStateEvent.StreamLineFailedEvent);
                }
            }


            // Clearing the flag re-enables the command.
            IsExecuting = false;
        }

        public void Dispose()
        {

        }
    }
}
