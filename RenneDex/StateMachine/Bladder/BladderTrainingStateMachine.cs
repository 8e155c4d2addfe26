/*
 * Builds a passive state machine for a bladder-training flow, where entering each screen state
 * raises a matching event on the main thread for UI listeners. From the shared initial state,
 * NextState enters the director, which branches to the pelvic training primer, practice feedback
 * or training complete paths. The primer path returns to the director once the exercise is
 * complete, while the feedback path ends in a commitment state that hands control to a child
 * machine. Every state accepts the InitialState event to reset the flow.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
namespace RenneDex.StateMachine.Bladder
{
    public class BladderTrainingStateMachine : BaseStateMachine
    {
        /// <summary>
        /// BladderCommitmentState raises no event of its own, and DirectorState is reached both at
        /// the start and after each completed exercise.
        /// </summary>
        public enum BladderTrainingState
        {
            DirectorState,
            PelvicTrainingPrimerState,
            PelvicTrainingState,
            PracticeFeedbackState,
            GotItFeedbackState,
            BladderCommitmentState,
            ExerciseCompleteState,
            TrainingCompleteState,
            Done
        }
        public enum BladderTrainingStateEvent
        {
            Director,
            PelvicTrainingPrimer,
            PelvicTraining,
            PracticeFeedback,
            GotItFeedback,
            BladderCommitment,
            TrainingComplete,
            Done
        }

        public event EventHandler OnDirectorState;
        public event EventHandler OnPelvicTrainingPrimerState;
        public event EventHandler OnPelvicTrainingState;
        public event EventHandler OnPracticeFeedbackState;
        public event EventHandler OnGotItFeedbackState;
        public event EventHandler OnExerciseCompleteState;
        public event EventHandler OnTrainingCompleteState;
        public event EventHandler OnDoneState;

        public BladderTrainingStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // The keys are IComparable so that this class's enums and the shared NTAStateEnums
            // values can be mixed in one machine.
            var stateDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // Declares a hierarchy on InitialState with no history type, so returning there
            // restores no earlier state.
            stateDefinition.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            // The flow leaves InitialState only when NextState is fired.
            stateDefinition.In(State.InitialState).On(StateEvent.NextState).Goto(BladderTrainingState.DirectorState);

            stateDefinition.In(BladderTrainingState.DirectorState).ExecuteOnEntry(() =>
            {
                // Handlers are posted to the main thread so UI subscribers can touch views
                // whatever thread fires the event. Every screen state below follows the same
                // pattern.
                xamarin.BeginInvokeOnMainThread(() => OnDirectorState?.Invoke(this, null));
            })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(BladderTrainingStateEvent.PelvicTrainingPrimer).Goto(BladderTrainingState.PelvicTrainingPrimerState)
                .On(BladderTrainingStateEvent.PracticeFeedback).Goto(BladderTrainingState.PracticeFeedbackState)
                .On(BladderTrainingStateEvent.TrainingComplete).Goto(BladderTrainingState.TrainingCompleteState);

            stateDefinition.In(BladderTrainingState.PelvicTrainingPrimerState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnPelvicTrainingPrimerState?.Invoke(this, null));
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.PelvicTrainingState);

            stateDefinition.In(BladderTrainingState.PelvicTrainingState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnPelvicTrainingState?.Invoke(this, null));
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.ExerciseCompleteState);

            // NextState loops back to the director, so the primer path can be repeated before
            // another branch is chosen.
            stateDefinition.In(BladderTrainingState.ExerciseCompleteState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnExerciseCompleteState?.Invoke(this, null));
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.DirectorState);

            // NextState leads from practice feedback to got-it feedback and then to the commitment
            // state.
            stateDefinition.In(BladderTrainingState.PracticeFeedbackState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnPracticeFeedbackState?.Invoke(this, null));
                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.GotItFeedbackState);

            stateDefinition.In(BladderTrainingState.GotItFeedbackState)
                					.ExecuteOnEntry(() =>
                                	{
                                    	xamarin.BeginInvokeOnMainThread(() => OnGotItFeedbackState?.Invoke(this, null));
                                	})
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.BladderCommitmentState);

            // Unlike the other states, entry resolves a child machine into SubMachine and starts
            // it with InitialCommitment. Exit stops it, so leaving by any event, including a
            // reset, shuts the child down.
            stateDefinition
                							.In(BladderTrainingState.BladderCommitmentState)
                							.ExecuteOnEntry(() =>
                                			{    
                                    			SubMachine = AutoFacResolver.Resolve<BladderCommitmentStateMachine>();
                                    			SubMachine.StartMachine(BladderCommitmentStateMachine.BladderCommitmentStateEvent.InitialCommitment, null);
                                			})
                							.ExecuteOnExit(() =>
                                			{
                                    			SubMachine.StopMachine();
                                			})
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(BladderTrainingState.GotItFeedbackState)
                .On(StateEvent.NextState).Goto(BladderTrainingState.Done);


            // Reached directly from the director, this state ends the flow on NextState.
            stateDefinition.In(BladderTrainingState.TrainingCompleteState)
                				.ExecuteOnEntry(() =>
                                {
                                    xamarin.BeginInvokeOnMainThread(() => OnTrainingCompleteState?.Invoke(this, null));
                                })
                .On(StateEvent.InitialState).Goto(State.InitialState)
            	.On(StateEvent.NextState).Goto(BladderTrainingState.Done);

            // Done is terminal except for the InitialState reset.
            stateDefinition.In(BladderTrainingState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null));
                })
                .On(StateEvent.InitialState).Goto(State.InitialState);

            stateDefinition.WithInitialState(State.InitialState);

            var machineDefinition = stateDefinition.Build();
            // A passive machine runs transitions on the thread that fires the events. It is stored
            // in the inherited SubMachineStates.
            SubMachineStates = machineDefinition.CreatePassiveStateMachine(nameof(BladderTrainingStateMachine));
        }
    }
}
