/*
 * Gates the sit-to-stand "unable" confirmation. Yes and No both stay enabled only while
 * ExecuteAnswer is true. Each command first closes that gate and then fires a different event on
 * the check-ins state machine's sub-machine: Yes fires the shared NextState event and No fires
 * CheckinsStateEvent.Unable. The view or caller must set ExecuteAnswer to true to enable the
 * buttons. After either command runs, both stay disabled until ExecuteAnswer is set true again.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Windows.Input;
using System.Threading.Tasks;
using RenneDex.StateMachine;
using RenneDex.AppTracking;

namespace RenneDex.ViewModels.Training.SitToStand
{
    /// <summary>
    /// The SitToStand Unable AreYouSure Viewmodel.
    /// </summary>
    public class SitToStandUnableAreYouSureViewModel : ViewModel, IDisposable
	{
        private readonly IEventService _eventService;
        private bool executeAnswer;

        /// <summary>
        /// Gets or sets the execute answer.
        /// </summary>
        public bool ExecuteAnswer
        {
            get => executeAnswer;
            set
            {
                // Both commands read this same flag in canExecute, so both must re-query after
                // every change or a button keeps its old enabled state.
                Set(ref executeAnswer, value);
                (YesCommand as AsyncCommand)?.ChangeCanExecute();
                (NoCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public async Task ExecuteYesCommandAsync()
        {
            // Clearing the flag before the await stops a second tap on either button from firing
            // another event while the transition runs. The field is written directly, so only the
            // commands are refreshed and no change is raised for ExecuteAnswer.
            executeAnswer = false;
            (YesCommand as AsyncCommand)?.ChangeCanExecute();
            (NoCommand as AsyncCommand)?.ChangeCanExecute();
            await AutoFacResolver.Resolve<CheckinsStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        }

        public async Task ExecuteNoCommandAsync()
        {
            executeAnswer = false;
            (YesCommand as AsyncCommand)?.ChangeCanExecute();
            (NoCommand as AsyncCommand)?.ChangeCanExecute();
            await AutoFacResolver.Resolve<CheckinsStateMachine>().SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.Unable);
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="eventService">The event service.</param>
        public SitToStandUnableAreYouSureViewModel(IEventService eventService)
        {
            _eventService = eventService;
            YesCommand = new AsyncCommand(ExecuteYesCommandAsync, canExecute: _ => executeAnswer, allowsMultipleExecutions: false);
            NoCommand = new AsyncCommand(ExecuteNoCommandAsync, canExecute: _ => executeAnswer, allowsMultipleExecutions: false);
        }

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
