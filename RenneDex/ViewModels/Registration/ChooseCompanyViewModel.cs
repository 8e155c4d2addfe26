/*
 * Backs the company-selection step of registration. The view passes the chosen name to
 * ItemSelected, which enables the Next command. Running Next asks the cloud API whether the user
 * already held in DataService.Me is verified and eligible for that company. The answer picks the
 * event fired on the registration state machine: the next state, a not-eligible-with-reason event,
 * or the company-not-found event. On success the user id, reference and eligible companies are
 * first copied into DataService for later screens. After a lookup executeNext stays false, so Next
 * stays disabled until ItemSelected or the ExecuteNext setter turns it back on.
 */
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Registration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Eligibility;

namespace RenneDex.ViewModels.Registration
{
    public class ChooseCompanyViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Assigned only when the constructor receives a non-null machine; ProcessNextCommand fires
        /// every outcome event on its SubMachineStates.
        /// </summary>
        private readonly NewRegistrationStateMachine newRegStateMachine;

        /// <summary>
        /// Name from the last ItemSelected call; it is sent to the lookup, and the Next check
        /// requires it to be non-empty.
        /// </summary>
        private string selectedCompany;

        private bool executeNext;
        /// <summary>
        /// The setter goes through Set and re-queries the Next command; code inside this class
        /// writes executeNext directly and calls ChangeCanExecute itself instead.
        /// </summary>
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

        public async Task ProcessNextCommand()
        {
            // Disable Next first so that another tap cannot start a second lookup while this one
            // is awaited.
            executeNext = false;
            (NextButtonCommand as Command).ChangeCanExecute();

            PopupServices.ShowActivityPopup(Strings.AppResources.CompanyCode_Confirming, false, true);

            DependencyService.Get<ICleverTapService>().TrackEvent("Company Selected", "CompanyName", selectedCompany);

            // The lookup combines the profile already in DataService.Me with the selected company
            // and DataService.ZipCode; ConfigureAwait(true) keeps the popup and state machine
            // calls that follow on the UI context.
            var result = await _cloudApi.LookupUserVerifiedAsync(
                DataService.Me.Account.Username,
                DataService.Me.FirstName,
                DataService.Me.LastName,
                DataService.Me.DateOfBirth,
                selectedCompany,
                DataService.ZipCode)
                .ConfigureAwait(true);

            // A null result is handled the same way as an unknown company code.
            if (result == null)
            {
                await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.CompanyCodeNotFoundEvent).ConfigureAwait(true);
            }
            else if (result.UserId != null && result.IsEligible == true)
            {
                // Eligible with a user id: adopt the server's id and reference, and tag AppCenter
                // with that id.
                DataService.Me.Id = result.UserId.ToString();
                DataService.Reference = result.Reference;
                Microsoft.AppCenter.AppCenter.SetUserId(DataService.Me?.Id);

                // Replace, rather than merge, any companies kept from an earlier attempt.
                DataService.EligibleCompanies.Clear();
                // When the server lists no companies, build one entry from the top-level fields,
                // using CompanyName when the display name is blank; e.g. CompanyName "A" with
                // display name " " gives an entry shown as "A".
                if (result.EligibilityCompanies.Count == 0)
                {
                    DataService.EligibleCompanies.Add(new EligibilityCompany {
                        CompanyName = result.CompanyName,
                        CompanyDisplayName = string.IsNullOrWhiteSpace(result.CompanyDisplayName) ? result.CompanyName : result.CompanyDisplayName });
                }
                else
                {
                    DataService.EligibleCompanies.AddRange(result.EligibilityCompanies);
                }

                await newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            else if (result.IsEligible == false)
            {
                // Ineligible: the rejection reason is passed along only when it has a title;
                // otherwise the not-found event is used.
                if (!string.IsNullOrEmpty(result.ApiRejectionReason?.Title))
                {
                    await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NotEligibleWithReasonEvent, result.ApiRejectionReason).ConfigureAwait(true);
                }
                else
                {
                    await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.CompanyCodeNotFoundEvent).ConfigureAwait(true);
                }
            }
            else
            {
                // Reached when IsEligible is null, or when it is true but UserId is null.
                await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.CompanyCodeNotFoundEvent).ConfigureAwait(true);
            }

            // executeNext is still false here, so the ChangeCanExecute that follows leaves Next
            // disabled.
            PopupServices.HideActivityPopup();

            (NextButtonCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Next runs ProcessNextCommand and is enabled only while executeNext is true and a company
        /// is selected; it starts disabled because executeNext begins false.
        /// </summary>
        public ChooseCompanyViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                newRegStateMachine = stateMachine;
            }

            NextButtonCommand = new Command(async () =>
            {
                await ProcessNextCommand().ConfigureAwait(true);
            },
            () =>
            {
                return executeNext && !string.IsNullOrEmpty(selectedCompany);
            });
        }

        /// <summary>
        /// An empty or null name clears the selection without resetting executeNext; Next stays
        /// disabled anyway because its check also needs a non-empty company.
        /// </summary>
        internal void ItemSelected(string companyName)
        {
            selectedCompany = companyName;
            if (!string.IsNullOrEmpty(selectedCompany))
            {
                executeNext = true;
                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Standard dispose pattern; the protected overload has nothing to release in this class.
        /// </summary>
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
