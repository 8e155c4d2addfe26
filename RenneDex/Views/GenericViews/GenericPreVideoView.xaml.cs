/*
 * Shows a logo, heading, description and button label before a video, and turns the user's play or
 * skip choice into an outcome. One of the two public Init overloads is called before the page
 * appears. One wires a state machine with a primary and a secondary event, plus a screen name used
 * for tracking. The other wires a task completion source that gets true for play and false for
 * skip. Both commands share the Executing flag, so while one choice is handled neither button can
 * run.
 */
using Appccelerate.StateMachine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.AppTracking;
using RenneDex.Controls.ViewModels;
using RenneDex.Extensions;

namespace RenneDex.Views.GenericViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericPreVideoView : ContentPage
    {
        private string _svgLogo;
        IAsyncStateMachine<IComparable, IComparable> _stateMachine;
        IComparable _eventToFirePrimary;
        IComparable _eventToFireSecondary;
        TaskCompletionSource<bool> _taskCompletionSource;
        private string _screenNameToCapture;
        private readonly IEventService _eventService;

        public bool Executing
        {
            get { return _executing; }
            // Raising ChangeCanExecute on both commands makes bound buttons re-check !Executing,
            // so both disable as soon as either command starts.
            set
            {
                _executing = value;
                (PlayCommand as AsyncCommand)?.ChangeCanExecute();
                (SkipCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        /// <summary>
        /// Created on first access and cached in _playCommand; allowsMultipleExecutions false also
        /// stops the same command overlapping itself.
        /// </summary>
        public ICommand PlayCommand => _playCommand ?? (_playCommand = MakePlayVideoCommand());
        ICommand MakePlayVideoCommand()
        {
            return new AsyncCommand(() => ExecutePlayVideoCommandAsync(), () => !Executing, allowsMultipleExecutions: false);
        }
        public ICommand SkipCommand => _skipCommand ?? (_skipCommand = MakeSkipCommand());
        ICommand MakeSkipCommand()
        {
            return new AsyncCommand(() => ExecuteSkipCommandAsync(), () => !Executing, allowsMultipleExecutions: false);
        }

        private bool _executing;
        private ICommand _playCommand;
        private ICommand _skipCommand;

        public GenericPreVideoView(IEventService eventService)
        {
            InitializeComponent();            
            _eventService = eventService;
        }

        /// <summary>
        /// The handlers check _stateMachine first, so after this overload they fire events and
        /// track taps rather than complete a task.
        /// </summary>
        public void Init(string svgLogo, string heading, string description, string button, IAsyncStateMachine<IComparable, IComparable> stateMachine, IComparable eventToFirePrimary, IComparable eventToFireSecondary, string screenNameToCapture)
        {
            Init(svgLogo, heading, description, button);            
            _stateMachine = stateMachine;
            _eventToFirePrimary = eventToFirePrimary;
            _eventToFireSecondary = eventToFireSecondary;
            _screenNameToCapture = screenNameToCapture;
        }

        /// <summary>
        /// Leaves _stateMachine unset, so the command handlers reach the completion-source branch.
        /// </summary>
        public void Init(string svgLogo, string heading, string description, string button, TaskCompletionSource<bool> completionSource)
        {
            Init(svgLogo, heading, description, button);
            _taskCompletionSource = completionSource;
        }

        private void Init(string svgLogo, string heading, string description, string button)
        {
            _svgLogo = svgLogo;
            HeadlineText.Text = heading;
            DescriptionText.Text = description;
            ButtonText.Text = button;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // _svgLogo only gets its value in Init, so Init has to run before the page appears;
            // the list slot of the tuple is passed as null.
            Logo.SetSVG(new Tuple<List<string>, string>(null, _svgLogo), SvgDataType.SvgImage, Color.Green, true);
            BranelinScrollView.ForceUpdate(0);
        }

        async Task ExecutePlayVideoCommandAsync()
        {
            // Returns early if a choice is already being handled, in addition to the command's
            // CanExecute check.
            if (Executing)
                return;

            Executing = true;
            if(_stateMachine != null)
            {
                // The tap is tracked only after Fire has completed.
                await _stateMachine.Fire(_eventToFirePrimary);
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>{
                    { "screen", _screenNameToCapture },
                    { "type", "button" },
                    { "purpose", "play video" },
                    { "label", "play video" }
                });
            }
            else if(_taskCompletionSource != null)
            {
                // TrySetResult does nothing if the task is already completed, so later taps cannot
                // change the result.
                _taskCompletionSource.TrySetResult(true);
            }
            Executing = false;
        }

        async Task ExecuteSkipCommandAsync()
        {
            if (Executing)
                return;

            Executing = true;
            if (_stateMachine != null)
            {
                // Same flow as play, but it fires the secondary event and records the tap as skip
                // video.
                await _stateMachine.Fire(_eventToFireSecondary);
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>{
                    { "screen", _screenNameToCapture },
                    { "type", "button" },
                    { "purpose", "skip video" },
                    { "label", "skip video" }
                });
            }
            else if(_taskCompletionSource != null)
            {
                // false tells whoever awaits the task that the video was skipped.
                _taskCompletionSource.TrySetResult(false);
            }
            Executing = false;
        }
    }
}
