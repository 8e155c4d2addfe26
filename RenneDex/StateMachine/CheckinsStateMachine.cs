/*
 * Runs the check-in flow as an Appccelerate passive state machine that raises one C# event on
 * entry to each state. A run starts at InitialState and goes through the check-ins screen, an
 * optional date-of-birth step, preview, hint, countdown and exercise, then result entry, saving,
 * progress and Done. Skip, Unable and the exercise's plain NextState jump straight to
 * SaveResultsState. DOBState, EnterResultsState and ProgressState hand control to child machines
 * through the shared SubMachine property. The only value carried between states is the int
 * check-in result.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using StateEnums = RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;

namespace RenneDex.StateMachine
{
    public class CheckinsStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Child machines are resolved once in the constructor and reused on every visit to their
        /// parent state. Each is started on entry and stopped on leaving, and none is rebuilt here.
        /// </summary>
        private readonly DOBStateMachine dobStateMachine;
        private readonly SitToStandStateMachine enterResultsStateMachine;
        private readonly ProgressStateMachine progressStateMachine;
        /// <summary>
        /// Reset to 0 on every entry into InitialState, and overwritten only by the int argument of
        /// SitToStandNext in EnterResultsState. For example, SitToStandNext with 12, then
        /// PreviousState and NextState from SaveResultsState, still reports 12; reaching
        /// SaveResultsState by Skip straight after a reset reports 0.
        /// </summary>
        private int checkinResults;

        /// <summary>
        /// InitialState and the NextState, PreviousState and InitialState events come from the
        /// shared NTAStateEnums, so the builder is typed on IComparable to accept both enum kinds.
        /// </summary>
        public enum CheckinsState
        {
            CheckinsState,
            DOBState,
            PreviewState,
            HintState,
            UnableAreYouSureState,
            GetReadyCountdownState,
            ExerciseState,
            EnterResultsState,
            SaveResultsState,
            ProgressState,
            Done
        }

        /// <summary>
        /// Each event has a transition only in the states that list it. DOB and Skip work in
        /// CheckinsState, Done in CheckinsState and DOBState, Unable in HintState and
        /// UnableAreYouSureState, SitToStandUnable in HintState, and SitToStandNext in
        /// ExerciseState and EnterResultsState.
        /// </summary>
        public enum CheckinsStateEvent
        {
            DOB,
            Done,
            Unable,
            Skip,
            SitToStandUnable,
            SitToStandNext
        }

        /// <summary>
        /// Builds the whole transition table before returning. A passive machine runs no entry
        /// action until it is started, so nothing here executes during construction.
        /// </summary>
        public CheckinsStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            dobStateMachine = AutoFacResolver.Resolve<DOBStateMachine>();
            enterResultsStateMachine = AutoFacResolver.Resolve<SitToStandStateMachine>();
            progressStateMachine = AutoFacResolver.Resolve<ProgressStateMachine>();

            var definitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            #region "InitialState"

            definitionBuilder
               .DefineHierarchyOn(StateEnums.State.InitialState)
               .WithHistoryType(HistoryType.None);

            definitionBuilder
                   .In(StateEnums.State.InitialState)
                   .ExecuteOnEntry(() => { checkinResults = 0; xamarin.BeginInvokeOnMainThread(() => { OnInitialState?.Invoke(this, null); }); })
                   .On(StateEnums.StateEvent.NextState)
                        .Goto(CheckinsState.CheckinsState)
                   ;
            #endregion

            #region "CheckinsState"

            // Hub state: DOB detours through the date-of-birth child, Skip saves at once with the
            // current result, NextState starts the preview and Done ends the run.
            definitionBuilder
                   .In(CheckinsState.CheckinsState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnCheckinsState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(CheckinsStateEvent.DOB)
                            .Goto(CheckinsState.DOBState)
                       .On(CheckinsStateEvent.Skip)
                            .Goto(CheckinsState.SaveResultsState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.PreviewState)
                       .On(CheckinsStateEvent.Done)
                            .Goto(CheckinsState.Done);

            definitionBuilder
                .In(CheckinsState.DOBState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() =>
                                        {
                                            OnDOBState?.Invoke(this, null);
                                            dobStateMachine.CalledFromCheckin = true;
                                            SubMachine = dobStateMachine;
                                            SubMachine.StartMachine(null, null);
                                        }); })
                   .ExecuteOnExit(() => { SubMachine.StopMachine(); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.PreviewState)
                       .On(CheckinsStateEvent.Done)
                            .Goto(CheckinsState.Done);

            definitionBuilder
                .In(CheckinsState.PreviewState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnPreviewState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                       .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.CheckinsState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.HintState);

            // A participant who cannot do the exercise has two ways out: Unable saves at once, and
            // SitToStandUnable first asks for confirmation.
            definitionBuilder
                .In(CheckinsState.HintState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnHintState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.PreviewState)
                       .On(CheckinsStateEvent.Unable)
                            .Goto(CheckinsState.SaveResultsState)
                       .On(CheckinsStateEvent.SitToStandUnable)
                            .Goto(CheckinsState.UnableAreYouSureState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.GetReadyCountdownState);

            // Confirming with Unable saves. NextState goes on to the countdown rather than back to
            // the hint.
            definitionBuilder
                .In(CheckinsState.UnableAreYouSureState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnUnableAreYouSureState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.HintState)
                       .On(CheckinsStateEvent.Unable)
                            .Goto(CheckinsState.SaveResultsState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.GetReadyCountdownState);

            definitionBuilder
                .In(CheckinsState.GetReadyCountdownState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnGetReadyCountdownState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                       .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.HintState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.ExerciseState);

            // SitToStandNext leads to result entry. Plain NextState skips it and saves whatever
            // checkinResults already holds.
            definitionBuilder
                .In(CheckinsState.ExerciseState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnExerciseState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.GetReadyCountdownState)
                       .On(CheckinsStateEvent.SitToStandNext)
                            .Goto(CheckinsState.EnterResultsState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.SaveResultsState);

            // This entry action runs synchronously rather than through BeginInvokeOnMainThread, so
            // OnEnterResultsState handlers run before the child starts. There is no exit action:
            // each outgoing transition stops SubMachine itself, so any transition added here needs
            // the same StopMachine call.
            definitionBuilder
                .In(CheckinsState.EnterResultsState)
                   .ExecuteOnEntry(() =>
                   {
                       OnEnterResultsState?.Invoke(this, null);
                       SubMachine = enterResultsStateMachine;
                       SubMachine.StartMachine(null, null);
                   })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState).Execute(() => { SubMachine.StopMachine(); })
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.ExerciseState).Execute(() => { SubMachine.StopMachine(); })
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.SaveResultsState).Execute(() => { SubMachine.StopMachine(); })
                       .On(CheckinsStateEvent.SitToStandNext)
                            .Goto(CheckinsState.SaveResultsState)
                            .Execute<int>((results) => {checkinResults = results; SubMachine.StopMachine(); });

            definitionBuilder
                .In(CheckinsState.SaveResultsState)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnSaveResultsState?.Invoke(this, checkinResults); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.EnterResultsState)
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.ProgressState);

            // Uses the same synchronous start and per-transition stop as EnterResultsState.
            // PreviousState skips back past SaveResultsState to EnterResultsState, which starts
            // that child again.
            definitionBuilder
                .In(CheckinsState.ProgressState)
                   .ExecuteOnEntry(() => {
                       OnProgressState?.Invoke(this, null);
                       SubMachine = progressStateMachine;
                       SubMachine.StartMachine(null, null);
                   })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState).Execute(() => { SubMachine.StopMachine(); })
                       .On(StateEnums.StateEvent.PreviousState)
                            .Goto(CheckinsState.EnterResultsState).Execute(() => { SubMachine.StopMachine(); })
                       .On(StateEnums.StateEvent.NextState)
                            .Goto(CheckinsState.Done).Execute(() => { SubMachine.StopMachine(); });

            // Terminal state: only InitialState leaves it, which also clears checkinResults for
            // the next run.
            definitionBuilder
                .In(CheckinsState.Done)
                   .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnDoneState?.Invoke(this, null); }); })
                       .On(StateEnums.StateEvent.InitialState)
                            .Goto(StateEnums.State.InitialState)
                ;
            #endregion "CheckinsState"            

            definitionBuilder
                .WithInitialState(StateEnums.State.InitialState);

            StateMachineDefinition<IComparable, IComparable> definition = definitionBuilder.Build();

            // The machine is stored in SubMachineStates under the name CheckinsStates and acts
            // only once it is started and fed events.
            SubMachineStates = definition.CreatePassiveStateMachine("CheckinsStates");

        }

        /// <summary>
        /// Most of these events are queued through BeginInvokeOnMainThread. OnEnterResultsState and
        /// OnProgressState are raised directly during the transition.
        /// </summary>
        public event EventHandler OnInitialState;

        public event EventHandler OnCheckinsState;

        public event EventHandler OnDOBState;

        public event EventHandler OnPreviewState;

        public event EventHandler OnHintState;

        public event EventHandler OnUnableAreYouSureState;

        public event EventHandler OnGetReadyCountdownState;

        public event EventHandler OnExerciseState;

        public event EventHandler OnEnterResultsState;

        /// <summary>
        /// Its argument is checkinResults: 0 unless SitToStandNext supplied a value since the last
        /// InitialState.
        /// </summary>
        public event EventHandler<int> OnSaveResultsState;

        public event EventHandler OnProgressState;

        public event EventHandler OnDoneState;
    }
}
