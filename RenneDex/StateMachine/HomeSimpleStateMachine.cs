/*
 * Builds the home screen's passive machine, made of InitialState, HomeSimpleState and Done,
 * advanced by NextState and reset by InitialState. While in HomeSimpleState, the local
 * SettingsState event does not change state. Instead it calls Settings, which fires
 * StateEvent.Settings on the Branelin machine of the BranelinStateMachine resolved from
 * AutoFacResolver. Entering Done raises OnDoneState on the main thread and calls NextStateMachine.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class HomeSimpleStateMachine : BaseStateMachine
    {
        public enum HomeSimpleState
        {
            HomeSimpleState,
            Done
        }

        public enum HomeSimpleStateEvent
        {
            SettingsState
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnHomeSimpleState;
        public event EventHandler OnDoneState;

        public HomeSimpleStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(HomeSimpleState.HomeSimpleState);

            builder.In(HomeSimpleState.HomeSimpleState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnHomeSimpleState?.Invoke(this, null)))
                .On(HomeSimpleStateEvent.SettingsState).Execute(() => Settings())
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(HomeSimpleState.Done);

            builder.In(HomeSimpleState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                .ExecuteOnEntry(() => NextStateMachine())
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            AsyncMachine.StateMachineDefinition<IComparable, IComparable> stateMachineDef = builder.Build();

            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("HomeSimpleStates");
        }

        public static void Settings()
        {
            // Resolved on every call, so each settings request goes to whichever
            // BranelinStateMachine the container returns at that moment.
            var stateMachine = AutoFacResolver.Resolve<BranelinStateMachine>();
            stateMachine.Branelin.Fire(StateEvent.Settings);
        }
    }
}
