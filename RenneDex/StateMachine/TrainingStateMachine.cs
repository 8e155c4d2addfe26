/*
 * Defines, entirely in its constructor, a passive Appccelerate state machine that steps through
 * one training session. It goes from an initial state to the training screen, then to a preview,
 * an optional tutorial, a get-ready countdown and task selection, into one exercise or check-in,
 * and on through celebration and a closing blurb to Done. Each state's entry action raises a
 * matching C# event through xamarin.BeginInvokeOnMainThread, so page code can subscribe and switch
 * screens. Exercise and check-in states put a resolved child machine in the inherited SubMachine,
 * start it on entry and stop it on exit. A captured local flag, popView, is shared by several
 * actions and delivered with OnTrainingState.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.ViewModels;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// Defines no members beyond enums, fields, events and the constructor. The constructor builds
    /// every transition once and stores the built machine in the inherited SubMachineStates.
    /// </summary>
    public class TrainingStateMachine : BaseStateMachine
    {
        /// <summary>
        /// States of this machine. The builder is keyed on IComparable, so these values sit
        /// alongside State.InitialState from NTAStateEnums in one definition.
        /// </summary>
        public enum TrainingState
        {
            /// <summary>
            /// The training screen, named like its enum. It is entered only from InitialState by
            /// NextState, from ExercisePreview by PreviousState, and from PostBlurb by
            /// PreviousState.
            /// </summary>
            TrainingState,
            TaskSelected,
            ExercisePreview,
            Tutorial,
            GetReadyCountdownState,
            Stroop,
            Shapes,
            ShapesOddMan,
            Sites,
            Simon,
            SingleScreen,
            Trivia,
            STEADIPlus,
            Checkins,
            Likert,
            Match,
            Placeholder,

            Celebration,
            PostBlurb,
            Done
        }

        /// <summary>
        /// Training-specific events, while NextState, PreviousState, InitialState and Tutorial come
        /// from StateEvent. Each exercise event is handled only in TaskSelected. STEADIPlus,
        /// Checkins, Likert, Celebration and SkipToPreview are handled only in TrainingState.
        /// </summary>
        public enum TrainingStateEvent
        {
            SkipToPreview,
            Stroop,
            Shapes,
            ShapesOddMan,
            Sites,
            Simon,
            SingleScreen,
            Trivia,
            STEADIPlus,
            Checkins,
            Likert,
            Match,
            Placeholder,
            Done,
            Celebration
        }

        /// <summary>
        /// Child machines, one per exercise or check-in state, resolved in the constructor. The
        /// same instance is reused each time its state is entered.
        /// </summary>
        private readonly PlaceholderStateMachine placeholderStateMachine;

        private readonly SingleScreenStateMachine singleScreenStateMachine;

        private readonly TriviaStateMachine triviaStateMachine;

        private readonly StroopStateMachine stroopStateMachine;

        private readonly ShapesStateMachine shapesStateMachine;

        private readonly ShapesOddManOutStateMachine shapesOddManOutStateMachine;

        /// <summary>
        /// Driven by the Sites state, which is reached by the Sites event.
        /// </summary>
        private readonly NameTheImageStateMachine nameTheImageStateMachine;

        private readonly SimonStateMachine simonStateMachine;

        private readonly MatchStateMachine matchStateMachine;

        private readonly CheckinsStateMachine checkinsStateMachine;

        private readonly STEADIPlusStateMachine steadiPlusStateMachine;

        private readonly LikertStateMachine likertStateMachine;

        /// <summary>
        /// Raised on entering InitialState, both at start and after any InitialState event.
        /// </summary>
        public event EventHandler? OnInitialState;
        /// <summary>
        /// The bool is popView as read when the posted callback runs. The transitions into
        /// TrainingState set it to false from InitialState and ExercisePreview, and to true from
        /// PostBlurb.
        /// </summary>
        public event EventHandler<bool>? OnTrainingState;
        /// <summary>
        /// Raised by the SkipToPreview transition action. The library runs that action before
        /// ExercisePreview's entry, so this is posted ahead of OnExercisePreviewState.
        /// </summary>
        public event EventHandler? OnSkipToPreview;
        public event EventHandler? OnExercisePreviewState;
        public event EventHandler? OnTutorialState;
        public event EventHandler? OnGetReadyCountdownState;

        /// <summary>
        /// Raised when the countdown ends with NextState, or straight from Tutorial by the Tutorial
        /// event.
        /// </summary>
        public event EventHandler? OnTaskSelectedState;

        //exercise states
        public event EventHandler? OnStroopState;

        public event EventHandler? OnShapesState;

        public event EventHandler? OnShapesOddManState;

        public event EventHandler? OnSitesState;

        public event EventHandler? OnSimonState;

        public event EventHandler? OnSingleScreenState;

        public event EventHandler? OnTriviaState;

        //check-in states
        public event EventHandler? OnCheckinState;

        public event EventHandler? OnSTEADIPlusState;

        public event EventHandler? OnLikertState;

        public event EventHandler? OnMatchState;

        public event EventHandler? OnPlaceholderState;

        /// <summary>
        /// Raised only after an exercise ends with NextState, or after the Celebration event from
        /// TrainingState. Check-ins go to PostBlurb instead.
        /// </summary>
        public event EventHandler? OnCelebrationState;
        public event EventHandler? OnPostBlurbState;

        /// <summary>
        /// Raised on entering Done, whose other entry action calls NextStateMachine.
        /// </summary>
        public event EventHandler? OnDoneState;

        /// <summary>
        /// Resolves the children, declares each state with its actions and transitions, then builds
        /// and stores the machine. The xamarin argument is captured by every entry action for
        /// main-thread dispatch.
        /// </summary>
        public TrainingStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // Captured by the lambdas below, so they all share one variable per instance. It lives
            // in the closure, not in a field, and is read by the training screen's posted
            // callback.
            var popView = false;

            // Resolved before any state is defined, so the entry lambdas refer to readonly fields
            // that are already set.
            placeholderStateMachine = AutoFacResolver.Resolve<PlaceholderStateMachine>();

            singleScreenStateMachine = AutoFacResolver.Resolve<SingleScreenStateMachine>();

            triviaStateMachine = AutoFacResolver.Resolve<TriviaStateMachine>();

            stroopStateMachine = AutoFacResolver.Resolve<StroopStateMachine>();

            shapesStateMachine = AutoFacResolver.Resolve<ShapesStateMachine>();

            shapesOddManOutStateMachine = AutoFacResolver.Resolve<ShapesOddManOutStateMachine>();

            nameTheImageStateMachine = AutoFacResolver.Resolve<NameTheImageStateMachine>();

            simonStateMachine = AutoFacResolver.Resolve<SimonStateMachine>();

            matchStateMachine = AutoFacResolver.Resolve<MatchStateMachine>();

            checkinsStateMachine = AutoFacResolver.Resolve<CheckinsStateMachine>();
            
            steadiPlusStateMachine = AutoFacResolver.Resolve<STEADIPlusStateMachine>();

            likertStateMachine = AutoFacResolver.Resolve<LikertStateMachine>();

            // IComparable keys let the enum State and this class's two enums be mixed as states
            // and events in one definition.
            StateMachineDefinitionBuilder<IComparable, IComparable> stateBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // HistoryType.None means that re-entering this state starts at its initial substate
            // rather than at the last active one.
            stateBuilder.DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            // Starting state. NextState leads to the training screen and clears popView, so that
            // screen is reported with false.
            stateBuilder.In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // The passive machine runs actions on whichever thread fires the event. For
                    // that reason, UI notifications are handed to BeginInvokeOnMainThread instead
                    // of being raised inline.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // Passes null for the EventArgs, so handlers cannot rely on the args
                        // object.
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState)
                .Goto(TrainingState.TrainingState)
                .Execute(() =>
                {
                    // Transition actions run before the target's entry action, so the training
                    // screen's entry sees this reset.
                    popView = false;
                });

            // Check-in events and Celebration jump straight to their states, skipping preview,
            // countdown and task selection. NextState and SkipToPreview both reach
            // ExercisePreview, and only SkipToPreview also raises OnSkipToPreview.
            stateBuilder.In(TrainingState.TrainingState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // The lambda captures the variable, not its value. If another transition
                        // changes popView before this callback runs, the later value is sent.
                        OnTrainingState?.Invoke(this, popView);
                    });
                })
                .On(TrainingStateEvent.STEADIPlus)
                    .Goto(TrainingState.STEADIPlus)
                .On(TrainingStateEvent.Checkins)
                    .Goto(TrainingState.Checkins)
                .On(TrainingStateEvent.Likert)
                    .Goto(TrainingState.Likert)
                .On(TrainingStateEvent.Celebration)
                    .Goto(TrainingState.Celebration)
                .On(TrainingStateEvent.Done)
                .Goto(TrainingState.Done)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(TrainingStateEvent.SkipToPreview)
                    .Goto(TrainingState.ExercisePreview)
                    .Execute(()=>
                    {
                        // Runs before ExercisePreview's entry, so OnSkipToPreview is posted before
                        // OnExercisePreviewState.
                        xamarin.BeginInvokeOnMainThread(() =>
                        {
                            OnSkipToPreview?.Invoke(this, null);
                        });
                    })
                .On(StateEvent.NextState)
                .Goto(TrainingState.ExercisePreview);

            // Preview. NextState goes to the countdown, the Tutorial event goes to Tutorial, and
            // PreviousState goes back to the training screen.
            stateBuilder.In(TrainingState.ExercisePreview)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnExercisePreviewState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.PreviousState)
                    .Goto(TrainingState.TrainingState)
                    .Execute(() =>
                {
                        // Clearing here means a back step from the preview reports false. This
                        // holds even after a check-in exit had set popView to true.
                        popView = false;
                    })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.Tutorial)
                .Goto(TrainingState.Tutorial)
                .On(StateEvent.NextState)
                .Goto(TrainingState.GetReadyCountdownState);

            // Tutorial. NextState leads to the countdown, as it does from the preview. Firing
            // Tutorial again skips the countdown and goes straight to TaskSelected.
            stateBuilder.In(TrainingState.Tutorial)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnTutorialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.Tutorial)
                .Goto(TrainingState.TaskSelected)
                .On(StateEvent.NextState)
                .Goto(TrainingState.GetReadyCountdownState);

            // Countdown. NextState is the only way forward, to TaskSelected. PreviousState returns
            // to the preview, not to Tutorial.
            stateBuilder.In(TrainingState.GetReadyCountdownState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnGetReadyCountdownState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.TaskSelected);

            // The event fired here picks the exercise state, and the argument fired with it is
            // what the exercise entry actions cast to PickerListItem. Done leaves without any
            // exercise. No PreviousState transition is declared here.
            stateBuilder.In(TrainingState.TaskSelected)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnTaskSelectedState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(TrainingStateEvent.Placeholder)
                .Goto(TrainingState.Placeholder)
                .On(TrainingStateEvent.Match)
                .Goto(TrainingState.Match)
                .On(TrainingStateEvent.Stroop)
                .Goto(TrainingState.Stroop)
                .On(TrainingStateEvent.Shapes)
                .Goto(TrainingState.Shapes)
                .On(TrainingStateEvent.ShapesOddMan)
                .Goto(TrainingState.ShapesOddMan)
                .On(TrainingStateEvent.Sites)
                .Goto(TrainingState.Sites)
                .On(TrainingStateEvent.Simon)
                .Goto(TrainingState.Simon)
                .On(TrainingStateEvent.SingleScreen)
                .Goto(TrainingState.SingleScreen)
                .On(TrainingStateEvent.Trivia)
                .Goto(TrainingState.Trivia)
                .On(TrainingStateEvent.Done)
                .Goto(TrainingState.Done);

            //Exercise States
            stateBuilder.In(TrainingState.Placeholder)
                .ExecuteOnEntry(() =>
                {
                    // Unlike the other exercise states, its second entry action takes no argument.
                    // Any argument fired with Placeholder is ignored, and no SelectedItem is set.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPlaceholderState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(()=>
                {
                    // SubMachine must be assigned before StartMachine, so that the exit action
                    // stops this same child.
                    SubMachine = placeholderStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    // Stops whatever SubMachine holds at exit. In this class only entry actions
                    // assign it, so that is the child started on entry.
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            // Stroop and the exercise states after it share one shape: post the UI event, set
            // SelectedItem, start the child, and stop it on exit. NextState leads to Celebration,
            // PreviousState to ExercisePreview, and InitialState to the start.
            stateBuilder.In(TrainingState.Stroop)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnStroopState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    // The argument is the one passed when the Stroop event was fired in
                    // TaskSelected. A null passes the cast as null. An argument of another type
                    // makes the cast throw InvalidCastException inside the entry action.
                    stroopStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = stroopStateMachine;
                    // Started after SelectedItem is set, so the child has the chosen item when it
                    // starts.
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            stateBuilder.In(TrainingState.Shapes)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnShapesState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    shapesStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = shapesStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            stateBuilder.In(TrainingState.ShapesOddMan)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnShapesOddManState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    shapesOddManOutStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = shapesOddManOutStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            // The one exercise state whose child, nameTheImageStateMachine, is named differently
            // from the state.
            stateBuilder.In(TrainingState.Sites)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnSitesState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    // Same cast rule as the other exercises: a null argument stays null, and an
                    // argument of another type throws.
                    nameTheImageStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = nameTheImageStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            // Matches the other exercise states, except that PreviousState returns to Tutorial
            // instead of ExercisePreview.
            stateBuilder.In(TrainingState.Simon)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnSimonState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    simonStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = simonStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.Tutorial)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            // NextState goes to Celebration and PreviousState to ExercisePreview, as in the other
            // exercises.
            stateBuilder.In(TrainingState.SingleScreen)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnSingleScreenState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    singleScreenStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = singleScreenStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            stateBuilder.In(TrainingState.Trivia)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnTriviaState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    triviaStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = triviaStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            // Entered from TaskSelected by the Match event, with the same child start and stop
            // pattern.
            stateBuilder.In(TrainingState.Match)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnMatchState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    matchStateMachine.SelectedItem = (PickerListItem) selectedGame;
                    SubMachine = matchStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.Celebration);

            //Check-in States
            stateBuilder.In(TrainingState.Checkins)
                .ExecuteOnEntry(() =>
                {
                    // Check-in states are entered directly from the training screen. Their
                    // NextState goes to PostBlurb, skipping Celebration.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCheckinState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(()=>
                {
                    // No argument is taken, so this child gets no SelectedItem.
                    SubMachine = checkinsStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    // Set before the child is stopped, on every exit whichever event caused it.
                    popView = true;
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.PostBlurb);

            // Same shape as Checkins, with steadiPlusStateMachine as the child.
            stateBuilder.In(TrainingState.STEADIPlus)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnSTEADIPlusState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(()=>
                {
                    SubMachine = steadiPlusStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    // As in Checkins, popView is set to true on every exit before the child stops.
                    popView = true;
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.PostBlurb);

            // Same shape as Checkins, with likertStateMachine as the child.
            stateBuilder.In(TrainingState.Likert)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnLikertState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(()=>
                {
                    SubMachine = likertStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() =>
                {
                    // As in the other check-ins, popView is set to true on every exit before the
                    // child stops.
                    popView = true;
                    SubMachine.StopMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(TrainingState.PostBlurb);
            
            // Reached by NextState from any exercise, or by the Celebration event from the
            // training screen. NextState moves on to PostBlurb, while Done ends directly and skips
            // the blurb.
            stateBuilder.In(TrainingState.Celebration)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCelebrationState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.NextState)
                .Goto(TrainingState.PostBlurb)
                .On(TrainingStateEvent.Done)
                .Goto(TrainingState.Done);
            
            // Last screen before Done, reached from Celebration or from a check-in. PreviousState
            // returns to the training screen with popView set to true.
            stateBuilder.In(TrainingState.PostBlurb)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostBlurbState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                .Goto(TrainingState.TrainingState)
                .Execute(() =>
                {
                    // Runs before the training screen's entry action, so its callback carries
                    // true.
                    popView = true;
                })
                .On(StateEvent.NextState)
                .On(TrainingStateEvent.Done)
                .Goto(TrainingState.Done);

            // Only the InitialState event leads out of this state. Its entries post OnDoneState
            // and hand control on through NextStateMachine.
            stateBuilder.In(TrainingState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(() =>
                {
                    // Runs on the thread that fired the event, inside the transition, unlike the
                    // posted UI notification.
                    NextStateMachine();
                })
                .On(StateEvent.InitialState)
                .Goto(State.InitialState);

            // The library enters this state when the built machine is started.
            stateBuilder.WithInitialState(State.InitialState);

            var trainingDefinition = stateBuilder.Build();

            // Stored in the inherited SubMachineStates under the name TrainingStates. Being a
            // passive machine, it processes each fired event on the caller's thread.
            SubMachineStates = trainingDefinition.CreatePassiveStateMachine("TrainingStates");
        }
    }
}
