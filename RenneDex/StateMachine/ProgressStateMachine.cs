/*
 * Runs a silent start state, then a progress state and a done state, on a passive Appccelerate
 * machine held in SubMachineStates. Firing NextState moves Initial to Progress to Done, and
 * InitialState resets from either later state. Only Progress and Done raise events, each posted to
 * the main thread through xamarin.
 */
using RenneDex.BranelinShared;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine
{
    public class ProgressStateMachine : BaseStateMachine
    {
        public event EventHandler OnProgressState;

        public event EventHandler OnDoneState;

        public ProgressStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new Appccelerate.StateMachine.AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();
            // No history is kept, so returning to InitialState does not resume an earlier
            // position.
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);


            // Initial has no entry action, so starting or resetting this machine raises no event,
            // unlike the celebration and refresh machines.
            builder.In(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(ProgressState.ProgressState);

            builder.In(ProgressState.ProgressState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnProgressState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(ProgressState.Done);

            builder.In(ProgressState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);
            var passiveDefinition = builder.Build();
            SubMachineStates = passiveDefinition.CreatePassiveStateMachine("ProgressStates");
        }

        public enum ProgressState
        {
            ProgressState,
            Done,
        }
    }
}
