/*
 * Describes a state machine as plain data: a definition holds an initial state and a collection of
 * states, each mapping events to target states.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenneDex.BranelinShared
{
    public class NTAState
    {
        public NTAStateEnums.State ThisState { get; set; }

        /// <summary>
        /// Each event key maps to one target state; the dictionary itself is fixed at construction
        /// and only its entries change.
        /// </summary>
        public Dictionary<NTAStateEnums.StateEvent, NTAStateEnums.State> Transitions { get; }

        public NTAState()
        {
            Transitions = new Dictionary<NTAStateEnums.StateEvent, NTAStateEnums.State>();
        }
    }

    public class NTAStateMachineDefinition
    {
        public NTAStateEnums.State InitialState { get; set; }

        public Collection<NTAState> States { get; }

        public NTAStateMachineDefinition()
        {
            States = new Collection<NTAState>();
        }
    }
}
