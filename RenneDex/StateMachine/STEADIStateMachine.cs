/*
 * Defines a questionnaire flow as a passive Appccelerate state machine. The constructor builds it
 * once and stores it in the inherited SubMachineStates. The states mix the shared NTAStateEnums
 * initial state with this class's own question states, so the builder is keyed on IComparable for
 * both states and events. NextState, PreviousState and InitialState move through the questions,
 * and SubQuestion detours into the lettered follow-up states. Entering any state raises the
 * matching public event on the main thread, and entering Done also calls NextStateMachine.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Services;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class STEADIStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Q1 to Q15 form the main path in order. Q1b, Q3b and Q13b are follow-ups reached only
        /// from their parent, and Q13c is reached only from Q13b. PostResults and then Done close
        /// the flow.
        /// </summary>
        public enum STEADIState
        {
            Q1, Q1b,
            Q2,
            Q3, Q3b,
            Q4,
            Q5,
            Q6,
            Q7,
            Q8,
            Q9,
            Q10,
            Q11,
            Q12,
            Q13, Q13b, Q13c,
            Q14,
            Q15,
            PostResults,
            Done
        }

        public enum STEADIStateEvent
        {
            /// <summary>
            /// Only Q1, Q3 and Q13 handle this event; in any other state it matches no transition
            /// defined here.
            /// </summary>
            SubQuestion
        }

        /// <summary>
        /// Each event is raised on every entry into its state. OnInitialState belongs to the shared
        /// NTAStateEnums initial state, which every other state re-enters when the InitialState
        /// event is fired.
        /// </summary>
        public event EventHandler OnInitialState;
        public event EventHandler OnQ1State;
        public event EventHandler OnQ1bState;
        public event EventHandler OnQ2State;
        public event EventHandler OnQ3State;
        public event EventHandler OnQ3bState;
        public event EventHandler OnQ4State;
        public event EventHandler OnQ5State;
        public event EventHandler OnQ6State;
        public event EventHandler OnQ7State;
        public event EventHandler OnQ8State;
        public event EventHandler OnQ9State;
        public event EventHandler OnQ10State;
        public event EventHandler OnQ11State;
        public event EventHandler OnQ12State;
        public event EventHandler OnQ13State;
        public event EventHandler OnQ13bState;
        public event EventHandler OnQ13cState;
        public event EventHandler OnQ14State;
        public event EventHandler OnQ15State;
        public event EventHandler OnPostResultsState;
        public event EventHandler OnDoneState;

        public STEADIStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // Using IComparable for both type arguments lets one machine accept values from
            // NTAStateEnums and from this class's two enums side by side.
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // Makes InitialState a superstate with HistoryType.None, so re-entering it never
            // restores a previously active substate.
            builder
               .DefineHierarchyOn(NTAStateEnums.State.InitialState)
               .WithHistoryType(HistoryType.None);

            // Entry handlers are posted with BeginInvokeOnMainThread, which queues the delegate
            // instead of waiting for it. The transition therefore completes before subscribers
            // run. From InitialState the only way forward is NextState to Q1.
            builder
               .In(NTAStateEnums.State.InitialState)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q1);

            // Q1 declares no PreviousState transition. SubQuestion opens Q1b, while NextState
            // skips the follow-up and goes straight to Q2.
            builder
               .In(STEADIState.Q1)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ1State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(STEADIStateEvent.SubQuestion)
               .Goto(STEADIState.Q1b)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q2);

            // Q1b rejoins the main path, and NextState leads to Q2, the same target as from Q1.
            builder
               .In(STEADIState.Q1b)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ1bState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q1)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q2);

            // PreviousState from Q2 returns to Q1, not Q1b, even after Q1b was visited. The same
            // holds for Q4 back to Q3 and Q14 back to Q13.
            builder
               .In(STEADIState.Q2)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ2State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q1)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q3);

            // Q3 has the second SubQuestion branch, into Q3b, and both Q3 and Q3b lead to Q4 on
            // NextState.
            builder
               .In(STEADIState.Q3)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ3State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q2)
               .On(STEADIStateEvent.SubQuestion)
               .Goto(STEADIState.Q3b)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q4);

            builder
               .In(STEADIState.Q3b)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ3bState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q3)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q4);

            // Q4 through Q11 form a straight chain in which each state moves one question forward
            // or back. For example, Q7 goes to Q8 on NextState and to Q6 on PreviousState.
            builder
               .In(STEADIState.Q4)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ4State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q3)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q5);

            builder
               .In(STEADIState.Q5)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ5State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q4)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q6);

            builder
               .In(STEADIState.Q6)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ6State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q5)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q7);

            builder
               .In(STEADIState.Q7)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ7State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q6)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q8);

            builder
               .In(STEADIState.Q8)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ8State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q7)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q9);

            builder
               .In(STEADIState.Q9)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ9State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q8)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q10);

            builder
               .In(STEADIState.Q10)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ10State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q9)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q11);

            builder
               .In(STEADIState.Q11)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ11State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q10)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q12);

            // NextState from Q12 is guarded by two feature flags, checked in the order declared.
            // If IsShowAdditionalSTEADIQuestions holds, the flow continues to Q13; otherwise, if
            // IsSkipAdditionalSTEADIQuestions holds, Q13 to Q15 are skipped and PostResults comes
            // next. When both hold, Q13 wins. When neither holds, no transition here applies and
            // the machine stays in Q12.
            builder
               .In(STEADIState.Q12)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ12State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q11)
               .On(NTAStateEnums.StateEvent.NextState)
               .If(FeatureFlagsStore.IsShowAdditionalSTEADIQuestions)
               .Goto(STEADIState.Q13)
               .If(FeatureFlagsStore.IsSkipAdditionalSTEADIQuestions)
               .Goto(STEADIState.PostResults);

            // Q13 is entered from Q12 only when the additional questions are shown, or on the way
            // back from Q13b or Q14. Its SubQuestion leads into a two-step follow-up, Q13b and
            // then Q13c.
            builder
               .In(STEADIState.Q13)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ13State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q12)
               .On(STEADIStateEvent.SubQuestion)
               .Goto(STEADIState.Q13b)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q14);

            // Unlike Q1b and Q3b, NextState from Q13b goes on to a second follow-up, Q13c, instead
            // of rejoining the main path.
            builder
               .In(STEADIState.Q13b)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ13bState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q13)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q13c);

            // PreviousState steps back through the follow-ups, from Q13c to Q13b to Q13. NextState
            // from Q13c rejoins the main path at Q14.
            builder
               .In(STEADIState.Q13c)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ13cState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q13b)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q14);

            builder
               .In(STEADIState.Q14)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ14State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q13)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Q15);

            // This path from Q15 and the skip branch from Q12 both end at PostResults.
            builder
               .In(STEADIState.Q15)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnQ15State?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.PreviousState)
               .Goto(STEADIState.Q14)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.PostResults);

            // PostResults has no PreviousState transition, so from here the only moves are on to
            // Done or back to InitialState.
            builder
               .In(STEADIState.PostResults)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResultsState?.Invoke(this, null)))
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState)
               .On(NTAStateEnums.StateEvent.NextState)
               .Goto(STEADIState.Done);

            // Entry actions run in the order added. The OnDoneState handler is queued for the main
            // thread, then NextStateMachine runs right away on the thread that fired the event, so
            // it does not wait for Done subscribers. After that, Done accepts only InitialState.
            builder
               .In(STEADIState.Done)
               .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
               .ExecuteOnEntry(() => NextStateMachine())
               .On(NTAStateEnums.StateEvent.InitialState)
               .Goto(NTAStateEnums.State.InitialState);

            // Entering this state, and so raising OnInitialState, happens when the machine is
            // started, not during construction.
            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();

            // A passive machine processes events on the thread that fires them and queues any
            // event fired during a transition. The string is the machine's name.
            SubMachineStates = definition.CreatePassiveStateMachine("STEADIStates");
        }
    }
}
