/*
 * Builds a passive Appccelerate state machine that steps a pain-picker feedback screen through
 * picker, thank-you and done states, raising one event per state entry on the UI thread. The
 * constructor wires every transition and stores the built machine in the inherited
 * SubMachineStates, where it is driven by firing StateEvent values. NextState moves one step
 * forward until Done, and InitialState returns to the start from any later state.
 */
using System;

using Appccelerate.StateMachine.AsyncMachine;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine.SessionFeedback
{
    public class PainPickerStateMachine : BaseStateMachine
    {
		#region *} Enums {*
		/// <summary>
		/// Sub-states of this flow. They stay distinct from State.InitialState even if a numeric
		/// value matches, because boxed enums of different types never compare equal.
		/// </summary>
		public enum PainPickerState
		{
			PainPickerState = 0,
			ThankYouState = 1,
			Done = 2
		}
		#endregion

		#region *} Event Handlers {*
		public event EventHandler OnInitialState;
	    public event EventHandler OnPainPickerState;
	    public event EventHandler OnThankYouState;
	    public event EventHandler OnDoneState;
		#endregion
		#region *} Constructor {*
		public PainPickerStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
			var painPickerStateMachine = new StateMachineDefinitionBuilder<IComparable, IComparable>();
			painPickerStateMachine.DefineHierarchyOn(State.InitialState)
				.WithHistoryType(Appccelerate.StateMachine.HistoryType.None);
			
			painPickerStateMachine.In(State.InitialState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
				.On(StateEvent.NextState).Goto(PainPickerState.PainPickerState);

			painPickerStateMachine.In(PainPickerState.PainPickerState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPainPickerState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(PainPickerState.ThankYouState);

			painPickerStateMachine.In(PainPickerState.ThankYouState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnThankYouState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(PainPickerState.Done);

			painPickerStateMachine.In(PainPickerState.Done)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState);

			painPickerStateMachine.WithInitialState(State.InitialState);
			var definition = painPickerStateMachine.Build();
			SubMachineStates = definition.CreatePassiveStateMachine("PainPickerStates");
        }
		#endregion
	}
}
