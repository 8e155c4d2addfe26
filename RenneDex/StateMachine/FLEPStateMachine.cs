/*
 * Defines the passive state machine for the FLEP flow: InitialState, then NewUserNameState, then
 * Done, each step taken on NextState. The later two states also accept InitialState as a reset.
 * Entry actions post their events to xamarin.BeginInvokeOnMainThread. On reaching Done, that same
 * posted callback also calls the inherited NextStateMachine.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class FLEPStateMachine : BaseStateMachine
    {
        public enum FLEPState
        {
            NewUserNameState,
            Done
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnNewUserNameViewState;
        public event EventHandler OnNewUserNameState;
        public event EventHandler OnDoneState;

        public FLEPStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(FLEPState.NewUserNameState);

            builder.In(FLEPState.NewUserNameState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => {
                    OnNewUserNameViewState?.Invoke(this, null);
                    OnNewUserNameState?.Invoke(this, null);
                }))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(FLEPState.Done);

            builder.In(FLEPState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnDoneState?.Invoke(this, null);
                    // Runs inside the same callback after OnDoneState, so NextStateMachine is
                    // called only once every OnDoneState handler has returned.
                    NextStateMachine();
                }))
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            AsyncMachine.StateMachineDefinition<IComparable, IComparable> stateMachineDef = builder.Build();

            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("FLEPStates");
        }
    }
}
