/*
 * Chooses which variant of one balance-commitment page is shown. Each of the four commitment
 * events moves the passive machine into the single BalanceCommitmentState. On the way, the
 * transition action stores a BalanceCommitmentViewModel variant in BalanceCommitmentDisplay. The
 * state's entry action then raises OnBalanceCommitmentState on the UI thread with that variant.
 * Firing StateEvent.InitialState returns to the shared initial state.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// The page's mode lives in BalanceCommitmentDisplay, not in separate states, so the machine
    /// needs only one screen state besides the initial one.
    /// </summary>
    public class BalanceCommitmentStateMachine : BaseStateMachine
    {
        //================================================================
        //--- State & Event Enums
        //================================================================
        #region State And Event Enums

        public enum BalanceCommitmentState
        {
            /// <summary>
            /// Every commitment event targets this one member.
            /// </summary>
            BalanceCommitmentState,
        }

        /// <summary>
        /// Each member selects one display variant. The same four transitions are declared from the
        /// initial state and from BalanceCommitmentState, so any of them can be fired from either.
        /// </summary>
        public enum BalanceCommitmentStateEvent
        {
            OnboardingCommitment,
            InitialCommitment,
            AdjustCommitment,
            CommitmentIntro,
        }

        #endregion

        //================================================================
        //--- Page Context
        //================================================================
        #region Page Context

        public BalanceCommitmentViewModel.BalanceCommitmentEnum BalanceCommitmentDisplay;

        #endregion

        /// <summary>
        /// Only builds the definition and creates the machine. It neither starts the machine nor
        /// fires an event.
        /// </summary>
        public BalanceCommitmentStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new StateMachineDefinitionBuilder<System.IComparable,System.IComparable>();
            
            //================================================================
            //--- Subscribe As Events
            //================================================================
            #region Subscribe As Events

            builder
                .DefineHierarchyOn(State.InitialState)
                    .WithHistoryType(HistoryType.None);

            // Transition actions run before the target state's entry action, so the display value
            // is stored before OnBalanceCommitmentState is queued.
            builder.In(State.InitialState)
                .On(BalanceCommitmentStateEvent.OnboardingCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Onboarding; })
                
                .On(BalanceCommitmentStateEvent.InitialCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Initial; } )
                
                .On(BalanceCommitmentStateEvent.AdjustCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Adjustment; })
                
                .On(BalanceCommitmentStateEvent.CommitmentIntro)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Intro; });
            
            // A Goto to the current state exits and re-enters it. Firing a second commitment event
            // while already here therefore updates the display value and raises the page event
            // again. The handler is posted with BeginInvokeOnMainThread, so it reads
            // BalanceCommitmentDisplay when it runs on the UI thread, not at the moment of entry.
            builder
                .In(BalanceCommitmentState.BalanceCommitmentState)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnBalanceCommitmentState?.Invoke(this, BalanceCommitmentDisplay)); })
                
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                
                .On(BalanceCommitmentStateEvent.OnboardingCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Onboarding; })
                
                .On(BalanceCommitmentStateEvent.InitialCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Initial; } )
                
                .On(BalanceCommitmentStateEvent.AdjustCommitment)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Adjustment; })
                
                .On(BalanceCommitmentStateEvent.CommitmentIntro)
                .Goto(BalanceCommitmentState.BalanceCommitmentState)
                .Execute(() => { BalanceCommitmentDisplay = BalanceCommitmentViewModel.BalanceCommitmentEnum.Intro; });
            
            #endregion          

            //================================================================
            //--- Set Initial State
            //================================================================
            #region Set Initial State

            builder.WithInitialState(State.InitialState);

            #endregion
            
            var definition = builder.Build();
            // A passive machine handles fired events on the calling thread instead of its own
            // worker. The string is the machine's name.
            SubMachineStates = definition.CreatePassiveStateMachine("BalanceCommitmentStates");
        }
        //================================================================
        //--- Event Handlers
        //================================================================
        #region Page State Events

        public event EventHandler OnInitialState;
        /// <summary>
        /// Raised on each entry into BalanceCommitmentState, with the current
        /// BalanceCommitmentDisplay variant as its argument.
        /// </summary>
        public event AsyncEventHandlerParams OnBalanceCommitmentState;

        #endregion
    }
}
