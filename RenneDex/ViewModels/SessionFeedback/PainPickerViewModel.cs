/*
 * Records a pain rating: the submit command copies the chosen feedback into a static session
 * record, then advances the pain picker state machine. A private flag drives the command's
 * CanExecute and is cleared during that awaited step.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Markdig;
using RenneDex.Models.BranelinAPI;
using static RenneDex.BranelinShared.NTAStateEnums;
using static RenneDex.Services.SessionFeedbackData;
using RenneDex.StateMachine.SessionFeedback;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.SessionFeedback
{
    public class PainPickerViewModel :ViewModel,
                                      IDisposable
    {
        private bool _enableButton = true;

        public        string     InstructionsText => Markdown.ToHtml(AppResources.PainPicker_Instructions, new MarkdownPipelineBuilder().UsePreciseSourceLocation().UseEmphasisExtras().Build());
        /// <summary>
        /// Setting this also re-raises CanExecute, because the command's predicate reads this flag.
        /// </summary>
        private       bool       EnableButton { get => _enableButton; set { Set(ref _enableButton, value); (SubmitCommand as AsyncCommand<PainFeedback>)?.ChangeCanExecute(); } }
        public        ICommand   SubmitCommand { get; set; }

        private async Task ExecuteSubmitCommand(PainFeedback painFeedback)
        {
            // Clearing the flag first makes CanExecute false, so repeat taps are refused while the
            // transition runs.
            EnableButton = false;

            RenneDex.Services.SessionFeedbackData.SessionFeedback.PainFeedback.PropertiesFrom(painFeedback);

            // The state machine is resolved from the container on each call and fired only after
            // the feedback is stored.
            await AutoFacResolver.Resolve<PainPickerStateMachine>()
                .SubMachineStates.Fire(StateEvent.NextState);

            EnableButton = true;
        }

        public PainPickerViewModel()
        {
            SubmitCommand = new AsyncCommand<PainFeedback>(ExecuteSubmitCommand, _ => EnableButton);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
