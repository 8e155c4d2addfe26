/*
 * Defines a settings sub-flow as an Appccelerate passive state machine whose states and events
 * come from two different enum types, mixed freely because the builder is keyed on IComparable.
 * From the shared InitialState, a CountdownTime or GameDifficulty event jumps straight to that
 * screen, while NextState parks the machine in Load until one of those events picks a screen.
 * Entering either screen raises its event through the device's BeginInvokeOnMainThread, and
 * NextState then moves to Done, which only InitialState leaves. The built machine is stored in the
 * base class's SubMachineStates.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.StateMachine.BalanceSettingsStateMachine;

namespace RenneDex.StateMachine
{
    public class BalanceSettingsStateMachine : BaseStateMachine
    {
        public BalanceSettingsStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            StateMachineDefinitionBuilder<IComparable, IComparable> builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // Initial Handler
            builder.In(NTAStateEnums.State.InitialState)
                .On(SettingsStateEvents.CountdownTime).Goto(SettingsState.CountdownTimer)
                .On(SettingsStateEvents.GameDifficulty).Goto(SettingsState.GameDifficulty)
                .On(NTAStateEnums.StateEvent.NextState).Goto(SettingsState.Load);

            // Load has no entry action and no NextState transition, so it only waits for one of
            // the two screen events or a reset to InitialState.
            builder.In(SettingsState.Load)
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(SettingsStateEvents.CountdownTime).Goto(SettingsState.CountdownTimer)
                .On(SettingsStateEvents.GameDifficulty).Goto(SettingsState.GameDifficulty);

            builder.In(SettingsState.CountdownTimer)
                .ExecuteOnEntry(() =>{xamarin.BeginInvokeOnMainThread(() =>{OnCountdownTimerState?.Invoke(this, null);});})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(SettingsState.Done);

            // SettingsState.GameDifficulty and SettingsStateEvents.GameDifficulty share a name but
            // are values of different enum types, so neither is ever matched as the other.
            builder.In(SettingsState.GameDifficulty)
                .ExecuteOnEntry(() =>{xamarin.BeginInvokeOnMainThread(() => {OnGameDifficultyState?.Invoke(this, null);});})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(SettingsState.Done);

            builder.In(SettingsState.Done)
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            SubMachineStates = definition.CreatePassiveStateMachine("SettingsStates");
        }

        public enum SettingsState
        {
            Load,
            CountdownTimer,
            GameDifficulty,
            Done
        };

        public enum SettingsStateEvents
        {
            CountdownTime,
            GameDifficulty
        };

        /// <summary>
        /// Both events are raised with a null argument, and the value a handler returns is not
        /// awaited here.
        /// </summary>
        public event AsyncEventHandler OnCountdownTimerState;
        public event AsyncEventHandler OnGameDifficultyState;
    }
}
