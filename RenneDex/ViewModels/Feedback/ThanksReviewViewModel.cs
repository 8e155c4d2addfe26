/*
 * A thank-you screen in the request-review flow with one action: NextCommand fires NextState on
 * the state machine passed to the constructor.
 */
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.BranelinShared;
using RenneDex.StateMachine.Feedback;

namespace RenneDex.ViewModels.Feedback
{
    public class ThanksReviewViewModel : ViewModel, IDisposable
    {
        readonly RequestReviewStateMachine? requestReviewStateMachine;

        public ThanksReviewViewModel(RequestReviewStateMachine stateMachine)
        {
            if (stateMachine is not null)
            {
                requestReviewStateMachine = stateMachine;
            }
        }

        /// <summary>
        /// A new command on every read, always enabled. It only forwards NextState to the shared
        /// state machine.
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
