/*
 * Supplies the text for the screen shown at the end of training day one. The header greets the
 * user by first name when one is known, and the body is a Markdown resource rendered to HTML. The
 * continue command advances the state machine, resolved from the container, by firing NextState.
 * Dispose does no cleanup.
 */
using Markdig;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace RenneDex.ViewModels.Training.Onboarding
{
    public class Day1DoneForTheDayViewModel : ViewModel, IDisposable
    {
        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            private set
            {
                Set(ref _headerText, value);
            }
        }

        private string _bodyText;
        public string BodyText
        {
            get => _bodyText;
            set
            {
                Set(ref _bodyText, value);
            }
        }

        private bool executing = false;

        private Command _continueCommand;

        public string ContinueText
        {
            get
            {
                return AppResources.PopupBlurbOKButton;
            }
        }

        public ICommand ContinueCommand 
        {
            get 
            {
                // Created once on first read. The executing flag disables the command only for the
                // span of the synchronous Fire call and is cleared right after it.
                return _continueCommand ?? (_continueCommand = new Command(() => 
                {
                    executing = true;
                    (ContinueCommand as Command).ChangeCanExecute();

                    AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);

                    executing = false;
                    (ContinueCommand as Command).ChangeCanExecute();
                }, () => !executing));
            }
        }

        public Day1DoneForTheDayViewModel(BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            // A null Me or an empty FirstName both select the no-name header, so string.Format is
            // only reached with a non-empty name.
            if (string.IsNullOrEmpty(DataService.Me?.FirstName))
            {
                HeaderText = AppResources.Day1DoneForTheDay_Header_NoName;
            }
            else
            {
                HeaderText = string.Format(AppResources.Day1DoneForTheDay_Header, DataService.Me.FirstName);
            }

            // Markdig's emphasis extras add syntax such as strikethrough, subscript and
            // superscript. The resulting HTML string is what the view binds to.
            var pipeline = new MarkdownPipelineBuilder().UsePreciseSourceLocation().UseEmphasisExtras().Build();
            BodyText = Markdown.ToHtml(AppResources.Day1DoneForTheDay_Body, pipeline);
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
