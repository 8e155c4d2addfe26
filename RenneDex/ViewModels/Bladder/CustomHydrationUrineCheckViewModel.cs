/*
 * Backs a hydration urine check step whose Continue command raises the inherited StepCompleted
 * callback with null arguments and waits for its task.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.StateMachine;
using RenneDex.Services;

namespace RenneDex.ViewModels.Bladder
{
    public class CustomHydrationUrineCheckViewModel : BaseStepViewModel
    { 
        public ICommand ContinueCommand { get; }

        public CustomHydrationUrineCheckViewModel()
        {
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync);
        }

        private async Task ExecuteContinueCommandAsync()
        {
            // With no subscriber, or with a handler that returns a null task, Continue completes
            // at once; otherwise it awaits the handler's task.
            var task = StepCompleted?.Invoke(null, null);
            if (task != null)
                await task;
        }
    }
}
