/*
 * Backs the check-in primer screen, whose one command advances the course work state machine to
 * its next state, resolving the machine only when the command runs.
 */
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class CheckInPrimerViewModel : ViewModel
    {
        public ICommand CheckInChallengeCommand { get; } = new AsyncCommand(async () =>
        {
            await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(
                BranelinShared.NTAStateEnums.StateEvent.NextState);
        });
    }
}
