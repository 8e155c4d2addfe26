/*
 * The app's text entry: an Entry drawn with an underline whose colour is UnderlineFocusedColor
 * while it has focus and UnderlineUnfocusedColor otherwise (UnderlineColor is the colour used when
 * neither is set), and whose text turns DisabledTextColor while disabled.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class EntryControl : Entry
    {
        /// <summary>
        /// The three underline colours have no change callback; they are read through
        /// CurrentUnderlineColor, which is re-announced only when focus changes.
        /// </summary>
        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(nameof(UnderlineColor), typeof(Color), typeof(EntryControl), Color.Default);
        public static readonly BindableProperty UnderlineFocusedColorProperty =
            BindableProperty.Create(nameof(UnderlineFocusedColor), typeof(Color), typeof(EntryControl), Color.Default);
        public static readonly BindableProperty UnderlineUnfocusedColorProperty =
            BindableProperty.Create(nameof(UnderlineUnfocusedColor), typeof(Color), typeof(EntryControl), Color.Default);
        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(EntryControl), Color.Default,
                propertyChanged: (b, o, n) => ((EntryControl)b).UpdateTextColor());

        /// <summary>
        /// The text colour to restore on re-enable, captured at the moment the entry becomes
        /// disabled.
        /// </summary>
        private Color _enabledTextColor = Color.Default;

        public Color UnderlineColor { get => (Color)GetValue(UnderlineColorProperty); set => SetValue(UnderlineColorProperty, value); }
        public Color UnderlineFocusedColor { get => (Color)GetValue(UnderlineFocusedColorProperty); set => SetValue(UnderlineFocusedColorProperty, value); }
        public Color UnderlineUnfocusedColor { get => (Color)GetValue(UnderlineUnfocusedColorProperty); set => SetValue(UnderlineUnfocusedColorProperty, value); }
        public Color DisabledTextColor { get => (Color)GetValue(DisabledTextColorProperty); set => SetValue(DisabledTextColorProperty, value); }

        /// <summary>
        /// The colour the underline has now, from focus state.
        /// </summary>
        public Color CurrentUnderlineColor
        {
            get
            {
                var c = IsFocused ? UnderlineFocusedColor : UnderlineUnfocusedColor;
                // Example: focused with UnderlineFocusedColor at Default falls through to
                // UnderlineColor; unfocused with UnderlineUnfocusedColor set uses that colour.
                return c != Color.Default ? c : UnderlineColor;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // CurrentUnderlineColor is computed, so nothing raises its change on its own;
            // re-raising it when IsFocused changes makes bindings on it read the new colour.
            if (propertyName == IsEnabledProperty.PropertyName)
                UpdateTextColor();
            else if (propertyName == IsFocusedProperty.PropertyName)
                OnPropertyChanged(nameof(CurrentUnderlineColor));
        }

        private void UpdateTextColor()
        {
            // With no disabled colour set, the text colour is never touched in either direction.
            if (DisabledTextColor == Color.Default)
                return;
            if (!IsEnabled)
            {
                // The check keeps a repeated disable from storing the disabled colour as the one
                // to restore.
                if (TextColor != DisabledTextColor)
                    _enabledTextColor = TextColor;
                TextColor = DisabledTextColor;
            }
            else if (TextColor == DisabledTextColor)
            {
                // Restores only while the text still shows the disabled colour, so a TextColor set
                // during the disabled state is kept; if nothing was captured, _enabledTextColor is
                // still Color.Default.
                TextColor = _enabledTextColor;
            }
        }
    }
}
