/*
 * Drives the general-information step of a new registration. It collects a referral source and,
 * depending on the cached profile and the API region, a gender and an ethnicity. It saves them and
 * then advances the registration state machine. The constructor builds the gender list and the
 * commands, and InitializeAsync must run afterwards to load referral sources and ethnicities and
 * to decide which pickers show. Each selection setter and Executing re-query ContinueCommand, so
 * the button's state follows CanExecuteContinueCommand. ExecuteContinueCommand writes the choices
 * into the shared data cache and sends the referral update. It then either routes to the
 * privacy-policy state or posts terms acceptance and fires next-state or re-login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using RenneDex.Views.Registration;
using RenneDex.Views.Login;
using RenneDex.DataAccess.Models;
using RenneDex.BranelinShared;

namespace RenneDex.ViewModels.Registration
{
    public class GeneralInfoViewModel : ViewModel
    {
        #region Private Fields
        private readonly NewRegistrationStateMachine _newRegStateMachine;
        private readonly BranelinCloudAPI _branelinCloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;

        /// <summary>
        /// Read directly by CanExecuteContinueCommand; while true, Continue stays disabled so a
        /// second tap cannot start a second submit.
        /// </summary>
        private bool _executing = false;
        private List<SelectableReferralSource> _referralSources;
        private SelectableReferralSource _selectedReferralSource;
        private SelectableGender _selectedGender;
        private bool _isGenderVisible;
        private List<SelectableEthnicity> _ethinicities;
        private SelectableEthnicity _selectedEthnicity;
        private bool _isEthnicityVisible;
        private bool _isTandCAcceptanceInFooter;
        /// <summary>
        /// Set in InitializeAsync by comparing the first eligible company's name with a fixed
        /// value; when true and the latest terms are not accepted, Continue routes to the
        /// privacy-policy state instead of posting acceptance.
        /// </summary>
        private bool _doesCompanyRequirePrivacyPolicyAcceptance = false;
        #endregion

        #region Public Properties
        /// <summary>
        /// Setting this re-queries ContinueCommand, so the button disables as soon as a submit
        /// starts.
        /// </summary>
        public bool Executing
        {
            get => _executing;
            set
            {
                Set(ref _executing, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public List<SelectableReferralSource> ReferralSources
        {
            get => _referralSources;
            set => Set(ref _referralSources, value);
        }

        public SelectableReferralSource SelectedReferralSource
        {
            get => _selectedReferralSource;
            set
            {
                Set(ref _selectedReferralSource, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Filled once by PopulateGenders in the constructor; assigning it raises no change
        /// notification of its own.
        /// </summary>
        public List<SelectableGender> Genders { get; set; }

        public SelectableGender SelectedGender
        {
            get => _selectedGender;
            set
            {
                Set(ref _selectedGender, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// True when the cached profile has no gender yet, so the user must pick one before
        /// continuing.
        /// </summary>
        public bool IsGenderVisible
        {
            get => _isGenderVisible;
            set => Set(ref _isGenderVisible, value);
        }

        public List<SelectableEthnicity> Ethnicities
        {
            get => _ethinicities;
            private set => Set(ref _ethinicities, value);
        }

        public SelectableEthnicity SelectedEthnicity
        {
            get => _selectedEthnicity;
            set
            {
                Set(ref _selectedEthnicity, value);
                ((Command)ContinueCommand).ChangeCanExecute();
            }
        }

        public bool IsEthnicityVisible
        {
            get => _isEthnicityVisible;
            set => Set(ref _isEthnicityVisible, value);
        }

        public bool IsTandCAcceptanceInFooter
        {
            get => _isTandCAcceptanceInFooter;
            set => Set(ref _isTandCAcceptanceInFooter, value);
        }

        public bool IsInitialized { get; set; }
        #endregion

        public ICommand ShowTermsAndConditionsCommand { get; }

        public ICommand ShowPrivacyPolicyCommand { get; }

        public ICommand ContinueCommand { get; }

        public GeneralInfoViewModel(BranelinCloudAPI branelinCloudApi, IDataCache dataCache,
            NewRegistrationStateMachine newRegStateMachine, IPopupService popupService)
        {
            _branelinCloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _newRegStateMachine = newRegStateMachine;
            _popupService = popupService;

            ShowTermsAndConditionsCommand = new Command(ExecuteShowTermsAndConditionsCommand);
            ShowPrivacyPolicyCommand = new Command(ExecuteShowPrivacyPolicyCommand);
            // Only ContinueCommand has a CanExecute predicate; the two page-opening commands are
            // always enabled.
            ContinueCommand = new Command(ExecuteContinueCommand, CanExecuteContinueCommand);

            // Genders come from fixed enum values and localized labels, so they are ready before
            // InitializeAsync makes its network calls.
            PopulateGenders();
        }

        public async Task InitializeAsync()
        {
            await _popupService.ShowActivityPopup(false, false);

            // Only the first eligible company is used; with none, an empty company name is sent to
            // GetReferralSourcesAsync.
            var eligiblityCompany = _dataCache.EligibleCompanies.FirstOrDefault();
            var companyName = eligiblityCompany?.CompanyName ?? string.Empty;
            // Each returned referral string becomes both the display name and the stored value of
            // a SelectableReferralSource.
            var anonymousSettings = await _branelinCloudApi.GetReferralSourcesAsync(companyName);

            // Referral
            ReferralSources = anonymousSettings.ReferralSources.Select(s => new SelectableReferralSource(s, s)).ToList();

            // Gender
            _doesCompanyRequirePrivacyPolicyAcceptance = (companyName == "ACC");

            var genderInt = _dataCache.Me?.Gender;
            // Example: Me null or Gender null gives visible; Gender 0 also gives visible; Gender 2
            // gives hidden, and the existing value is kept.
            IsGenderVisible = !(genderInt.HasValue && genderInt.GetValueOrDefault() != 0);

            // Ethnicity is only collected when the API location is New Zealand (case-insensitive);
            // in that case terms acceptance is not placed in the footer.
            if (HttpServiceUtils.APILocation.Equals("New Zealand", StringComparison.OrdinalIgnoreCase))
            {
                // Ethinicity
                var ethnicityStrings = await _branelinCloudApi.GetEthnicityOptions(_dataCache.Me?.Id);
                // Display and value text are the same string, so SelectedEthnicity.ValueText is
                // the raw option returned by the API.
                Ethnicities = ethnicityStrings.Select(e => new SelectableEthnicity(e, e)).ToList();
                IsEthnicityVisible = true;
                IsTandCAcceptanceInFooter = false;
            }
            else
            {
                IsEthnicityVisible = false;
                IsTandCAcceptanceInFooter = true;
            }

            // Set only after the referral and, where needed, ethnicity lookups have completed.
            IsInitialized = true;

            await _popupService.HideActivityPopup();
        }

        private void PopulateGenders()
        {
            Genders = new List<SelectableGender>();
            Genders.Add(new SelectableGender(BranelinCloudAPI.Gender.Male, AppResources.Male));
            Genders.Add(new SelectableGender(BranelinCloudAPI.Gender.Female, AppResources.Female));
            Genders.Add(new SelectableGender(BranelinCloudAPI.Gender.GenderDiverse, AppResources.Diverse));
        }

        private async void ExecuteShowTermsAndConditionsCommand()
        {
            // A new view is resolved on each call; the back-button handler removes this exact page
            // instance from the navigation stack.
            var tAndCView = AutoFacResolver.Resolve<TermsAndConditionsView>();

            await Application.Current.MainPage.Navigation.PushAsync(tAndCView);
            AutoFacResolver.Resolve<App>().EnableBackButton(tAndCView, (_, _) =>
            {
                Application.Current.MainPage.Navigation.RemovePage(tAndCView);
            });
        }

        private async void ExecuteShowPrivacyPolicyCommand()
        {
            // The binding context is cast directly to PrivacyPolicyViewModel, and Continue is
            // hidden so the policy page is shown for reading only.
            var privacyPolicyView = AutoFacResolver.Resolve<PrivacyPolicyView>();
            ((PrivacyPolicyViewModel)privacyPolicyView.BindingContext).IsContinueVisible = false;

            await Application.Current.MainPage.Navigation.PushAsync(privacyPolicyView);
            AutoFacResolver.Resolve<App>().EnableBackButton(privacyPolicyView, (_, _) =>
            {
                Application.Current.MainPage.Navigation.RemovePage(privacyPolicyView);
            });
        }

        // async void is used instead of async Task because we're acting on a UI element (controlling the text of a ... thing... on the UI);
        // without async void the text wouldn't actually update on the screen and would instead update once all the code inside the statement finished
        // see here for more info https://xamarinhelp.com/wait-for-async-function/
        private async void ExecuteContinueCommand()
        {
            Executing = true;

            // Only the visible pickers are written into the cached profile;
            // CanExecuteContinueCommand has already required a selection for each visible one.
            if (IsGenderVisible)
                _dataCache.Me.Gender = (int)_selectedGender.Gender;

            if (IsEthnicityVisible)
                _dataCache.Me.Ethnicity = _selectedEthnicity.ValueText;

            // ConfigureAwait(true) resumes on the captured UI context, so the later property and
            // navigation changes run on the main thread.
            await _branelinCloudApi.UpdateReferralSourceAsync(
                _dataCache.Me?.Account?.Email,
                _dataCache.Me?.FirstName,
                _dataCache.Me?.LastName,
                _dataCache.Me?.DateOfBirth,
                _selectedReferralSource.ValueText
            ).ConfigureAwait(true);

            // Comparing with != true also treats a null Me or a null flag as not accepted, which
            // sends the user to the required privacy-policy state.
            if (_doesCompanyRequirePrivacyPolicyAcceptance &&
              _dataCache.Me?.IsLatestTandCAccepted != true)
                await _newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.RequiredPrivacyPolicyStateEvent);
            else
            {
                await _popupService.ShowActivityPopup(false, false);

                // Posts terms acceptance with the cached token; the result is then handed to
                // ProcessCloudResult together with the popup service.
                var tAndCResult = await _branelinCloudApi.PostTandCAccepted(_dataCache.Token).ConfigureAwait(true);

                if (await this.ProcessCloudResult(_popupService, tAndCResult, null, null, null).ConfigureAwait(true))
                {
                    // On success the cache records the agreement before the machine moves to the
                    // next state; otherwise the machine fires ReLogin.
                    _dataCache.TandCAgreed = true;
                    await _newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                }
                else
                {
                    await _newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.ReLogin).ConfigureAwait(true);
                }
            }
        }

        private bool CanExecuteContinueCommand()
        {
            // Example: a referral is chosen, gender is hidden, and ethnicity is visible but unset;
            // the third clause is true, so Continue stays disabled.
            bool cantExecute =
                SelectedReferralSource == null
                || (IsGenderVisible && SelectedGender == null)
                || (IsEthnicityVisible && SelectedEthnicity == null)
                || _executing;

            return !cantExecute;
        }
    }

    #region Helper Classes
    /// <summary>
    /// Pairs a gender enum value with its localized label for the gender picker.
    /// </summary>
    public class SelectableGender
    {
        public BranelinCloudAPI.Gender Gender { get; }
        public string DisplayName { get; }

        public SelectableGender(BranelinCloudAPI.Gender gender, string displayName)
        {
            Gender = gender;
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// The constructor takes the display name first and the value second; InitializeAsync passes
    /// the same string for both.
    /// </summary>
    public class SelectableEthnicity
    {
        public SelectableEthnicity(string displayName,
            string valueText)
        {
            DisplayName = displayName;
            ValueText = valueText;
        }

        public string ValueText { get; }
        public string DisplayName { get; }
    }

    /// <summary>
    /// Same shape as SelectableEthnicity; ValueText is what ExecuteContinueCommand sends in the
    /// referral update.
    /// </summary>
    public class SelectableReferralSource
    {
        public SelectableReferralSource(string displayName, string valueText)
        {
            DisplayName = displayName;
            ValueText = valueText;
        }

        public string ValueText { get; }
        public string DisplayName { get; }
    }
    #endregion
}
