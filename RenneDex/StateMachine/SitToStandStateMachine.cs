/*
 * Defines a three-state passive Appccelerate machine for a sit-to-stand step: InitialState,
 * SitToStandState and Done. StateEvent.NextState advances it and StateEvent.InitialState resets
 * it. Entry actions post their events to the UI thread, so a transition finishes before any
 * subscriber runs.
 */
using System;

using Appccelerate.StateMachine.AsyncMachine;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class SitToStandStateMachine: BaseStateMachine
    {
		#region *} Enums {*
		public enum SitToStandState
		{
			SitToStandState = 0,
			Done = 1,
		}
		#endregion

		#region *} Event Handlers {*
		public event AsyncEventHandler OnInitialState;
	    public event AsyncEventHandler OnSitToStandViewState;
	    public event EventHandler OnSitToStandState;
	    public event EventHandler OnDoneState;
		#endregion
		#region *} Constructor {*
		public SitToStandStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
	        var sitToStandStateMachine = new StateMachineDefinitionBuilder<IComparable, IComparable>();
			sitToStandStateMachine.DefineHierarchyOn(State.InitialState)
				.WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

			sitToStandStateMachine.In(State.InitialState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
				.On(StateEvent.NextState).Goto(SitToStandState.SitToStandState);

			sitToStandStateMachine.In(SitToStandState.SitToStandState)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(async () =>
                {
	                if (OnSitToStandViewState != null)
		                await OnSitToStandViewState.Invoke(this, null);

	                OnSitToStandState?.Invoke(this, null);
                }))
				.On(StateEvent.InitialState).Goto(State.InitialState)
				.On(StateEvent.NextState).Goto(SitToStandState.Done);

			// Done has no NextState transition, so only StateEvent.InitialState moves the machine
			// on from here.
			sitToStandStateMachine.In(SitToStandState.Done)
				.ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
				.On(StateEvent.InitialState).Goto(State.InitialState);

			sitToStandStateMachine.WithInitialState(State.InitialState);
			var definition = sitToStandStateMachine.Build();
			SubMachineStates = definition.CreatePassiveStateMachine("SitToStandStates");
        }
		#endregion
	}
}
