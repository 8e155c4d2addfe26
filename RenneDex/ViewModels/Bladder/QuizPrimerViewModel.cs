/*
 * Holds the single quiz-introduction command, which fires NextState on the bladder course work
 * state machine, resolving it when executed.
 */
using System.Windows.Input;
using RenneDex.BranelinShared;
using RenneDex.StateMachine;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Bladder
{
    public class QuizPrimerViewModel : ViewModel
    {
        public ICommand QuizPrimerCommand { get; } = new AsyncCommand(async () =>
            await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates
                .Fire(NTAStateEnums.StateEvent.NextState));
    }
}
