/*
 * Builds a three-state passive machine for the daily reminder menu: InitialState goes to
 * MenuDailyReminderState on NextState, and that state goes to Done on NextState. Both later states
 * go back to InitialState on the InitialState event. Every entry action raises its own event
 * through xamarin.BeginInvokeOnMainThread. The machine is created but not started here and is kept
 * in the inherited SubMachineStates.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class MenuDailyReminderStateMachine : BaseStateMachine
    {
        public enum MenuDailyReminderState
        {
            MenuDailyReminderState,
            Done
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnMenuDailyReminderState;
        public event EventHandler OnDoneState;

        public MenuDailyReminderStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(MenuDailyReminderState.MenuDailyReminderState);

            builder.In(MenuDailyReminderState.MenuDailyReminderState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnMenuDailyReminderState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(MenuDailyReminderState.Done);

            // Done accepts only InitialState; unlike some other machines, it does not call
            // NextStateMachine on entry.
            builder.In(MenuDailyReminderState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            AsyncMachine.StateMachineDefinition<IComparable, IComparable> stateMachineDef = builder.Build();

            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("MenuDailyReminderStates");
        }
    }
}
