/*
 * Backs an intro screen whose save command shows an activity popup, fires InitialCommitment on the
 * resolved balance commitment state machine's sub-machine states, and then hides the popup. The
 * command can run only while IsExecuting is false.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Commitments
{
    public class BalanceCommitmentsIntroViewModel : ViewModel
    {
        private readonly IPopupService _popupService;
        private bool _isExecuting;

        public ICommand SaveCommand { get; }

        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                Set(ref _isExecuting, value, nameof(IsExecuting));
                (SaveCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public BalanceCommitmentsIntroViewModel(IPopupService popupService)
        {
            _popupService = popupService;
            // Passing false for multiple executions keeps the command from starting again while a
            // run is still in progress.
            SaveCommand = new AsyncCommand(ExecuteSaveCommandAsync, () => !IsExecuting, null, false, false);
        }

        private async Task ExecuteSaveCommandAsync()
        {
            await _popupService.ShowActivityPopup(false, false);
            // If Fire throws, the activity popup is not hidden, because the next line is never
            // reached.
            await AutoFacResolver.Resolve<BalanceCommitmentStateMachine>().SubMachineStates.Fire(BalanceCommitmentStateMachine.BalanceCommitmentStateEvent.InitialCommitment);
            await _popupService.HideActivityPopup();
        }
    }
}
