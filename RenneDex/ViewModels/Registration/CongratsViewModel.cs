/*
 * Backs the registration congratulations screen. The constructor builds the headline from the
 * first company in DataService.EligibleCompanies, as left there by earlier steps. It also pushes
 * that company to the analytics profile and records a screen-viewed event. The Next command fires
 * the next state on the registration state machine. executeNext starts false and only the public
 * ExecuteNext setter sets it to true, so the view has to turn it on before Next can run.
 */
using RenneDex.DeviceInterface;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class CongratsViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Assigned only when the constructor gets a non-null machine; the Next command fires on
        /// it.
        /// </summary>
        private readonly NewRegistrationStateMachine newRegistrationStateMachine;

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

        private string congratsText;
        public string CongratsText
        {
            get => congratsText;
            set => Set(ref congratsText, value);
        }

        public CongratsViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                newRegistrationStateMachine = stateMachine;
            }

            // Only the first eligible company is named. With none, a text that names no company is
            // used. Otherwise the display name falls back to CompanyName when it is blank.
            var eligibleCompany = DataService.EligibleCompanies.FirstOrDefault();
            if (eligibleCompany == null)
            {
                CongratsText = Strings.AppResources.Registration_CongratsTextNoCompany;
            }
            else
            {
                CongratsText = string.Format(CultureInfo.CurrentCulture, Strings.AppResources.Registration_CongratsText,
                    string.IsNullOrWhiteSpace(eligibleCompany.CompanyDisplayName) ? eligibleCompany.CompanyName : eligibleCompany.CompanyDisplayName);
            }

            // Company is null when no eligible company was found.
            var parameters = new Dictionary<string, object>
            {
                { "Company", eligibleCompany?.CompanyName }
            };

            DependencyService.Get<ICleverTapService>().ProfilePush(parameters);
            // DeviceId is added after the profile push, so that it goes with the tracked event.
            parameters.Add("DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Congrats screen", parameters);

            NextButtonCommand = new Command(async () =>
            {
                // Disable Next while the transition runs; afterwards it stays disabled unless
                // ExecuteNext is set to true again.
                executeNext = false;
                (NextButtonCommand as Command).ChangeCanExecute();
                await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                (NextButtonCommand as Command).ChangeCanExecute();
            },
            () =>
            {
                return executeNext;
            });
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
