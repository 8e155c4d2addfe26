/*
 * Defines a short questionnaire flow as a passive Appccelerate async state machine: InitialState,
 * an intro, the STEADIPlus question state, results, then Done. Each entry queues a matching C#
 * event onto the UI thread, and subscribers advance the flow by firing the shared NTAStateEnums
 * events or the two local ones. It has no child machines, and Done has no NextState transition, so
 * the flow stays there until InitialState is fired.
 */
namespace RenneDex.StateMachine
{
    using System;

    using RenneDex.Services;
    using BranelinShared;

    public class STEADIPlusStateMachine : BaseStateMachine
    {
        // ***** Public Enums **********************************************************************************
        public enum STEADIPlusState
        {
            IntroState,
            STEADIPlus,
            PostResults,
            Done
        }

        /// <summary>
        /// Skip in IntroState jumps straight to PostResults, bypassing the questions. NextQuestion
        /// is a self-transition on STEADIPlus, so the state is exited and re-entered and
        /// OnSTEADIPlus is raised again for each question.
        /// </summary>
        public enum STEADIPlusStateEvent
        {
            Skip,
            NextQuestion
        }

        // ***** Public Events ****************************************************************************************
        public event EventHandler OnInitialState;
        /// <summary>
        /// Every handler gets null args and is queued through BeginInvokeOnMainThread rather than
        /// called inline.
        /// </summary>
        public event EventHandler OnIntroState;
        public event EventHandler OnSTEADIPlus;
        public event EventHandler OnPostResults;
        public event EventHandler OnDoneState;

        // ***** Constructors *****************************************************************************************
        public STEADIPlusStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // IComparable state and event types let NTAStateEnums values mix with this class's
            // enums in one builder.
            Appccelerate.StateMachine.AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable> builder = new();
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                   .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

            /// (InitialState, Event.NextState, IntroState)
            builder.In(NTAStateEnums.State.InitialState)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(STEADIPlusState.IntroState);

            // (IntroState, Event.InitialState, InitialState)
            // (IntroState, Event.Skip, PostResults)
            // (IntroState, Event.NextState, STEADIPlus)
            builder.In(STEADIPlusState.IntroState)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnIntroState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(STEADIPlusStateEvent.Skip)
                   .Goto(STEADIPlusState.PostResults)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(STEADIPlusState.STEADIPlus);

            /// (STEADIPlus, Event.InitialState, InitialState)
            /// (STEADIPlus, Event.PreviousState, IntroState)
            /// (STEADIPlus, Event.NextQuestion, STEADIPlus)
            /// (STEADIPlus, Event.NextState, PostResults)
            builder.In(STEADIPlusState.STEADIPlus)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnSTEADIPlus?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(STEADIPlusState.IntroState)
                   .On(STEADIPlusStateEvent.NextQuestion)
                   .Goto(STEADIPlusState.STEADIPlus)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(STEADIPlusState.PostResults);

            /// (PostResults, Event.InitialState, InitialState)
            /// (PostResults, Event.NextState, Done)
            builder.In(STEADIPlusState.PostResults)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResults?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(STEADIPlusState.Done);

            // (Done, Event.InitialState, InitialState)
            builder.In(STEADIPlusState.Done)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState);

            // After start the machine raises OnInitialState; the first NextState moves it to
            // IntroState.
            builder.WithInitialState(NTAStateEnums.State.InitialState);

            Appccelerate.StateMachine.AsyncMachine.StateMachineDefinition<IComparable, IComparable> states = builder.Build();
            // Kept in the inherited SubMachineStates; as a passive machine it handles each fired
            // event on the calling thread.
            SubMachineStates = states.CreatePassiveStateMachine("STEADIPlusStates");
        }
    }
}
