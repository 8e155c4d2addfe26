/*
 * A lesson card: Title, Subheader and a progress bar at ProgressPercent (0 to 100) drawn
 * ProgressThickness high in ProgressForegroundColor over ProgressBackgroundColor. When IsActive
 * the card shows ActionHeader as its call to action; an inactive card is dimmed. Any tap runs
 * TappedCommand with TappedCommandParameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// All ten properties share one callback, Update, which rewrites every child view; the
    /// constructor also calls it once.
    /// </summary>
    public class ProgressCardControl : Frame
    {
        public static readonly BindableProperty TitleProperty = Create(nameof(Title), typeof(string), null);
        public static readonly BindableProperty SubheaderProperty = Create(nameof(Subheader), typeof(string), null);
        public static readonly BindableProperty ActionHeaderProperty = Create(nameof(ActionHeader), typeof(string), null);
        public static readonly BindableProperty IsActiveProperty = Create(nameof(IsActive), typeof(bool), false);
        public static readonly BindableProperty ProgressPercentProperty = Create(nameof(ProgressPercent), typeof(int), 0);
        /// <summary>
        /// An int that Update assigns directly as the bar's HeightRequest.
        /// </summary>
        public static readonly BindableProperty ProgressThicknessProperty = Create(nameof(ProgressThickness), typeof(int), 4);
        public static readonly BindableProperty ProgressBackgroundColorProperty = Create(nameof(ProgressBackgroundColor), typeof(Color), Color.LightGray);
        public static readonly BindableProperty ProgressForegroundColorProperty = Create(nameof(ProgressForegroundColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty TappedCommandProperty = Create(nameof(TappedCommand), typeof(ICommand), null);
        public static readonly BindableProperty TappedCommandParameterProperty = Create(nameof(TappedCommandParameter), typeof(object), null);

        private readonly DefaultBranelinLabel _title = new DefaultBranelinLabel { AutomationId = "Title" };
        private readonly DefaultBranelinLabel _subheader = new DefaultBranelinLabel { AutomationId = "Subheader" };
        private readonly DefaultBranelinLabel _action = new DefaultBranelinLabel { AutomationId = "ActionHeader" };
        /// <summary>
        /// Named in full because inside this namespace the plain name ProgressBar would refer to
        /// the app's own ProgressBar subclass.
        /// </summary>
        private readonly Xamarin.Forms.ProgressBar _progress = new Xamarin.Forms.ProgressBar();

        public ProgressCardControl()
        {
            HasShadow = false;
            CornerRadius = 10;
            Margin = new Thickness(0, 5);
            // From top to bottom: title, subheader, the bar, then the action text below the bar.
            Content = new StackLayout { Children = { _title, _subheader, _progress, _action } };
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // IsActive does not gate the tap: an inactive card still runs the command if
                    // CanExecute allows. A null command makes the test null == true, which is
                    // false.
                    if (TappedCommand?.CanExecute(TappedCommandParameter) == true)
                        TappedCommand.Execute(TappedCommandParameter);
                })
            });
            // Defaults never raise the property callbacks, so this call applies them: a new card
            // starts inactive, with the action hidden, half opacity and an empty 4-unit bar in
            // LightGray and Gray.
            Update();
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Subheader { get => (string)GetValue(SubheaderProperty); set => SetValue(SubheaderProperty, value); }
        public string ActionHeader { get => (string)GetValue(ActionHeaderProperty); set => SetValue(ActionHeaderProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
        public int ProgressPercent { get => (int)GetValue(ProgressPercentProperty); set => SetValue(ProgressPercentProperty, value); }
        public int ProgressThickness { get => (int)GetValue(ProgressThicknessProperty); set => SetValue(ProgressThicknessProperty, value); }
        public Color ProgressBackgroundColor { get => (Color)GetValue(ProgressBackgroundColorProperty); set => SetValue(ProgressBackgroundColorProperty, value); }
        public Color ProgressForegroundColor { get => (Color)GetValue(ProgressForegroundColorProperty); set => SetValue(ProgressForegroundColorProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public object TappedCommandParameter { get => GetValue(TappedCommandParameterProperty); set => SetValue(TappedCommandParameterProperty, value); }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(ProgressCardControl), defaultValue,
                propertyChanged: (b, o, n) => ((ProgressCardControl)b).Update());

        private void Update()
        {
            if (_title == null)
                return;
            _title.Text = Title;
            _subheader.Text = Subheader;
            _action.Text = ActionHeader;
            // Action text and full opacity go together: an active card shows the call to action at
            // opacity 1, while an inactive one hides it and dims the whole frame to 0.5.
            _action.IsVisible = IsActive;
            Opacity = IsActive ? 1 : 0.5;
            // Dividing by 100d keeps the fraction: 45 gives 0.45, whereas integer division 45 /
            // 100 would give 0.
            _progress.Progress = ProgressPercent / 100d;
            _progress.HeightRequest = ProgressThickness;
            // BackgroundColor paints the unfilled track and ProgressColor the filled part.
            _progress.BackgroundColor = ProgressBackgroundColor;
            _progress.ProgressColor = ProgressForegroundColor;
        }
    }
}
