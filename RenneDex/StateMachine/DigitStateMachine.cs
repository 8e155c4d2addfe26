/*
 * Runs one digit game round as a passive Appccelerate state machine. The caller fires events, and
 * each state's entry action posts a notification to the UI main thread. The built machine is
 * stored in the base class's SubMachineStates. A normal round goes InitialState, StartGame,
 * GameLoop, then PostResults on End, and Done on the next NextState. Firing Stop during GameLoop
 * parks the machine in Stop, from which the caller chooses Restart (PreviousState), plain results
 * (NextState) or results followed by Terminate (NextStateMachine), which calls the base
 * NextStateMachine.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class DigitStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Game-specific states. They are mixed with State.InitialState from the shared enums in
        /// one definition, because the builder types states as IComparable.
        /// </summary>
        public enum DigitState
        {
            StartGame,
            GameLoop,
            PostResults,
            PostResultsAndTerminate,
            Restart,
            Stop,
            Done,
            Terminate
        }

        /// <summary>
        /// Events that leave GameLoop. A boxed DigitStateEvent.Stop never equals a StateEvent
        /// value, so callers must fire this enum's Stop or End to leave GameLoop.
        /// </summary>
        public enum DigitStateEvent
        {
            Correct,
            Incorrect,
            Stop,
            End,
        }

        /// <summary>
        /// Read inside the StartGame callback when the main thread runs it, not when the transition
        /// fires. Set it before firing NextState from InitialState so OnStartGameState receives the
        /// intended item.
        /// </summary>
        public PickerListItem SelectedItem { get; set; }

        public event EventHandler OnInitialState;
        public event EventHandler<PickerListItem> OnStartGameState;
        public event EventHandler OnGameLoopState;
        public event EventHandler OnPostResults;
        public event EventHandler OnStopState;
        public event EventHandler OnRestartState;
        public event EventHandler OnDoneState;
        public DigitStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // States and events are both IComparable, so values from several enum types can share
            // one definition.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // History type None on InitialState's hierarchy means entering it restores no earlier
            // substate.
            builder.DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => {
                    // BeginInvokeOnMainThread queues the handler and returns. Subscribers
                    // therefore run on the UI thread after the entry action ends, possibly after
                    // further transitions. Every handler gets null event args.
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnInitialState?.Invoke(this, null);
                });
                })
                .On(StateEvent.NextState).Goto(DigitState.StartGame);

            builder.In(DigitState.StartGame)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStartGameState?.Invoke(this, SelectedItem);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DigitState.GameLoop);

            builder.In(DigitState.GameLoop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnGameLoopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(DigitStateEvent.Stop).Goto(DigitState.Stop)
                .On(DigitStateEvent.End).Goto(DigitState.PostResults);

            builder.In(DigitState.PostResults)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DigitState.Done);

            // Raises the same OnPostResults as PostResults. Only the NextState target differs:
            // Terminate here, Done there.
            builder.In(DigitState.PostResultsAndTerminate)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DigitState.Terminate);

            // Example path: GameLoop, Stop event, Stop, NextStateMachine, PostResultsAndTerminate,
            // NextState, Terminate. Firing NextState here instead leads to PostResults and then
            // Done.
            builder.In(DigitState.Stop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(DigitState.Restart)
                .On(StateEvent.NextStateMachine).Goto(DigitState.PostResultsAndTerminate)
                .On(StateEvent.NextState).Goto(DigitState.PostResults);

            // Restart, Done and Terminate accept only StateEvent.InitialState, so a new round must
            // pass through InitialState and NextState again.
            builder.In(DigitState.Restart)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnRestartState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.In(DigitState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnDoneState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            // Raises no subscriber event of its own. It hands off to the base NextStateMachine on
            // the main thread.
            builder.In(DigitState.Terminate)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        NextStateMachine();
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            var stateMachineDefinition = builder.Build();

            // A passive machine runs the transitions for fired events on the thread that fires
            // them. The string only names this machine.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("DigitStates");
        }
    }
}
