/*
 * Backs a two-button prompt. The header and button texts are stored as given, the body arrives as
 * Markdown and is kept as HTML, and each button runs whatever async handler subscribes to its
 * event. While either handler is running, a shared busy flag makes both commands report that they
 * cannot execute. Disposing the view model detaches all subscribers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Markdig;
using Markdig.Extensions.EmphasisExtras;
using RenneDex.Controls;
using RenneDex.StateMachine;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.SessionFeedback
{
    public class AdjustTrainingViewModel : ViewModel, IDisposable
    {

        #region private
        public SVGControl SvgImage { get; set; }
        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }
        public string BodyText
        {
            get => _bodyText;
            set
            {
                // The setter converts rather than stores. It builds a new pipeline with the
                // strikethrough, subscript, superscript, inserted and marked extras on every
                // assignment. Reading the property returns HTML: assigning "**a**" makes BodyText
                // read "<p><strong>a</strong></p>" followed by a newline.
                var pipeline = new MarkdownPipelineBuilder().UseEmphasisExtras(EmphasisExtraOptions.Strikethrough | EmphasisExtraOptions.Subscript | EmphasisExtraOptions.Superscript | EmphasisExtraOptions.Inserted | EmphasisExtraOptions.Marked).UsePreciseSourceLocation().Build();
                string result = Markdown.ToHtml(value, pipeline);
                Set(ref _bodyText, result);
            }
        }

        public string PrimaryButtonText
        {
            get => _primaryButtonText;
            set => Set(ref _primaryButtonText, value);
        }

        public ICommand PrimaryCommand { get; }

        public string SecondaryButtonText
        {
            get => _secondaryButtonText;
            set => Set(ref _secondaryButtonText, value);
        }

        public ICommand SecondaryCommand { get; }

        public bool SecondaryButtonVisible
        {
            get => _secondaryButtonVisible;
            set => Set(ref _secondaryButtonVisible, value);
        }

        private string _headerText;
        private string _bodyText;
        private string _primaryButtonText;
        private string _secondaryButtonText;
        private bool _secondaryButtonVisible;

        /// <summary>
        /// Setting the flag makes both commands re-query CanExecute, and both of their lambdas read
        /// this flag. As a result, the two bound buttons enable and disable together.
        /// </summary>
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                ((PrimaryCommand as AsyncCommand))?.ChangeCanExecute();
                ((SecondaryCommand as AsyncCommand))?.ChangeCanExecute();
            }
        }
        private bool _isExecuting;
        #endregion

        public AdjustTrainingViewModel()
        {
            // The trailing false arguments keep continuations off the captured context and
            // disallow overlapping runs of the same command. IsExecuting additionally blocks the
            // other command while this one runs.
            PrimaryCommand = new AsyncCommand(ExecutePrimaryCommandAsync, () => !IsExecuting, null, false, false);
            SecondaryCommand = new AsyncCommand(ExecuteSecondaryCommandAsync, () => !IsExecuting, null, false, false);
        }

        private async Task ExecuteSecondaryCommandAsync()
        {
            IsExecuting = true;

            // A multicast event returns only its last subscriber's Task, so only that handler is
            // awaited. With no subscriber the task is null, and the command just toggles the busy
            // flag.
            var task = OnSecondaryEvent?.Invoke(this, null);
            if (task != null)
            {
                await task;
            }

            IsExecuting = false;
        }

        private async Task ExecutePrimaryCommandAsync()
        {
            IsExecuting = true;

            var task = OnPrimaryEvent?.Invoke(this, null);
            if (task != null)
            {
                await task;
            }

            IsExecuting = false;
        }

        #region public interface
        public event AsyncEventHandler OnPrimaryEvent;
        public event AsyncEventHandler OnSecondaryEvent;
        /// <summary>
        /// Clearing both events drops every subscriber. Commands run after this find no handler and
        /// finish at once.
        /// </summary>
        public void Dispose()
        {
            OnPrimaryEvent = null;
            OnSecondaryEvent = null;
        }
        #endregion
    }
}
