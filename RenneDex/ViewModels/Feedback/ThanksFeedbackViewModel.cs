/*
 * A thank-you screen with one action: NextCommand fires the generic NextState event on the
 * request-review state machine passed to the constructor.
 */
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.BranelinShared;
using RenneDex.StateMachine.Feedback;

namespace RenneDex.ViewModels.Feedback
{
    public class ThanksFeedbackViewModel : ViewModel, IDisposable
    {
        readonly RequestReviewStateMachine? requestReviewStateMachine;

        public ThanksFeedbackViewModel(RequestReviewStateMachine stateMachine)
        {
            if (stateMachine is not null)
            {
                requestReviewStateMachine = stateMachine;
            }
        }

        /// <summary>
        /// Every read builds a fresh AsyncCommand with no can-execute condition, so it is always
        /// enabled.
        /// </summary>
        public ICommand NextCommand => new AsyncCommand(async () =>
        {
            await requestReviewStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
