/*
 * The app's standard button. Its background follows BranelinDefaultColor, BranelinPressedColor
 * while pressed and BranelinDisabledColor while disabled; its text follows BranelinTextColor and
 * BranelinDisabledTextColor the same way; BranelinBorderColor/BranelinBorderWidth draw the border.
 * A colour left at Color.Default leaves the style's value alone. MultiLine lets the renderer wrap
 * the text onto several lines.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// Colours are applied only by UpdateColors, which runs on a change of any Branelin colour or
    /// width, of IsEnabled, or of the pressed state; until one of those happens the button shows
    /// its style's colours unchanged.
    /// </summary>
    public class DefaultBranelinButton : Button
    {
        public static readonly BindableProperty BranelinDefaultColorProperty = CreateColor(nameof(BranelinDefaultColor));
        public static readonly BindableProperty BranelinPressedColorProperty = CreateColor(nameof(BranelinPressedColor));
        public static readonly BindableProperty BranelinDisabledColorProperty = CreateColor(nameof(BranelinDisabledColor));
        public static readonly BindableProperty BranelinTextColorProperty = CreateColor(nameof(BranelinTextColor));
        public static readonly BindableProperty BranelinDisabledTextColorProperty = CreateColor(nameof(BranelinDisabledTextColor));
        public static readonly BindableProperty BranelinBorderColorProperty = CreateColor(nameof(BranelinBorderColor));
        public static readonly BindableProperty BranelinDisabledBorderColorProperty = CreateColor(nameof(BranelinDisabledBorderColor));
        // The border width on Android, the only platform the app ships for: the border width there.
        public static readonly BindableProperty BranelinAndroidBorderWidthProperty =
            BindableProperty.Create(nameof(BranelinAndroidBorderWidth), typeof(double), typeof(DefaultBranelinButton), -1d,
                propertyChanged: (b, o, n) => (b as DefaultBranelinButton)?.UpdateColors());

        /// <summary>
        /// The default of -1 means unset: UpdateColors assigns a border width only when the chosen
        /// width is 0 or more.
        /// </summary>
        public static readonly BindableProperty BranelinBorderWidthProperty =
            BindableProperty.Create(nameof(BranelinBorderWidth), typeof(double), typeof(DefaultBranelinButton), -1d,
                propertyChanged: (b, o, n) => (b as DefaultBranelinButton)?.UpdateColors());

        /// <summary>
        /// No change callback here, so changing MultiLine never triggers UpdateColors.
        /// </summary>
        public static readonly BindableProperty MultiLineProperty =
            BindableProperty.Create(nameof(MultiLine), typeof(bool), typeof(DefaultBranelinButton), false);

        /// <summary>
        /// True between Pressed and Released; UpdateColors reads it to pick the pressed background.
        /// </summary>
        private bool _pressed;

        public DefaultBranelinButton()
        {
            // Each handler sets the flag before calling UpdateColors so the colours match the new
            // state.
            Pressed += (s, e) => { _pressed = true; UpdateColors(); };
            Released += (s, e) => { _pressed = false; UpdateColors(); };
        }

        public Color BranelinDefaultColor { get => (Color)GetValue(BranelinDefaultColorProperty); set => SetValue(BranelinDefaultColorProperty, value); }
        public Color BranelinPressedColor { get => (Color)GetValue(BranelinPressedColorProperty); set => SetValue(BranelinPressedColorProperty, value); }
        public Color BranelinDisabledColor { get => (Color)GetValue(BranelinDisabledColorProperty); set => SetValue(BranelinDisabledColorProperty, value); }
        public Color BranelinTextColor { get => (Color)GetValue(BranelinTextColorProperty); set => SetValue(BranelinTextColorProperty, value); }
        public Color BranelinDisabledTextColor { get => (Color)GetValue(BranelinDisabledTextColorProperty); set => SetValue(BranelinDisabledTextColorProperty, value); }
        public Color BranelinBorderColor { get => (Color)GetValue(BranelinBorderColorProperty); set => SetValue(BranelinBorderColorProperty, value); }
        public Color BranelinDisabledBorderColor { get => (Color)GetValue(BranelinDisabledBorderColorProperty); set => SetValue(BranelinDisabledBorderColorProperty, value); }
        public double BranelinAndroidBorderWidth { get => (double)GetValue(BranelinAndroidBorderWidthProperty); set => SetValue(BranelinAndroidBorderWidthProperty, value); }
        public double BranelinBorderWidth { get => (double)GetValue(BranelinBorderWidthProperty); set => SetValue(BranelinBorderWidthProperty, value); }
        public bool MultiLine { get => (bool)GetValue(MultiLineProperty); set => SetValue(MultiLineProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled belongs to Button itself, so its changes are caught here rather than
            // through a Branelin callback; this swaps the disabled colours in and out as the
            // button is enabled or disabled.
            if (propertyName == IsEnabledProperty.PropertyName)
                UpdateColors();
        }

        /// <summary>
        /// Shared factory for the colour properties; being a static method, it can be called from
        /// the static field initializers above. The as cast with ?. skips the update for any other
        /// bindable type.
        /// </summary>
        private static BindableProperty CreateColor(string name) =>
            BindableProperty.Create(name, typeof(Color), typeof(DefaultBranelinButton), Color.Default,
                propertyChanged: (b, o, n) => (b as DefaultBranelinButton)?.UpdateColors());

        private void UpdateColors()
        {
            // Disabled wins outright and has no fallback: if BranelinDisabledColor is Default, the
            // background keeps whatever it had. Pressed falls back to BranelinDefaultColor when no
            // pressed colour is set, e.g. enabled and pressed with BranelinPressedColor at Default
            // gives BranelinDefaultColor.
            var background = !IsEnabled ? BranelinDisabledColor : _pressed && BranelinPressedColor != Color.Default ? BranelinPressedColor : BranelinDefaultColor;
            if (background != Color.Default)
                BackgroundColor = background;

            // Unlike the background, text and border fall back to their normal colour while
            // disabled when no disabled colour is set.
            var text = !IsEnabled && BranelinDisabledTextColor != Color.Default ? BranelinDisabledTextColor : BranelinTextColor;
            if (text != Color.Default)
                TextColor = text;

            var border = !IsEnabled && BranelinDisabledBorderColor != Color.Default ? BranelinDisabledBorderColor : BranelinBorderColor;
            if (border != Color.Default)
                BorderColor = border;
            // The Android width takes precedence whenever it is 0 or more, otherwise
            // BranelinBorderWidth is used; Android 2 and general 1 gives 2, and with both at -1
            // the current BorderWidth stays.
            var width = BranelinAndroidBorderWidth >= 0 ? BranelinAndroidBorderWidth : BranelinBorderWidth;
            if (width >= 0)
                BorderWidth = width;
        }
    }
}
