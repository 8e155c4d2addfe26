// Stand-in for Appccelerate.StateMachine (not served here): the steps of the definition chain.
// After In: entry actions (in the order written), exit actions, then the events. After On: Goto
// (a move, to the same state too), Execute (actions of the move; alone, the state is kept), If and
// Otherwise (guarded moves, tried in the order written; Otherwise when no If holds).
// An action given a type parameter receives the argument fired with the event (none: default).
using System;
using System.Threading.Tasks;
using Appccelerate.StateMachine.AsyncMachine.States;

namespace Appccelerate.StateMachine.AsyncSyntax
{
    public interface IEntryActionSyntax<TState, TEvent> : IExitActionSyntax<TState, TEvent>
    {
        IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Action action);

        IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Func<Task> action);

        IEntryActionSyntax<TState, TEvent> ExecuteOnEntry<T>(Action<T> action);

        IExitActionSyntax<TState, TEvent> ExecuteOnExit(Action action);
    }

    public interface IExitActionSyntax<TState, TEvent>
    {
        IEventSyntax<TState, TEvent> On(TEvent eventId);
    }

    public interface IEventSyntax<TState, TEvent> : IExitActionSyntax<TState, TEvent>
    {
        IEventSyntax<TState, TEvent> Goto(TState target);

        IEventSyntax<TState, TEvent> Execute(Action action);

        IEventSyntax<TState, TEvent> Execute<T>(Action<T> action);

        IGuardSyntax<TState, TEvent> If(Func<bool> guard);

        IGuardSyntax<TState, TEvent> Otherwise();
    }

    public interface IGuardSyntax<TState, TEvent>
    {
        IEventSyntax<TState, TEvent> Goto(TState target);
    }

    public interface IHierarchySyntax
    {
        void WithHistoryType(HistoryType historyType);
    }

    internal class StateSyntax<TState, TEvent> : IEntryActionSyntax<TState, TEvent>, IEventSyntax<TState, TEvent>, IGuardSyntax<TState, TEvent>
    {
        private readonly StateDefinition<TState, TEvent> state;
        private readonly Func<TState, StateDefinition<TState, TEvent>> getState;
        private TEvent eventId;
        private TransitionDefinition<TState, TEvent> transition;

        public StateSyntax(StateDefinition<TState, TEvent> state, Func<TState, StateDefinition<TState, TEvent>> getState)
        {
            this.state = state;
            this.getState = getState;
        }

        public IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Action action) => ExecuteOnEntry(() => Run(action));

        public IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Func<Task> action)
        {
            state.EntryActions.Add(_ => action());
            return this;
        }

        public IEntryActionSyntax<TState, TEvent> ExecuteOnEntry<T>(Action<T> action)
        {
            state.EntryActions.Add(argument => Run(() => action(Argument<T>(argument))));
            return this;
        }

        public IExitActionSyntax<TState, TEvent> ExecuteOnExit(Action action)
        {
            state.ExitActions.Add(_ => Run(action));
            return this;
        }

        public IEventSyntax<TState, TEvent> On(TEvent eventId)
        {
            this.eventId = eventId;
            transition = state.AddTransition(eventId);
            return this;
        }

        public IEventSyntax<TState, TEvent> Goto(TState target)
        {
            transition.Target = getState(target);
            return this;
        }

        public IEventSyntax<TState, TEvent> Execute(Action action)
        {
            transition.Actions.Add(_ => Run(action));
            return this;
        }

        public IEventSyntax<TState, TEvent> Execute<T>(Action<T> action)
        {
            transition.Actions.Add(argument => Run(() => action(Argument<T>(argument))));
            return this;
        }

        public IGuardSyntax<TState, TEvent> If(Func<bool> guard)
        {
            if (!transition.IsEmpty)
            {
                transition = state.AddTransition(eventId);
            }
            transition.Guard = guard;
            return this;
        }

        public IGuardSyntax<TState, TEvent> Otherwise()
        {
            transition = state.AddTransition(eventId);
            return this;
        }

        private static Task Run(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        private static T Argument<T>(object argument)
        {
            if (argument is T value)
            {
                return value;
            }
            if (argument == null)
            {
                return default;
            }
            throw new ArgumentException($"The action expects an argument of type {typeof(T)}, the event carried a {argument.GetType()}.");
        }
    }
}
