/*
 * Defines a passive Appccelerate state machine for feedback after training. NextState moves from
 * the initial state to Physical, then to ThanksForFeedback, then to Done, and SkipFeedback jumps
 * from Physical straight to Done. Each state raises its matching event on the main thread when
 * entered, and entering Done also calls NextStateMachine to pass control on. InitialState resets
 * the machine from any later state.
 */
using System;

using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;

using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine.SessionFeedback
{
  public class TrainingFeedbackStateMachine : BaseStateMachine
  {
    public enum TrainingFeedbackState
    {
      Physical,
      ThanksForFeedback,
      Done
    }

    public enum TrainingFeedbackStateEvent
    {
      SkipFeedback,
    }

    public event EventHandler OnInitialState;
    public event EventHandler OnPhysicalState;
    public event EventHandler OnThanksForFeedbackState;
    public event EventHandler OnDoneState;

    public TrainingFeedbackStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
    {
      StateMachineDefinitionBuilder<IComparable, IComparable> smDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

      // Define a hierarchy with InitialState.
      smDefinition.DefineHierarchyOn(State.InitialState)
        .WithHistoryType(HistoryType.None);

      smDefinition
        .In(State.InitialState)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
        .On(StateEvent.NextState).Goto(TrainingFeedbackState.Physical);

      smDefinition
        .In(TrainingFeedbackState.Physical)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPhysicalState?.Invoke(this, null)))
        .On(StateEvent.InitialState).Goto(State.InitialState)
        .On(StateEvent.NextState).Goto(TrainingFeedbackState.ThanksForFeedback)
        .On(TrainingFeedbackStateEvent.SkipFeedback).Goto(TrainingFeedbackState.Done);

      smDefinition
        .In(TrainingFeedbackState.ThanksForFeedback)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnThanksForFeedbackState?.Invoke(this, null)))
        .On(StateEvent.InitialState).Goto(State.InitialState)
        .On(StateEvent.NextState).Goto(TrainingFeedbackState.Done);

      smDefinition
        .In(TrainingFeedbackState.Done)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
          .ExecuteOnEntry(NextStateMachine)
        .On(StateEvent.InitialState).Goto(State.InitialState);

      smDefinition.WithInitialState(State.InitialState);

      StateMachineDefinition<IComparable, IComparable> smDef = smDefinition.Build();

      SubMachineStates = smDef.CreatePassiveStateMachine("TrainingFeedbackStates");
    }

  }
}
