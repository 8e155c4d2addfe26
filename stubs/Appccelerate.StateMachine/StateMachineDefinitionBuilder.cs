// Stand-in for Appccelerate.StateMachine (not served here): the definition of an async machine,
// built with a fluent chain, e.g.
//   builder.In(A).ExecuteOnEntry(...).ExecuteOnExit(...)
//          .On(E1).Goto(B).Execute(...)
//          .On(E2).If(guard).Goto(C).Otherwise().Goto(D);
// Declaring a state again with In adds to what it already holds.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Appccelerate.StateMachine.AsyncMachine.States;
using Appccelerate.StateMachine.AsyncSyntax;

namespace Appccelerate.StateMachine.AsyncMachine
{
    public class StateMachineDefinitionBuilder<TState, TEvent>
    {
        private readonly Dictionary<TState, StateDefinition<TState, TEvent>> states = new Dictionary<TState, StateDefinition<TState, TEvent>>();
        private TState initialState;

        public IEntryActionSyntax<TState, TEvent> In(TState state) => new StateSyntax<TState, TEvent>(GetState(state), GetState);

        public IHierarchySyntax DefineHierarchyOn(TState superState) => GetState(superState);

        public void WithInitialState(TState state) => initialState = state;

        public StateMachineDefinition<TState, TEvent> Build() => new StateMachineDefinition<TState, TEvent>(GetState(initialState));

        // States are told apart by Equals, so states of different enum types can share one machine.
        private StateDefinition<TState, TEvent> GetState(TState id)
        {
            if (!states.TryGetValue(id, out var state))
            {
                state = new StateDefinition<TState, TEvent>(id);
                states.Add(id, state);
            }
            return state;
        }
    }

    public class StateMachineDefinition<TState, TEvent>
    {
        private readonly StateDefinition<TState, TEvent> initialState;

        internal StateMachineDefinition(StateDefinition<TState, TEvent> initialState)
        {
            this.initialState = initialState;
        }

        /// <summary>Each machine created keeps its own current state and queue.</summary>
        public AsyncPassiveStateMachine<TState, TEvent> CreatePassiveStateMachine(string name) =>
            new AsyncPassiveStateMachine<TState, TEvent>(name, initialState);
    }
}

namespace Appccelerate.StateMachine.AsyncMachine.Events
{
    public class TransitionExceptionEventArgs<TState, TEvent> : EventArgs
    {
        public TransitionExceptionEventArgs(TState stateId, TEvent eventId, object eventArgument)
        {
            StateId = stateId;
            EventId = eventId;
            EventArgument = eventArgument;
        }

        /// <summary>The state the machine was in when the event fired.</summary>
        public TState StateId { get; }

        public TEvent EventId { get; }

        public object EventArgument { get; }
    }
}

namespace Appccelerate.StateMachine.AsyncMachine.States
{
    internal class StateDefinition<TState, TEvent> : IHierarchySyntax
    {
        private readonly Dictionary<TEvent, List<TransitionDefinition<TState, TEvent>>> transitions = new Dictionary<TEvent, List<TransitionDefinition<TState, TEvent>>>();

        internal StateDefinition(TState id)
        {
            Id = id;
        }

        internal TState Id { get; }

        // Sub-states would be re-entered according to it; no state of the app has sub-states.
        internal HistoryType HistoryType { get; private set; }

        internal List<Func<object, Task>> EntryActions { get; } = new List<Func<object, Task>>();

        internal List<Func<object, Task>> ExitActions { get; } = new List<Func<object, Task>>();

        public void WithHistoryType(HistoryType historyType) => HistoryType = historyType;

        internal TransitionDefinition<TState, TEvent> AddTransition(TEvent eventId)
        {
            if (!transitions.TryGetValue(eventId, out var list))
            {
                list = new List<TransitionDefinition<TState, TEvent>>();
                transitions.Add(eventId, list);
            }
            var transition = new TransitionDefinition<TState, TEvent>();
            list.Add(transition);
            return transition;
        }

        /// <summary>The first move declared for the event whose guard holds (no guard always holds).</summary>
        internal TransitionDefinition<TState, TEvent> FindTransition(TEvent eventId)
        {
            if (transitions.TryGetValue(eventId, out var list))
            {
                foreach (var transition in list)
                {
                    if (transition.Guard == null || transition.Guard())
                    {
                        return transition;
                    }
                }
            }
            return null;
        }
    }

    internal class TransitionDefinition<TState, TEvent>
    {
        public Func<bool> Guard { get; set; }

        /// <summary>Null for a move that stays in the state and only runs its actions.</summary>
        public StateDefinition<TState, TEvent> Target { get; set; }

        public List<Func<object, Task>> Actions { get; } = new List<Func<object, Task>>();

        public bool IsEmpty => Guard == null && Target == null && Actions.Count == 0;
    }
}
