/*
 * Shows an encouragement message in a color picked at random from five fixed hex values. A caller
 * awaits the OK tap through TaskCompleted, which the OK command completes with true before it logs
 * a tap event.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Training
{
    /// <summary>
    /// The viewmodel that provides an end-user facing text message shown in a random color.
    /// </summary>
    public class PreTrainingEncouragementViewModel : ViewModel
    {
        //random color choices from branelin colors in global style
        private static readonly string[] Colors = {"#0C6A69","#2F80ED","#9B51E0","#333333","#27AE60"};

        private readonly IEventService _eventService;

        public PreTrainingEncouragementViewModel(IEventService eventService)
        {
            _eventService = eventService;
            // Callers await TaskCompleted.Task to learn when the user has tapped OK.
            TaskCompleted = new TaskCompletionSource<bool>();
            OkCommand = new Command(ExecuteOkCommand, () => !IsExecuting);
        }

        private readonly System.Random _random = new System.Random();

        private Color _color;
        public Color Color
        {
            get => _color;
            set => Set(ref _color, value);
        }

        private string _text;
        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public ICommand OkCommand { get; }

        public TaskCompletionSource<bool> TaskCompleted { get; }

        private bool _isExecuting;
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (OkCommand as Command)?.ChangeCanExecute();
            }
        }

        public void Init(string text)
        {
            // Next(5) yields 0 to 4, so every index is valid and each color is equally likely.
            var index = _random.Next(Colors.Length);
            Color = Color.FromHex(Colors[index]);
            Text = text;
        }

        private void ExecuteOkCommand()
        {
            IsExecuting = true;
            // TrySetResult is used rather than SetResult, so taps after the first leave the result
            // unchanged instead of throwing.
            TaskCompleted.TrySetResult(true);
            IsExecuting = false;
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
                {
                    { "screen", "training encouragement" },
                    { "type", "button" },
                    { "purpose", "advance to next screen" },
                    { "label", "ok" },
                }
           );
        }
    }
}
