/*
 * Collects the sit-to-stand count and either passes it on to the check-ins flow or shows an error.
 * Whenever SitToStandStateMachine raises OnSitToStandState, the screen resets to its normal
 * instructions with a green border, and both the error and the Next button are hidden. NextCommand
 * runs only while ExecuteNext is true and Results holds a non-negative value. Running it disables
 * it again, then either shows the error instructions with a red border for counts above 40 or
 * fires SitToStandNext with the count. Dispose detaches the reset handler.
 */
using RenneDex.StateMachine;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Training.SitToStand
{
    /// <summary>
    /// The SitToStand Viewmodel.
    /// </summary>
    public class SitToStandViewModel : ViewModel, IDisposable
	{
        private readonly SitToStandStateMachine sitToStandStateMachine;
        private readonly RenneDex.AppTracking.IEventService _eventService;
        private bool executeNext;
        private int? results;
        private Color borderColor;
        private bool showErrorMsg;
        private bool showNextButton;
        private string instructions;

        /// <summary>
        /// Gets or sets the execute next.
        /// </summary>
        public bool ExecuteNext
        {
            get => executeNext;
            set
            {
                Set(ref executeNext, value);
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Gets or sets the sit to stand results.
        /// </summary>
        public int? Results
        {
            get => results;
            set
            {
                // NextCommand's canExecute reads results, so each new value re-queries the button.
                Set(ref results, value);
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        public Color BorderColor
        {
            get => borderColor;
            set => Set(ref borderColor, value);
        }
        
        /// <summary>
        /// Gets or sets the value of whether or not the error message should be displayed.
        /// </summary>
        public bool ShowErrorMsg
        {
            get => showErrorMsg;
            set => Set(ref showErrorMsg, value);
        }

        /// <summary>
        /// Gets or sets the value of when the next button should be shown.
        /// </summary>
        public bool ShowNextButton
        {
            get => showNextButton;
            set => Set(ref showNextButton, value);
        }

        /// <summary>
        /// Gets or sets the instructions.
        /// </summary>
        public string Instructions
        {
            get => instructions;
            set => Set(ref instructions, value);
        }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        public ICommand NextCommand { get; }

        /// <summary>
        /// Hides the error message.
        /// </summary>
        internal void HideErrorMsg()
        {
            // Returns the screen to the entry look but, unlike the reset handler, shows the Next
            // button and leaves Instructions unchanged. The border only turns green if the
            // branelin_green resource exists; otherwise the previous colour, such as red, stays.
            ShowErrorMsg = false;
            ShowNextButton = true;
            if (Application.Current.Resources.TryGetValue("branelin_green", out var value))
            {
                BorderColor = (Color)value;
            }
        }

        /// <summary>
        /// Executes the next command.
        /// </summary>
        public async Task ExecuteNextCommandAsync()
        {
            // Disabling first keeps a double tap from firing the event twice. The field is written
            // directly, so no change is raised for ExecuteNext, and it stays false until set
            // again.
            executeNext = false;
            (NextCommand as AsyncCommand)?.ChangeCanExecute();
            // 40 is accepted and 41 is the first rejected value. The error branch fires no event,
            // so the flow stays on this screen.
            if (results > 40)
            {
                Instructions = RenneDex.Strings.AppResources.SitToStand_Entry_Instructions_Error;
                BorderColor = Color.Red;
                ShowErrorMsg = true;
                ShowNextButton = false;
            }
            else
            {
                // Results travels as the event argument, so the state machine receives the
                // accepted count.
                await AutoFacResolver.Resolve<CheckinsStateMachine>().SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.SitToStandNext,Results);
            }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="eventService">The event service.</param>
        public SitToStandViewModel(SitToStandStateMachine stateMachine, RenneDex.AppTracking.IEventService eventService)
        {
            _eventService = eventService;
            // A null state machine is tolerated: no reset handler is attached, and Dispose then
            // has nothing to detach.
            if (stateMachine != null)
            {
                stateMachine.OnSitToStandState += StateMachine_OnSitToStandState;
                this.sitToStandStateMachine = stateMachine;
            }
            // The pattern `results is >= 0` is false for null, so an empty entry or a negative
            // count keeps Next disabled. For example, with ExecuteNext true, Results of null or -1
            // gives false and Results of 12 gives true.
            NextCommand = new AsyncCommand(ExecuteNextCommandAsync, canExecute: _ => executeNext && results is >= 0, allowsMultipleExecutions: false);
        }

        /// <summary>
        /// Event handler to wipe out anything we need to wipe out
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StateMachine_OnSitToStandState(object sender, EventArgs e)
        {
            Instructions = RenneDex.Strings.AppResources.SitToStand_Entry_Instructions;
            ShowErrorMsg = false;
            ShowNextButton = false;
            if (Application.Current.Resources.TryGetValue("branelin_green", out var value))
            {
                BorderColor = (Color)value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing && sitToStandStateMachine != null)
            {
                sitToStandStateMachine.OnSitToStandState -= StateMachine_OnSitToStandState;
            }
        }
    }
}
