/*
 * The app's list: a ListView whose background is ListViewBackgroundColor. ListView returns the
 * control itself, for callers that hold it as a field of their view model.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class BranelinListView : ListView
    {
        public static readonly BindableProperty ListViewBackgroundColorProperty =
            BindableProperty.Create(nameof(ListViewBackgroundColor), typeof(Color), typeof(BranelinListView), Color.Default,
                propertyChanged: (b, o, n) => ((BranelinListView)b).BackgroundColor = (Color)n);

        public Color ListViewBackgroundColor
        {
            get => (Color)GetValue(ListViewBackgroundColorProperty);
            set => SetValue(ListViewBackgroundColorProperty, value);
        }

        public ListView ListView => this;
    }
}
