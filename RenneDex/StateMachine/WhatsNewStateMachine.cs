/*
 * Defines the "what's new" child state machine. NextState steps through Load and WhatsNew to Done,
 * while LearnMore opens a detail state that returns to WhatsNew. Every entry, InitialState
 * included, raises a matching event on the main thread through the device object, and the
 * InitialState event resets the machine from any later state. Unlike the intro machine, Done only
 * raises OnDoneState.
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
    public class WhatsNewStateMachine : BaseStateMachine
    {
        public enum WhatsNewState
        {
            Load,
            WhatsNew,
            LearnMore,
            Done
        }

        /// <summary>
        /// LearnMore is the only event this machine adds of its own; all other transitions use
        /// NTAStateEnums events.
        /// </summary>
        public enum WhatsNewStateEvent
        {
            LearnMore
        }

        public event EventHandler OnInitialState;
        public event AsyncEventHandler OnLoadState;
        public event AsyncEventHandler OnWhatsNewState;
        /// <summary>
        /// This handler type carries a parameter, which receives the argument fired with the
        /// LearnMore event.
        /// </summary>
        public event AsyncEventHandlerParams OnLearnMoreState;
        public event AsyncEventHandler OnDoneState;

        public WhatsNewStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var stateDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            stateDefinition.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

            stateDefinition.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // InitialState has an entry action here, so a reset through the
                        // InitialState event also raises OnInitialState.
                        OnInitialState?.Invoke(this, null); // Call the event on the main thread
                    });
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(WhatsNewState.Load);

            stateDefinition.In(WhatsNewState.Load)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // The async handler is invoked inside the queued main-thread action, and
                        // its returned task is not awaited here.
                        OnLoadState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(WhatsNewState.WhatsNew);

            stateDefinition.In(WhatsNewState.WhatsNew)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnWhatsNewState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(WhatsNewStateEvent.LearnMore).Goto(WhatsNewState.LearnMore)
                .On(NTAStateEnums.StateEvent.NextState).Goto(WhatsNewState.Done);

            stateDefinition.In(WhatsNewState.LearnMore)
                .ExecuteOnEntry<object>((args) => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnLearnMoreState?.Invoke(this, args);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(WhatsNewState.WhatsNew);
  
            stateDefinition.In(WhatsNewState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // Done only raises OnDoneState. It does not call NextStateMachine, so any
                        // hand-off to the next flow is left to the handlers.
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            stateDefinition.WithInitialState(NTAStateEnums.State.InitialState);

            var stateMachineDefinition = stateDefinition.Build();

            // The built machine is stored under the name "WhatsNewStates".
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine("WhatsNewStates");

        }

    }
}
