/*
 * Builds a passive state machine that leaves InitialState for one of three states. NextState shows
 * the launchpad, while the Balance and Bladder events hand control elsewhere. Balance and Bladder
 * can be fired from InitialState or from LaunchpadState. Each state other than InitialState
 * returns to InitialState on the InitialState event.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.AsyncSyntax;
using RenneDex.Services;
using RenneDex.StateMachine.Bladder;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class LaunchpadStateMachine : BaseStateMachine
    {
        public enum LaunchpadState
        {
            LaunchpadState,
            Balance,
            Bladder
        }

        public enum LaunchpadStateEvents
        {
            Balance, Bladder
        }

        public event EventHandler OnLaunchpadState;

        public LaunchpadStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        { 
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // InitialState has no entry action here, so nothing is raised on start or reset;
            // LaunchpadState is the only state that raises an event.
            builder.In(NTAStateEnums.State.InitialState)
                .On(LaunchpadStateEvents.Balance).Goto(LaunchpadState.Balance)
                .On(LaunchpadStateEvents.Bladder).Goto(LaunchpadState.Bladder)
                .On(NTAStateEnums.StateEvent.NextState).Goto(LaunchpadState.LaunchpadState)
                ;

            builder.In(LaunchpadState.LaunchpadState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnLaunchpadState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(LaunchpadStateEvents.Balance).Goto(LaunchpadState.Balance)
                .On(LaunchpadStateEvents.Bladder).Goto(LaunchpadState.Bladder)
                ;

            builder.In(LaunchpadState.Balance)
                .ExecuteOnEntry(() =>
                {
                    // Entering Balance raises no UI event; it calls the inherited
                    // NextStateMachine() instead.
                    NextStateMachine();
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.In(LaunchpadState.Bladder)
                .ExecuteOnEntry(() =>
                {
                    // Entering Bladder resolves a BladderStateMachine and starts it with two null
                    // arguments. The flow then continues in that machine, while this one stays in
                    // Bladder until the InitialState event.
                    AutoFacResolver.Resolve<RenneDex.StateMachine.Bladder.BladderStateMachine>().StartMachine(null, null);
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            StateMachineDefinition<IComparable, IComparable> asyncStateMachineDefinition = builder.Build();
            // The built definition becomes a passive machine named "LaunchpadStates", stored in
            // the inherited SubMachineStates property.
            SubMachineStates = asyncStateMachineDefinition.CreatePassiveStateMachine("LaunchpadStates");
        }
    }
}
