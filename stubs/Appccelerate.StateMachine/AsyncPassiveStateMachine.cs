// Stand-in for Appccelerate.StateMachine (not served here): the passive asynchronous state machine
// that runs every screen flow of the app, with only the members the app calls.
// A passive machine has no thread of its own: Fire runs the move on the caller's task. Events wait
// in a queue while the machine is stopped or busy with a move (an event fired from inside an action
// runs once that move is done), and run one at a time, in the order fired.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Appccelerate.StateMachine.AsyncMachine.Events;
using Appccelerate.StateMachine.AsyncMachine.States;

namespace Appccelerate.StateMachine
{
    /// <summary>History kept by a super-state for its sub-states; the app uses None only.</summary>
    public enum HistoryType
    {
        None
    }

    public interface IAsyncStateMachine<TState, TEvent>
    {
        event EventHandler<TransitionExceptionEventArgs<TState, TEvent>> TransitionExceptionThrown;

        bool IsRunning { get; }

        Task Fire(TEvent eventId);

        Task Fire(TEvent eventId, object eventArgument);

        Task Start();

        Task Stop();
    }

    public class AsyncPassiveStateMachine<TState, TEvent> : IAsyncStateMachine<TState, TEvent>
    {
        private readonly object gate = new object();
        private readonly Queue<(TEvent EventId, object Argument)> events = new Queue<(TEvent, object)>();
        private readonly string name;
        private readonly StateDefinition<TState, TEvent> initialState;
        private StateDefinition<TState, TEvent> currentState;
        private bool isRunning;
        private bool isExecuting;

        internal AsyncPassiveStateMachine(string name, StateDefinition<TState, TEvent> initialState)
        {
            this.name = name;
            this.initialState = initialState;
        }

        /// <summary>Raised when an action or guard throws; without a handler the exception leaves Fire or Start.</summary>
        public event EventHandler<TransitionExceptionEventArgs<TState, TEvent>> TransitionExceptionThrown;

        public bool IsRunning
        {
            get { lock (gate) return isRunning; }
        }

        public Task Fire(TEvent eventId) => Fire(eventId, null);

        public Task Fire(TEvent eventId, object eventArgument)
        {
            lock (gate)
            {
                events.Enqueue((eventId, eventArgument));
            }
            return Execute();
        }

        /// <summary>The first start enters the initial state; every start then runs the waiting events.</summary>
        public Task Start()
        {
            lock (gate)
            {
                if (isRunning)
                {
                    return Task.CompletedTask;
                }
                isRunning = true;
            }
            return Execute();
        }

        /// <summary>Later events wait until the next Start; a move already under way completes.</summary>
        public Task Stop()
        {
            lock (gate)
            {
                isRunning = false;
            }
            return Task.CompletedTask;
        }

        public override string ToString() => name;

        private async Task Execute()
        {
            lock (gate)
            {
                if (!isRunning || isExecuting)
                {
                    return;
                }
                isExecuting = true;
            }
            try
            {
                if (currentState == null)
                {
                    currentState = initialState;
                    await Guarded(initialState.Id, default, null, () => RunActions(initialState.EntryActions, null));
                }
                while (TryTakeNext(out var next))
                {
                    await Guarded(currentState.Id, next.EventId, next.Argument, () => Move(next.EventId, next.Argument));
                }
            }
            catch
            {
                lock (gate)
                {
                    isExecuting = false;
                }
                throw;
            }
        }

        // Takes the next event, or ends the run in the same step, so an event queued meanwhile is never left behind.
        private bool TryTakeNext(out (TEvent EventId, object Argument) next)
        {
            lock (gate)
            {
                if (isRunning && events.Count > 0)
                {
                    next = events.Dequeue();
                    return true;
                }
                isExecuting = false;
                next = default;
                return false;
            }
        }

        // An event the current state doesn't declare, or whose guards all fail, changes nothing.
        // A move without a target runs its actions only; a move with one (itself included) leaves
        // the state, runs the move's actions, then enters the target.
        private async Task Move(TEvent eventId, object argument)
        {
            var transition = currentState.FindTransition(eventId);
            if (transition == null)
            {
                return;
            }
            if (transition.Target == null)
            {
                await RunActions(transition.Actions, argument);
                return;
            }
            await RunActions(currentState.ExitActions, argument);
            await RunActions(transition.Actions, argument);
            currentState = transition.Target;
            await RunActions(currentState.EntryActions, argument);
        }

        private static async Task RunActions(IEnumerable<Func<object, Task>> actions, object argument)
        {
            foreach (var action in actions)
            {
                await action(argument);
            }
        }

        private async Task Guarded(TState stateId, TEvent eventId, object argument, Func<Task> work)
        {
            try
            {
                await work();
            }
            catch (Exception)
            {
                var handler = TransitionExceptionThrown;
                if (handler == null)
                {
                    throw;
                }
                handler(this, new TransitionExceptionEventArgs<TState, TEvent>(stateId, eventId, argument));
            }
        }
    }
}
