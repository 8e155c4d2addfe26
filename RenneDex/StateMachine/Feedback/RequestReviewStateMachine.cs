/*
 * Defines the passive state machine for a request-review flow. A single NextState from
 * InitialState opens Recommendation. From there the flow can go to Improvement and then
 * ThanksFeedback, or straight to ThanksReview, and any of these steps can finish in Done. Each
 * state entry posts a matching C# event to the main thread through the injected device, and Done
 * also calls NextStateMachine. InitialState is reachable from every other state, which resets the
 * flow.
 */
using System;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine.Feedback
{
    public class RequestReviewStateMachine : BaseStateMachine
    {
        /// <summary>
        /// These events only have transitions from Recommendation (AskImprove, ThankForReview) or
        /// from Improvement (ThankForFeedback).
        /// </summary>
        public enum RequestReviewEvent
        {
            AskImprove,
            ThankForReview,
            ThankForFeedback
        }

        public enum RequestReviewState
        {
            Recommendation,
            Improvement,
            ThanksReview,
            ThanksFeedback,
            Done
        }

        /// <summary>
        /// Handlers are invoked on the main thread, after the entry action that queued them has
        /// returned.
        /// </summary>
        public event EventHandler OnInitialState;
        public event EventHandler OnRecommendationState;
        public event EventHandler OnImprovementState;
        public event EventHandler OnThanksForReviewState;
        public event EventHandler OnThanksForFeedbackState;
        public event EventHandler OnDoneState;

        public RequestReviewStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // IComparable keys let the shared State and StateEvent enums be used alongside this
            // class's own enums.
            var machineDefinitionBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            // InitialState is a superstate without history, so resetting never restores an earlier
            // substate.
            machineDefinitionBuilder
                .DefineHierarchyOn(State.InitialState)
                .WithHistoryType(HistoryType.None);

            machineDefinitionBuilder
                .In(State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // InitialState only leaves on NextState, which always leads to Recommendation.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.NextState)
                    .Goto(RequestReviewState.Recommendation);

            // Recommendation State
            machineDefinitionBuilder
                .In(RequestReviewState.Recommendation)
                .ExecuteOnEntry(() =>
                {
                    // NextState from Recommendation skips both thank-you states and goes directly
                    // to Done.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnRecommendationState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(RequestReviewEvent.AskImprove)
                    .Goto(RequestReviewState.Improvement)
                .On(RequestReviewEvent.ThankForReview)
                    .Goto(RequestReviewState.ThanksReview)
                .On(StateEvent.NextState)
                    .Goto(RequestReviewState.Done);

            // Improvement State
            machineDefinitionBuilder
                .In(RequestReviewState.Improvement)
                .ExecuteOnEntry(() =>
                {
                    // PreviousState returns to Recommendation, which raises OnRecommendationState
                    // again. Improvement is the only state here whose Back does not reset to
                    // InitialState.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnImprovementState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.PreviousState)
                    .Goto(RequestReviewState.Recommendation)
                .On(RequestReviewEvent.ThankForFeedback)
                    .Goto(RequestReviewState.ThanksFeedback)
                .On(StateEvent.NextState)
                    .Goto(RequestReviewState.Done);

            // ThanksReview State
            machineDefinitionBuilder
                .In(RequestReviewState.ThanksReview)
                .ExecuteOnEntry(() =>
                {
                    // Reached only from Recommendation via ThankForReview.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnThanksForReviewState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(RequestReviewState.Done);

            // ThanksFeedback State
            machineDefinitionBuilder
                .In(RequestReviewState.ThanksFeedback)
                .ExecuteOnEntry(() =>
                {
                    // Reached only from Improvement via ThankForFeedback.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnThanksForFeedbackState?.Invoke(this, null);
                    });
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                .On(StateEvent.NextState)
                    .Goto(RequestReviewState.Done);

            // Done has two entry actions, run in the order they were added. The first only posts
            // OnDoneState, while the second calls NextStateMachine directly. So NextStateMachine
            // can run before OnDoneState handlers do.
            machineDefinitionBuilder
                .In(RequestReviewState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(() =>
                {
                    NextStateMachine();
                })
                .On(StateEvent.InitialState)
                    .Goto(State.InitialState);

            // The machine starts in InitialState, so its first entry raises OnInitialState.
            machineDefinitionBuilder.WithInitialState(State.InitialState);
            var appRatingMachine = machineDefinitionBuilder.Build();
            SubMachineStates = appRatingMachine.CreatePassiveStateMachine("AppRatingStates");


        }


    }
}
