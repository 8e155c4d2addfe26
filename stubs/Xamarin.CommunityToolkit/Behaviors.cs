// Stand-in for Xamarin.CommunityToolkit.Behaviors.MaskedBehavior: keeps an entry's text in the shape of its mask
// (each X takes one character typed; other mask characters are put in as they stand).
using System.Text;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class MaskedBehavior : Behavior<InputView>
    {
        /// <summary>
        /// In this stub Mask is a plain property, not a bindable property as in the toolkit, so a
        /// XAML binding cannot set it here.
        /// </summary>
        public string Mask { get; set; }

        public char UnMaskedCharacter { get; set; } = 'X';

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var view = (InputView)sender;
            var masked = Apply(e.NewTextValue);
            if (masked != e.NewTextValue)
                view.Text = masked;
        }

        string Apply(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Mask))
                return text;
            var typed = new StringBuilder();
            foreach (var c in text)
                if (Mask.IndexOf(c) < 0 || c == UnMaskedCharacter)
                    typed.Append(c);
            var result = new StringBuilder();
            var next = 0;
            foreach (var m in Mask)
            {
                if (next >= typed.Length)
                    break;
                result.Append(m == UnMaskedCharacter ? typed[next++] : m);
            }
            return result.ToString();
        }
    }
}
