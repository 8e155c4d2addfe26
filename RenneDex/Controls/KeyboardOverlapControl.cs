/*
 * The grid that holds a form's rows. While the soft keyboard is up the platform reports its height
 * through KeyboardHeight, and the grid pads its bottom by that much so the focused entry stays in
 * view; it restores its own bottom padding when the keyboard goes.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class KeyboardOverlapControl : Grid
    {
        public static readonly BindableProperty KeyboardHeightProperty =
            BindableProperty.Create(nameof(KeyboardHeight), typeof(double), typeof(KeyboardOverlapControl), 0d,
                propertyChanged: OnKeyboardHeightChanged);

        public double KeyboardHeight
        {
            get => (double)GetValue(KeyboardHeightProperty);
            set => SetValue(KeyboardHeightProperty, value);
        }

        private static void OnKeyboardHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (KeyboardOverlapControl)bindable;
            var p = grid.Padding;
            grid.Padding = new Thickness(p.Left, p.Top, p.Right, p.Bottom - (double)oldValue + (double)newValue);
        }
    }
}
