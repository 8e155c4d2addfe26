/*
 * Drives the onboarding flow that introduces training. A passive Appccelerate machine steps
 * through the intro, exercise selected, brain game selected, preview, instructions and training
 * states, then Done, and PreviousState steps back a screen. The preview, instructions and training
 * states take the Exercise passed as the event argument and hand it to their events. Entering
 * TrainingState replaces the user's exercise list with that single exercise and starts a
 * CategoryStateMachine sub-machine, which the exit action stops. CurrentState mirrors the active
 * screen for callers.
 */
using System;

using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;

using RenneDex.Models.BranelinAPI;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.DataAccess.Models;

namespace RenneDex.StateMachine.Training.Onboarding
{
  public class TrainingIntroStateMachine : BaseStateMachine
  {
    public enum TrainingIntroState
    {
      TrainingIntroState,
      ExerciseSelectedState,
      BrainGameSelectedState,
      ExercisePreviewState,
      InstructionsState,
      TrainingState,
      Done
    }

    /// <summary>
    /// For most states this is set inside the main-thread callback, so it can briefly lag the
    /// machine; InstructionsState and TrainingState set it directly during entry.
    /// </summary>
    public TrainingIntroState CurrentState { get; private set; }

    public event System.EventHandler OnInitialState;
    public event System.EventHandler OnTrainingIntroState;
    public event System.EventHandler OnExerciseSelectedState;
    public event System.EventHandler OnBrainGameSelectedState;
    public event System.EventHandler<Exercise> OnExercisePreviewState;
    public event System.EventHandler<Exercise> OnInstructionsState;
    public event System.EventHandler<Exercise> OnTrainingState;
    public event System.EventHandler OnDoneState;

    public TrainingIntroStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
    {
      StateMachineDefinitionBuilder<IComparable, IComparable> smDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

      // Define a hierarchy with InitialState.
      smDefinition.DefineHierarchyOn(State.InitialState)
        .WithHistoryType(HistoryType.None);

      smDefinition
        .In(State.InitialState)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
        .On(StateEvent.NextState).Goto(TrainingIntroState.TrainingIntroState);

      smDefinition
        .In(TrainingIntroState.TrainingIntroState)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
          {
            CurrentState = TrainingIntroState.TrainingIntroState;
            OnTrainingIntroState?.Invoke(this, null);
          }))
        .On(StateEvent.PreviousState).Goto(State.InitialState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.ExerciseSelectedState);

      smDefinition
        .In(TrainingIntroState.ExerciseSelectedState)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
          {
            CurrentState = TrainingIntroState.ExerciseSelectedState;
            OnExerciseSelectedState?.Invoke(this, null);
          }))
        .On(StateEvent.PreviousState).Goto(TrainingIntroState.TrainingIntroState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.BrainGameSelectedState);

      smDefinition
        .In(TrainingIntroState.BrainGameSelectedState)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
          {
            CurrentState = TrainingIntroState.BrainGameSelectedState;
            OnBrainGameSelectedState?.Invoke(this, null);
          }))
        .On(StateEvent.PreviousState).Goto(TrainingIntroState.ExerciseSelectedState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.ExercisePreviewState);

      smDefinition
        .In(TrainingIntroState.ExercisePreviewState)
          .ExecuteOnEntry<Exercise>(exercise => xamarin.BeginInvokeOnMainThread(() =>
          {
            CurrentState = TrainingIntroState.ExercisePreviewState;
            OnExercisePreviewState?.Invoke(this, exercise);
          }))
        .On(StateEvent.PreviousState).Goto(TrainingIntroState.ExerciseSelectedState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.InstructionsState);

      smDefinition
        .In(TrainingIntroState.InstructionsState)
          .ExecuteOnEntry<Exercise>(exercise =>
          {
            CurrentState = TrainingIntroState.InstructionsState;
            xamarin.BeginInvokeOnMainThread(() => OnInstructionsState?.Invoke(this, exercise));
          })
        .On(StateEvent.PreviousState).Goto(TrainingIntroState.ExercisePreviewState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.TrainingState);

      smDefinition
        .In(TrainingIntroState.TrainingState)
          .ExecuteOnEntry<Exercise>(exercise =>
          {
            CurrentState = TrainingIntroState.TrainingState;
            // Replaces the exercise list on the shared Me, which must be non-null here; every
            // later reader of DataService's exercises, CurrentExercise included, sees only this
            // exercise.
            DataService.Me.RtTrainingLevel.Exercises.Clear();
            DataService.Me.RtTrainingLevel.Exercises.Add(exercise);
            // Unlike the other states, this event fires on the machine's own thread, not through
            // BeginInvokeOnMainThread.
            OnTrainingState?.Invoke(this, exercise);
            // A new sub-machine is resolved on each entry, and the exit action stops it, so
            // leaving by any of the three events ends the category flow.
            SubMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            SubMachine.StartMachine();
          })
          .ExecuteOnExit(()=> SubMachine.StopMachine())
        .On(StateEvent.InitialState).Goto(State.InitialState)
        .On(StateEvent.PreviousState).Goto(TrainingIntroState.TrainingIntroState)
        .On(StateEvent.NextState).Goto(TrainingIntroState.Done);

      smDefinition
        .In(TrainingIntroState.Done)
          .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() =>
          {
            CurrentState = TrainingIntroState.Done;
            OnDoneState?.Invoke(this, null);
          }))
          .ExecuteOnEntry(()=>NextStateMachine())
        .On(StateEvent.InitialState).Goto(State.InitialState);

      smDefinition.WithInitialState(State.InitialState);

      StateMachineDefinition<IComparable, IComparable> smDef = smDefinition.Build();

      SubMachineStates = smDef.CreatePassiveStateMachine("TrainingIntroStates");
    }
  }
}
