/*
 * Defines the intro walkthrough as a child state machine. From InitialState, NextState enters the
 * intro screen. From there the user can open a video or a text explanation, and each of these
 * returns to the intro on PreviousState or finishes on NextState. Entry actions raise events on
 * the main thread through the device object, so UI handlers run there after the entry action has
 * already returned. Reaching Done calls NextStateMachine. The InitialState event resets the
 * machine from any state.
 */
using System;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// Child machine whose built states are stored in SubMachineStates. It is created here but not
    /// started.
    /// </summary>
    public class IntroToBranelinStateMachine : BaseStateMachine
    {
        /// <summary>
        /// These values share the definition with the NTAStateEnums states because the builder is
        /// keyed by IComparable.
        /// </summary>
        public enum IntroToBranelinState
        {
            IntroToBranelinState,
            HowItWorksVideoState,
            HowItWorksTextState,
            Done
        }

        public enum IntroToBranelinStateEvent
        {
            HowItWorksVideo,
            HowItWorksText,
            PracticeRound
        }

        /// <summary>
        /// Raised when PreviousState arrives on the intro screen, so the parent flow can step back.
        /// </summary>
        public event EventHandler OnPreviousStateMachine;
        public event EventHandler OnIntroToBranelinState;
        public event EventHandler OnHowItWorksVideoState;
        public event EventHandler OnHowItWorksTextState;

        public IntroToBranelinStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var stateDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            stateDefinition.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

            stateDefinition.In(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(IntroToBranelinState.IntroToBranelinState);


            stateDefinition.In(IntroToBranelinState.IntroToBranelinState)
                .ExecuteOnEntry(() => {
                    // BeginInvokeOnMainThread queues the handler for the main thread and does not
                    // wait for it to run.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnIntroToBranelinState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(IntroToBranelinStateEvent.HowItWorksVideo).Goto(IntroToBranelinState.HowItWorksVideoState)
                .On(IntroToBranelinStateEvent.HowItWorksText).Goto(IntroToBranelinState.HowItWorksTextState)
                .On(IntroToBranelinStateEvent.PracticeRound).Goto(IntroToBranelinState.Done)
                .On(NTAStateEnums.StateEvent.NextState).Goto(IntroToBranelinState.Done)
                .On(NTAStateEnums.StateEvent.PreviousState)
                .Execute(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnPreviousStateMachine?.Invoke(this, null);
                    });
                });

            stateDefinition.In(IntroToBranelinState.HowItWorksVideoState)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnHowItWorksVideoState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState).Goto(IntroToBranelinState.IntroToBranelinState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(IntroToBranelinState.Done);

            stateDefinition.In(IntroToBranelinState.HowItWorksTextState)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnHowItWorksTextState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState).Goto(IntroToBranelinState.IntroToBranelinState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(IntroToBranelinState.Done);

            stateDefinition.In(IntroToBranelinState.Done)
                .ExecuteOnEntry(() => {
                    // Done is the only state that calls NextStateMachine, and it has no transition
                    // except the reset to InitialState.
                    NextStateMachine();
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            stateDefinition.WithInitialState(NTAStateEnums.State.InitialState);

            var stateMachineDefinition = stateDefinition.Build();

            // The machine is stored without Start, so events can be handled only after something
            // else starts it.
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("IntroToBranelinStates");

        }

    }
}
