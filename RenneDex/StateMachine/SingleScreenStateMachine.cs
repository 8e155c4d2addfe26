/*
 * Builds a passive Appccelerate machine for a single-screen activity and keeps it in
 * SubMachineStates as SingleScreenStates. A normal run is InitialState, SingleScreenState,
 * PostResultsState and Done, each step driven by StateEvent.NextState. SingleScreenStateEvent.Stop
 * diverts to StopState, which can go on to results, to Restart, or to PostResultsAndExitState and
 * then the NextStateMachine state. Entering a state raises its event through
 * xamarin.BeginInvokeOnMainThread.
 */
using System;
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;
using Xamarin.Forms;
using RenneDex.Models.BuiltIn;

namespace RenneDex.StateMachine
{
    public class SingleScreenStateMachine : BaseStateMachine
    {
        public enum SingleScreenState { SingleScreenState, PostResultsState, StopState, PostResultsAndExitState, Done, NextStateMachine, Restart }
        public enum SingleScreenStateEvent { Stop, Done }

        /// <summary>
        /// Sent as the argument of OnSingleScreenState. The value sent is whatever this holds when
        /// that entry callback runs.
        /// </summary>
        public PickerListItem SelectedItem { get; set; }
        public event EventHandler OnInitialState;
        /// <summary>
        /// An EventHandler&lt;object&gt; so that it can carry SelectedItem; all the other events
        /// pass null.
        /// </summary>
        public event EventHandler<object> OnSingleScreenState;
        public event EventHandler OnPostResultsState;
        public event EventHandler OnStopState;
        public event EventHandler OnPostResultsAndExitState;
        /// <summary>
        /// Raised on entry to Done and also from the NextStateMachine state, so handlers see it at
        /// the end of either path.
        /// </summary>
        public event EventHandler OnDoneState;
        public event EventHandler OnRestartState;
        public SingleScreenStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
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
                .On(StateEvent.NextState).Goto(SingleScreenState.SingleScreenState);
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.SingleScreenState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnSingleScreenState?.Invoke(this, SelectedItem);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(SingleScreenStateEvent.Stop).Goto(SingleScreenState.StopState)
                .On(StateEvent.NextState).Goto(SingleScreenState.PostResultsState)
                ;
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.PostResultsState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResultsState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(SingleScreenState.Done);
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.StopState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnStopState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(SingleScreenState.Restart)
                .On(StateEvent.NextState).Goto(SingleScreenState.PostResultsState)
                .On(StateEvent.NextStateMachine).Goto(SingleScreenState.PostResultsAndExitState);
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.PostResultsAndExitState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResultsAndExitState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(SingleScreenState.NextStateMachine);
            // This state defines no transitions, not even InitialState, so the library declines
            // every event fired once it is reached.
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.NextStateMachine)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // OnDoneState is handed to a further BeginInvokeOnMainThread call, and
                        // NextStateMachine() runs right after that hand-off in the same callback.
                        // Whether subscribers see OnDoneState before or after NextStateMachine()
                        // depends on how BeginInvokeOnMainThread schedules work.
                        xamarin.BeginInvokeOnMainThread(() =>
                        {
                            OnDoneState?.Invoke(this, null);
                        });
                        NextStateMachine();
                    });
                });
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);
            // Like Done, Restart leaves only on StateEvent.InitialState.
            passiveStateMachineDefinitionBuilder
                .In(SingleScreenState.Restart)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnRestartState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);


            passiveStateMachineDefinitionBuilder.WithInitialState(State.InitialState);

            StateMachineDefinition<IComparable, IComparable> passiveStateMachineDefinition = passiveStateMachineDefinitionBuilder.Build();

            // The machine is created here but not started.
            SubMachineStates = passiveStateMachineDefinition.CreatePassiveStateMachine("SingleScreenStates");
        }
    }
}
