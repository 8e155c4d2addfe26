/*
 * Backs the screen shown when bladder training ends, whose only action is a command that advances
 * the training state machine.
 */
using System.Windows.Input;
using RenneDex.StateMachine.Bladder;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Bladder
{
    public class TrainingCompleteViewModel : ViewModel
    {
        public TrainingCompleteViewModel()
        {
            this.NextCommand = new Command(async () =>
            {
                // Each run fires NextState on the training machine's sub-states; the continuation
                // returns to the captured context.
                await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            });
        }

        public ICommand NextCommand { get; }
    }
}
