/*
 * Runs one focus point game round as a passive Appccelerate state machine that raises UI events on
 * the main thread as each state is entered. The built machine is stored in SubMachineStates on the
 * base class. A finished round runs InitialState, StartGame, GameLoop, PostResults on End, then
 * Done on NextState. A stopped round runs from GameLoop to Stop and then to Restart, to
 * PostResults, or through PostResultsAndTerminate to Terminate, where the base NextStateMachine is
 * called. Apart from InitialState itself, every state goes back to InitialState on
 * StateEvent.InitialState.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models.BuiltIn;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class FocusPointStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Combined with State.InitialState in one definition, since states are typed as
        /// IComparable.
        /// </summary>
        public enum FocusPointState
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
        /// Only Stop and End are declared, and only GameLoop reacts to them. Equal-named StateEvent
        /// values do not match because the enum types differ.
        /// </summary>
        public enum FocusPointStateEvent
        {
            Stop,
            End,
        }

        /// <summary>
        /// Passed to OnStartGameState when the main thread runs the StartGame callback. Assign it
        /// before firing NextState from InitialState.
        /// </summary>
        public PickerListItem SelectedItem { get; set; }

        public event EventHandler OnInitialState;
        public event EventHandler<PickerListItem> OnStartGameState;
        public event EventHandler OnGameLoopState;
        public event EventHandler OnPostResults;
        public event EventHandler OnStopState;
        public event EventHandler OnRestartState;
        public event EventHandler OnDoneState;
        public FocusPointStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // Using IComparable for both type arguments allows mixing this file's enums with the
            // shared StateEvent and State enums.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // Sets history type None for InitialState's hierarchy, so entering it never resumes a
            // remembered substate.
            builder.DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => {
                    // The handler is queued on the UI thread and runs after the entry action
                    // returns, with null event args. The machine may have moved on by then.
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnInitialState?.Invoke(this, null);
                });
                })
                .On(StateEvent.NextState).Goto(FocusPointState.StartGame);

            builder.In(FocusPointState.StartGame)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStartGameState?.Invoke(this, SelectedItem);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(FocusPointState.GameLoop);

            // GameLoop leaves only on FocusPointStateEvent Stop or End, or on a reset to
            // InitialState.
            builder.In(FocusPointState.GameLoop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnGameLoopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(FocusPointStateEvent.Stop).Goto(FocusPointState.Stop)
                .On(FocusPointStateEvent.End).Goto(FocusPointState.PostResults);

            builder.In(FocusPointState.PostResults)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(FocusPointState.Done);

            // Uses OnPostResults just as PostResults does. NextState then reaches Terminate rather
            // than Done.
            builder.In(FocusPointState.PostResultsAndTerminate)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnPostResults?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(FocusPointState.Terminate);

            // Example: Stop followed by NextStateMachine gives PostResultsAndTerminate, then
            // NextState gives Terminate. PreviousState instead gives Restart, and NextState gives
            // PostResults.
            builder.In(FocusPointState.Stop)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnStopState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(FocusPointState.Restart)
                .On(StateEvent.NextStateMachine).Goto(FocusPointState.PostResultsAndTerminate)
                .On(StateEvent.NextState).Goto(FocusPointState.PostResults);

            builder.In(FocusPointState.Restart)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnRestartState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            // Done, Restart and Terminate have no exit except StateEvent.InitialState, so another
            // round restarts from InitialState.
            builder.In(FocusPointState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnDoneState?.Invoke(this, null);
                });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            // No subscriber event is raised here. The base NextStateMachine is invoked via the
            // main thread instead.
            builder.In(FocusPointState.Terminate)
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

            // A passive machine handles each fired event on the thread that fires it. The string
            // names this machine.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("FocusPointStates");
        }
    }
}
