/*
 * Runs a custom survey as an Appccelerate passive state machine that goes from InitialState to an
 * intro, the survey, a results step and Done. Each state queues one C# event through
 * xamarin.BeginInvokeOnMainThread on entry. No data passes between states. Skip from the intro
 * bypasses the survey, NextQuestion loops within it, and the InitialState event returns any state
 * to the start.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using StateEnums = RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;


namespace RenneDex.StateMachine
{
    public class CustomSurveyStateMachine : BaseStateMachine
    {
        /// <summary>
        /// InitialState and the NextState, PreviousState and InitialState events come from the
        /// shared NTAStateEnums, which is why the builder is typed on IComparable.
        /// </summary>
        public enum CustomSurveyState
        {
            IntroState,
            Survey,
            PostResults,
            Done
        }

        public enum CustomSurveyStateEvent
        {
            Skip,
            NextQuestion
        }

        public CustomSurveyStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var definitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            #region "InitialState"

            definitionBuilder
               .DefineHierarchyOn(StateEnums.State.InitialState)
               .WithHistoryType(HistoryType.None);

            // Entry only raises OnInitialState, because this machine keeps no value that needs
            // resetting.
            definitionBuilder
                   .In(StateEnums.State.InitialState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnInitialState?.Invoke(this, null); }); })
                   .On(StateEnums.StateEvent.NextState)
                        .Goto(CustomSurveyState.IntroState)
                   ;
            #endregion

            #region "IntroState"

            definitionBuilder
                   .In(CustomSurveyState.IntroState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnIntroState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(CustomSurveyStateEvent.Skip)
                            .Goto(CustomSurveyState.PostResults)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CustomSurveyState.Survey);

            definitionBuilder
                .In(CustomSurveyState.Survey)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnSurveyState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                       .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CustomSurveyState.IntroState)
                       .On(CustomSurveyStateEvent.NextQuestion)
                            .Goto(CustomSurveyState.Survey)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CustomSurveyState.PostResults);

            // There is no PreviousState here, so once results are reached the survey reopens only
            // by going back through InitialState.
            definitionBuilder
                .In(CustomSurveyState.PostResults)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnPostResultsState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CustomSurveyState.Done);

            // Terminal state: only the InitialState event leaves it.
            definitionBuilder
                .In(CustomSurveyState.Done)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnDoneState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                ;
            #endregion "IntroState"            

            definitionBuilder
                .WithInitialState(StateEnums.State.InitialState);

            StateMachineDefinition<IComparable, IComparable> definition = definitionBuilder.Build();

            // The machine is stored in SubMachineStates under the name CustomSurveyStates and runs
            // its entry actions only once it has been started.
            SubMachineStates = definition.CreatePassiveStateMachine("CustomSurveyStates");
        }

        /// <summary>
        /// These events are queued through BeginInvokeOnMainThread rather than raised during the
        /// transition itself.
        /// </summary>
        public event EventHandler OnInitialState;

        public event EventHandler OnIntroState;

        public event EventHandler OnSurveyState;

        public event EventHandler OnPostResultsState;

        public event EventHandler OnDoneState;
    }
}
