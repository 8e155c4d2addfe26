/*
 * Runs one dots game round as a passive Appccelerate state machine whose transitions fire UI
 * events on the main thread. The built machine is stored in the base class's SubMachineStates.
 * Starting from InitialState, NextState enters StartGame and then GameLoop. From GameLoop, End
 * leads to PostResults and Stop leads to the Stop state. From Stop, PreviousState goes to Restart,
 * NextState to PostResults, and NextStateMachine to PostResultsAndTerminate, whose NextState
 * enters Terminate and calls the base NextStateMachine. StateEvent.InitialState resets any state
 * except InitialState.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class DotsStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Sits beside State.InitialState in one IComparable-typed definition.
        /// </summary>
        public enum DotsState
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
        /// Only Stop and End drive transitions, and only from GameLoop. A StateEvent with a similar
        /// name does not match them.
        /// </summary>
        public enum DotsStateEvent
        {
            Correct,
            Incorrect,
            Stop,
            End,
        }

        /// <summary>
        /// StartGame's posted callback reads this value when it runs, so assign it before firing
        /// NextState from InitialState.
        /// </summary>
        public PickerListItem SelectedItem { get; set; }

        public event EventHandler OnInitialState;
        public event EventHandler<PickerListItem> OnStartGameState;
        public event EventHandler OnGameLoopState;
        public event EventHandler OnPostResults;
        public event EventHandler OnStopState;
        public event EventHandler OnRestartState;
        public event EventHandler OnDoneState;
        public DotsStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // IComparable type arguments let enum values of different types act as states and
            // events together.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // No history is kept for InitialState's hierarchy, so no previous substate is restored
            // on re-entry.
            builder.DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => {
                    // Posting to the main thread keeps handlers off the firing thread. They run
                    // later, after this entry action returns, with null event args.
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnInitialState?.Invoke(this, null);
                });
                })
                .On(StateEvent.NextState).Goto(DotsState.StartGame);

            builder.In(DotsState.StartGame)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStartGameState?.Invoke(this, SelectedItem);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DotsState.GameLoop);

            // Leaving GameLoop needs a DotsStateEvent; StateEvent.InitialState is the only shared
            // event accepted here.
            builder.In(DotsState.GameLoop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnGameLoopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(DotsStateEvent.Stop).Goto(DotsState.Stop)
                .On(DotsStateEvent.End).Goto(DotsState.PostResults);

            builder.In(DotsState.PostResults)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DotsState.Done);

            // Shows results through OnPostResults like PostResults, but its NextState goes to
            // Terminate instead of Done.
            builder.In(DotsState.PostResultsAndTerminate)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(DotsState.Terminate);

            // Stop offers three exits besides a reset: PreviousState gives Restart, NextState
            // gives PostResults, and NextStateMachine gives PostResultsAndTerminate.
            builder.In(DotsState.Stop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(DotsState.Restart)
                .On(StateEvent.NextStateMachine).Goto(DotsState.PostResultsAndTerminate)
                .On(StateEvent.NextState).Goto(DotsState.PostResults);

            // Restart ends the round's flow; only StateEvent.InitialState leads anywhere from
            // here.
            builder.In(DotsState.Restart)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnRestartState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.In(DotsState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnDoneState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            // Fires no subscriber event. NextStateMachine runs on the main thread once this state
            // is entered.
            builder.In(DotsState.Terminate)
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

            // Passive, so each fired event is processed on the caller's thread. The name is a
            // label for this machine.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("DotsStates");
        }
    }
}
