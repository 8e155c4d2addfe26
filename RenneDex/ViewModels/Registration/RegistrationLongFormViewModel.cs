/*
 * A view model for the long registration form. It collects first name, last name, date of birth
 * and, where enabled, a zip code, and rechecks them through the Continue command's can-execute
 * method each time a bound value changes. When Continue runs, it asks the cloud API whether the
 * user is eligible. It writes the form values and the returned companies into the shared data
 * cache, and on a single match it also fetches the user id, token and feature flags. It then fires
 * one of several events on the registration state machine to choose the next screen.
 */
using System;
using System.Windows.Input;
using FluentValidation.Results;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.AppTracking;
using RenneDex.Services.Validators;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class RegistrationLongFormViewModel : ViewModel
    {
        readonly NewRegistrationStateMachine _newRegStateMachine;
        readonly IDataCache _dataCache;
        readonly IPopupService _popupService;
        readonly BranelinCloudAPI _cloudApi;
        readonly IEventService _eventService;

        /// <summary>
        /// Each validator is created once per view model and reused on every can-execute check,
        /// which runs after nearly every property change.
        /// </summary>
        readonly ZipCodeValidator _zipCodeValidator = new ZipCodeValidator();
        readonly RegistrationNameValidator _nameValidator = new RegistrationNameValidator();

        /// <summary>
        /// Stays true while Continue is running, so the command reports it cannot execute and a
        /// second tap is ignored.
        /// </summary>
        bool _executingCommand;
        string _firstName = string.Empty;
        string _lastName = string.Empty;
        bool _isFirstNameInvalid;
        bool _isLastNameInvalid;
        DateTime _dateOfBirth = DateTime.Today;
        /// <summary>
        /// Tells a date the user picked or that was cached apart from the placeholder default;
        /// Continue stays disabled while it is false.
        /// </summary>
        bool _wasDateOfBirthSelected;
        string _zipCode = string.Empty;
        bool _isZipCodeEnabled = true;
        bool _isZipCodeFocused;
        bool _isZipCodeInvalid;

        public RegistrationLongFormViewModel(
            NewRegistrationStateMachine newRegStateMachine,
            IDataCache dataCache,
            IPopupService popupService,
            BranelinCloudAPI cloudApi,
            IEventService eventService)
        {
            _newRegStateMachine = newRegStateMachine;
            _dataCache = dataCache;
            _popupService = popupService;
            _cloudApi = cloudApi;
            _eventService = eventService;

            // The command must exist before any property is assigned below, because every setter
            // casts ContinueCommand to Command and calls ChangeCanExecute on it, which would fail
            // on null.
            ContinueCommand = new Command(ExecuteContinueCommand, CanExecuteContinueCommand);

            if (_dataCache.Me != null)
            {
                FirstName = _dataCache.Me.FirstName ?? string.Empty;
                LastName = _dataCache.Me.LastName ?? string.Empty;
                ZipCode = _dataCache.ZipCode ?? string.Empty;
                if (_dataCache.Me.DateOfBirth != null)
                {
                    DateOfBirth = (DateTime)_dataCache.Me.DateOfBirth;
                    // Set explicitly because the DateOfBirth setter only raises this flag when the
                    // value actually changes.
                    WasDateOfBirthSelected = true;
                }
            }
            // With no cached date, the picker starts 70 years before today. Assigning that date
            // runs the setter, which sets WasDateOfBirthSelected to true because it differs from
            // today, so the next line resets it to false.
            if (WasDateOfBirthSelected == false)
            {
                DateOfBirth = DateTime.Today.AddYears(-70);
                WasDateOfBirthSelected = false;
            }
            // The zip field is enabled only when the API location contains "United States",
            // compared without regard to case.
            IsZipCodeEnabled = (HttpServiceUtils.APILocation.ToUpperInvariant().Contains("United States".ToUpperInvariant()));
        }

        #region Commands
        public ICommand ContinueCommand { get; }

        /// <summary>
        /// Each read of this property builds a new Command, which moves focus to the date picker
        /// when the view has supplied one.
        /// </summary>
        public ICommand ZipCodeReturnCommand => new Command(
            execute: () =>
            {
                DateOfBirthPickerEntry?.Focus();
            });

        #endregion

        #region Bindable Properties
        public bool ExecutingCommand
        {
            get => _executingCommand;
            set
            {
                Set(ref _executingCommand, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                Set(ref _firstName, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Written by CanExecuteContinueCommand rather than by the view; it drives the error
        /// display for the field.
        /// </summary>
        public bool IsFirstNameInvalid
        {
            get => _isFirstNameInvalid;
            set => Set(ref _isFirstNameInvalid, value);
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                Set(ref _lastName, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public bool IsLastNameInvalid
        {
            get => _isLastNameInvalid;
            set => Set(ref _isLastNameInvalid, value);
        }

        public DateTime DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                // Leaves the selected flag and the command state alone when the picker writes back
                // the same date.
                if (!DateTime.Equals(_dateOfBirth, value))
                {
                    Set(ref _dateOfBirth, value);
                    WasDateOfBirthSelected = true;
                    ((Command)ContinueCommand).ChangeCanExecute();
                }
            }
        }
        public bool WasDateOfBirthSelected
        {
            get => _wasDateOfBirthSelected;
            set
            {
                Set(ref _wasDateOfBirthSelected, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                Set(ref _zipCode, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public bool IsZipCodeEnabled
        {
            get => _isZipCodeEnabled;
            set
            {
                Set(ref _isZipCodeEnabled, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Focus changes rerun the can-execute check, so the zip error flag is hidden while the
        /// field is focused and shown again on leaving it.
        /// </summary>
        public bool IsZipCodeFocused
        {
            get => _isZipCodeFocused;
            set
            {
                Set(ref _isZipCodeFocused, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public bool IsZipCodeInvalid
        {
            get => _isZipCodeInvalid;
            set => Set(ref _isZipCodeInvalid, value);
        }

        /// <summary>
        /// Assigned from the view; it stays null until then, which the null-conditional focus call
        /// allows for.
        /// </summary>
        public DatePicker DateOfBirthPickerEntry { get; set; }
        #endregion

        #region Command Methods

        /// <summary>
        /// Runs the eligibility flow. Every exit path hides the activity popup and clears
        /// ExecutingCommand, so the form becomes usable again.
        /// </summary>
        async void ExecuteContinueCommand()
        {
            ExecutingCommand = true;

            await _popupService.ShowActivityPopup();

            _newRegStateMachine.PreviousState = NewRegistrationStateMachine.NewRegistrationState.LongFormState;

            // An extra lookup argument is sent only when the API location is New Zealand;
            // otherwise null is passed.
            var accParam = HttpServiceUtils.APILocation.Equals("New Zealand", StringComparison.OrdinalIgnoreCase)
                ? "ACC"
                : null;
            // The zip code is sent only when the zip field is enabled.
            var eligibleCheckResponse = await _cloudApi.LookupUserVerifiedAsync(_dataCache.Me.Account.Username,
                FirstName, LastName, DateOfBirth, accParam, IsZipCodeEnabled ? ZipCode : null).ConfigureAwait(true);
            if (eligibleCheckResponse != null)
            {
                // A Confirmed match counts as one company. Otherwise exactly one company counts,
                // unless the match is Preliminary. For example, Preliminary with one company stays
                // false and goes to the multiple-companies event below.
                var isOneEligibleCompany = false;
                if (eligibleCheckResponse.MatchType == UserEligibilityMatchType.Confirmed)
                {
                    isOneEligibleCompany = true;
                }
                else if ((eligibleCheckResponse.EligibilityCompanies?.Count == 1) && (eligibleCheckResponse.MatchType != UserEligibilityMatchType.Preliminary))
                {
                    isOneEligibleCompany = true;
                }

                // An ineligible result that carries an error ends the flow with that error as the
                // event payload, before anything is written to the cache.
                if (eligibleCheckResponse.IsEligible == false && eligibleCheckResponse.Error != null)
                {
                    await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NotEligibleWithReasonEvent, eligibleCheckResponse.Error).ConfigureAwait(true);
                    await _popupService.HideActivityPopup();
                    ExecutingCommand = false;
                    return;
                }

                // The form values are cached before branching, so later states see them whichever
                // event fires.
                _dataCache.ZipCode = ZipCode;
                _dataCache.Me.FirstName = FirstName;
                _dataCache.Me.LastName = LastName;
                _dataCache.Me.DateOfBirth = DateOfBirth;

                // The eligible company list is replaced rather than appended to, so results from
                // an earlier Continue do not linger.
                _dataCache.EligibleCompanies.Clear();
                if (eligibleCheckResponse.EligibilityCompanies?.Count > 0)
                {
                    _dataCache.EligibleCompanies.AddRange(eligibleCheckResponse.EligibilityCompanies);
                }
                if (isOneEligibleCompany)
                {
                    // The second lookup passes the matched company name where the first passed the
                    // location argument, and it sends the zip code whether or not the field is
                    // enabled.
                    var verifiedResponse = await _cloudApi.LookupUserVerifiedAsync(_dataCache.Me.Account.Username, FirstName, LastName, DateOfBirth, eligibleCheckResponse.CompanyName, ZipCode).ConfigureAwait(true);
                    if (verifiedResponse == null)
                    {
                        await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NoCompaniesFoundEvent).ConfigureAwait(true);
                        await _popupService.HideActivityPopup();
                        ExecutingCommand = false;
                        return;
                    }

                    _dataCache.Me.Id = verifiedResponse.UserId.ToString();
                    _dataCache.Reference = verifiedResponse.Reference;

                    Microsoft.AppCenter.AppCenter.SetUserId(_dataCache.Me?.Id);

                    // Get the token for this user and save to our store.
                    var tokenResponse = await _cloudApi.GetUserTokenAsync(_dataCache.Reference?.Substring(0, 4), _dataCache.Reference?.Substring(4)).ConfigureAwait(true);
                    // The reference is split after its fourth character. For example, "ABCD1234"
                    // becomes "ABCD" and "1234".
                    if (tokenResponse != null)
                    {
                        // Accesstoken is preferred, and Token is used when it is null.
                        _dataCache.Token = tokenResponse.Accesstoken ?? tokenResponse.Token;
                        _dataCache.RefreshToken = tokenResponse.RefreshToken;
                        // A missing ExpiresIn is treated as 3600 seconds, so the token is taken to
                        // expire one hour from now.
                        _dataCache.TokenExpires = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn ?? 3600);
                    }

                    var userSettings = new UserSettings { AppVersion = ReflectionStuff.SoftwareVersion() };
                    // The settings call uses whatever token is in the cache at this point.
                    await _cloudApi.SetUserSettings(_dataCache.Token, userSettings).ConfigureAwait(true);

                    // Refresh feature flags
                    var eligibleFeatureFlags = await _cloudApi.GetFeatureFlagsAsync(_dataCache.Token).ConfigureAwait(true);
                    // The feature flag store is cleared and refilled only when the API returns
                    // flags; a null result keeps the existing flags.
                    if (eligibleFeatureFlags != null)
                    {
                        FeatureFlagsStore.FeatureFlags.Clear();
                        foreach (var eligibleFlag in eligibleFeatureFlags)
                        {
                            FeatureFlagsStore.FeatureFlags.Add(eligibleFlag.Key, eligibleFlag.Value);
                        }
                    }
                    // Here the popup is hidden before the NextState event fires, while the other
                    // branches fire their event first.
                    await _popupService.HideActivityPopup();
                    await _newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                    ExecutingCommand = false;
                    return;
                }

                // A Preliminary match or more than one company leads to the company-selection
                // path. Anything else, including zero companies with a non-Confirmed match, is
                // treated as no companies found.
                if (eligibleCheckResponse.MatchType == UserEligibilityMatchType.Preliminary || eligibleCheckResponse.EligibilityCompanies?.Count > 1)
                {
                    await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.MultipleEligibleCompaniesFoundEvent).ConfigureAwait(true);
                }
                else
                {
                    await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NoCompaniesFoundEvent).ConfigureAwait(true);
                }
            }
            else
            {
                // A null eligibility response is handled the same as finding no companies.
                await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NoCompaniesFoundEvent).ConfigureAwait(true);
            }

            await _popupService.HideActivityPopup();
            ExecutingCommand = false;
        }

        /// <summary>
        /// Besides returning whether Continue is allowed, this sets the three invalid flags as a
        /// side effect, so the error display is refreshed on every ChangeCanExecute call.
        /// </summary>
        bool CanExecuteContinueCommand()
        {
            ValidationResult zipCodeResults = _zipCodeValidator.Validate(new ZipCodeValidation(ZipCode, IsZipCodeEnabled));
            // An empty zip never raises the error flag, yet Continue still depends on the
            // validator's result for that empty value.
            IsZipCodeInvalid = ZipCode.Length > 0 && !zipCodeResults.IsValid && !IsZipCodeFocused;

            ValidationResult firstNameResults = _nameValidator.Validate(new RegistrationNameValidation(FirstName));
            IsFirstNameInvalid = !string.IsNullOrWhiteSpace(FirstName) && !firstNameResults.IsValid;

            ValidationResult lastNameResults = _nameValidator.Validate(new RegistrationNameValidation(LastName));
            IsLastNameInvalid = !string.IsNullOrWhiteSpace(LastName) && !lastNameResults.IsValid;

            // All five conditions must hold. In particular, a cached or placeholder date alone is
            // not enough unless WasDateOfBirthSelected is true.
            return !string.IsNullOrWhiteSpace(FirstName) && firstNameResults.IsValid &&
                   !string.IsNullOrWhiteSpace(LastName) && lastNameResults.IsValid &&
                   zipCodeResults.IsValid &&
                   WasDateOfBirthSelected &&
                   ExecutingCommand == false;
        }
        #endregion
    }
}
