/*
 * A course card on the education tab: the course picture (Svg, SVG text) beside its StateText
 * (e.g. in progress, up next), TitleText and DescriptionText. A tap runs TappedCommand with
 * TappedCommandParameter unless the card is Disabled, which also dims it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// All seven properties share one callback, Update, which copies every value into the child
    /// views at once, so any single change refreshes the whole card.
    /// </summary>
    public class EducationCardView : ContentView
    {
        public static readonly BindableProperty StateTextProperty = Create(nameof(StateText), typeof(string), null);
        public static readonly BindableProperty TitleTextProperty = Create(nameof(TitleText), typeof(string), null);
        public static readonly BindableProperty DescriptionTextProperty = Create(nameof(DescriptionText), typeof(string), null);
        public static readonly BindableProperty SvgProperty = Create(nameof(Svg), typeof(string), null);
        public static readonly BindableProperty DisabledProperty = Create(nameof(Disabled), typeof(bool), false);
        public static readonly BindableProperty TappedCommandProperty = Create(nameof(TappedCommand), typeof(ICommand), null);
        public static readonly BindableProperty TappedCommandParameterProperty = Create(nameof(TappedCommandParameter), typeof(object), null);

        /// <summary>
        /// A fixed 80 by 80 picture starts the row; the text column beside it takes the remaining
        /// width through FillAndExpand.
        /// </summary>
        private readonly SVGControl _image = new SVGControl { AutomationId = "CourseImage", WidthRequest = 80, HeightRequest = 80 };
        private readonly DefaultBranelinLabel _state = new DefaultBranelinLabel { AutomationId = "CourseState" };
        private readonly DefaultBranelinLabel _title = new DefaultBranelinLabel { AutomationId = "CourseTitle", FontAttributes = FontAttributes.Bold };
        /// <summary>
        /// Auto-sizing is off for the description so long copy keeps its font size instead of being
        /// shrunk to fit.
        /// </summary>
        private readonly DefaultBranelinLabel _description = new DefaultBranelinLabel { AutomationId = "CourseDescription", AutoSizeText = false };

        public EducationCardView()
        {
            Content = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        _image,
                        new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { _state, _title, _description } }
                    }
                }
            };
            // The recognizer sits on the card itself, so a tap anywhere on the frame, picture or
            // text reaches it.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Three gates: Disabled, a missing command and CanExecute returning false each
                    // suppress the tap. With a null TappedCommand the ?. yields null, and null ==
                    // true is false, so Execute is never reached on null.
                    if (!Disabled && TappedCommand?.CanExecute(TappedCommandParameter) == true)
                        TappedCommand.Execute(TappedCommandParameter);
                })
            });
        }

        public string StateText { get => (string)GetValue(StateTextProperty); set => SetValue(StateTextProperty, value); }
        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public string DescriptionText { get => (string)GetValue(DescriptionTextProperty); set => SetValue(DescriptionTextProperty, value); }
        public string Svg { get => (string)GetValue(SvgProperty); set => SetValue(SvgProperty, value); }
        public bool Disabled { get => (bool)GetValue(DisabledProperty); set => SetValue(DisabledProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public object TappedCommandParameter { get => GetValue(TappedCommandParameterProperty); set => SetValue(TappedCommandParameterProperty, value); }

        /// <summary>
        /// Default values do not raise the callback and the constructor never calls Update, so the
        /// card stays blank until a property is set.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(EducationCardView), defaultValue,
                propertyChanged: (b, o, n) => ((EducationCardView)b).Update());

        private void Update()
        {
            _state.Text = StateText;
            _title.Text = TitleText;
            _description.Text = DescriptionText;
            _image.SvgImageSource = Svg;
            // Half opacity is the only visual sign of Disabled.
            Opacity = Disabled ? 0.5 : 1;
        }
    }
}
