/*
 * Defines the passive state machine behind the bladder home screen. Events go from InitialState
 * through a HomeScreenState hub to one of several screens, and every screen but Done leads back to
 * InitialState. Most state entries post a C# event to the main thread through the injected device,
 * so page code can react to them. The commitment state instead runs a separate
 * BladderCommitmentStateMachine for as long as it is active. The built machine is stored in
 * SubMachineStates.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.DataAccess.Enums;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using Xamarin.Forms;

namespace RenneDex.StateMachine.Bladder
{
    public class BladderHomeScreenStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Done has no outgoing transitions here. Entering it only calls NextStateMachine.
        /// </summary>
        public enum HomeScreenState
        {
            CheckCommitmentStatus,
            HomeScreenState,
            HowItWorks,
            BladderCommitmentState,
            ResourceState,
            Done
        }

        /// <summary>
        /// These events are only handled while the machine is in HomeScreenState. Firing them from
        /// any other state matches no transition defined here.
        /// </summary>
        public enum HomeScreenStateEvent
        {
            HowItWorks,
            BladderCommitment,
            CheckCommitment,
            ViewResource
        }

        /// <summary>
        /// Set this before firing CheckCommitment. The value is read when the posted handler runs
        /// on the main thread, not when the state is entered.
        /// </summary>
        public CommitmentStatus CommitmentStatus { get; set; }

        public event EventHandler OnInitialState;
        public event EventHandler OnHowItWorksState;
        public event EventHandler<TypedEventArgs<CommitmentStatus>> OnCheckCommitmentStatusState;
        public event EventHandler<TypedEventArgs<BladderResourceKind>> OnViewResourceState;

        public BladderHomeScreenStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // The state and event types are IComparable, so the shared State and StateEvent enums
            // can be mixed with this class's own enums in one definition.
            var machineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // Makes InitialState a superstate with no history, so entering it never restores an
            // earlier substate.
            machineDefinitionBuilder
                .DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            machineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // The handler is queued to the main thread, so subscribers run after the entry
                    // action has returned rather than inside the transition.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState)
                    .Goto(HomeScreenState.HomeScreenState);

            // This hub has no entry action, so nothing is raised while the machine waits here.
            // NextState leaves for Done, and the other events each open one screen.
            machineDefinitionBuilder
                .In(HomeScreenState.HomeScreenState)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(HomeScreenStateEvent.HowItWorks)
                    .Goto(HomeScreenState.HowItWorks)
                .On(HomeScreenStateEvent.BladderCommitment)
                    .Goto(HomeScreenState.BladderCommitmentState)
                .On(HomeScreenStateEvent.CheckCommitment)
                    .Goto(HomeScreenState.CheckCommitmentStatus)
                .On(HomeScreenStateEvent.ViewResource)
                    .Goto(HomeScreenState.ResourceState)
                .On(StateEvent.NextState)
                    .Goto(HomeScreenState.Done);

            // Back and reset both go to InitialState rather than the hub. OnInitialState fires
            // again, and another NextState is needed to reach HomeScreenState.
            machineDefinitionBuilder
                .In(HomeScreenState.CheckCommitmentStatus)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCheckCommitmentStatusState?.Invoke(this, new TypedEventArgs<CommitmentStatus>(CommitmentStatus));
                    });
                })
                .On(StateEvent.PreviousState)
                    .Goto(State.InitialState)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            machineDefinitionBuilder
                .In(HomeScreenState.HowItWorks)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnHowItWorksState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.PreviousState)
                    .Goto(State.InitialState)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            // The generic entry action receives the argument fired with the event that entered
            // this state. For example, firing ViewResource with some BladderResourceKind passes
            // that value on to OnViewResourceState.
            machineDefinitionBuilder
                .In(HomeScreenState.ResourceState)
                .ExecuteOnEntry<BladderResourceKind>((bladderResourceKind) =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnViewResourceState?.Invoke(this, new TypedEventArgs<BladderResourceKind>(bladderResourceKind));
                    });
                })
                .On(StateEvent.PreviousState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(State.InitialState)
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            // A new BladderCommitmentStateMachine is resolved and started on each entry, beginning
            // with AdjustCommitment. The exit action stops whichever instance the latest entry
            // stored in SubMachine.
            machineDefinitionBuilder
                .In(HomeScreenState.BladderCommitmentState)
                .ExecuteOnEntry(() =>
                {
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

            machineDefinitionBuilder
                .In(HomeScreenState.Done)
                .ExecuteOnEntry(() =>
                {
                    NextStateMachine();
                });

            // The machine starts in InitialState, so its first entry raises OnInitialState.
            machineDefinitionBuilder.WithInitialState(State.InitialState);
            var mainMachine = machineDefinitionBuilder.Build();
            SubMachineStates = mainMachine.CreatePassiveStateMachine("BladderHomeScreenStateMachine");
        }
    }
}
