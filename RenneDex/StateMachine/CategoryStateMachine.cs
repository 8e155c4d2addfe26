/*
 * Drives the category flow of an exercise session as a hierarchical Appccelerate state machine:
 * category view, game picking, preview, optional tutorial, countdown, the chosen game or survey,
 * celebration, post-blurb and finish. The constructor resolves one child machine per game type,
 * then declares every state with its entry action and transitions, and stores the built passive
 * machine in SubMachineStates. UI-facing states do no work themselves; their entry actions raise a
 * C# event on the main thread for views to handle. Game and survey states instead hand control to
 * a child machine through the shared SubMachine property, starting it on entry and stopping it on
 * exit.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.DataAccess.Models;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// Holds no fields of its own; all wiring lives in the constructor, and the inherited
    /// SubMachine and SubMachineStates carry the running state.
    /// </summary>
    public class CategoryStateMachine
        : BaseStateMachine
    {
        #region States
        /// <summary>
        /// States owned by this machine; they are mixed with the base State values because the
        /// builder is keyed on IComparable.
        /// </summary>
        public enum CategoryState
        {
            /// <summary>
            /// The category view itself, reached from the initial state and returned to from
            /// PostBlurb, GameListState and Day1Complete.
            /// </summary>
            CategoryState,
            GamePickerState,
            GameListState,
            /// <summary>
            /// Dispatch point reached after the countdown or straight from Tutorial; it leaves only
            /// through a game-specific event, InitialState or Done.
            /// </summary>
            TaskSelected,
            /// <summary>
            /// Shown before a game starts; reached by NextState from GameListState or directly from
            /// the category view by SkipToPreview.
            /// </summary>
            ExercisePreview,
            Tutorial,
            GetReadyCountdownState,
            /// <summary>
            /// The states from here down to Placeholder each run a child state machine while
            /// active.
            /// </summary>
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
            CustomSurvey,
            Match,
            SurveyTrivia,
            Dots,
            Digit,
            FocusPoint,
            Placeholder,
            /// <summary>
            /// Follows a game's NextState; the survey-style states skip it and go straight to
            /// PostBlurb.
            /// </summary>
            Celebration,
            PostBlurb,
            Day1Complete,
            Done,
        }

		/// <summary>
		/// Raised on the main thread each time the machine enters State.InitialState, including
		/// every reset through StateEvent.InitialState.
		/// </summary>
		public event EventHandler OnInitialState;
		/// <summary>
		/// Awaited before OnCategoryState is raised, so an async handler on it finishes first.
		/// </summary>
		public event AsyncEventHandler OnCategoryViewState;
		public event EventHandler OnCategoryState;
		/// <summary>
		/// Receives the string argument that was fired with the event leading into GamePickerState.
		/// </summary>
		public event EventHandler<string> OnGamePickerState;
		/// <summary>
		/// Always raised with a null string by the GameListState entry action.
		/// </summary>
		public event EventHandler<string> OnGameListState;
		/// <summary>
		/// Receives the DualTask passed with a SkipToPreview event from the category view.
		/// </summary>
		public event EventHandler<DualTask> OnSkipToPreview;
		public event EventHandler OnExercisePreviewState;
		public event EventHandler OnTutorialState;
		public event EventHandler OnGetReadyCountdownState;
		public event EventHandler OnTaskSelectedState;
		public event EventHandler OnCelebrationState;
        public event EventHandler OnPostBlurbState;
		public event EventHandler OnDay1CompleteState;
		public event EventHandler OnDoneState;
		#endregion

		/// <summary>
		/// Events specific to this machine; most select the game or survey state to enter, the rest
		/// cover Category, SkipToPreview, Day1Complete and Done. Generic moves use the base
		/// StateEvent values.
		/// </summary>
		public enum CategoryStateEvent
		{
			Category,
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
			CustomSurvey,
			Match,
			SurveyTrivia,
			Dots,
			Digit,
			FocusPoint,
			Placeholder,
			Day1Complete,
			Done,
        }

        /// <summary>
        /// The xamarin device object is captured by every UI entry action so that events are raised
        /// through BeginInvokeOnMainThread instead of on the thread that fired the state machine
        /// event.
        /// </summary>
        public CategoryStateMachine(IXamarinFormsDevice xamarin)
			: base(xamarin)
        {
            // Each child machine is resolved once here and reused on every later entry into its
            // state, so a child keeps whatever it holds between runs unless its StartMachine
            // resets it.
            var placeholderStateMachine = AutoFacResolver.Resolve<PlaceholderStateMachine>();
            var singleScreenStateMachine = AutoFacResolver.Resolve<SingleScreenStateMachine>();
            var triviaStateMachine = AutoFacResolver.Resolve<TriviaStateMachine>();
            var stroopStateMachine = AutoFacResolver.Resolve<StroopStateMachine>();
            var shapesStateMachine = AutoFacResolver.Resolve<ShapesStateMachine>();
            var shapesOddManOutStateMachine = AutoFacResolver.Resolve<ShapesOddManOutStateMachine>();
            var nameTheImageStateMachine = AutoFacResolver.Resolve<NameTheImageStateMachine>();
            var simonStateMachine = AutoFacResolver.Resolve<SimonStateMachine>();
            var matchStateMachine = AutoFacResolver.Resolve<MatchStateMachine>();
            var surveyTriviaStateMachine = AutoFacResolver.Resolve<SurveyTriviaStateMachine>();
            var dotsStateMachine = AutoFacResolver.Resolve<DotsStateMachine>();
            var digitStateMachine = AutoFacResolver.Resolve<DigitStateMachine>();
            var focusPointStateMachine = AutoFacResolver.Resolve<FocusPointStateMachine>();
            var checkinsStateMachine = AutoFacResolver.Resolve<CheckinsStateMachine>();
            var steadiPlusStateMachine = AutoFacResolver.Resolve<STEADIPlusStateMachine>();
            var likertStateMachine = AutoFacResolver.Resolve<LikertStateMachine>();
            var customSurveyStateMachine = AutoFacResolver.Resolve<CustomSurveyStateMachine>();
            var remindersStateMachine = AutoFacResolver.Resolve<RemindersStateMachine>();

            // IComparable is used for both state and event types so that the base State and
            // StateEvent enums and this class's enums can all serve as keys in one definition.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // HistoryType.None means re-entering InitialState does not restore a remembered
            // sub-state.
            builder
                .DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder
                .In(State.InitialState)
                    .ExecuteOnEntry(() =>
                    {
						// Marshals the notification to the UI thread because state machine events
						// may be fired from any thread.
						xamarin.BeginInvokeOnMainThread(() =>
						{
							OnInitialState?.Invoke(this, null);
						});
                    })
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.CategoryState);

            // Direct entry points from here: the four survey-style states, ExercisePreview by
            // SkipToPreview, GamePickerState by NextState, plus Day1Complete and Done.
            builder
                    .In(CategoryState.CategoryState)
                        .ExecuteOnEntry(() =>
                        {
                            // The lambda is async, so BeginInvokeOnMainThread sees it as
                            // fire-and-forget; the await only orders the two events relative to
                            // each other, not relative to later transitions.
                            xamarin.BeginInvokeOnMainThread(async () =>
                            {
                                // Checked for null because invoking an event with no subscribers
                                // would throw, and the ?. form cannot be combined with await here.
                                if(OnCategoryViewState != null)
                                    await OnCategoryViewState.Invoke(this, null);
								OnCategoryState?.Invoke(this, null);
                            });
                        })
                        .On(StateEvent.InitialState)
                        .Goto(State.InitialState)
                        .On(CategoryStateEvent.STEADIPlus)
                        .Goto(CategoryState.STEADIPlus)
                        .On(CategoryStateEvent.Checkins)
                        .Goto(CategoryState.Checkins)
                        .On(CategoryStateEvent.Likert)
                        .Goto(CategoryState.Likert)
                        .On(CategoryStateEvent.CustomSurvey)
                        .Goto(CategoryState.CustomSurvey)
                        .On(CategoryStateEvent.SkipToPreview)
                        .Goto(CategoryState.ExercisePreview)
                        .Execute<DualTask>((dt) =>
                        {
                            // The transition action runs on the SkipToPreview transition, so
                            // OnSkipToPreview is scheduled with the DualTask in addition to
                            // OnExercisePreviewState from the target state's entry.
                            xamarin.BeginInvokeOnMainThread(() =>
                            {
                                OnSkipToPreview?.Invoke(this, dt);
                            });
                        })
                        .On(StateEvent.NextState)
                        .Goto(CategoryState.GamePickerState)
					    .On(CategoryStateEvent.Day1Complete)
						.Goto(CategoryState.Day1Complete)
					    .On(CategoryStateEvent.Done)
					    .Goto(CategoryState.Done);

			// ExecuteOnEntry<string> takes its value from the argument fired with the event that
			// entered this state, e.g. firing NextState with "Memory" from the category view hands
			// "Memory" to OnGamePickerState.
			builder
				.In(CategoryState.GamePickerState)
					.ExecuteOnEntry<string>(item =>
					{
						xamarin.BeginInvokeOnMainThread(() =>
						{
							OnGamePickerState?.Invoke(this, item);
						});
					})
					.On(StateEvent.InitialState)
					.Goto(State.InitialState)
					.On(StateEvent.PreviousState)
					.Goto(CategoryState.CategoryState)
					.On(StateEvent.NextState)
					.Goto(CategoryState.GameListState);

            // Back from the game list returns to the category view, not to the picker.
            builder
                    .In(CategoryState.GameListState)
                        .ExecuteOnEntry(() =>
                        {
                            xamarin.BeginInvokeOnMainThread(() =>
                            {
                                OnGameListState?.Invoke(this, null);
                            });
                        })
                        .On(StateEvent.InitialState)
                        .Goto(State.InitialState)
                        .On(StateEvent.PreviousState)
                        .Goto(CategoryState.CategoryState)
                        .On(StateEvent.NextState)
                        .Goto(CategoryState.ExercisePreview);

            // PreviousState goes back to GamePickerState rather than GameListState, and Category
            // returns to the category view.
            builder
                .In(CategoryState.ExercisePreview)
                    .ExecuteOnEntry(() =>
                    {
                        // Raised for both routes into this state, from GameListState and from the
                        // category view by SkipToPreview.
                        xamarin.BeginInvokeOnMainThread(() =>
                        {
                            OnExercisePreviewState?.Invoke(this, null);
                        });
                    })
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.GamePickerState)
                    .On(CategoryStateEvent.Category)
                    .Goto(CategoryState.CategoryState)
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.Tutorial)
                    .Goto(CategoryState.Tutorial)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.GetReadyCountdownState);

            // StateEvent.Tutorial fired again while in Tutorial jumps straight to TaskSelected,
            // skipping the countdown that NextState would show.
            builder
                .In(CategoryState.Tutorial)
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.Tutorial)
                    .Goto(CategoryState.TaskSelected)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.GetReadyCountdownState);

            // A countdown finishing with NextState leads to TaskSelected; PreviousState returns to
            // the preview, not the tutorial.
            builder
                .In(CategoryState.GetReadyCountdownState)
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.TaskSelected);

            // Routes to the game state chosen by the fired CategoryStateEvent; NextState and
            // PreviousState have no transition here.
            builder
                .In(CategoryState.TaskSelected)
                    .ExecuteOnEntry(() =>
                    {
                        xamarin.BeginInvokeOnMainThread(() =>
                        {
                            // Subscribers are expected to fire the matching game event, passing
                            // the selected PickerListItem as the event argument that the game
                            // state's entry action reads.
                            OnTaskSelectedState?.Invoke(this, null);
                        });
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(CategoryStateEvent.Placeholder)
                    .Goto(CategoryState.Placeholder)
                    .On(CategoryStateEvent.Digit)
                    .Goto(CategoryState.Digit)
					.On(CategoryStateEvent.Dots)
					.Goto(CategoryState.Dots)
                    .On(CategoryStateEvent.FocusPoint)
                    .Goto(CategoryState.FocusPoint)
                    .On(CategoryStateEvent.Match)
                    .Goto(CategoryState.Match)
                    .On(CategoryStateEvent.Stroop)
                    .Goto(CategoryState.Stroop)
                    .On(CategoryStateEvent.Shapes)
                    .Goto(CategoryState.Shapes)
                    .On(CategoryStateEvent.ShapesOddMan)
                    .Goto(CategoryState.ShapesOddMan)
                    .On(CategoryStateEvent.Sites)
                    .Goto(CategoryState.Sites)
                    .On(CategoryStateEvent.Simon)
                    .Goto(CategoryState.Simon)
                    .On(CategoryStateEvent.SingleScreen)
                    .Goto(CategoryState.SingleScreen)
                    .On(CategoryStateEvent.SurveyTrivia)
                    .Goto(CategoryState.SurveyTrivia)
                    .On(CategoryStateEvent.Trivia)
                    .Goto(CategoryState.Trivia)
					.On(CategoryStateEvent.Done)
					.Goto(CategoryState.Done);

            // Unlike the other game states, Placeholder takes no argument and sets no SelectedItem
            // on its child.
            builder
                .In(CategoryState.Placeholder)
                    .ExecuteOnEntry(() =>
                    {
                        // SubMachine must be assigned before StartMachine, and the exit action
                        // relies on it still pointing at this child when the state is left.
                        SubMachine = placeholderStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        // Stops whichever machine SubMachine holds at exit time; with only one
                        // game state active at once, that is the machine started on entry.
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Every game state below follows this pattern: store the picked item on the child,
            // make the child the active SubMachine, start it on entry and stop it on exit;
            // NextState leads to Celebration.
            builder
                .In(CategoryState.Stroop)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        // The explicit cast throws InvalidCastException if the fired argument is
                        // some other type; a null argument passes through as null.
                        stroopStateMachine.SelectedItem = (PickerListItem)selectedGame;
                        SubMachine = stroopStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Same start/stop pattern as Stroop, driving the shapes child machine.
            builder
                .In(CategoryState.Shapes)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        shapesStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Same pattern, driving the shapes odd-man-out child machine.
            builder
                .In(CategoryState.ShapesOddMan)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        shapesOddManOutStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // The Sites state drives the name-the-image child machine.
            builder
                .In(CategoryState.Sites)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        nameTheImageStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Simon is the one game whose PreviousState returns to Tutorial rather than
            // ExercisePreview.
            builder
                .In(CategoryState.Simon)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        simonStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.Tutorial)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Same pattern, driving the single-screen child machine.
            builder
                .In(CategoryState.SingleScreen)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        singleScreenStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Same pattern, driving the trivia child machine.
            builder
                .In(CategoryState.Trivia)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        triviaStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);

            // Same pattern, driving the survey-trivia child machine.
            builder
                .In(CategoryState.SurveyTrivia)
                    .ExecuteOnEntry<object>((selectedGame) =>
                    {
                        surveyTriviaStateMachine.SelectedItem = (PickerListItem)selectedGame;
                        SubMachine = surveyTriviaStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.Celebration);
            
            // Same pattern, driving the match child machine.
            builder
                .In(CategoryState.Match)
                .ExecuteOnEntry<object>((selectedGame) =>
                {
                    matchStateMachine.SelectedItem = (PickerListItem)selectedGame;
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
                .Goto(CategoryState.ExercisePreview)
                .On(StateEvent.NextState)
                .Goto(CategoryState.Celebration);

			// Dots, Digit and FocusPoint declare the entry argument as PickerListItem directly, so
			// no cast is written in the action.
			builder
				.In(CategoryState.Dots)
				.ExecuteOnEntry<PickerListItem>((selectedGame) =>
				{
					dotsStateMachine.SelectedItem = selectedGame;
					SubMachine = dotsStateMachine;
					SubMachine.StartMachine();
				})
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
				.On(StateEvent.InitialState)
				.Goto(State.InitialState)
				.On(StateEvent.PreviousState)
				.Goto(CategoryState.ExercisePreview)
				.On(StateEvent.NextState)
				.Goto(CategoryState.Celebration);

			// Same typed-argument pattern as Dots, driving the digit child machine.
			builder
				.In(CategoryState.Digit)
				.ExecuteOnEntry<PickerListItem>((selectedGame) =>
				{
					digitStateMachine.SelectedItem = selectedGame;
					SubMachine = digitStateMachine;
					SubMachine.StartMachine();
				})
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
				.On(StateEvent.InitialState)
				.Goto(State.InitialState)
				.On(StateEvent.PreviousState)
				.Goto(CategoryState.ExercisePreview)
				.On(StateEvent.NextState)
				.Goto(CategoryState.Celebration);

			// Same typed-argument pattern, driving the focus-point child machine.
			builder
				.In(CategoryState.FocusPoint)
				.ExecuteOnEntry<PickerListItem>((selectedGame) =>
				{
					focusPointStateMachine.SelectedItem = selectedGame;
					SubMachine = focusPointStateMachine;
					SubMachine.StartMachine();
				})
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
				.On(StateEvent.InitialState)
				.Goto(State.InitialState)
				.On(StateEvent.PreviousState)
				.Goto(CategoryState.ExercisePreview)
				.On(StateEvent.NextState)
				.Goto(CategoryState.Celebration);

            // The survey-style states entered straight from the category view take no argument,
            // set no SelectedItem, and on NextState go to PostBlurb without a Celebration.
            builder
                .In(CategoryState.Checkins)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = checkinsStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.PostBlurb);

            // Same survey-style pattern as Checkins, driving the STEADIPlus child machine.
            builder
                .In(CategoryState.STEADIPlus)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = steadiPlusStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.PostBlurb);

            // Same survey-style pattern, driving the Likert child machine.
            builder
                .In(CategoryState.Likert)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = likertStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.PostBlurb);

            // Same survey-style pattern, driving the custom survey child machine.
            builder
                .In(CategoryState.CustomSurvey)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = customSurveyStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    .On(StateEvent.PreviousState)
                    .Goto(CategoryState.ExercisePreview)
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.PostBlurb);

            // Reached only from a game state's NextState; no PreviousState is defined, so the user
            // cannot step back into the finished game from here.
            builder
                .In(CategoryState.Celebration)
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
                    .Goto(CategoryState.PostBlurb)
				    .On(CategoryStateEvent.Done)
				    .Goto(CategoryState.Done);

            // PreviousState from here returns to the category view, and Done leads to Done.
            builder
                .In(CategoryState.PostBlurb)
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
                    .Goto(CategoryState.CategoryState)
                    .On(StateEvent.NextState)
                    .On(CategoryStateEvent.Done)
                    .Goto(CategoryState.Done);

            // Reached only from the category view; NextState returns to it and Done ends the flow.
            builder
                .In(CategoryState.Day1Complete)
                    .ExecuteOnEntry(() =>
                    {
                        xamarin.BeginInvokeOnMainThread(() =>
                        {
                            OnDay1CompleteState?.Invoke(this, null);
                        });
                    })
                    .On(StateEvent.NextState)
                    .Goto(CategoryState.CategoryState)
			        .On(CategoryStateEvent.Done)
			        .Goto(CategoryState.Done);

			// Done has two entry actions that Appccelerate runs in the order declared.
			builder
				.In(CategoryState.Done)
				.ExecuteOnEntry(() =>
				{
					xamarin.BeginInvokeOnMainThread(() =>
					{
						OnDoneState?.Invoke(this, null);
					});
				})
				.ExecuteOnEntry(() =>
				{
					// Runs right after the OnDoneState callback has been handed to the main
					// thread, so it does not wait for subscribers to finish before moving to the
					// next state machine.
					NextStateMachine();
				})
				.On(StateEvent.InitialState)
				.Goto(State.InitialState);

            // Without an initial state Build would reject the definition; starting in InitialState
            // means OnInitialState is raised first.
            builder.WithInitialState(State.InitialState);

            var stateMachineDefinition = builder.Build();
            // A passive machine processes each fired event on the caller's thread, and events
            // fired from inside a transition are queued until it completes.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("CategoryStates");
        }
    }
}
