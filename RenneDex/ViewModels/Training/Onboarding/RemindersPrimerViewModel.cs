/*
 * Backs the reminders primer screen, where the user answers yes or no to setting up reminders.
 * Display text comes from localized resources. Each answer or a back press is sent to a state
 * machine chosen by the current program in the data cache. The same Executing flag gates all three
 * commands.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Training.Onboarding
{
    public class RemindersPrimerViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// Backing field for Executing. While it is true, the canExecute checks of all three
        /// commands return false.
        /// </summary>
        private bool _executing;
        private readonly RemindersStateMachine _remindersStateMachine;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private string _explanationMessageText;
        private string _promptMessageText;

        #endregion Fields

        #region Properties

        public ICommand YesCommand { get; set; }

        public ICommand NoCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public bool Executing
        {
            get => _executing;
            set
            {
                // After the new value is stored, each command is told to re-query canExecute so
                // bound buttons update. The `as` casts with null-conditional calls skip any
                // command that has been replaced by another type.
                Set(ref _executing, value);

                ((YesCommand as AsyncCommand))?.ChangeCanExecute();
                ((NoCommand as AsyncCommand))?.ChangeCanExecute();
                ((BackCommand as Command))?.ChangeCanExecute();
            }
        }

        public string ExplanationMessageText
        {
            get
            {
                return _explanationMessageText;
            }

            set
            {
                Set(ref _explanationMessageText, value);
            }
        }

        public string PromptMessageText
        {
            get
            {
                return _promptMessageText;
            }

            set
            {
                Set(ref _promptMessageText, value);
            }
        }

        #endregion Properties

        #region Constructors

        public RemindersPrimerViewModel(RemindersStateMachine remindersStateMachine, IDataCache dataCache, IPopupService popupService)
        {
            _remindersStateMachine = remindersStateMachine;
            _dataCache = dataCache;
            _popupService = popupService;

            // Both answer commands are async and share the same Executing-based guard.
            YesCommand = new AsyncCommand(ExecuteYesCommandAsync, canExecute: () => !Executing);
            NoCommand = new AsyncCommand(ExecuteNoCommandAsync, canExecute: () => !Executing);

            // The back command reuses the OnBackClicked override, passing this view model as
            // sender and no event args.
            BackCommand = new Command(() => OnBackClicked(this, null), canExecute: () => !Executing);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Fills both message properties from AppResources. The constructor leaves them unset, so
        /// this must be called before the view shows any text.
        /// </summary>
        public void GetDisplayText()
        {
            ExplanationMessageText = AppResources.Generic_RemindersPrimer_Explanation;
            PromptMessageText = AppResources.Generic_RemindersPrimer_Prompt;
        }

        /// <summary>
        /// For OAB, the PDEF machine steps back with PreviousState. For Bladder, the bladder
        /// commitment machine starts again at InitialCommitment. Every other program fires Done on
        /// the reminders sub-machine.
        /// </summary>
        public override void OnBackClicked(object sender, EventArgs e)
        {
            if (_dataCache.CurrentProgram is BranelinProgram.OAB)
            {
                AutoFacResolver.Resolve<PDEFStateMachine>().StartMachine(NTAStateEnums.StateEvent.PreviousState);
            }
            else if (_dataCache.CurrentProgram is BranelinProgram.Bladder)
            {
                AutoFacResolver.Resolve<BladderCommitmentStateMachine>().StartMachine(BladderCommitmentStateMachine.BladderCommitmentStateEvent.InitialCommitment);
            }
            else
            {
                _remindersStateMachine.SubMachineStates.Fire(RemindersStateMachine.RemindersStateEvent.Done);
            }
        }

        /// <summary>
        /// Wraps the transition in the activity popup. The reminders machine is resolved from the
        /// container here instead of using the injected field, then advanced with NextState.
        /// </summary>
        private async Task ExecuteYesCommandAsync()
        {
            await _popupService.ShowActivityPopup(false, false);

            await AutoFacResolver.Resolve<RemindersStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

            await _popupService.HideActivityPopup();
        }

        private async Task ExecuteNoCommandAsync()
        {
            await _popupService.ShowActivityPopup(false, false);

            // Trainer and any program not listed fire Done on the reminders sub-machine. OAB does
            // the same but first clears the cached upcoming blurbs, if any. Bladder advances the
            // bladder training sub-machine when it is already running and otherwise falls back to
            // Done.
            switch (_dataCache.CurrentProgram)
            {
                case BranelinProgram.Trainer:
                default:
                    await _remindersStateMachine.SubMachineStates.Fire(RemindersStateMachine.RemindersStateEvent.Done);
                    break;
                case BranelinProgram.OAB:
                    _dataCache.UpcomingBlurbs?.Clear();

                    await _remindersStateMachine.SubMachineStates.Fire(RemindersStateMachine.RemindersStateEvent.Done);
                    break;
                case BranelinProgram.Bladder:
                    var machine = AutoFacResolver.Resolve<BladderTrainingStateMachine>();

                    if (machine.SubMachineStates.IsRunning)
                    {
                        await machine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                    }
                    else
                    {
                        await _remindersStateMachine.SubMachineStates.Fire(RemindersStateMachine.RemindersStateEvent.Done);
                    }

                    break;
            }

            // The popup shown at the start of the method is hidden only after the chosen
            // transition has been awaited.
            await _popupService.HideActivityPopup();
        }

        #endregion Methods
    }
}
