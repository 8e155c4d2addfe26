/*
 * Drives the home-screen flow as a child machine. From the initial state, NextState moves to a
 * commitment check and then to the home screen. From there the user can open how-it-works, open
 * balance commitment or finish in Done, which calls NextStateMachine. Entry actions raise events
 * for the UI: the initial one is awaited, and the others are posted to the main thread. The built
 * machine is stored in SubMachineStates for the base class to run.
 */
using System;
using RenneDex.BranelinShared;
using RenneDex.Services;
using Appccelerate.StateMachine;
using RenneDex.Models;
using RenneDex.DataAccess.Services;
using Xamarin.CommunityToolkit.Extensions;
using Appccelerate.StateMachine.AsyncMachine;
using Xamarin.Forms;

namespace RenneDex.StateMachine
{
	public class HomeScreenStateMachine : BaseStateMachine
	{
		public enum HomeScreenState
		{
			CheckCommitmentStatus,
			HomeScreenState,
			HowItWorks,
			BalanceCommitmentState,
			Done
		}

		public enum HomeScreenStateEvent
		{
			HowItWorks,
            BalanceCommitment,
		}

		public event AsyncEventHandler OnInitialState;
		public event EventHandler OnHowItWorksState;
		public event EventHandler OnCheckCommitmentStatusState;

		public HomeScreenStateMachine(IXamarinFormsDevice xamarin)
		   : base(xamarin)
		{
			StateMachineDefinitionBuilder<IComparable, IComparable> builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

			builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
			   .WithHistoryType(HistoryType.None);
			
			builder.In(NTAStateEnums.State.InitialState)
				.ExecuteOnEntry(async () =>
				{
					if (OnInitialState != null)
					{
		               // Awaiting means the entry action completes only after the handler's task
		               // does; with no subscriber, the state is entered without any call.
		               await OnInitialState.Invoke(this, null);
					}
				})
			   .On(NTAStateEnums.StateEvent.NextState).Goto(HomeScreenState.CheckCommitmentStatus);
			
			builder.In(HomeScreenState.CheckCommitmentStatus)
				.ExecuteOnEntry(() =>
				{
					// Posting to the main thread runs the handler later on the UI thread; the
					// entry action returns at once and does not wait for it.
					xamarin.BeginInvokeOnMainThread(() => OnCheckCommitmentStatusState?.Invoke(this, null));
				})
				.On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
				.On(NTAStateEnums.StateEvent.NextState).Goto(HomeScreenState.HomeScreenState);
			
			// InitialState is reachable from every state defined here, resetting the flow;
			// NextState from the home screen ends it in Done.
			builder.In(HomeScreenState.HomeScreenState)
			   	.On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
			    .On(HomeScreenStateEvent.HowItWorks).Goto(HomeScreenState.HowItWorks)
			    .On(HomeScreenStateEvent.BalanceCommitment).Goto(HomeScreenState.BalanceCommitmentState)
				.On(NTAStateEnums.StateEvent.NextState).Goto(HomeScreenState.Done);
			
			builder.In(HomeScreenState.HowItWorks)
				.ExecuteOnEntry(() =>
				{
					xamarin.BeginInvokeOnMainThread(() => OnHowItWorksState?.Invoke(this,null));
				})
				.On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)                                                                                                                                         
				.On(NTAStateEnums.StateEvent.PreviousState).Goto(HomeScreenState.HomeScreenState);

            builder.In(HomeScreenState.BalanceCommitmentState)
                    .ExecuteOnEntry(() =>
                    {
                        // A balance-commitment child is resolved on each entry and started with
                        // AdjustCommitment as its start event; the exit action stops it again.
                        SubMachine = AutoFacResolver.Resolve<BalanceCommitmentStateMachine>();
                        SubMachine.StartMachine(BalanceCommitmentStateMachine.BalanceCommitmentStateEvent.AdjustCommitment);
                    })
                    .ExecuteOnExit(() =>
                    {
                        SubMachine.StopMachine();
                    })
                    .On(NTAStateEnums.StateEvent.PreviousState)
                    .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.In(HomeScreenState.Done)
                    .ExecuteOnEntry(() =>
                    {
                        // NextStateMachine comes from the base class and runs as soon as Done is
                        // entered, with no further event needed.
                        NextStateMachine();
                    })
                    .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);
			
			builder.WithInitialState(NTAStateEnums.State.InitialState);

			var definition = builder.Build();
			SubMachineStates = definition.CreatePassiveStateMachine("HomeScreenStates");
		}
	}
}
