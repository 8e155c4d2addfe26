/*
 * Lets the user view and change their bladder training commitment, one of three levels stored in
 * the cloud user settings as the numbers 1, 3 and 5. GetUserBladderCommitment must run before
 * saving or going back, because it loads the settings object that SetUserBladderCommitment then
 * changes and sends. Three mutually exclusive flags drive the on-screen choice and record the
 * selected level. A separate saved level remembers what was last loaded, so leaving with a
 * different choice can prompt the user. Navigation is done by firing events on state machines
 * resolved through AutoFacResolver.
 */
using FluentValidation.Validators;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Command = Xamarin.Forms.Command;

namespace RenneDex.ViewModels.Bladder
{
    public class BladderCommitmentViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;


        /// <summary>
        /// Null until GetUserBladderCommitment runs; saving writes the commitment into this object
        /// and sends the whole object back.
        /// </summary>
        private UserSettings _userSettings;

        /// <summary>
        /// Private levels that SetUserBladderCommitment maps to the stored values 5, 3 and 1.
        /// </summary>
        private enum BladderCommitment
        {
            FastTrack,
            KeepItSteady,
            TakeItEasy
        }

        /// <summary>
        /// When true, back fires PreviousState on the bladder training machine and skips the
        /// unsaved-changes prompt.
        /// </summary>
        private bool _initialCommitment;
        public bool InitialCommitment
        {
            get => _initialCommitment;
            set => Set(ref _initialCommitment, value);
        }

        private bool _adjustCommitment;
        public bool AdjustCommitment
        {
            get => _adjustCommitment;
            set => Set(ref _adjustCommitment, value);   
        }

        /// <summary>
        /// The level chosen on screen, updated by whichever selection flag last turned true.
        /// </summary>
        private BladderCommitment _selectedBladderCommitment;

        /// <summary>
        /// The level last loaded from settings; OnBackClicked compares the selected level against
        /// it to decide whether to prompt.
        /// </summary>
        private BladderCommitment _savedBladderCommitment;

        private bool _fastTrackSelected;
        public bool FastTrackSelected
        {
            get => _fastTrackSelected;
            set
            {
                // Turning this flag on clears the other two, whose setters get false and so do not
                // loop back. Turning it off leaves _selectedBladderCommitment unchanged.
                Set(ref _fastTrackSelected, value);
                if (value)
                {
                    _selectedBladderCommitment = BladderCommitment.FastTrack;
                    KeepItSteadySelected = false;
                    TakeItEasySelected = false;
                }
            }
        }   

        private bool _keepItSteadySelected;
        public bool KeepItSteadySelected
        {
            get => _keepItSteadySelected;
            set
            {
                Set(ref _keepItSteadySelected, value);
                if (value)
                {
                    _selectedBladderCommitment = BladderCommitment.KeepItSteady;
                    FastTrackSelected = false;
                    TakeItEasySelected = false;
                }
            }
        }

        private bool _takeItEasySelected;
        public bool TakeItEasySelected
        {
            get => _takeItEasySelected;
            set
            {
                Set(ref _takeItEasySelected, value);
                if (value)
                {
                    _selectedBladderCommitment = BladderCommitment.TakeItEasy;
                    FastTrackSelected = false;
                    KeepItSteadySelected = false;
                }
            }
        }

        public ICommand BackCommand { get; }

        public ICommand SaveCommand { get; }

        private bool _isExecuting;
        public bool IsExecuting 
        { 
            get => _isExecuting;
            set 
            {
                // Re-evaluates BackCommand so back is disabled while a save is running.
                Set(ref _isExecuting, value);
                (BackCommand as Command)?.ChangeCanExecute();
            }
        }

        public BladderCommitmentViewModel(IDataCache dataCache, BranelinCloudAPI cloudApi, IPopupService popupService)
        {
            _dataCache = dataCache;
            _cloudApi = cloudApi;
            _popupService = popupService;
            SaveCommand = new AsyncCommand(ExecuteSaveCommandAsync);
            // Back can run only while no save is in progress, and it reuses OnBackClicked with
            // null arguments.
            BackCommand = new Command(() => OnBackClicked(this, null), () => IsExecuting == false);
        }

        /// <summary>
        /// Loads settings, substitutes an empty settings object when none come back, and sets both
        /// the selected and saved level from the stored number.
        /// </summary>
        public async Task GetUserBladderCommitment()
        {
            _userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);

            if (_userSettings == null)
            {
                _userSettings = new UserSettings();
            }

            // get bladder commitment if any
            // bladder training commitment regular is 3 (Keep it steady)
            var currentCommitment = _userSettings.BladderTrainingCommitment ??= 3;

            // Stored values map to levels by range. A value of 1 or 2 gives TakeItEasy, and 5 or
            // more gives FastTrack. Anything else, including 3, 4, zero and negatives, gives
            // KeepItSteady. A missing value is first written back as 3 on the settings object.
            // Example: a stored 4 gives KeepItSteady.
            if (currentCommitment is >= 1 and < 3)
            {
                _selectedBladderCommitment = _savedBladderCommitment = BladderCommitment.TakeItEasy;
                TakeItEasySelected = true;
            }
            else if (currentCommitment >= 5)
            {
                _selectedBladderCommitment = _savedBladderCommitment = BladderCommitment.FastTrack;
                FastTrackSelected = true;
            }
            else
            {
                _selectedBladderCommitment = _savedBladderCommitment = BladderCommitment.KeepItSteady;
                KeepItSteadySelected = true;
            }
        }

        /// <summary>
        /// Requires _userSettings to be loaded first. The fallback arm keeps the existing value for
        /// any level outside the three named ones.
        /// </summary>
        private async Task SetUserBladderCommitment(BladderCommitment bladderCommitment)
        {
            _userSettings.BladderTrainingCommitment = bladderCommitment switch
            {
                BladderCommitment.FastTrack => 5,
                BladderCommitment.KeepItSteady => 3,
                BladderCommitment.TakeItEasy => 1,
                _ => _userSettings.BladderTrainingCommitment
            };

            await _cloudApi.SetUserSettings(_dataCache.Token, _userSettings);
        }

        public override async void OnBackClicked(object sender, EventArgs e)
        {
            // Within the commitment-setting flow, back returns to the previous state and discards
            // any unsaved choice without asking.
            if (InitialCommitment)
                await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            else
            {
                // The prompt appears only when the on-screen choice differs from the last loaded
                // one; otherwise back goes straight to the home machine.
                if (_selectedBladderCommitment != _savedBladderCommitment) // prompt user to save
                {
                    var saveUserSetting = await _popupService.DisplaySmallMessage(
                        AppResources.Modal_SaveChanges_Message, AppResources.Yes, AppResources.No, AppResources.Modal_SaveChanges_Title);
                    if (saveUserSetting)
                    {
                        await SetUserBladderCommitment(_selectedBladderCommitment);
                    }
                    // Reloading after either answer resets the selected level and flags to what
                    // the server now holds, so a declined change disappears from the screen.
                    await GetUserBladderCommitment(); // Refresh to disregard discarded curated bladder commitment
                }
                // Go back to bladder training home
                AutoFacResolver.Resolve<BladderHomeScreenStateMachine>().StartMachine();
            }
        }

        /// <summary>
        /// Shows a busy popup and disables back, saves and then reloads the commitment, and
        /// advances the commitment state machine. The finally block clears the busy state and hides
        /// the popup even if a step throws.
        /// </summary>
        private async Task ExecuteSaveCommandAsync()
        {
            await _popupService.ShowActivityPopup(false);
            IsExecuting = true;
            try
            {
                await SetUserBladderCommitment(_selectedBladderCommitment);            
                await GetUserBladderCommitment(); // Refresh to disregard discarded curated bladder commitment

                // Reached only after the save and reload succeed; an exception skips the
                // transition and propagates once the finally block has run.
                await AutoFacResolver.Resolve<BladderCommitmentStateMachine>().SubMachineStates.Fire(
                    NTAStateEnums.StateEvent.NextState);
            }
            finally
            {
                IsExecuting = false;
                await _popupService.HideActivityPopup();
            }
        }
    }
}
