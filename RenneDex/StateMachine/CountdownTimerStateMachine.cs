/*
 * Builds a three-state passive machine that moves from InitialState to CountdownTimerState to Done
 * on NextState. Either later state returns to InitialState on the InitialState event. Each state's
 * entry action raises its matching C# event through xamarin.BeginInvokeOnMainThread, so
 * subscribers receive it from that call rather than directly from the thread that fired the
 * transition. The machine is built but not started here; it is stored in the inherited
 * SubMachineStates.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class CountdownTimerStateMachine : BaseStateMachine
    {
        public enum CountdownTimerState
        {
            CountdownTimerState,
            Done
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnCountdownTimerState;
        public event EventHandler OnDoneState;

        public CountdownTimerStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // IComparable is used for both states and events so that the shared State and
            // StateEvent enums and the local CountdownTimerState enum can be mixed in one machine.
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(CountdownTimerState.CountdownTimerState);

            builder.In(CountdownTimerState.CountdownTimerState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnCountdownTimerState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(CountdownTimerState.Done);

            // Done has no NextState transition, so firing NextState here changes nothing; only
            // InitialState leaves it.
            builder.In(CountdownTimerState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            AsyncMachine.StateMachineDefinition<IComparable, IComparable> stateMachineDef = builder.Build();

            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("CountdownTimerStates");
        }
    }
}
