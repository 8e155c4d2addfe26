/*
 * Defines a passive Appccelerate state machine that steps from the shared initial state through a
 * front body-pain state and a back body-pain state to a done state. NextState moves forward,
 * PreviousState moves from back to front, and InitialState returns to the start from any later
 * state. On entering each state, the matching event is raised on the main thread through the
 * injected device, with null event arguments. The finished machine is stored in the inherited
 * SubMachineStates.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using System;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.StateMachine
{
    public class BodyPainStateMachine : BaseStateMachine
    {
        public enum BodyPainState
        {
            BodyPainFrontState,
            BodyPainBackState,
            Done
        }

        public event EventHandler OnInitialState;

        public event EventHandler OnBodyPainFrontState;

        public event EventHandler OnBodyPainBackState;

        public event EventHandler OnDoneState;

        public BodyPainStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
    
            // State and event keys are typed as IComparable so that the shared State enum and the
            // local BodyPainState enum can be used as states in the same machine.
            var passiveStateMachineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            passiveStateMachineDefinitionBuilder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);
            passiveStateMachineDefinitionBuilder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(BodyPainState.BodyPainFrontState);

            // Front defines no PreviousState transition, so the first body-pain step has no
            // backward move.
            passiveStateMachineDefinitionBuilder.In(BodyPainState.BodyPainFrontState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnBodyPainFrontState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BodyPainState.BodyPainBackState);

            passiveStateMachineDefinitionBuilder.In(BodyPainState.BodyPainBackState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnBodyPainBackState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(BodyPainState.BodyPainFrontState)
                .On(StateEvent.NextState).Goto(BodyPainState.Done);

            // Done accepts only InitialState, so the flow can only be restarted from here.
            passiveStateMachineDefinitionBuilder.In(BodyPainState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState);

            passiveStateMachineDefinitionBuilder.WithInitialState(State.InitialState);
            var passiveStateMachineDefinition = passiveStateMachineDefinitionBuilder.Build();
            // The definition is built here but not started.
            SubMachineStates = passiveStateMachineDefinition.CreatePassiveStateMachine("BodyPainStates");
           
        }
    }
}
