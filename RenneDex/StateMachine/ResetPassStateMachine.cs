/*
 * Defines a small passive state machine for the password-reset step, which LoginStateMachine
 * starts on entering its ResetPassword state and stops when it leaves. The path is fixed:
 * NextState moves InitialState to ResetPassState and then to Done, and InitialState sends either
 * later state back to the start. Entering the initial and done states raises an event on the main
 * thread, so listeners can update the screen.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Services;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class ResetPassStateMachine : BaseStateMachine
    {
        public enum ResetPassState
        {
            ResetPassState,
            Done
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnDoneState;

        public ResetPassStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var stateMachineDefBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            stateMachineDefBuilder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                                  .WithHistoryType(HistoryType.None);
            
            stateMachineDefBuilder.In(NTAStateEnums.State.InitialState)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnInitialState?.Invoke(this, null);
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(ResetPassState.ResetPassState);

            // This state has no entry action and raises no event, so listeners only hear about it
            // through the initial and done events around it.
            stateMachineDefBuilder.In(ResetPassState.ResetPassState)
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(ResetPassState.Done);

            // Done's only way out is InitialState, so a second NextState here leaves the machine
            // where it is.
            stateMachineDefBuilder.In(ResetPassState.Done)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnDoneState?.Invoke(this, null);
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            stateMachineDefBuilder.WithInitialState(NTAStateEnums.State.InitialState);
            var stateMachineDefinition = stateMachineDefBuilder.Build();
            
            // The built machine goes in SubMachineStates under the name ResetPassStates.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("ResetPassStates");
        }
    }
}
