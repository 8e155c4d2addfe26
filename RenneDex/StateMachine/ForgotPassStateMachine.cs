/*
 * Builds a passive state machine whose states do no work of their own and only raise UI events.
 * From InitialState, NextState enters ForgotPassState. From there, SuccessfulLogin leads to
 * SuccessfulLoginState and then, on a further NextState, to Done. A NextState fired from
 * ForgotPassState leads to RequestPassState instead. Each state other than InitialState returns to
 * InitialState on the InitialState event.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.AsyncSyntax;
using RenneDex.Services;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class ForgotPassStateMachine : BaseStateMachine
    {
        public enum ForgotPassState
        {
            ForgotPassState,
            SuccessfulLoginState,
            RequestPassState,
            Done
        }

        public enum ForgotPassStateEvent
        {
            SuccessfulLogin
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnForgotPassState;
        public event EventHandler OnSuccessfulLogin;
        public event EventHandler OnRequestPassState;
        public event EventHandler OnDoneState;

        public ForgotPassStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // States and events are typed as IComparable so the shared NTAStateEnums values and
            // this class's own enums can sit in one definition.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // HistoryType.None means a return to InitialState does not resume any remembered
            // substate.
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // The ?. makes this a no-op when nobody has subscribed, and handlers get this
                    // as sender with null arguments.
                    xamarin.BeginInvokeOnMainThread(() => { OnInitialState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(ForgotPassState.ForgotPassState)
                ;

            // NextState leads to a different place depending on the state: it enters
            // ForgotPassState from InitialState and RequestPassState from here, so two NextState
            // fires from the start reach RequestPassState.
            builder.In(ForgotPassState.ForgotPassState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnForgotPassState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(ForgotPassStateEvent.SuccessfulLogin).Goto(ForgotPassState.SuccessfulLoginState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(ForgotPassState.RequestPassState)
                ;

            builder.In(ForgotPassState.SuccessfulLoginState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnSuccessfulLogin?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(ForgotPassState.Done)
                ;

            // The only way out is the InitialState event, so this state stays put until a reset.
            builder.In(ForgotPassState.RequestPassState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnRequestPassState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.In(ForgotPassState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => { OnDoneState?.Invoke(this, null); });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                ;

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            StateMachineDefinition<IComparable, IComparable> asyncStateMachineDefinition = builder.Build();
            // A passive machine runs each fired event on the thread that fires it, and the result
            // is kept in the inherited SubMachineStates property.
            SubMachineStates = asyncStateMachineDefinition.CreatePassiveStateMachine("ForgotPassStateMachine");
        }
    }
}
