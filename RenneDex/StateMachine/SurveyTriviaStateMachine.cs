/*
 * Drives a linear survey trivia flow through load, question, post-results and done states on a
 * passive Appccelerate machine, and each state entry raises a matching event on the UI thread.
 * SelectedItem is the only value shared with subscribers; it is handed to OnLoadState as the event
 * argument. NextState moves one step forward until Done, and StateEvent.InitialState returns to
 * the start from any later state.
 */
using System;

using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class SurveyTriviaStateMachine: BaseStateMachine
    {
		#region *} Properties {*
		/// <summary>
		/// Read when the LoadState entry work runs on the UI thread, not when it is queued, so it
		/// should already hold the wanted item when NextState leaves InitialState.
		/// </summary>
		public PickerListItem SelectedItem { get; set; }
		#endregion
		#region *} Enums {*
		public enum SurveyTriviaState
		{
			LoadState = 0,
			QuestionState = 1,
			PostResultsState = 2,
			Done = 3,
		}

		public enum SurveyTriviaStateEvent
		{
			Done = 0,
		}
		#endregion

		#region *} Event Handlers {*
		public event EventHandler OnInitialState;
	    public event EventHandler<PickerListItem> OnLoadState;
	    public event EventHandler OnQuestionState;
	    public event EventHandler OnPostResultsState;
	    public event EventHandler OnDoneState;
		#endregion
		#region *} Constructor {*
		public SurveyTriviaStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
	        var surveyTriviaStateMachine = new StateMachineDefinitionBuilder<IComparable, IComparable>();
			surveyTriviaStateMachine.DefineHierarchyOn(State.InitialState)
				.WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

			surveyTriviaStateMachine.In(State.InitialState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
				.On(StateEvent.NextState).Goto(SurveyTriviaState.LoadState);

			// Example: set SelectedItem, then fire NextState from InitialState, and OnLoadState
			// subscribers receive that item, or null if it was never set.
			surveyTriviaStateMachine.In(SurveyTriviaState.LoadState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnLoadState?.Invoke(this, SelectedItem)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(SurveyTriviaState.QuestionState);

			surveyTriviaStateMachine.In(SurveyTriviaState.QuestionState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQuestionState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(SurveyTriviaState.PostResultsState);

			surveyTriviaStateMachine.In(SurveyTriviaState.PostResultsState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResultsState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(SurveyTriviaState.Done);

			// Terminal step: only StateEvent.InitialState leaves Done.
			surveyTriviaStateMachine.In(SurveyTriviaState.Done)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState);

			surveyTriviaStateMachine.WithInitialState(State.InitialState);
			var definition = surveyTriviaStateMachine.Build();
			SubMachineStates = definition.CreatePassiveStateMachine("SurveyTriviaStates");
        }
		#endregion
	}
}
