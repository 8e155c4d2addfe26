/*
 * Builds a passive state machine in which Blurbs acts as a hub. NextState from InitialState enters
 * Blurbs. From Blurbs, the Settings, Progress, WhatsNew and URL events each open the matching
 * state, while NextState finishes in Done. Each state other than InitialState returns to
 * InitialState only on the InitialState event, so once the machine leaves Blurbs it must be reset
 * before another branch can be chosen. Entry actions raise their events through
 * xamarin.BeginInvokeOnMainThread: three forward an IAsyncStateMachine value to subscribers and
 * the URL action forwards a URLDataForWebView.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.AsyncSyntax;
using RenneDex.Services;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class LoginBlurbStateMachine : BaseStateMachine
    {
        public enum BlurbState
        {
            Blurbs, Settings, Progress, WhatsNew, URL, Done
        }

        public enum BlurbStateEvent
        {
            Settings, Progress, WhatsNew, URL
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnBlurbState;
        /// <summary>
        /// Settings, Progress and WhatsNew raise these three events, each carrying the
        /// IAsyncStateMachine value its state's entry action receives.
        /// </summary>
        public event EventHandler<IAsyncStateMachine<IComparable, IComparable>> OnSettingsState;
        public event EventHandler<IAsyncStateMachine<IComparable, IComparable>> OnProgressState;
        public event EventHandler<IAsyncStateMachine<IComparable, IComparable>> OnWhatsNewState;
        /// <summary>
        /// Carries the URLDataForWebView value received on entering the URL state.
        /// </summary>
        public event EventHandler<URLDataForWebView> OnURLState;
        public event EventHandler OnDoneState;

        public LoginBlurbStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // Handlers get this as sender and null arguments, and nothing happens if no
                    // one subscribed.
                    xamarin.BeginInvokeOnMainThread(() => { OnInitialState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(BlurbState.Blurbs)
                ;

            // Blurbs is the only state with several exits. NextState here goes to Done, whereas
            // the same event fired from InitialState entered Blurbs.
            builder.In(BlurbState.Blurbs)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnBlurbState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(BlurbStateEvent.Settings).Goto(BlurbState.Settings)
                .On(BlurbStateEvent.Progress).Goto(BlurbState.Progress)
                .On(BlurbStateEvent.WhatsNew).Goto(BlurbState.WhatsNew)
                .On(BlurbStateEvent.URL).Goto(BlurbState.URL)
                .On(NTAStateEnums.StateEvent.NextState).Goto(BlurbState.Done)
                ;

            // The generic entry action passes the IAsyncStateMachine value it receives on to
            // subscribers unchanged as the event argument.
            builder.In(BlurbState.Settings)
                .ExecuteOnEntry<IAsyncStateMachine<IComparable, IComparable>>(subMachineStates =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnSettingsState?.Invoke(this, subMachineStates); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.In(BlurbState.Progress)
                .ExecuteOnEntry<IAsyncStateMachine<IComparable, IComparable>>(subMachineStates =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnProgressState?.Invoke(this, subMachineStates); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.In(BlurbState.WhatsNew)
                .ExecuteOnEntry<IAsyncStateMachine<IComparable, IComparable>>(subMachineStates =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnWhatsNewState?.Invoke(this, subMachineStates); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            // Unlike the other branches, URL receives and forwards a URLDataForWebView instead of
            // a machine.
            builder.In(BlurbState.URL)
                .ExecuteOnEntry<URLDataForWebView>(data =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnURLState?.Invoke(this, data); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            // Done, like each branch state, can only go back to InitialState.
            builder.In(BlurbState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnDoneState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            StateMachineDefinition<IComparable, IComparable> asyncStateMachineDefinition = builder.Build();
            // The passive machine is named "BlurbStates" and stored in the inherited
            // SubMachineStates property.
            SubMachineStates = asyncStateMachineDefinition.CreatePassiveStateMachine("BlurbStates");
        }
    }
}
