/*
 * Drives the main menu and its settings screens as a passive state machine over IComparable enum
 * states, stored in the base class's SubMachineStates. Every entry action hands its work to the
 * device's BeginInvokeOnMainThread before any subscriber runs. The menu and settings states first
 * await their own view event and then raise the shared OnMainMenuState, so one handler can follow
 * every menu view once that view's own handler has finished. Language and AccountDelete return to
 * MainMenuState on NextState, while WhatsNew starts a child WhatsNewStateMachine on entry and
 * stops it on exit. InitialState resets the machine from any state, and it is also the only way
 * out of Done.
 */
using System;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.StateMachine.MainMenuStateMachine;

namespace RenneDex.StateMachine
{
    public class MainMenuStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Resolved once in the constructor through AutoFacResolver and then reused, so every visit
        /// to WhatsNew starts and stops this same instance.
        /// </summary>
        private readonly WhatsNewStateMachine _whatsNewStateMachine;

        public MainMenuStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            _whatsNewStateMachine = AutoFacResolver.Resolve<WhatsNewStateMachine>();

            StateMachineDefinitionBuilder<IComparable, IComparable> builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // Initial Handler
            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(() => {OnInitialState?.Invoke(this, null);}); })
                .On(MainMenuStateEvent.LaunchpadSettings).Goto(MainMenuState.LaunchpadSettings)
                .On(MainMenuStateEvent.BalanceTrainingSettings).Goto(MainMenuState.BalanceTrainingSettings)
                .On(MainMenuStateEvent.BladderProgramSettings).Goto(MainMenuState.BladderProgramSettings)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.MainMenuState);

            // Because the view event is awaited with ConfigureAwait(true), OnMainMenuState is
            // raised back on the captured context, and only after that task completes. With
            // several subscribers, a delegate's return value, and therefore the awaited task, is
            // the one returned by the last subscriber. Re-entering this state from Language,
            // AccountDelete or WhatsNew raises both events again.
            builder.In(MainMenuState.MainMenuState)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(async () =>  {if (OnMainMenuViewState != null)await OnMainMenuViewState.Invoke(this, null).ConfigureAwait(true); OnMainMenuState?.Invoke(this, null); });})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(MainMenuStateEvent.WhatsNew).Goto(MainMenuState.WhatsNew)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.Done);

            // LaunchpadSettings is the only settings state that can reach Language, AccountDelete
            // and WhatsNew, and it follows the same order as MainMenuState: first its view event,
            // then OnMainMenuState.
            builder.In(MainMenuState.LaunchpadSettings)
              .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(async () => {if (OnLaunchpadSettingsViewState != null)await OnLaunchpadSettingsViewState.Invoke(this, null).ConfigureAwait(true); OnMainMenuState?.Invoke(this, null); });})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(MainMenuStateEvent.Language).Goto(MainMenuState.Language)
                .On(MainMenuStateEvent.AccountDelete).Goto(MainMenuState.AccountDelete)
                .On(MainMenuStateEvent.WhatsNew).Goto(MainMenuState.WhatsNew)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.Done);

            builder.In(MainMenuState.BalanceTrainingSettings)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(async () => { if (OnBalanceTrainingSettingsViewState != null)await OnBalanceTrainingSettingsViewState.Invoke(this, null).ConfigureAwait(true); OnMainMenuState?.Invoke(this, null); });})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.Done);

            // Same order as the other settings states: the view handler's task completes before
            // OnMainMenuState is raised.
            builder.In(MainMenuState.BladderProgramSettings)
               .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(async () => { if (OnBladderProgramSettingsViewState != null)await OnBladderProgramSettingsViewState?.Invoke(this, null); OnMainMenuState?.Invoke(this, null); });})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.Done);

            builder.In(MainMenuState.Language)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(() => {OnLanguageState?.Invoke(this, null);});})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.MainMenuState);

            builder.In(MainMenuState.AccountDelete)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(() =>{OnAccountDelete?.Invoke(this, null);});})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.MainMenuState);

            // SubMachine is assigned and started inside the dispatched callback, while the exit
            // action calls StopMachine directly on whatever SubMachine holds at that moment.
            // PreviousState and NextState both lead back to MainMenuState, whose entry raises the
            // menu events again.
            builder.In(MainMenuState.WhatsNew)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(() => {SubMachine = _whatsNewStateMachine;SubMachine.StartMachine(null, null);});})
                .ExecuteOnExit(()=> {SubMachine.StopMachine();})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState).Goto(MainMenuState.MainMenuState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(MainMenuState.MainMenuState);

            builder.In(MainMenuState.Done)
                .ExecuteOnEntry(() => {xamarin.BeginInvokeOnMainThread(() =>{OnDoneState?.Invoke(this, null);});})
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            SubMachineStates = definition.CreatePassiveStateMachine("MainMenuStates");
        }

        public event EventHandler OnInitialState;
        /// <summary>
        /// Each of these is awaited by the entry action of its matching state before
        /// OnMainMenuState is raised, and each is invoked with a null argument.
        /// </summary>
        public event AsyncEventHandler OnMainMenuViewState, OnLaunchpadSettingsViewState, OnBalanceTrainingSettingsViewState, OnBladderProgramSettingsViewState;
        public event EventHandler OnMainMenuState;
        public event AsyncEventHandler OnLanguageState;
        public event AsyncEventHandler OnAccountDelete;
        public event EventHandler OnDoneState;

        public enum MainMenuState
        {
            MainMenuState,
            LaunchpadSettings,
            BalanceTrainingSettings,
            BladderProgramSettings,
            /// <summary>
            /// Progress and Settings have no transitions defined, so this machine never enters
            /// them.
            /// </summary>
            Progress,
            Settings,
            Language,
            WhatsNew,
            AccountDelete,
            Done
        };

        public enum MainMenuStateEvent
        {
            Language,
            WhatsNew,
            LaunchpadSettings,
            AccountDelete,
            BalanceTrainingSettings,
            BladderProgramSettings
        }
    }
}
