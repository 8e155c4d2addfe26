/*
 * Defines the top-level passive state machine for the bladder flow. InitialState works as a hub:
 * each BladderStateEvents value except BladderCommitment jumps straight to its matching state.
 * Most states post a matching C# event to the main thread when entered, and InitialState or
 * PreviousState return to the hub. Assessments move on to HomeEducation, while check-ins and
 * HomeEducation move on to Done, which calls NextStateMachine. The BladderCommitment state can
 * only be reached from HomeEducation. It runs a BladderCommitmentStateMachine while active. For
 * example, firing InitialAssessment, then NextState twice, passes through InitialAssessment and
 * HomeEducation and ends in Done.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;

namespace RenneDex.StateMachine.Bladder
{
    public class BladderStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Done is the only state whose entry calls NextStateMachine rather than raising a UI
        /// event.
        /// </summary>
        public enum BladderState
        {
            InitialAssessment,
            ChallengeCheckIn,
            CommitmentCheckIn,
            FollowupAssessment,
            HomeEducation,
            BladderCommitment,
            CompletedCoursesState,
            Done
        }

        /// <summary>
        /// BladderCommitment only has a transition from HomeEducation. Firing it from InitialState
        /// matches nothing defined here.
        /// </summary>
        public enum BladderStateEvents
        {
            InitialAssessment,
            ChallengeCheckIn,
            CommitmentCheckIn,
            FollowupAssessment,
            HomeEducation,
            BladderCommitment,
            CompletedCourses
        }

        /// <summary>
        /// These handlers are invoked on the main thread through the injected device, never inside
        /// the transition itself.
        /// </summary>
        public event EventHandler OnInitialState;
        public event EventHandler OnInitialAssessment;
        public event EventHandler OnChallengeCheckIn;
        public event EventHandler OnCommitmentCheckIn;
        public event EventHandler OnFollowupAssessment;
        public event EventHandler OnHomeEducation;
        public event EventHandler OnCompletedCoursesState;

        public BladderStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // IComparable keys let the shared State and StateEvent enums sit next to BladderState
            // and BladderStateEvents in the same definition.
            var machineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // Declares InitialState as a superstate with no history, so re-entering it starts
            // fresh.
            machineDefinitionBuilder
                .DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            machineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // Every return to InitialState posts OnInitialState again, so subscribers see
                    // each reset, not just the first start.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(BladderStateEvents.InitialAssessment)
                    .Goto(BladderState.InitialAssessment)
                .On(BladderStateEvents.ChallengeCheckIn)
                    .Goto(BladderState.ChallengeCheckIn)
                .On(BladderStateEvents.CommitmentCheckIn)
                    .Goto(BladderState.CommitmentCheckIn)
                .On(BladderStateEvents.FollowupAssessment)
                    .Goto(BladderState.FollowupAssessment)
                .On(BladderStateEvents.HomeEducation)
                    .Goto(BladderState.HomeEducation)
                .On(BladderStateEvents.CompletedCourses)
                    .Goto(BladderState.CompletedCoursesState);

            //Initial assessment state
            machineDefinitionBuilder
                .In(BladderState.InitialAssessment)
                .ExecuteOnEntry(() =>
                {
                    // The handler is posted rather than called, so it runs after the machine has
                    // finished entering the state.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialAssessment?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(BladderState.HomeEducation);

            //Challenge Checkin state
            machineDefinitionBuilder
                .In(BladderState.ChallengeCheckIn)
                .ExecuteOnEntry(() =>
                {
                    // Challenge and commitment check-ins skip HomeEducation: NextState goes
                    // straight to Done.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnChallengeCheckIn?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(BladderState.Done);

            //CommitmentCheck in state
            machineDefinitionBuilder
                .In(BladderState.CommitmentCheckIn)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCommitmentCheckIn?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(BladderState.Done);

            //BladderCommitment
            machineDefinitionBuilder
                .In(BladderState.BladderCommitment)
                .ExecuteOnEntry(() =>
                {
                    // Each entry resolves a new BladderCommitmentStateMachine and starts it with
                    // AdjustCommitment. The exit action stops that instance, so the entry action
                    // has to run before any exit.
                    SubMachine = AutoFacResolver.Resolve<BladderCommitmentStateMachine>();
                    SubMachine.StartMachine(BladderCommitmentStateMachine.BladderCommitmentStateEvent.AdjustCommitment, null);
                })
                .ExecuteOnExit(() =>
                {
                    SubMachine.StopMachine();
                })
                .On(StateEvent.PreviousState)
                    .Goto(State.InitialState)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            //Followup state
            machineDefinitionBuilder
                .In(BladderState.FollowupAssessment)
                .ExecuteOnEntry(() =>
                {
                    // The follow-up assessment leads to HomeEducation on NextState, just as the
                    // initial assessment does.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnFollowupAssessment?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(BladderState.HomeEducation);

            //Home Education
            machineDefinitionBuilder
                .In(BladderState.HomeEducation)
                .ExecuteOnEntry(() =>
                {
                    // This is the only state from which BladderCommitment can be entered. Firing
                    // HomeEducation while already here is a self-transition, so the entry action
                    // runs again and OnHomeEducation is raised once more.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnHomeEducation?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(BladderStateEvents.BladderCommitment)
                    .Goto(BladderState.BladderCommitment)
                .On(StateEvent.NextState)
                    .Goto(BladderState.Done)
                .On(BladderStateEvents.HomeEducation)
                    .Goto(BladderState.HomeEducation)
                .On(BladderStateEvents.CompletedCourses)
                    .Goto(BladderState.CompletedCoursesState);

            machineDefinitionBuilder
                .In(BladderState.CompletedCoursesState)
                .ExecuteOnEntry(() =>
                {
                    // This state has no NextState transition. Both ways out return to
                    // InitialState.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCompletedCoursesState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                    .Goto(State.InitialState);

            machineDefinitionBuilder
                .In(BladderState.Done)
                .ExecuteOnEntry(() =>
                {
                    // NextStateMachine runs synchronously inside the entry action. InitialState is
                    // the only event defined for leaving Done.
                    NextStateMachine();
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            // The machine starts in InitialState, so its first entry raises OnInitialState.
            machineDefinitionBuilder.WithInitialState(State.InitialState);
            var bladderStateMachine = machineDefinitionBuilder.Build();
            SubMachineStates = bladderStateMachine.CreatePassiveStateMachine("BladderStates");
        }
    }

}
