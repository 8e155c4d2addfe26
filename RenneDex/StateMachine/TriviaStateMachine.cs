/*
 * Defines the trivia question flow as a passive Appccelerate machine whose states are entered by
 * firing StateEvent and TriviaStateEvent values, with each entry raising its own event on the UI
 * thread. The main path runs load, question, answer, post-results and done. Side exits lead to
 * stop, to restart, and to a post-results-and-exit path that hands off through the inherited
 * NextStateMachine call. SelectedItem is passed to OnLoadState, and every non-initial state
 * returns to InitialState on StateEvent.InitialState.
 */
using System;

using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class TriviaStateMachine: BaseStateMachine
    {
		#region *} Properties {*
		public PickerListItem SelectedItem { get; set; }
		#endregion
		#region *} Enums {*
		public enum TriviaState
		{
			LoadState = 0,
			QuestionState = 1,
			AnswerState = 2,
			PostResultsState = 3,
			StopState = 4,
			PostResultsAndExitState = 5,
			Done = 6,
			NextStateMachine = 7,
			Restart = 8
		}

		/// <summary>
		/// Trivia-specific events. They share the IComparable event type with StateEvent values but
		/// stay distinct from them, because boxed enums compare by type as well as value.
		/// </summary>
		public enum TriviaStateEvent
		{
			ReEvaluate = 0,
			Stop = 1,
			Restart = 2,
			Done = 3,
		}
		#endregion

		#region *} Event Handlers {*
		public event EventHandler OnInitialState;
	    /// <summary>
	    /// Receives SelectedItem, typed as object, when LoadState is entered.
	    /// </summary>
	    public event EventHandler<object> OnLoadState;
	    public event EventHandler OnQuestionState;
	    public event EventHandler OnAnswerState;
	    public event EventHandler OnPostResultsState;
	    public event EventHandler OnStopState;
	    public event EventHandler OnPostResultsAndExitState;
	    public event EventHandler OnDoneState;
	    public event EventHandler OnRestartState;
		#endregion
		#region *} Constructor {*
		public TriviaStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
	        var triviaStateMachine = new StateMachineDefinitionBuilder<IComparable, IComparable>();
			triviaStateMachine.DefineHierarchyOn(State.InitialState)
				.WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

			triviaStateMachine.In(State.InitialState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
				.On(StateEvent.NextState).Goto(TriviaState.LoadState);

			triviaStateMachine.In(TriviaState.LoadState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnLoadState?.Invoke(this, SelectedItem)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(TriviaState.QuestionState);

			// ReEvaluate is a self-transition: the state is exited and re-entered, so
			// OnQuestionState fires again for the same question. Done skips AnswerState and goes
			// straight to post-results, whereas NextState shows the answer first.
			triviaStateMachine.In(TriviaState.QuestionState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQuestionState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(TriviaStateEvent.ReEvaluate).Goto(TriviaState.QuestionState)
				.On(TriviaStateEvent.Stop).Goto(TriviaState.StopState)
				.On(TriviaStateEvent.Restart).Goto(TriviaState.Restart)
				.On(StateEvent.NextState).Goto(TriviaState.AnswerState)
				.On(TriviaStateEvent.Done).Goto(TriviaState.PostResultsState);

			// Both NextState and Done lead to PostResultsState here, and PreviousState returns to
			// the question, raising OnQuestionState again.
			triviaStateMachine.In(TriviaState.AnswerState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnAnswerState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(TriviaStateEvent.Stop).Goto(TriviaState.StopState)
				.On(TriviaStateEvent.Restart).Goto(TriviaState.Restart)
				.On(StateEvent.PreviousState).Goto(TriviaState.QuestionState)
				.On(StateEvent.NextState).Goto(TriviaState.PostResultsState)
				.On(TriviaStateEvent.Done).Goto(TriviaState.PostResultsState);

			triviaStateMachine.In(TriviaState.PostResultsState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResultsState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(TriviaState.Done);

			// From a stop, PreviousState leads to Restart, NextState to the normal results, and
			// NextStateMachine to results followed by a hand-off.
			triviaStateMachine.In(TriviaState.StopState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnStopState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.PreviousState).Goto(TriviaState.Restart)
				.On(StateEvent.NextState).Goto(TriviaState.PostResultsState)
				.On(StateEvent.NextStateMachine).Goto(TriviaState.PostResultsAndExitState);

			triviaStateMachine.In(TriviaState.PostResultsAndExitState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResultsAndExitState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(TriviaState.NextStateMachine);

			triviaStateMachine.In(TriviaState.NextStateMachine)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
				{
					// Queued again rather than invoked, so OnDoneState runs only after the
					// NextStateMachine call below has returned, in a later UI-thread turn.
					xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null));
					NextStateMachine();
				}))
				.On(StateEvent.InitialState).Goto(State.InitialState);
			
			triviaStateMachine.In(TriviaState.Done)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState);

			// Restart, like Done, has no outgoing transition except StateEvent.InitialState.
			triviaStateMachine.In(TriviaState.Restart)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnRestartState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState);

			triviaStateMachine.WithInitialState(State.InitialState);
			var definition = triviaStateMachine.Build();
			SubMachineStates = definition.CreatePassiveStateMachine("TriviaStates");
        }
		#endregion
	}
}
