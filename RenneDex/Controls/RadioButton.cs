/*
 * The app's radio option: a border image with a checkmark image drawn over it while IsChecked,
 * beside the Title in LabelStyle (at most MaxLines lines). A tap turns the option on, or off again
 * when it is already on, and runs CheckedChangedCommand with the option when it turned on and with
 * null when it turned off; the page keeps one option checked in a group by unchecking the others in
 * that command. MetaData and MetaInt carry the caller's value for the option.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class RadioButton : ContentView
    {
        /// <summary>
        /// Each property below copies its new value into the matching child view in
        /// propertyChanged; the callback fires only on a change, so a value equal to the default is
        /// never pushed.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(RadioButton), null,
                propertyChanged: (b, o, n) => ((RadioButton)b)._label.Text = (string)n);

        /// <summary>
        /// TwoWay, so a tap's toggle flows back to a bound source; the default false matches the
        /// checkmark starting hidden.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioButton)b)._checkmark.IsVisible = (bool)n);

        public static readonly BindableProperty BorderImageSourceProperty =
            BindableProperty.Create(nameof(BorderImageSource), typeof(ImageSource), typeof(RadioButton), null,
                propertyChanged: (b, o, n) => ((RadioButton)b)._border.Source = (ImageSource)n);

        public static readonly BindableProperty CheckmarkImageSourceProperty =
            BindableProperty.Create(nameof(CheckmarkImageSource), typeof(ImageSource), typeof(RadioButton), null,
                propertyChanged: (b, o, n) => ((RadioButton)b)._checkmark.Source = (ImageSource)n);

        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(Style), typeof(RadioButton), null,
                propertyChanged: (b, o, n) => ((RadioButton)b)._label.Style = (Style)n);

        /// <summary>
        /// -1 is also Label's own default, meaning no line limit.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty =
            BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(RadioButton), -1,
                propertyChanged: (b, o, n) => ((RadioButton)b)._label.MaxLines = (int)n);

        /// <summary>
        /// No callback: OnTapped reads the command at tap time.
        /// </summary>
        public static readonly BindableProperty CheckedChangedCommandProperty =
            BindableProperty.Create(nameof(CheckedChangedCommand), typeof(ICommand), typeof(RadioButton));

        private readonly Image _border = new Image { WidthRequest = 24, HeightRequest = 24, AutomationId = "RadioBorder" };
        private readonly Image _checkmark = new Image { WidthRequest = 24, HeightRequest = 24, AutomationId = "RadioCheckmark", IsVisible = false };
        private readonly DefaultBranelinLabel _label = new DefaultBranelinLabel { VerticalTextAlignment = TextAlignment.Center, AutoSizeText = false };

        public RadioButton()
        {
            // Neither image gets a row or column, so both share cell 0,0 and _checkmark, added
            // later, draws over _border.
            var images = new Grid { VerticalOptions = LayoutOptions.Center, Children = { _border, _checkmark } };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { images, _label } };
            // The recognizer is on the whole view, so tapping the label toggles the option too.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public ImageSource BorderImageSource { get => (ImageSource)GetValue(BorderImageSourceProperty); set => SetValue(BorderImageSourceProperty, value); }
        public ImageSource CheckmarkImageSource { get => (ImageSource)GetValue(CheckmarkImageSourceProperty); set => SetValue(CheckmarkImageSourceProperty, value); }
        public Style LabelStyle { get => (Style)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public ICommand CheckedChangedCommand { get => (ICommand)GetValue(CheckedChangedCommandProperty); set => SetValue(CheckedChangedCommandProperty, value); }

        /// <summary>
        /// Plain CLR properties, not bindable, so they can't be binding targets and raise no change
        /// notification.
        /// </summary>
        public string MetaData { get; set; }
        public int MetaInt { get; set; }

        private void OnTapped()
        {
            // A disabled option ignores taps entirely: no toggle and no command.
            if (!IsEnabled)
                return;
            // The toggle happens before the command runs, so the command sees the new state, and a
            // CanExecute of false does not undo it.
            IsChecked = !IsChecked;
            var parameter = IsChecked ? this : null;
            // != false holds when the command is null (null != false), and Execute?. then skips
            // it. Example: a tap on a checked option passes null to both CanExecute and Execute.
            if (CheckedChangedCommand?.CanExecute(parameter) != false)
                CheckedChangedCommand?.Execute(parameter);
        }
    }
}
