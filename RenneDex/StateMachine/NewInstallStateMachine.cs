/*
 * Builds the passive machine for a new install: InitialState, then TestSound, then either
 * DailyReminders and Save before Done, or straight to Done. The branch is chosen by
 * FeatureFlagsStore.IsNewOnboarding when NextState is fired in TestSound. Every state's entry
 * action posts its matching event through xamarin.BeginInvokeOnMainThread, and every state after
 * InitialState accepts InitialState as a reset. DailyReminders also accepts PreviousState to
 * return to TestSound.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class NewInstallStateMachine : BaseStateMachine
    {
        public enum NewInstallState
        {
            TestSound,
            DailyReminders,
            Save,
            Done
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnTestSound;
        public event EventHandler OnDailyReminders;
        public event EventHandler OnSave;
        public event EventHandler OnDoneState;

        public NewInstallStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(NewInstallState.TestSound);

            builder.In(NewInstallState.TestSound)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnTestSound?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState)
                .If(NotNewOnboarding).Goto(NewInstallState.DailyReminders)
                .If(FeatureFlagsStore.IsNewOnboarding).Goto(NewInstallState.Done);

            builder.In(NewInstallState.DailyReminders)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDailyReminders?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(NewInstallState.TestSound)
                .On(StateEvent.NextState).Goto(NewInstallState.Save);

            // Save has no PreviousState transition; once here, only NextState or InitialState
            // moves the machine.
            builder.In(NewInstallState.Save)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnSave?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(NewInstallState.Done);

            builder.In(NewInstallState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            AsyncMachine.StateMachineDefinition<IComparable, IComparable> stateMachineDef = builder.Build();

            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("NewInstallStates");
        }

        /// <summary>
        /// Negates the flag so it can serve as the guard paired with
        /// FeatureFlagsStore.IsNewOnboarding.
        /// </summary>
        private bool NotNewOnboarding()
        {
            return !FeatureFlagsStore.IsNewOnboarding();
        }
    }
}
