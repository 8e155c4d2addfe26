/*
 * Moves the bladder training state machine's sub-machine to its next state when the continue
 * command runs. The command can run only while IsExecuting is false, and each change to
 * IsExecuting makes the command re-check that.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Feedback
{
    public class GotItFeedbackViewModel : ViewModel
    {
        private bool _isExecuting;

        public ICommand ContinueCommand { get; }
        /// <summary>
        /// Calling ChangeCanExecute after the value is stored makes bound controls re-read the
        /// predicate, which returns !IsExecuting.
        /// </summary>
        public bool IsExecuting { get => _isExecuting; set { Set(ref _isExecuting, value); (ContinueCommand as AsyncCommand)?.ChangeCanExecute(); } }

        public GotItFeedbackViewModel()
        {
            ContinueCommand = new AsyncCommand(
                ExecuteContinueCommandAsync,
                () => { return !IsExecuting; });
        }

        /// <summary>
        /// Execute when button is clicked
        /// </summary>
        private async Task ExecuteContinueCommandAsync()
        {
            // The state machine is resolved from the container on each run rather than kept in a
            // field.
            var stateMachine = AutoFacResolver.Resolve<StateMachine.Bladder.BladderTrainingStateMachine>();
            await stateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        }
    }
}
