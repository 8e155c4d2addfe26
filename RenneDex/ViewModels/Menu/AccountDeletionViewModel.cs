/*
 * Shows the signed-in user's name and email from the data cache and offers two commands: one
 * pushes a deletion warning page onto the main page's navigation stack, the other starts the main
 * menu state machine at launchpad settings. Both commands share one executing flag that disables
 * them while either runs.
 */
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using RenneDex.Views.Menu;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Menu
{
    public class AccountDeletionViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;

        /// <summary>
        /// When Me is null the label is a single space, because the null parts concatenate as empty
        /// strings.
        /// </summary>
        public string NameLabel => _dataCache.Me?.FirstName + " " + _dataCache.Me?.LastName;
        public string EmailLabel => _dataCache.Me?.Account?.Email;
        public ICommand DeleteCommand { get; }
        private async Task ExecuteDeleteCommandAsync()
        {
            Executing = true;

            var stepsChangeView = AutoFacResolver.Resolve<AccountDeletionWarningView>();
            var pushTask = AutoFacResolver.Resolve<App>()?.MainPage?.Navigation?.PushAsync(stepsChangeView);
            // The push is awaited only when the app, its main page and navigation all resolve;
            // otherwise the flag clears at once.
            if (pushTask != null)
                await pushTask;
            
            Executing = false;
        }
        public ICommand DoneCommand { get; }
        public void ExecuteDoneCommand()
        {
            Executing = true;
            AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings, null);
            Executing = false;
        }

        private bool _executing;
        private bool Executing
        {
            get => _executing;
            set
            {
                // Each change re-queries CanExecute on both commands so that bound controls enable
                // or disable.
                _executing = value;

                (DeleteCommand as AsyncCommand)?.ChangeCanExecute();
                (DoneCommand as Command)?.ChangeCanExecute();
            }
        }
        public AccountDeletionViewModel(IDataCache dataCache)
        {
            _dataCache = dataCache;

            DoneCommand = new Command(ExecuteDoneCommand, () => !Executing);
            DeleteCommand = new AsyncCommand(ExecuteDeleteCommandAsync, () => !Executing, allowsMultipleExecutions: false);
        }
    }
}
