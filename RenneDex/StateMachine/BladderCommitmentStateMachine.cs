/*
 * Builds a passive state machine that goes from the initial state to a commitment state and then
 * to a done state, remembering whether the commitment state was reached by an initial commitment
 * or by an adjustment. Each transition into the commitment state sets InitialCommitment in its
 * action before the entry action raises OnBladderCommitmentState with that flag. The built machine
 * is stored in SubMachineStates.
 */
namespace RenneDex.StateMachine
{
    using Appccelerate.StateMachine;
    using Appccelerate.StateMachine.AsyncMachine;
    using RenneDex.BranelinShared;
    using RenneDex.Services;
    using System;

    public class BladderCommitmentStateMachine : BaseStateMachine
    {
        public BladderCommitmentStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var definition = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            definition.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            definition.In(NTAStateEnums.State.InitialState)
                .On(BladderCommitmentStateEvent.InitialCommitment)
                    .Goto(BladderCommitmentState.BladderCommitmentState)
                    .Execute(() => { InitialCommitment = true; })
                .On(BladderCommitmentStateEvent.AdjustCommitment)
                    .Goto(BladderCommitmentState.BladderCommitmentState)
                    .Execute(() => { InitialCommitment = false; });

            // Firing InitialCommitment or AdjustCommitment while already here is a
            // self-transition. The state is exited and re-entered, so the entry event fires again
            // with the new flag.
            definition.In(BladderCommitmentState.BladderCommitmentState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnBladderCommitmentState?.Invoke(this, InitialCommitment);
                }))
                .On(NTAStateEnums.StateEvent.InitialState)
                    .Goto(NTAStateEnums.State.InitialState)
                .On(BladderCommitmentStateEvent.InitialCommitment)
                    .Goto(BladderCommitmentState.BladderCommitmentState)
                    .Execute(() => { InitialCommitment = true; })
                .On(BladderCommitmentStateEvent.AdjustCommitment)
                    .Goto(BladderCommitmentState.BladderCommitmentState)
                    .Execute(() => { InitialCommitment = false; })
                .On(NTAStateEnums.StateEvent.NextState)
                    .Goto(BladderCommitmentState.Done);

            // Done handles only the InitialState event; NextState and the commitment events are
            // not defined here.
            definition.In(BladderCommitmentState.Done)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
                {
                    OnDoneState?.Invoke(this, null);
                }))
                .On(NTAStateEnums.StateEvent.InitialState)
                    .Goto(NTAStateEnums.State.InitialState);

            definition.WithInitialState(NTAStateEnums.State.InitialState);
            var machineDefinition = definition.Build();

            // A passive machine processes fired events on the thread that fires them.
            SubMachineStates = machineDefinition.CreatePassiveStateMachine("BladderCommitmentStates");
        }

        public event EventHandler OnInitialState;
        public event AsyncEventHandlerParams OnBladderCommitmentState;
        public event EventHandler OnDoneState;

        /// <summary>
        /// True after an InitialCommitment event and false after an AdjustCommitment event.
        /// </summary>
        public bool InitialCommitment;

        public enum BladderCommitmentState
        {
            BladderCommitmentState,
            Done
        }

        public enum BladderCommitmentStateEvent
        {
            InitialCommitment,
            AdjustCommitment,
        }
    }
}
