using System;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// Turns the flow the server sends (GET Me/TrainingStateMachine) into a machine definition:
    /// each state with its event-to-state transitions. CustomStateMachine then adds what each
    /// state does on entry and exit, sets the initial state and builds the machine.
    /// </summary>
    public static class StateMachineBuilder
    {
        public static StateMachineDefinitionBuilder<IComparable, IComparable> BuildStateMachine(NTAStateMachineDefinition definition)
        {
            if (definition == null || definition.States.Count == 0)
            {
                return null;
            }

            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            foreach (NTAState state in definition.States)
            {
                builder.In(state.ThisState);
                foreach (var transition in state.Transitions)
                {
                    builder.In(state.ThisState).On(transition.Key).Goto(transition.Value);
                }
            }

            return builder;
        }
    }
}
