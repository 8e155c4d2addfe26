/*
 * Loads the user's balance training commitment from the cloud settings, shows it as one of three
 * mutually exclusive options, and writes the chosen one back. GetUserBalanceCommitment must run
 * before any save, because it fills _userSettings, which SetUserBalanceCommitment changes and
 * sends back with the cached token. _selectedBalanceCommitment follows whichever option the user
 * last turned on, while _savedBalanceCommitment holds what was last loaded. The back handler
 * compares the two to decide whether to offer a save. Both Save and Back leave through a state
 * machine: the onboarding sub-machine when BalanceCommitmentDisplay is Onboarding, otherwise the
 * home screen machine.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Menu
{
    public class BalanceCommitmentViewModel : ViewModel
    {
        /// <summary>
        /// Supplies the token for every cloud settings call in this class.
        /// </summary>
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;

        /// <summary>
        /// The whole settings object from the last load. Only BalanceTrainingCommitment is changed
        /// here; every other field is sent back as it was loaded.
        /// </summary>
        private UserSettings _userSettings;

        public enum BalanceCommitmentEnum
        {
            Onboarding,
            Initial,
            Adjustment,
            Intro
        }

        /// <summary>
        /// Only Onboarding changes behaviour in this file: it routes Back and Save through the
        /// onboarding sub-machine instead of the home screen, and Back then skips the save prompt.
        /// </summary>
        private BalanceCommitmentEnum _balanceCommitmentDisplay;
        public BalanceCommitmentEnum BalanceCommitmentDisplay
        {
            get => _balanceCommitmentDisplay;
            set => Set(ref _balanceCommitmentDisplay, value);
        }

        private bool _showSaveButton;
        public bool ShowSaveButton
        {
            get => _showSaveButton;
            set => Set(ref _showSaveButton, value);
        }

        private bool _showContinueButton;
        public bool ShowContinueButton
        {
            get => _showContinueButton;
            set => Set(ref _showContinueButton, value);
        }
        
        private bool _showExtraItems;
        public bool ShowExtraItems
        {
            get => _showExtraItems;
            set => Set(ref _showExtraItems, value);
        }

        /// <summary>
        /// When saved, the options map to the stored numbers 5, 3 and 1. On load, 5 or more reads
        /// as FastTrack, 1 or 2 as TakeItEasy, and anything else, including 4, 0 and negatives, as
        /// KeepItSteady.
        /// </summary>
        private enum BalanceCommitment
        {
            FastTrack,
            KeepItSteady,
            TakeItEasy
        }

        private BalanceCommitment _selectedBalanceCommitment;
        private BalanceCommitment _savedBalanceCommitment;

        private bool _fastTrackSelected;
        /// <summary>
        /// Turning an option on records it as the selection and turns the other two off. Their
        /// setters then receive false and stop, so the cascade goes only one level deep. Turning an
        /// option off leaves _selectedBalanceCommitment unchanged.
        /// </summary>
        public bool FastTrackSelected
        {
            get => _fastTrackSelected;
            set
            {
                Set(ref _fastTrackSelected, value);
                if (value)
                {
                    _selectedBalanceCommitment = BalanceCommitment.FastTrack;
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
                    _selectedBalanceCommitment = BalanceCommitment.KeepItSteady;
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
                    _selectedBalanceCommitment = BalanceCommitment.TakeItEasy;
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
                // After storing the flag, both commands re-query CanExecute, so Save and Back are
                // disabled while a save runs and enabled again afterwards.
                Set(ref _isExecuting, value);

                (SaveCommand as AsyncCommand)?.ChangeCanExecute();
                (BackCommand as Command)?.ChangeCanExecute();
            }
        }

        public BalanceCommitmentViewModel(IDataCache dataCache, BranelinCloudAPI cloudApi, IPopupService popupService)
        {
            _dataCache = dataCache;
            _cloudApi = cloudApi;
            _popupService = popupService;

            // With allowsMultipleExecutions false, a second tap cannot start another save while
            // one is still running.
            SaveCommand = new AsyncCommand(ExecuteSaveCommandAsync, () => !IsExecuting, allowsMultipleExecutions: false);
            // Back reuses OnBackClicked with a null event argument and shares the same IsExecuting
            // guard as Save.
            BackCommand = new Command(() => OnBackClicked(this, null), () => !IsExecuting);
        }

        public async Task GetUserBalanceCommitment()
        {
            // A null result from the cloud falls back to default settings, so the code below
            // always has an object to read.
            _userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);
            if (_userSettings == null)
            {
                _userSettings = new UserSettings();
            }
            // A missing commitment is written into _userSettings as 3 and then used, so a later
            // save sends 3 unless the user picks another option.
            var balanceTrainingCommitment = _userSettings.BalanceTrainingCommitment ?? (_userSettings.BalanceTrainingCommitment = 3).Value;

            // For example, 6 matches FastTrack and 2 matches TakeItEasy, while 4, 3, 0 or -1 fall
            // to the default KeepItSteady. Both the current and the saved selection are reset
            // here, so any unsaved choice is discarded.
            switch (balanceTrainingCommitment)
            {
                case int fastTrack when fastTrack >= 5:
                    _selectedBalanceCommitment = BalanceCommitment.FastTrack;
                    _savedBalanceCommitment = BalanceCommitment.FastTrack;
                    FastTrackSelected = true;
                    break;
                case int takeItEasy when takeItEasy >= 1 && takeItEasy < 3:
                    _selectedBalanceCommitment = BalanceCommitment.TakeItEasy;
                    _savedBalanceCommitment = BalanceCommitment.TakeItEasy;
                    TakeItEasySelected = true;
                    break;
                default:
                    _selectedBalanceCommitment = BalanceCommitment.KeepItSteady;
                    _savedBalanceCommitment = BalanceCommitment.KeepItSteady;
                    KeepItSteadySelected = true;
                    break;
            }
        }

        /// <summary>
        /// Maps the option to its stored number and uploads the whole settings object. It
        /// dereferences _userSettings, so it needs a prior load.
        /// </summary>
        private async Task SetUserBalanceCommitment(BalanceCommitment balanceCommitment)
        {
            switch (balanceCommitment)
            {
                case BalanceCommitment.FastTrack:
                    _userSettings.BalanceTrainingCommitment = 5;
                    break;
                case BalanceCommitment.KeepItSteady:
                    _userSettings.BalanceTrainingCommitment = 3;
                    break;
                case BalanceCommitment.TakeItEasy:
                    _userSettings.BalanceTrainingCommitment = 1;
                    break;
            }

            await _cloudApi.SetUserSettings(_dataCache.Token, _userSettings);
        }

        public override async void OnBackClicked(object sender, EventArgs e)
        {
            if (BalanceCommitmentDisplay == BalanceCommitmentEnum.Onboarding)
            {
                await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
            else
            {
                //If the user changes a setting but then pressed back and returns to the menu, we should
                //Prompt to save changes and refresh the data if they want to change the setting back
                if (_selectedBalanceCommitment != _savedBalanceCommitment)
                {
                    var response = await _popupService.DisplaySmallMessage(Strings.AppResources.Modal_SaveChanges_Message, Strings.AppResources.Yes, Strings.AppResources.No, Strings.AppResources.Modal_SaveChanges_Title);
                    if (response)
                        await SetUserBalanceCommitment(_selectedBalanceCommitment);

                    // Reloading after the prompt resets both selections to the stored value, so
                    // answering No drops the unsaved choice.
                    await GetUserBalanceCommitment();
                }
                AutoFacResolver.Resolve<HomeScreenStateMachine>().StartMachine(null, null);
            }
        }

        private async Task ExecuteSaveCommandAsync()
        {
            // The activity popup is shown before the commands are disabled. It is hidden in
            // finally, so it closes even when the upload throws, although the exception still
            // reaches the caller.
            await _popupService.ShowActivityPopup(false, false);
            IsExecuting = true;

            try
            {
                await SetUserBalanceCommitment(_selectedBalanceCommitment);
                // Reloading makes _savedBalanceCommitment match what was just stored, so a later
                // Back finds no unsaved change.
                await GetUserBalanceCommitment();

                if (BalanceCommitmentDisplay == BalanceCommitmentEnum.Onboarding)
                {
                    await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
                else
                {
                    AutoFacResolver.Resolve<HomeScreenStateMachine>().StartMachine(null, null);
                }
            }
            finally
            {
                IsExecuting = false;
                await _popupService.HideActivityPopup();
            }
        }
    }
}
