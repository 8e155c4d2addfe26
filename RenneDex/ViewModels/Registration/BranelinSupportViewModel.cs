/*
 * Backs the support screen of sign-up. One command opens the device mail composer, addressed to
 * support, with a body carrying the account email, company name and anonymous device ID. The other
 * command steps the registration state machine back. Initialize supplies the company name and must
 * run before the support command for the name to appear. Each command disables itself while
 * running, fires a state machine event, records a tracking event and then re-enables itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RenneDex.ViewModels.Registration
{
    public class BranelinSupportViewModel : ViewModel, IDisposable
    {
        private readonly NewRegistrationStateMachine newRegStateMachine;
        private readonly string SupportEmail = AppResources.SupportEmail;

        // Execute Support
        private bool executeYes = true;

        // Execute Try Again
        private bool executeNo = true;

        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        /// <summary>
        /// Stays null until Initialize runs; the string concatenation then leaves the Company line
        /// empty.
        /// </summary>
        private string _companyName;

        public ICommand SupportCommand { get; private set; }

        public ICommand TryAgainCommand { get; private set; }

        public BranelinSupportViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi, IPopupService popupService, IDataCache dataCache, IEventService eventService)
        {
            this._cloudApi = branelinCloudApi;
            this._popupService = popupService;
            this._dataCache = dataCache;
            this._eventService = eventService;

            if (stateMachine != null)
            {
                this.newRegStateMachine = stateMachine;
            }

            // Each canExecute lambda reads a flag that its command clears at the start and
            // restores at the end, so a bound button stays disabled while its command runs and a
            // repeated tap is refused.
            this.SupportCommand = new AsyncCommand(this.ExecuteSupportCommandAsync, canExecute: () => this.executeYes);
            this.TryAgainCommand = new AsyncCommand(this.ExecuteTryAgainCommandAsync, canExecute: () => this.executeNo);
        }

        public void Initialize(string companyName)
        {
            _companyName = companyName;
        }

        public async Task ExecuteSupportCommandAsync()
        {
            this.executeYes = false;
            (this.SupportCommand as AsyncCommand)?.ChangeCanExecute();

            var deviceId = AutoFacResolver.Resolve<App>().AnonymousId;

            // 0 means the composer opened, 1 means email is not supported on the device, and 2
            // covers any other failure; either failure shows the same popup after the try block.
            int errorCode = 0;
            try
            {
                // If Me is null, the null-conditional yields null and the Email line ends empty
                // instead of throwing; the blank lines separate the user's text from the appended
                // support details.
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = AppResources.Support_InAppSubject,
                    //format to look similar to zendesk
                    Body = AppResources.Support_InAppBody + "\r\n\r\n\r\n\r\nSupport Information:\r\nEmail: " + _dataCache.Me?.Account.Email + "\r\nCompany: " + _companyName + "\r\nDevice ID: " + deviceId,
                    To = new List<string> { this.SupportEmail }
                });
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                errorCode = 1;
            }
            catch (Exception)
            {
                // Some other exception occurred
                errorCode = 2;
            }

            if (errorCode == 1)
            {
                await this._popupService.DisplayMessage(AppResources.Support_EmailErrorTitle, AppResources.Support_EmailErrorMessage, AppResources.Support_EmailErrorOK, "");
            }
            if (errorCode == 2)
            {
                await this._popupService.DisplayMessage(AppResources.Support_EmailErrorTitle, AppResources.Support_EmailErrorMessage, AppResources.Support_EmailErrorOK, "");
            }

            // This runs after success and also after the error popup is dismissed, so the flow
            // moves to the next state whether or not the composer opened.
            await this.newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                {"screen", "onboarding - couldn't find you"},
                {"type", "button"},
                {"purpose", "contact support"},
                {"label", "contact support"}
            });
            this.executeYes = true;
            (this.SupportCommand as AsyncCommand)?.ChangeCanExecute();
        }

        public async Task ExecuteTryAgainCommandAsync()
        {
            this.executeNo = false;
            (this.TryAgainCommand as AsyncCommand)?.ChangeCanExecute();

            // Steps the sub-machine back so the user can redo the earlier step; the tracking event
            // is recorded only after the state change completes.
            await this.newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                {"screen", "onboarding - couldn't find you"},
                {"type", "button"},
                {"purpose", "try again"},
                {"label", "try again"}
            });
            this.executeNo = true;
            (this.TryAgainCommand as AsyncCommand)?.ChangeCanExecute();
        }

        #region IDisposable Support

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
