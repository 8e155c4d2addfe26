/*
 * The app's scrolling area: the views of ScrollableContent stacked in a ScrollView, with a
 * "scroll for more" label (LabelTextColor on LabelBackgroundColor) over its bottom edge while more
 * content lies below. ForceUpdate lays the content out again after it changed, re-checks the
 * label, and scrolls to scrollY when given.
 */
using System.Collections.Generic;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// The attribute routes views written as children of this control in XAML into
    /// ScrollableContent, so they land in the inner stack rather than replacing Content.
    /// </summary>
    [ContentProperty(nameof(ScrollableContent))]
    public class BranelinScrollView : ContentView
    {
        /// <summary>
        /// Change callbacks run only when a value changes, so the label keeps its own colours until
        /// one of these is set; _moreLabel already exists then because field initializers run
        /// before the constructor.
        /// </summary>
        public static readonly BindableProperty LabelBackgroundColorProperty =
            BindableProperty.Create(nameof(LabelBackgroundColor), typeof(Color), typeof(BranelinScrollView), Color.Default,
                propertyChanged: (b, o, n) => ((BranelinScrollView)b)._moreLabel.BackgroundColor = (Color)n);

        public static readonly BindableProperty LabelTextColorProperty =
            BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(BranelinScrollView), Color.Default,
                propertyChanged: (b, o, n) => ((BranelinScrollView)b)._moreLabel.TextColor = (Color)n);

        private readonly StackLayout _stack = new StackLayout();
        private readonly DefaultBranelinLabel _moreLabel = new DefaultBranelinLabel
        {
            AutomationId = "ScrollForMore",
            Text = AppResources.ScrollForMore,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.End,
            IsVisible = false
        };

        public BranelinScrollView()
        {
            ScrollView = new ScrollView { Content = _stack };
            // The label is re-checked on scrolling, on the viewport resizing and on the content
            // resizing, which are the three inputs UpdateMoreLabel reads.
            ScrollView.Scrolled += (s, e) => UpdateMoreLabel();
            ScrollView.SizeChanged += (s, e) => UpdateMoreLabel();
            _stack.SizeChanged += (s, e) => UpdateMoreLabel();
            // Both children share the grid's single cell; the label is added last so it draws over
            // the scroll view, and its End alignment pins it to the bottom edge.
            Content = new Grid { Children = { ScrollView, _moreLabel } };
        }

        public ScrollView ScrollView { get; }

        public IList<View> ScrollableContent => _stack.Children;

        public Color LabelBackgroundColor { get => (Color)GetValue(LabelBackgroundColorProperty); set => SetValue(LabelBackgroundColorProperty, value); }
        public Color LabelTextColor { get => (Color)GetValue(LabelTextColorProperty); set => SetValue(LabelTextColorProperty, value); }

        public void ForceUpdate(double? scrollY = null)
        {
            // The stack is laid out before the scroll view so the scroll view measures the new
            // content size.
            _stack.ForceLayout();
            ScrollView.ForceLayout();
            // ScrollToAsync is not awaited, so the check below sees the old position; the Scrolled
            // handler re-checks once the scroll lands.
            if (scrollY.HasValue)
                ScrollView.ScrollToAsync(ScrollView.ScrollX, scrollY.Value, false);
            UpdateMoreLabel();
        }

        private void UpdateMoreLabel()
        {
            // A height of 0 means the view is not laid out yet, so the label stays hidden. The
            // 1-unit margin absorbs rounding at the bottom: with Height 500 and ContentSize.Height
            // 1200, ScrollY 600 gives 1100 < 1199 and shows the label, while ScrollY 699 gives
            // 1199, not less, and hides it.
            _moreLabel.IsVisible = ScrollView.Height > 0
                && ScrollView.ScrollY + ScrollView.Height < ScrollView.ContentSize.Height - 1;
        }
    }
}
