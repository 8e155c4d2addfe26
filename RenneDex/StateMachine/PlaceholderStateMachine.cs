/*
 * Builds a four-state passive Appccelerate machine and stores it in SubMachineStates under the
 * name StroopStates. Each StateEvent.NextState moves one step along InitialState, StroopState,
 * PostResults and Done. Entering a state raises its event through xamarin.BeginInvokeOnMainThread
 * with null arguments. Every state after the first returns to InitialState on
 * StateEvent.InitialState, and there are no skips or backward steps.
 */
using System;
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;

namespace RenneDex.StateMachine
{
    public class PlaceholderStateMachine : BaseStateMachine
    {
        /// <summary>
        /// The enum and its first member share one name, so the state is written
        /// StroopState.StroopState.
        /// </summary>
        public enum StroopState { StroopState, PostResults, Done };

        public event EventHandler OnInitialState;
        public event EventHandler OnStroopState;
        public event EventHandler OnPostResultsState;
        public event EventHandler OnDoneState;

        public PlaceholderStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            StateMachineDefinitionBuilder<IComparable, IComparable> passiveStateMachineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // With HistoryType.None, a return to InitialState resumes no remembered sub-state.
            passiveStateMachineDefinitionBuilder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);
            passiveStateMachineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // Handlers run from the BeginInvokeOnMainThread callback, not inside the entry
                    // action itself.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState).Goto(StroopState.StroopState);
            passiveStateMachineDefinitionBuilder
                .In(StroopState.StroopState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnStroopState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(StroopState.PostResults);
            passiveStateMachineDefinitionBuilder
                .In(StroopState.PostResults)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResultsState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(StroopState.Done);
            // Done's only exit is InitialState, so NextState is declined there. A full run from
            // InitialState takes exactly three NextState events.
            passiveStateMachineDefinitionBuilder
                .In(StroopState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);


            passiveStateMachineDefinitionBuilder.WithInitialState(State.InitialState);

            StateMachineDefinition<IComparable, IComparable> passiveStateMachineDefinition = passiveStateMachineDefinitionBuilder.Build();

            // The machine is created here but not started.
            SubMachineStates = passiveStateMachineDefinition.CreatePassiveStateMachine("StroopStates");
        }
    }
}
