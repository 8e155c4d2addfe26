/*
 * Defines a three-state flow: the shared initial state, a coach step and a done step. NextState
 * moves Initial to CoachState to Done, and the InitialState event sends CoachState or Done back to
 * the start. Entering each state raises its matching event on the main thread, and entering Done
 * also calls NextStateMachine. The built passive machine is kept in SubMachineStates, where
 * callers fire events.
 */
using System;

using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;

using RenneDex.Services;
using RenneDex.StateMachine.Registration;

using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
	public class CoachStateMachine : BaseStateMachine
	{
		public event EventHandler OnInitialState;

		public event EventHandler OnCoachState;

		public event EventHandler OnDoneState;

		public enum CoachState
		{
			CoachState,
			Done
		}

		public CoachStateMachine(IXamarinFormsDevice xamarin)
			: base(xamarin)
		{

			// States and events are keyed by IComparable so values from NTAStateEnums and the
			// local CoachState enum can mix in one definition.
			var definitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

			//InitialState
			definitionBuilder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
							 .WithHistoryType(HistoryType.None);

			// Entry events are queued to the main thread, not raised inline, so in Done the
			// directly called NextStateMachine can run before OnDoneState handlers.
			definitionBuilder.In(NTAStateEnums.State.InitialState)
							 .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
							 .On(NTAStateEnums.StateEvent.NextState)
							 .Goto(CoachState.CoachState);

			//CoachState
			definitionBuilder.In(CoachState.CoachState)
							 .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnCoachState?.Invoke(this, null)))
							 .On(NTAStateEnums.StateEvent.InitialState)
								.Goto(NTAStateEnums.State.InitialState)
							 .On(NTAStateEnums.StateEvent.NextState)
							 .Goto(CoachState.Done);

			//Done
			definitionBuilder.In(CoachState.Done)
							 .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
							 .ExecuteOnEntry(() => { NextStateMachine(); })
							 .On(NTAStateEnums.StateEvent.InitialState)
							 .Goto(NTAStateEnums.State.InitialState);

			definitionBuilder.WithInitialState(NTAStateEnums.State.InitialState);

			var stateMachineDefinition = definitionBuilder.Build();
			SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("CoachStates");

		}
	}
}
