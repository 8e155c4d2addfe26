/*
 * Backs the registration email step, where the user types the address twice. The Next command
 * validates both entries and checks that they match, ignoring case. It then looks up the account
 * status of the address and fires the registration state machine event for a returning, new or
 * unenrolled, or enrolled user. Before firing, it replaces DataService.Me with a profile that
 * holds only that address, which later steps build on. When the state machine signals the new-user
 * email state, the entries are prefilled from DataService, or a stored auth code is checked for a
 * pin; typed text is checked the same way, and a pin leads to a direct login and the auth-code
 * event.
 */
using FluentValidation.Results;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.Services.Validators;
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
    public class EmailViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Assigned and subscribed to only when the constructor gets a non-null machine; Dispose
        /// removes the subscription.
        /// </summary>
        private readonly NewRegistrationStateMachine newRegStateMachine;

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

        /// <summary>
        /// Backing field for the first entry; NextButtonTask trims it in place without going
        /// through Set, and the Next check needs it to be longer than four characters.
        /// </summary>
        private string email1;
        public string Email1
        {
            get => email1;
            set => Set(ref email1, value);
        }

        /// <summary>
        /// Second entry, handled the same way as email1.
        /// </summary>
        private string email2;
        public string Email2
        {
            get => email2;
            set => Set(ref email2, value);
        }

        /// <summary>
        /// Set when the email state is entered, to show which server the app is using.
        /// </summary>
        private Color textBackColor;
        public Color TextBackColor
        {
            get => textBackColor;
            set => Set(ref textBackColor, value);
        }

        private async Task NextButtonTask()
        {
            // Disable Next while checking; the two error paths turn it back on, but after a
            // completed lookup it stays off.
            executeNext = false;
            (NextButtonCommand as Command).ChangeCanExecute();

            PopupServices.ShowActivityPopup(Strings.AppResources.Registration_Verifying, false, true);

            // Trim before validating, so that surrounding spaces affect neither the format check
            // nor the comparison.
            email1 = Email1?.Trim();
            email2 = Email2?.Trim();

            var id = AutoFacResolver.Resolve<App>().GetDeviceId;
            // This checkpoint is sent before any validation, so every tap is recorded.
            await _cloudApi.PostInAppAnonymousCheckpointAsync(id, "RenneDex Next Button").ConfigureAwait(true);

            EmailValidationCollection validatorCollect = new EmailValidationCollection();
            // The second address is validated only if the first one passes, so results holds the
            // first failure.
            ValidationResult results = validatorCollect.Validate(new Email { EmailAddress = this.email1 });
            if (results.IsValid)
            {
                results = validatorCollect.Validate(new Email { EmailAddress = this.email2 });
            }

            // Invalid format: record a checkpoint and an event with both entries, hide the
            // activity popup, show the format error, then re-enable Next and stop.
            if (!results.IsValid)
            {
                await _cloudApi.PostInAppAnonymousCheckpointAsync(id, "RenneDex Email Error").ConfigureAwait(true);

                Dictionary<string, object> attributes = new Dictionary<string, object>
                {
                    { "DeviceId", id },
                    { "Email 1", email1 },
                    { "Email 2", email2 },
                };

                DependencyService.Get<ICleverTapService>().TrackEvent("Email invalid error", attributes);

                PopupServices.HideActivityPopup();

                await PopupServices.DisplayMessage(
                    Strings.AppResources.Registration_EmailError_Title,
                    Strings.AppResources.Registration_EmailFormatError_Message,
                    Strings.AppResources.Registration_EmailError_Ok,
                    string.Empty, false).ConfigureAwait(true);

                executeNext = true;
                (NextButtonCommand as Command).ChangeCanExecute();
                return;
            }

            if (!email1.Equals(email2, StringComparison.OrdinalIgnoreCase))
            {
                await _cloudApi.PostInAppAnonymousCheckpointAsync(id, "RenneDex Email Error").ConfigureAwait(true);

                Dictionary<string, object> attributes = new Dictionary<string, object>
                {
                    { "DeviceId", id },
                    { "Email 1", email1 },
                    { "Email 2", email2 },
                };

                DependencyService.Get<ICleverTapService>().TrackEvent("Email mismatch error", attributes);

                PopupServices.HideActivityPopup();

                await PopupServices.DisplayMessage(
                    Strings.AppResources.Registration_EmailError_Title,
                    Strings.AppResources.Registration_EmailMatchError_Message,
                    Strings.AppResources.Registration_EmailError_Ok,
                    string.Empty, false).ConfigureAwait(true);

                executeNext = true;
                (NextButtonCommand as Command).ChangeCanExecute();
                return;
            }

            // first check for and remove back door trigger
            var email = await HttpServiceUtils.CheckAndRemoveBackDoor(email1, _cloudApi).ConfigureAwait(true);
            HttpServiceUtils.GetServer(HttpServiceUtils.APILocation);

            // The raw status is mapped to a UserLookupResult; a result other than the four handled
            // below fires no event, but the analytics push after it still runs.
            var result = BranelinCloudAPI.ToUserLookupResult(await _cloudApi.LookupUserStatusAsync(email).ConfigureAwait(true));

            // Replaces any earlier profile with one whose username and email are the address
            // returned by the back-door check, not the typed one.
            DataService.Me = new MeObject
            {
                Account = new Account
                {
                    Username = email,
                    Email = email
                }
            };

            if (result == BranelinCloudAPI.UserLookupResult.ReturningUser)
            {
                // Stored before the returning-user event fires, so that handlers of that event can
                // read it.
                DataService.ReturningUsername = email;
                await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ReturningUserEvent).ConfigureAwait(true);
            }
            else if (result == BranelinCloudAPI.UserLookupResult.NewUser ||
                result == BranelinCloudAPI.UserLookupResult.UnenrolledUser)
            {
                await newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            else if (result == BranelinCloudAPI.UserLookupResult.EnrolledUser)
            {
                // For the New Zealand API location, an enrolled user gets one fixed eligible
                // company, which replaces any list already held.
                if (HttpServiceUtils.APILocation.Equals("New Zealand", StringComparison.OrdinalIgnoreCase))
                {
                    // masks the enrolled user issue
                    DataService.EligibleCompanies.Clear();
                    DataService.EligibleCompanies.Add(new EligibilityCompany { CompanyName = "Southern Cover", CompanyDisplayName = "Southern Cover" });
                }

                await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ExistingUserEvent).ConfigureAwait(true);
            }

            // Sent after the state event, using the email just stored in DataService.Me.
            var parameters = new Dictionary<string, object>
            {
                { "Email", DataService.Me.Account.Email },
                { "Location", HttpServiceUtils.APILocation },
                { "TestServer", HttpServiceUtils.IsTestServer },
                { "Tz", TimeZoneInfo.Local.Id },
            };

            DependencyService.Get<ICleverTapService>().ProfilePush(parameters);
            DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Next on email screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);

            // executeNext is still false, so Next stays disabled after a completed lookup.
            PopupServices.HideActivityPopup();

            (NextButtonCommand as Command).ChangeCanExecute();
        }

        public EmailViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                stateMachine.OnNewUserEmailState += StateMachine_OnNewUserEmailState;
                newRegStateMachine = stateMachine;
            }
            NextButtonCommand = new Command(async () =>
            {
                await NextButtonTask().ConfigureAwait(true);
            },
            () =>
            {
                return (executeNext && email1?.Length > 4 && email2?.Length > 4);
            });

        }

        /// <summary>
        /// Handles entry into the new-user email state. A stored auth code takes priority over
        /// prefilling, and OnHavePin is given to the check as its callback.
        /// </summary>
        private void StateMachine_OnNewUserEmailState(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(DataService.AuthCode))
            {
                BranelinUtils.CheckStringForPin(DataService.AuthCode, OnHavePin);
            }
            else if (!string.IsNullOrEmpty(DataService.Me?.Account?.Email))
            {
                Email1 = DataService.Me.Account.Email;
                Email2 = DataService.Me.Account.Email;
            }

            // The background colour shows the server: pale violet red for test, pale turquoise for
            // pre-production, and white otherwise.
            if (HttpServiceUtils.IsTestServer)
            {
                TextBackColor = Color.PaleVioletRed;
            }
            else if (HttpServiceUtils.IsPreProdServer)
            {
                TextBackColor = Color.PaleTurquoise;
            }
            else
            {
                TextBackColor = Color.White;
            }

            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Email Screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
        }

        /// <summary>
        /// Pin login: the pin, together with the test flag, is exchanged for a token, and GetMe
        /// loads the user with it. The auth-code event fires only when both steps succeed. If
        /// either step fails, the user stays on this screen with Next re-enabled.
        /// </summary>
        private async Task OnHavePin(string pin, bool isTest, bool isFeatureFlag)
        {
            executeNext = false;
            (NextButtonCommand as Command).ChangeCanExecute();

            PopupServices.ShowActivityPopup(Strings.AppResources.Login_LoggingIn, false, true);

            if (!string.IsNullOrEmpty(pin))
            {
                AccessToken token = await HttpServiceUtils.GetApiTokenWithPinAsync(pin, isTest, _cloudApi).ConfigureAwait(true);
                if (token != null)
                {
                    // Accesstoken is used when present, with Token as the fallback when it is
                    // null.
                    if (await HttpServiceUtils.GetMe(token.Accesstoken ?? token.Token).ConfigureAwait(true))
                    {
                        await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.AuthCodeUserEvent).ConfigureAwait(true);
                    }
                }
            }

            PopupServices.HideActivityPopup();
            executeNext = true;
            (NextButtonCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Text-changed handler for an Entry: non-empty text is checked for a pin. The Next check
        /// is then re-queried because it depends on the entry lengths.
        /// </summary>
        public void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != null)
            {
                var text = ((Entry)sender).Text;
                if (!string.IsNullOrEmpty(text))
                {
                    BranelinUtils.CheckStringForPin(text, OnHavePin);
                }

                (NextButtonCommand as Command).ChangeCanExecute();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removing the handler stops the state machine's event from keeping a reference to this
        /// view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && newRegStateMachine != null)
            {
                newRegStateMachine.OnNewUserEmailState -= StateMachine_OnNewUserEmailState;
            }
        }
    }
}
