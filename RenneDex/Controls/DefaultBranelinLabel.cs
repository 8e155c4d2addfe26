/*
 * The app's standard label. AutoSizeText (on by default) lets the platform renderer shrink the
 * font so the text fits the label's width and MaxLines; callers that lay out long copy turn it off.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class DefaultBranelinLabel : Label
    {
        public static readonly BindableProperty AutoSizeTextProperty =
            BindableProperty.Create(nameof(AutoSizeText), typeof(bool), typeof(DefaultBranelinLabel), true);

        public bool AutoSizeText
        {
            get => (bool)GetValue(AutoSizeTextProperty);
            set => SetValue(AutoSizeTextProperty, value);
        }
    }
}
