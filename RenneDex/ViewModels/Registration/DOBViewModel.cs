/*
 * Runs a three-step sign-up flow (name, birth date, confirm), where a DOBStateMachine announces
 * each step change. Each state handler sets the current screen, chooses which view is visible,
 * updates the instructions and records a screen-view event. The Next, Yes and No commands only
 * fire state machine events, so screens change in response to transitions rather than directly
 * from button taps. The names and the chosen date pass between steps through the shared data
 * cache. At the done state, the check-in path saves the birth date to the profile; the
 * registration path runs the eligibility lookup and then either stores the employers and advances
 * the registration machine or reports ineligibility.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.StateMachine.Registration;
using System.Threading.Tasks;
using RenneDex.Strings;
using RenneDex.Models.BranelinAPI;
using RenneDex.DataAccess.Services;
using System.Globalization;
using RenneDex.DataAccess.Models.Eligibility;
using RenneDex.AppTracking;
using RenneDex.StateMachine;
using RenneDex.DataAccess.Models;

namespace RenneDex.ViewModels.Registration
{
    public class DOBViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// The sub-machine whose events drive every screen change here; handlers are attached to it
        /// in the constructor and detached in Dispose.
        /// </summary>
        private readonly DOBStateMachine dobStateMachine;
        private readonly Services.BranelinCloudAPI _cloudApi;
        private readonly Services.IPopupService _popupService;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        /// <summary>
        /// True only while the name step is showing during in-app registration, and cleared when
        /// the DOB step is entered; decides whether Back leaves this flow through the registration
        /// machine or steps back inside it.
        /// </summary>
        private bool firstScreen = false;

        private ICommand _firstNameReturnCommand;

        /// <summary>
        /// The step now on screen; NextCommand's can-execute rule depends on it.
        /// </summary>
        private enum CurrentScreen
        {
            Name,
            DOB,
            Confirm
        }

        private CurrentScreen screen = CurrentScreen.Name;

        private bool showInstructions;

        private bool showNameView;
        private bool showDOBView;
        private bool showConfirmView;

        private string instructions;
        private string firstName;
        private string lastName;
        /// <summary>
        /// When true, the name step auto-advances using the profile's names, No steps back instead
        /// of rejecting, and the done state saves the birth date rather than checking eligibility.
        /// </summary>
        public bool CalledFromCheckin { get; internal set; }

        /// <summary>
        /// Re-entry guards for the three commands: each is cleared while its event is awaited, so
        /// repeated taps cannot fire it twice.
        /// </summary>
        private bool executeNext = true;
        /// <summary>
        /// Besides raising the change notification, the setter refreshes YesCommand's enabled
        /// state; the confirm handler uses it to re-enable Yes.
        /// </summary>
        public bool ExecuteYes
        {
            get => executeYes;
            set
            {
                Set(ref executeYes, value);
                (YesCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        private bool executeYes = true;
        private bool executeNo = true;

        public ICommand NextCommand { get; private set; }
        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }

        /// <summary>
        /// Bound to the first-name entry's return key; moves focus to the last-name entry when one
        /// is attached.
        /// </summary>
        public ICommand FirstNameReturnCommand
        {
            get
            {
                if (_firstNameReturnCommand == null)
                {
                    _firstNameReturnCommand = MakeFirstNameReturnCommand();
                }

                return _firstNameReturnCommand;
            }
        }

        private ICommand MakeFirstNameReturnCommand()
        {
            return new Command(() =>
            {
                LastNameEntry?.Focus();
            });
        }

        /// <summary>
        /// Disables Next, fires NextState, and re-enables Next once the Fire task completes; the
        /// state handlers decide what "next" means on each screen.
        /// </summary>
        private async Task ExecuteNextCommandAsync()
        {
            executeNext = false;
            (NextCommand as AsyncCommand)?.ChangeCanExecute();

            await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);

            executeNext = true;
            (NextCommand as AsyncCommand)?.ChangeCanExecute();
        }

        /// <summary>
        /// Unlike Next and No, this handler leaves executeYes false after firing, so Yes stays
        /// disabled until StateMachine_OnConfirmState sets ExecuteYes to true when the confirm
        /// screen is entered again.
        /// </summary>
        private async Task ExecuteYesCommandAsync()
        {
            executeYes = false;
            (YesCommand as AsyncCommand)?.ChangeCanExecute();

            await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                { "screen", "onboarding - verify information correct" },
                { "type", "button" } ,
                { "purpose", "verify information" },
                { "label", "yes, my information is correct" }
            });

            (YesCommand as AsyncCommand)?.ChangeCanExecute();
        }

        /// <summary>
        /// Fires the event before tracking the tap, and re-enables No only after the transition's
        /// task has completed.
        /// </summary>
        private async Task ExecuteNoCommandAsync()
        {
            executeNo = false;
            (NoCommand as AsyncCommand)?.ChangeCanExecute();

            if (CalledFromCheckin)
            {
                // From a check-in, No simply returns to the previous state; during registration it
                // fires the DOB-specific ConfirmInfoRejected event, and the machine picks the
                // target state.
                await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
            }
            else
            {
                await dobStateMachine.SubMachineStates.Fire(DOBStateMachine.DOBStateEvent.ConfirmInfoRejected);
            }

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                { "screen", "onboarding - verify information correct" },
                { "type", "button" } ,
                { "purpose", "make changes" },
                { "label", "no, I need to make changes" }
            });

            executeNo = true;
            (NoCommand as AsyncCommand)?.ChangeCanExecute();
        }

        /// <summary>
        /// On the first registration screen, Back goes to the outer registration machine's previous
        /// state; on later steps it moves back within this sub-machine.
        /// </summary>
        public override async void OnBackClicked(object sender, EventArgs e)
        {
            if (firstScreen)
            {
                var sm = AutoFacResolver.Resolve<NewRegistrationStateMachine>().SubMachineStates;
                await sm.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
            }
            else
            {
                await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
            }
        }

        public bool ShowInstructions { get => showInstructions; set => Set(ref showInstructions, value); }
        public bool ShowNameView { get => showNameView; set => Set(ref showNameView, value); }
        public bool ShowDOBView { get => showDOBView; set => Set(ref showDOBView, value); }
        public bool ShowConfirmView { get => showConfirmView; set => Set(ref showConfirmView, value); }
        public string Instructions { get => instructions; set => Set(ref instructions, value); }
        public string FirstName
        {
            get => firstName;
            set
            {
                Set(ref firstName, value); ;
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        public string LastName
        {
            get => lastName;
            set
            {
                Set(ref lastName, value); ;
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public string NextText
        {
            get
            {
                return AppResources.DOB_NextButton;
            }
        }

        public string YesText
        {
            get
            {
                return AppResources.Registration_YesButton;
            }
        }

        public string NoText
        {
            get
            {
                return AppResources.Registration_NoButton;
            }
        }

        public string DobText
        {
            get
            {
                // Formats the cached birth date with the culture's short date pattern "d", and
                // returns null when no date is cached. Example: 5 March 1990 gives 3/5/1990 under
                // en-US.
                return _dataCache.UserDateOfBirth?.ToString("d", CultureInfo.CreateSpecificCulture(UserCulture).DateTimeFormat);
            }
        }

        public string UserCulture
        {
            get
            {
                return Services.HttpServiceUtils.CurrentUserCulture;
            }
        }

        public Controls.DatePickerControl DatePickerControl { get; set; }
        public Controls.EntryControl FirstNameEntry { get; set; }
        public Controls.EntryControl LastNameEntry { get; set; }

        public DOBViewModel(DOBStateMachine stateMachine,
                            Services.BranelinCloudAPI branelinCloudApi,
                            Services.IPopupService popupService,
                            IDataCache dataCache,
                            IEventService eventService)
        {
            _cloudApi = branelinCloudApi;
            _popupService = popupService;
            _dataCache = dataCache;
            _eventService = eventService;
            // The handlers are attached only when a machine is supplied, and Dispose detaches the
            // same four.
            if (stateMachine != null)
            {
                stateMachine.OnNameState += StateMachine_OnNameState;
                stateMachine.OnDOBState += StateMachine_OnDOBState;
                stateMachine.OnConfirmState += StateMachine_OnConfirmState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                dobStateMachine = stateMachine;
            }

            // Every view starts hidden; the first state event chooses which one to show.
            ShowInstructions = false;
            ShowNameView = false;
            ShowDOBView = false;
            ShowConfirmView = false;

            NextCommand = new AsyncCommand(ExecuteNextCommandAsync,
                                            canExecute: () =>
                                            {
                                                if (!executeNext)
                                                {
                                                    return false;
                                                }

                                                // On the name screen, both trimmed names must be
                                                // non-empty, so a name of only spaces fails. On the
                                                // DOB screen the picker must report valid input. On
                                                // the confirm screen only the executeNext guard
                                                // applies.
                                                return screen == CurrentScreen.Name ?
                                                    !string.IsNullOrEmpty(firstName?.Trim()) &&
                                                    !string.IsNullOrEmpty(lastName?.Trim()) :
                                                    (screen != CurrentScreen.DOB || DatePickerControl.ViewModel.IsValid);
                                            });
            YesCommand = new AsyncCommand(ExecuteYesCommandAsync,
                                            canExecute: () =>
                                            {
                                                return executeYes;
                                            });
            NoCommand = new AsyncCommand(ExecuteNoCommandAsync,
                                            canExecute: () =>
                                            {
                                                return executeNo;
                                            });

            // Built here as well as lazily in the getter, so the getter normally returns this
            // instance.
            _firstNameReturnCommand = MakeFirstNameReturnCommand();
        }

        private async void StateMachine_OnNameState(object sender, EventArgs e)
        {
            screen = CurrentScreen.Name;

            if (CalledFromCheckin)
            {
                // The check-in path already has a profile, so the names are taken from it and the
                // name step is skipped by firing NextState straight away.
                FirstName = _dataCache.Me.FirstName;
                LastName = _dataCache.Me.LastName;

                await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                return;
            }
            else
            {
                // Marks in-app registration as active in the shared cache and restores any names
                // entered earlier in this session.
                _dataCache.PerformingInAppReg = true;
                firstScreen = true;

                FirstName = _dataCache.FirstName;
                LastName = _dataCache.LastName;

                Instructions = AppResources.Registration_NameInstructions;
                ShowInstructions = true;
                ShowNameView = true;
                ShowDOBView = false;
                ShowConfirmView = false;
            }

            // Focus is deferred 200 ms on the main thread and is not awaited, so the handler
            // continues before focus happens; this runs only on the registration path.
            _ = Device.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                FirstNameEntry.Focus();
            });

            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>()
            {
                { "screen", "onboarding - enter name" }
            });
        }

        private void StateMachine_OnDOBState(object sender, EventArgs e)
        {
            // Leaving the name step clears firstScreen, so Back now stays inside this machine.
            screen = CurrentScreen.DOB;
            firstScreen = false;

            // The names are saved to the cache here, so they are restored if the user returns to
            // the name step.
            _dataCache.FirstName = firstName;
            _dataCache.LastName = lastName;

            Instructions = AppResources.Registration_DOBInstructions;
            // The picker is initialised for the user's culture before any cached date is shown in
            // it.
            DatePickerControl.ViewModel.Init(UserCulture);

            if (_dataCache.UserDateOfBirth.HasValue)
            {
                DatePickerControl.ViewModel.SetDateDisplayed(_dataCache.UserDateOfBirth.Value);
            }

            ShowInstructions = true;
            ShowNameView = false;
            ShowDOBView = true;
            ShowConfirmView = false;

            // set the year command when the view is displayed.
            DatePickerControl.ViewModel.ReturnYearCommand = NextCommand;

            // Deferred in the same way as the name focus. Because of the assignment above, the
            // return key on the year field runs Next, with the same can-execute check.
            _ = Device.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                DatePickerControl.ViewModel.SetFirstEntry();
            });

            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>()
            {
                { "screen", "onboarding - enter dob" }
            });
        }

        private void StateMachine_OnConfirmState(object sender, EventArgs e)
        {
            screen = CurrentScreen.Confirm;

            Instructions = AppResources.Registration_InformationCorrectQuestion;
            // The cache is updated before DobText is notified, because DobText reads only the
            // cache.
            _dataCache.UserDateOfBirth = DatePickerControl.ViewModel.EnteredDate;

            NotifyPropertyChanged(nameof(DobText));

            ShowInstructions = true;
            ShowNameView = false;
            ShowDOBView = false;
            ShowConfirmView = true;

            // Re-enables Yes, which stays disabled after its previous use.
            ExecuteYes = true;

            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>()
            {
                { "screen", "onboarding - verify information correct" }
            });
        }

        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            if (CalledFromCheckin)
            {
                await _popupService.ShowActivityPopup();

                // The profile is updated with the confirmed date and then sent to the service;
                // Item1 of the returned tuple is read below as the success flag.
                _dataCache.Me.DateOfBirth = _dataCache.UserDateOfBirth;

                var updateMeTask = await _cloudApi.UpdateMeAsync(_dataCache.Me, _dataCache.Token, _dataCache.Me.DateOfBirth);

                var app = AutoFacResolver.Resolve<App>();
                // Runs whether or not the profile update succeeded.
                await _cloudApi.SetAnonymousUserInfo(_dataCache.Token, app.AnonymousUserCentId);

                await _popupService.HideActivityPopup();

                // On success the outer check-in machine advances. On failure an error message is
                // shown and this machine steps back, returning to the confirm step.
                if (updateMeTask.Item1)
                {
                    await AutoFacResolver.Resolve<CheckinsStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                }
                else
                {
                    await _popupService.DisplayMessage(AppResources.DOB_ErrorTitle, AppResources.DOB_ErrorMessage, null, AppResources.DOB_ErrorOK);
                    await dobStateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
                }
            }
            else
            {
                await _popupService.ShowActivityPopup();
                EligibilityCheckResponse checkResponse = null;
                // Sends the account username, the entered names and the picked date. The fifth
                // argument is a fixed tag when APILocation equals "New Zealand" (ignoring case),
                // and null otherwise.
                checkResponse = await _cloudApi.LookupUserVerifiedAsync(_dataCache.Me.Account.Username,
                                                                        FirstName,
                                                                        LastName,
                                                                        DatePickerControl.ViewModel.EnteredDate,
                                                                        Services.HttpServiceUtils.APILocation.Equals("New Zealand", StringComparison.OrdinalIgnoreCase) ? "ACC" : null,
                                                                        null,
                                                                        null);

                // The profile takes the entered details whatever the lookup result.
                _dataCache.Me.FirstName = FirstName;
                _dataCache.Me.LastName = LastName;
                _dataCache.Me.DateOfBirth = DatePickerControl.ViewModel.EnteredDate;

                var eligible = false;

                // Eligible if the match is Confirmed, or if IsEligible is true and the match is
                // anything other than Preliminary. A null response is never eligible. Example:
                // IsEligible true with a Preliminary match is not eligible, while IsEligible false
                // with a Confirmed match is eligible.
                if (checkResponse != null &&
                    checkResponse.MatchType == UserEligibilityMatchType.Confirmed)
                {
                    eligible = true;
                }
                else if (checkResponse != null &&
                        checkResponse.IsEligible == true &&
                        checkResponse != null &&
                        checkResponse.MatchType != UserEligibilityMatchType.Preliminary)
                {
                    eligible = true;
                }

                if (!eligible)
                {
                    // Passes the response's error as the reason, or null when no response came
                    // back.
                    await AutoFacResolver.Resolve<NewRegistrationStateMachine>().SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NotEligibleWithReasonEvent, checkResponse?.Error);
                }
                else
                {
                    // The service's user id becomes the profile id and is also set as the App
                    // Center user id.
                    _dataCache.Me.Id = checkResponse.UserId.ToString();
                    _dataCache.Reference = checkResponse.Reference;
                    Microsoft.AppCenter.AppCenter.SetUserId(_dataCache.Me?.Id);

                    // Cleared first, so a repeat lookup replaces the employer list rather than
                    // adding to it.
                    _dataCache.EligibleCompanies.Clear();

                    // With no company list, a single entry is built from the top-level company
                    // name; the display name falls back to that name when it is blank or
                    // whitespace.
                    if (checkResponse.EligibilityCompanies.Count == 0)
                    {
                        _dataCache.EligibleCompanies.Add(new EligibilityCompany()
                        {
                            CompanyName = checkResponse.CompanyName,
                            CompanyDisplayName = string.IsNullOrWhiteSpace(checkResponse.CompanyDisplayName) ? checkResponse.CompanyName : checkResponse.CompanyDisplayName

                        });
                    }
                    else
                    {
                        _dataCache.EligibleCompanies.AddRange(checkResponse.EligibilityCompanies);
                    }

                    await AutoFacResolver.Resolve<NewRegistrationStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                }

                // The activity popup is hidden only after the registration machine's event has
                // been awaited, on both branches.
                await _popupService.HideActivityPopup();
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the four state handlers, so a disposed view model no longer reacts to the
        /// machine's transitions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && dobStateMachine != null)
            {
                dobStateMachine.OnNameState -= StateMachine_OnNameState;
                dobStateMachine.OnDOBState -= StateMachine_OnDOBState;
                dobStateMachine.OnConfirmState -= StateMachine_OnConfirmState;
                dobStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }

        #endregion
    }
}
