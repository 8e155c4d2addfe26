/*
 * Runs one timed exercise screen. When the state machine enters the single-screen state, it starts
 * a one-second countdown, shows the exercise name and an SVG image or animation, and, for exercise
 * codes starting with "STAB", watches the accelerometer. A run ends in one of three ways: the
 * countdown reaches zero and fires NextState, the user stops (StopCommand, also reached through
 * StopGame), or movement is detected. The last two fill CurrentTriviaStats with the time used and
 * a termination code, then fire Stop. The post-results state resets the cached game counters,
 * posts the exercise data and advances, and the done state advances the outer category machine.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class SingleScreenViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Kept so the view model can both receive state callbacks from this machine and fire Stop
        /// and NextState back into it.
        /// </summary>
        private readonly SingleScreenStateMachine
            singleScreenStateMachine;

        private readonly BranelinRepository branelinRepository;
        private readonly IDebugService _debugService;
        private PickerListItem selectedGame;
        /// <summary>
        /// Created only for STAB exercises, and set back to null once stopped, so every cleanup
        /// path checks it for null first.
        /// </summary>
        private AccelerometerTracking accelerometerTracking;

        private SVGControl svgControl;

        private string instructionsText;


        /// <summary>
        /// Disposes and nulls the countdown first so it stops ticking, then records the run before
        /// firing Stop.
        /// </summary>
        public ICommand StopCommand => new AsyncCommand(async () =>
        {
            if (TotalTimer != null)
            {
                TotalTimer.Dispose();
                TotalTimer = null;
            }

            if (accelerometerTracking != null)
            {
                accelerometerTracking.Stop();
                accelerometerTracking.Dispose();
                accelerometerTracking = null;
            }

            CurrentTriviaStats.TotalTime = (int) _dataCache.CurrentExercise.AssignedTime;

            // Time used is assigned time minus seconds left: for example, 60 assigned with 45 left
            // records 15.
            CurrentTriviaStats.TimeCompleted =
                (int) (_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);

            // This screen always reports zero questions asked and answered.
            CurrentTriviaStats.QuestionsAsked = 0;
            CurrentTriviaStats.QuestionsCorrect = 0;
            CurrentTriviaStats.TerminationCode = TerminationCode.Stop;
            _soundService.PlayGameSound(GameSounds.Stop);

            await singleScreenStateMachine.SubMachineStates.Fire(SingleScreenStateMachine.SingleScreenStateEvent
                .Stop).ConfigureAwait(true);
        });

        public SVGControl SVGControl
        {
            get => svgControl;
            set => Set(ref svgControl, value);
        }

        public string InstructionsText
        {
            get => instructionsText;
            set => Set(ref instructionsText, value);
        }

        public string StopText => AppResources.SingleScreen_StopButton;

        /// <summary>
        /// The four state handlers are attached only when a machine is supplied. The base class
        /// StopGame event is routed to StopCommand, so an outside stop request ends the run the
        /// same way as the button.
        /// </summary>
        public SingleScreenViewModel(SingleScreenStateMachine stateMachine, BranelinRepository repository,
            IDataCache dataCache, IDebugService debugService, BranelinCloudAPI branelinCloudApi, IPopupService popupService,
            ISoundService soundService, IEventService eventService) : base(branelinCloudApi, dataCache, popupService,
            soundService, eventService)
        {
            _debugService = debugService;
            if (stateMachine != null)
            {
                stateMachine.OnSingleScreenState += StateMachine_OnSingleScreenState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                singleScreenStateMachine = stateMachine;
            }

            if (repository != null)
            {
                branelinRepository = repository;
            }

            StopGame += OnStopGame;
        }

        /// <summary>
        /// The event argument must be a PickerListItem, otherwise the cast throws. It is kept in
        /// selectedGame because the post-results handler reads its DualTaskCode.
        /// </summary>
        private async void StateMachine_OnSingleScreenState(object sender, object e)
        {
            selectedGame = (PickerListItem) e;
            
            CurrentSecondsLeft = (int) _dataCache.CurrentExercise.AssignedTime;
            // A due time of 0 and a period of 1000 make the first tick run at once, then every
            // second on a thread-pool thread.
            TotalTimer = new Timer(OnTotalTimerTick, null, 0, 1000);

            InstructionsText = _dataCache.CurrentDualTask.Name;
            
            var exercise = _dataCache.CurrentExercise;
            
            // A stored static image is drawn in the branelin_blue resource colour. Without one, an
            // animation is loaded from the repository by exercise code.
            if (!string.IsNullOrEmpty(exercise.SvgImage))
            {
                SVGServices.LoadImage(SVGControl, exercise.SvgImage, (Color) Application.Current.Resources["branelin_blue"]);
            }
            else
            { 
                await SVGServices.LoadAnimationFromDbAsync(SVGControl, exercise.ExerciseCode, branelinRepository);
            }

            // start checking accelerometer for camera/placement movement
            if (exercise.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase))
            {
                accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);
                accelerometerTracking.Start();
            }
        }

        /// <summary>
        /// Resets the cached question count and score, posts the seconds left with the selected
        /// game's dual task code and the termination code, and only after the post completes fires
        /// NextState.
        /// </summary>
        private async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            _dataCache.CurrentGameQuestionsAsked = 0;
            _dataCache.CurrentGameScore = 0;

            var exercisePostData = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode,
                CurrentTriviaStats.TerminationCode);
            
            await PostExerciseData(exercisePostData);

            await singleScreenStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Takes the same posting and advancing path as the plain post-results state.
        /// </summary>
        private void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            StateMachine_OnPostResultsState(this, null);
        }

        /// <summary>
        /// Moves the outer category machine on, leaving this screen's sub-machine as it is.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState)
                .ConfigureAwait(true);
        }

        private void OnStopGame(object sender, EventArgs e)
        {
            StopCommand.Execute(null);
        }

        /// <summary>
        /// The base tick runs first; any value at or below zero then fires NextState.
        /// </summary>
        protected override void OnTotalTimerTick(object state)
        {
            base.OnTotalTimerTick(state);

            if (CurrentSecondsLeft <= 0)
            {
                // Timer callbacks arrive on a thread-pool thread, so the state machine is fired on
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (accelerometerTracking != null)
                    {
                        accelerometerTracking.Stop();
                        accelerometerTracking.Dispose();
                        accelerometerTracking = null;
                    }

                    singleScreenStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                });
            }
        }

        /// <summary>
        /// Stops and releases both the countdown and the accelerometer, so neither can call back
        /// again. It then records the run with AbortedMotionDetected and fires Stop.
        /// </summary>
        private async void AbortDueToMovement()
        {
            if (TotalTimer != null)
            {
                TotalTimer.Dispose();
                TotalTimer = null;
            }

            if (accelerometerTracking != null)
            {
                accelerometerTracking.Stop();
                accelerometerTracking.Dispose();
                accelerometerTracking = null;
            }

            CurrentTriviaStats.TotalTime = (int) _dataCache.CurrentExercise.AssignedTime;

            CurrentTriviaStats.TimeCompleted =
                (int) (_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);

            CurrentTriviaStats.QuestionsAsked = 0;
            CurrentTriviaStats.QuestionsCorrect = 0;
            CurrentTriviaStats.TerminationCode = TerminationCode.AbortedMotionDetected;

            await singleScreenStateMachine.SubMachineStates.Fire(SingleScreenStateMachine.SingleScreenStateEvent
                .Stop).ConfigureAwait(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the timer and the tracking, and detaches every handler added in the constructor
        /// so the state machine stops calling into this instance.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (TotalTimer != null)
                {
                    TotalTimer.Dispose();
                    TotalTimer = null;
                }

                if (accelerometerTracking != null)
                {
                    accelerometerTracking.Stop();
                    accelerometerTracking.Dispose();
                    accelerometerTracking = null;
                }

                singleScreenStateMachine.OnSingleScreenState -= StateMachine_OnSingleScreenState;
                singleScreenStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                singleScreenStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                singleScreenStateMachine.OnDoneState -= StateMachine_OnDoneState;
                StopGame -= OnStopGame;
            }
        }
    }
}
