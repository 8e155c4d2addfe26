/*
 * Runs a two-stage day-one picker that reuses three option slots, first for an exercise position
 * and then for a brain game. ResetAsync clears both choices and fills the slots with exercise
 * options. A tap records the choice for the current stage and fires NextState on the intro
 * sub-machine. When the machine raises OnExerciseSelectedState, the slots switch to brain games.
 * When it raises OnBrainGameSelectedState, both stored choices are sent to the cloud API, and the
 * returned exercise is passed on with another NextState. Initialize must run before ResetAsync,
 * and Dispose removes the state machine subscriptions.
 */
using RenneDex.DeviceInterface;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Training.Onboarding;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Training.Onboarding
{
    public class Day1PickExerciseViewModel : ViewModel, IDisposable
    {
        #region Fields
        private readonly TrainingIntroStateMachine _trainingIntroStateMachine;
        private string _selectedExercise;
        private string _selectedBrainGame;
        /// <summary>
        /// True while the slots show exercise positions and false while they show brain games; each
        /// SelectOption method reads it to decide which choice to record.
        /// </summary>
        private bool _isExerciseView;
        /// <summary>
        /// These view callbacks are set by Initialize and are called without a null check, so
        /// Initialize must run before ResetAsync or the exercise-selected event.
        /// </summary>
        private Action _enableBackButton;
        private Action _disableBackButton;
        private string _headerText;
        private string _subHeaderText;
        private string _option1Text;
        private string _option1Image;
        private string _option2Text;
        private string _option2Image;
        private string _option3Text;
        private string _option3Image;

        #region Commands
        private ICommand _selectOption1Command;
        private ICommand _selectOption2Command;
        private ICommand _selectOption3Command;
        #endregion

        /// <summary>
        /// One flag guards all three options, so a tap on any option disables every option until
        /// that selection finishes.
        /// </summary>
        private bool _commandExecuting;
        #endregion

        #region Bindable Properties

        #endregion

        #region Constructors
        public Day1PickExerciseViewModel(BranelinCloudAPI branelinCloudApi, TrainingIntroStateMachine trainingIntroStateMachine) : base(branelinCloudApi)
        {
            _trainingIntroStateMachine = trainingIntroStateMachine;

            // These subscriptions stay in place until Dispose removes them.
            _trainingIntroStateMachine.OnExerciseSelectedState += StateMachine_OnExerciseSelectedState;
            _trainingIntroStateMachine.OnBrainGameSelectedState += StateMachine_OnBrainGameSelectedState;

            // The commands are built here; the property getters rebuild one only if its field is
            // null.
            MakeSelectOption1Command();
            MakeSelectOption2Command();
            MakeSelectOption3Command();
        }
        #endregion

        #region Methods

        #endregion

        #region Binding Properties
        public string HeaderText
        {
            get => _headerText;
            private set => Set(ref _headerText, value);
        }
        public string SubHeaderText
        {
            get => _subHeaderText;
            private set => Set(ref _subHeaderText, value);
        }
        public string Option1Text
        {
            get => _option1Text;
            private set => Set(ref _option1Text, value);
        }
        public string Option1Image
        {
            get => _option1Image;
            private set => Set(ref _option1Image, value);
        }
        public string Option2Text
        {
            get => _option2Text;
            private set => Set(ref _option2Text, value);
        }
        public string Option2Image
        {
            get => _option2Image;
            private set => Set(ref _option2Image, value);
        }
        public string Option3Text
        {
            get => _option3Text;
            private set => Set(ref _option3Text, value);
        }
        public string Option3Image
        {
            get => _option3Image;
            private set => Set(ref _option3Image, value);
        }

        public System.Windows.Input.ICommand SelectOption1Command
        {
            get
            {
                if (_selectOption1Command == null)
                {
                    MakeSelectOption1Command();
                }

                return _selectOption1Command;
            }
        }

        public System.Windows.Input.ICommand SelectOption2Command
        {
            get
            {
                if (_selectOption2Command == null)
                {
                    MakeSelectOption2Command();
                }

                return _selectOption2Command;
            }
        }

        public System.Windows.Input.ICommand SelectOption3Command
        {
            get
            {
                if (_selectOption3Command == null)
                {
                    MakeSelectOption3Command();
                }

                return _selectOption3Command;
            }
        }

        /// <summary>
        /// Setting the flag raises CanExecuteChanged on all three commands, so their bound buttons
        /// refresh together.
        /// </summary>
        private bool CommandExecuting
        {
            get => _commandExecuting;
            set
            {
                _commandExecuting = value;
                (SelectOption1Command as Command)?.ChangeCanExecute();
                (SelectOption2Command as Command)?.ChangeCanExecute();
                (SelectOption3Command as Command)?.ChangeCanExecute();
            }
        }

        private void MakeSelectOption1Command()
        {
            // The flag is cleared only after the selection, including its NextState fire, has
            // finished.
            _selectOption1Command = new Command(async () =>
            {
                CommandExecuting = true;
                await SelectOption1Async();
                CommandExecuting = false;
            }, () => !CommandExecuting);
        }

        private void MakeSelectOption2Command()
        {
            _selectOption2Command = new Command(async () =>
            {
                CommandExecuting = true;
                await SelectOption2Async();
                CommandExecuting = false;
            }, () => !CommandExecuting);
        }

        private void MakeSelectOption3Command()
        {
            _selectOption3Command = new Command(async () =>
            {
                CommandExecuting = true;
                await SelectOption3Async();
                CommandExecuting = false;
            }, () => !CommandExecuting);
        }
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing drops the state machine's references to this instance's handlers, so a
        /// disposed view model no longer reacts to its events.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trainingIntroStateMachine.OnExerciseSelectedState -= StateMachine_OnExerciseSelectedState;
                _trainingIntroStateMachine.OnBrainGameSelectedState -= StateMachine_OnBrainGameSelectedState;
            }
        }

        #endregion

        /// <summary>
        /// Option 1 maps to "Sitting" in the exercise view and "Memory" in the game view. The
        /// choice is stored before NextState fires because the brain-game handler later reads both
        /// stored choices.
        /// </summary>
        private async Task SelectOption1Async()
        {
            if (_isExerciseView)
            {
                _selectedExercise = "Sitting";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Exercise Selection",
                                    new Dictionary<string, object> { { "Exercise", _selectedExercise } });
            }
            else
            {
                _selectedBrainGame = "Memory";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Game Selection",
                                    new Dictionary<string, object> { { "Game", _selectedBrainGame } });
            }
            await _trainingIntroStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// Option 2 maps to "Standing" or "Math", and is recorded and tracked the same way as
        /// option 1.
        /// </summary>
        private async Task SelectOption2Async()
        {
            if (_isExerciseView)
            {
                _selectedExercise = "Standing";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Exercise Selection",
                                    new Dictionary<string, object> { { "Exercise", _selectedExercise } });
            }
            else
            {
                _selectedBrainGame = "Math";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Game Selection",
                                    new Dictionary<string, object> { { "Game", _selectedBrainGame } });
            }

            await _trainingIntroStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// Option 3 maps to "Moving" or "Words", and is recorded and tracked the same way as option
        /// 1.
        /// </summary>
        private async Task SelectOption3Async()
        {
            if (_isExerciseView)
            {
                _selectedExercise = "Moving";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Exercise Selection",
                                    new Dictionary<string, object> { { "Exercise", _selectedExercise } });
            }
            else
            {
                _selectedBrainGame = "Words";

                DependencyService.Get<ICleverTapService>()
                                .TrackEvent("Tapped Day 1 Game Selection",
                                    new Dictionary<string, object> { { "Game", _selectedBrainGame } });
            }

            await _trainingIntroStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// Stores the view's back-button callbacks, which are used later when the picker switches
        /// between stages.
        /// </summary>
        public void Initialize(Action enableBackButton, Action disableBackButton)
        {
            _enableBackButton = enableBackButton;
            _disableBackButton = disableBackButton;
        }

        /// <summary>
        /// Clearing both choices first means a restarted picker never sends an earlier run's
        /// selections to the cloud API.
        /// </summary>
        public async Task ResetAsync()
        {
            _selectedExercise = null;
            _selectedBrainGame = null;
            await ToExercisePickerAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Shows the exercise stage with the back button disabled; each image is loaded from an
        /// embedded SVG resource and awaited in turn.
        /// </summary>
        private async Task ToExercisePickerAsync()
        {
            _isExerciseView = true;
            _disableBackButton();
            HeaderText = Strings.AppResources.Onboarding_Exercise_Header;
            SubHeaderText = Strings.AppResources.Onboarding_Exercise_SubHeader;
            Option1Text = Strings.AppResources.Onboarding_Exercise_Seated;
            Option1Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Seated.svg").ConfigureAwait(true);
            Option2Text = Strings.AppResources.Onboarding_Exercise_Standing;
            Option2Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Standing.svg").ConfigureAwait(true);
            Option3Text = Strings.AppResources.Onboarding_Exercise_Moving;
            Option3Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Moving.svg").ConfigureAwait(true);

            DependencyService.Get<ICleverTapService>()
                            .TrackEvent("Viewed Day 1 Exercise Selection"); ;
        }

        /// <summary>
        /// Switches the same three slots to the brain-game options and enables the back button. It
        /// is async void because it is an event handler.
        /// </summary>
        private async void StateMachine_OnExerciseSelectedState(object sender, EventArgs eventArgs)
        {
            _isExerciseView = false;
            _enableBackButton();
            HeaderText = Strings.AppResources.Onboarding_BrainGame_Header;
            SubHeaderText = Strings.AppResources.Onboarding_BrainGame_SubHeader;
            Option1Text = Strings.AppResources.Onboarding_BrainGame_Memory;
            Option1Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Memory.svg").ConfigureAwait(true);
            Option2Text = Strings.AppResources.Onboarding_BrainGame_Math;
            Option2Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Math.svg").ConfigureAwait(true);
            Option3Text = Strings.AppResources.Onboarding_BrainGame_Words;
            Option3Image = await Services.SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Onboarding.Words.svg").ConfigureAwait(true);

            DependencyService.Get<ICleverTapService>()
                            .TrackEvent("Viewed Day 1 Game Selection"); ;
        }

        /// <summary>
        /// Requests the exercise matching both choices; for example, picking option 2 and then
        /// option 2 sends "Standing" and "Math". The returned exercise is passed as the NextState
        /// argument.
        /// </summary>
        private async void StateMachine_OnBrainGameSelectedState(object sender, EventArgs eventArgs)
        {
            var exercise = await _cloudApi.GetTrainingIntroExerciseAsync(DataService.Token, _selectedExercise, _selectedBrainGame).ConfigureAwait(true);
            await _trainingIntroStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, exercise).ConfigureAwait(true);
        }
    }
}
