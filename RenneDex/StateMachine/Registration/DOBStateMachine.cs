/*
 * Runs a name, date of birth, confirmation and done sequence of screens from a shared initial
 * state. Each state's entry action raises its own event on the UI main thread so pages can react,
 * and pages move the flow by firing NextState, PreviousState, InitialState or ConfirmInfoRejected.
 * Every state apart from the initial one can jump straight back to it.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.StateMachine.Registration;
using RenneDex.BranelinShared;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine.Registration
{
    public class DOBStateMachine : BaseStateMachine
    {
        public event EventHandler<bool> OnInitialState;
        public event EventHandler OnNameState;
        public event EventHandler OnDOBState;
        public event EventHandler OnConfirmState;
        public event EventHandler OnDoneState;
        /// <summary>
        /// Read when the queued OnInitialState handler runs, not at state entry, and passed as that
        /// event's bool argument.
        /// </summary>
        public bool CalledFromCheckin { get; set; }

        public enum DOBState
        {
            NameState,
            DOBState,
            ConfirmState,
            Done
        }

        /// <summary>
        /// Lets the confirm screen send the user back to re-enter the name without stepping back
        /// through the date of birth state.
        /// </summary>
        public enum DOBStateEvent
        {
            ConfirmInfoRejected
        }

        public DOBStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // Typing states and events as IComparable lets this graph mix DOBState, DOBStateEvent
            // and the shared NTAStateEnums values.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // BeginInvokeOnMainThread queues the handler, so subscribers that touch the UI
                    // run on the main thread after the entry action returns.
                    xamarin.BeginInvokeOnMainThread(() => this.OnInitialState?.Invoke(this, CalledFromCheckin));
                })
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(DOBState.NameState);

            // Get the name

            builder.In(DOBState.NameState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnNameState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(DOBState.DOBState);


            builder.In(DOBState.DOBState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnDOBState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState)
                .Goto(DOBState.NameState)
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(DOBState.ConfirmState);

            // From confirmation, PreviousState goes back one step to DOBState, while
            // ConfirmInfoRejected restarts at NameState, so a rejection shows the name page and
            // then the date page again.
            builder.In(DOBState.ConfirmState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnConfirmState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState)
                .Goto(DOBState.DOBState)
                .On(DOBStateEvent.ConfirmInfoRejected)
                .Goto(DOBState.NameState)
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(DOBState.Done);

            // Done only accepts a reset to InitialState; NextState fired here has no transition.
            builder.In(DOBState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnDoneState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            // The passive machine built from the definition is stored in the inherited
            // SubMachineStates property.
            SubMachineStates = definition.CreatePassiveStateMachine("DOBStates");
        }
    }
}
