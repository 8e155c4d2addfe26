/*
 * Builds a passive Appccelerate state machine for a match, stores it in SubMachineStates, and
 * raises one C# event from the main-thread callback on entry to each state. The normal path is
 * InitialState, StartGame, GameLoop, then MatchStateEvent.End to GameEnd, followed by PostResults
 * and Done. From GameLoop or GameEnd, MatchStateEvent.Stop leads to Stop. From Stop, PreviousState
 * goes to Restart and NextState goes to PostResults. NextStateMachine goes to
 * PostResultsAndTerminate and then Terminate, which calls NextStateMachine() instead of raising an
 * event.
 */
using System;
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;
using RenneDex.Models.BuiltIn;

namespace RenneDex.StateMachine
{
    public class MatchStateMachine : BaseStateMachine
    {
        public enum MatchState { StartGame, GameLoop, GameEnd, PostResults, PostResultsAndTerminate, Restart, Stop, Done, Terminate }
        public enum MatchStateEvent { Stop, End }

        /// <summary>
        /// Read when the StartGame entry callback runs, not when the event is fired. A value set
        /// after that callback has run is not sent.
        /// </summary>
        public PickerListItem SelectedItem { get; set; }
        public event EventHandler OnInitialState;
        /// <summary>
        /// Unlike the other events, this is an EventHandler&lt;object&gt; because it carries
        /// SelectedItem as its argument.
        /// </summary>
        public event EventHandler<object> OnStartGameState;
        public event EventHandler OnGameLoopState;
        public event EventHandler OnGameEndState;
        /// <summary>
        /// Raised on entry to both PostResults and PostResultsAndTerminate with the same null
        /// arguments, so a handler cannot tell from the call which path was taken.
        /// </summary>
        public event EventHandler OnPostResults;
        public event EventHandler OnStopState;
        public event EventHandler OnRestartState;
        public event EventHandler OnDoneState;
        public MatchStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            StateMachineDefinitionBuilder<IComparable, IComparable> passiveStateMachineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // With HistoryType.None, a return to InitialState resumes no remembered sub-state.
            passiveStateMachineDefinitionBuilder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);
            passiveStateMachineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState).Goto(MatchState.StartGame);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.StartGame)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnStartGameState?.Invoke(this, SelectedItem);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(MatchState.GameLoop);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.GameLoop)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnGameLoopState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(MatchStateEvent.Stop).Goto(MatchState.Stop)
                .On(MatchStateEvent.End).Goto(MatchState.GameEnd);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.GameEnd)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnGameEndState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(MatchState.PostResults)
                .On(MatchStateEvent.Stop).Goto(MatchState.Stop);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.PostResults)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResults?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(MatchState.Done);
            // Mirrors PostResults, including the event it raises, but NextState goes to Terminate
            // instead of Done.
            passiveStateMachineDefinitionBuilder
                .In(MatchState.PostResultsAndTerminate)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResults?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(MatchState.Terminate);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.Stop)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnStopState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(MatchState.Restart)
                .On(StateEvent.NextStateMachine).Goto(MatchState.PostResultsAndTerminate)
                .On(StateEvent.NextState).Goto(MatchState.PostResults);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.Restart)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnRestartState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);
            passiveStateMachineDefinitionBuilder
                .In(MatchState.Terminate)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // Terminate raises no event of its own. Its entry callback calls the base
                        // NextStateMachine(), and afterwards the state accepts only InitialState.
                        NextStateMachine();
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);


            passiveStateMachineDefinitionBuilder.WithInitialState(State.InitialState);

            StateMachineDefinition<IComparable, IComparable> passiveStateMachineDefinition = passiveStateMachineDefinitionBuilder.Build();

            // Named MatchStates. The machine is created but not started in this constructor.
            SubMachineStates = passiveStateMachineDefinition.CreatePassiveStateMachine("MatchStates");
        }

    }
}
