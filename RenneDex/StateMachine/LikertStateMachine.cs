/*
 * Defines a passive Appccelerate state machine for a Likert flow and stores it in
 * SubMachineStates. Each StateEvent.NextState moves it along InitialState, IntroState, Likert,
 * PostResults and Done. Entering a state raises the matching C# event through
 * xamarin.BeginInvokeOnMainThread. From every state except InitialState, StateEvent.InitialState
 * leads back to the start.
 */
using System;
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;
using RenneDex.Models;

namespace RenneDex.StateMachine
{
    public class LikertStateMachine : BaseStateMachine
    {
        /// <summary>
        /// These values share IComparable keys with the shared State and StateEvent enums, so both
        /// enum types can be used in one definition.
        /// </summary>
        public enum LikertState { IntroState, Likert, PostResults, Done };
        public enum LikertStateEvent { Skip, NextQuestion }

        /// <summary>
        /// Each event is raised once per entry into its state and always carries null EventArgs.
        /// </summary>
        public event EventHandler OnInitialState;
        public event EventHandler OnIntroState;
        public event EventHandler OnLikert;
        public event EventHandler OnPostResults;
        public event EventHandler OnDoneState;
        public LikertStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            StateMachineDefinitionBuilder<IComparable, IComparable> passiveStateMachineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // With HistoryType.None, a return to InitialState resumes no remembered sub-state.
            passiveStateMachineDefinitionBuilder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);
            passiveStateMachineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // The event is raised from the callback given to BeginInvokeOnMainThread, not
                    // inside the entry action itself, so subscribers run wherever that call
                    // schedules them.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState).Goto(LikertState.IntroState);
            passiveStateMachineDefinitionBuilder
                .In(LikertState.IntroState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnIntroState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(LikertStateEvent.Skip).Goto(LikertState.PostResults)
                .On(StateEvent.NextState).Goto(LikertState.Likert);
            passiveStateMachineDefinitionBuilder
                .In(LikertState.Likert)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnLikert?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(LikertState.IntroState)
                .On(LikertStateEvent.NextQuestion).Goto(LikertState.Likert)
                .On(StateEvent.NextState).Goto(LikertState.PostResults);
            passiveStateMachineDefinitionBuilder
                .In(LikertState.PostResults)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPostResults?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(LikertState.Done);
            passiveStateMachineDefinitionBuilder
                .In(LikertState.Done)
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

            // The machine is named LikertStates. It handles no events until it is started, and
            // this constructor does not start it.
            SubMachineStates = passiveStateMachineDefinition.CreatePassiveStateMachine("LikertStates");
        }
    }
}
