/*
 * Backs the screen shown after a skipped challenge. Init does nothing, and DoneCommand fires
 * NextState on the course work state machine.
 */
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class ChallengeSkippedViewModel : ViewModel
    {
        public void Init()
        {
        }

        public ICommand DoneCommand { get; } = new Command(() =>
        {
            AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        });
    }
}
