/*
 * Drives a refresh cycle on a passive Appccelerate machine held in SubMachineStates. NextState
 * moves Initial to Refresh to Done, Retry re-runs Refresh, and InitialState resets from Refresh or
 * Done. Every entry posts its public event to the main thread through xamarin, and entering Done
 * also calls NextStateMachine.
 */
using RenneDex.BranelinShared;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine
{
    public class RefreshStateMachine : BaseStateMachine
    {
        public event EventHandler OnInitialState;

        public event EventHandler OnRefreshState;

        public event EventHandler OnDoneState;

        public RefreshStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new Appccelerate.StateMachine.AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);


            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(RefreshState.RefreshState);

            builder.In(RefreshState.RefreshState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnRefreshState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(RefreshStateEvent.Retry).Goto(RefreshState.RefreshState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(RefreshState.Done);

            builder.In(RefreshState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null));
                })
                .ExecuteOnEntry(() => { NextStateMachine(); })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);
            var passiveDefinition = builder.Build();
            SubMachineStates = passiveDefinition.CreatePassiveStateMachine("RefreshStates");
        }

        public enum RefreshState
        {
            RefreshState,
            Done,
        }

        public enum RefreshStateEvent
        {
            Retry,
        }
    }
}
