/*
 * One page of an educational blurb: an icon (SVGControl, IconHeight high with IconMargin around
 * it) over a SubHeader and the Blurb text (HTML made from the blurb's markdown) in
 * BlurbLabelControl. HorizontalTextJustify and VerticalTextJustify align the text, VerticalJustify
 * places the text block. The page's view model draws the icon into SVGControl and puts link taps on
 * BlurbLabelControl.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// Every bindable property below shares one change callback that reruns Update, so any single
    /// change rewrites all the children's values, not only the one that changed.
    /// </summary>
    public class BlurbControl : ContentView
    {
        /// <summary>
        /// Each property is registered through Create below; SubHeader and Blurb start null, the
        /// alignments Start, the icon row Auto and the margin zero.
        /// </summary>
        public static readonly BindableProperty SubHeaderProperty = Create(nameof(SubHeader), typeof(string), null);
        public static readonly BindableProperty BlurbProperty = Create(nameof(Blurb), typeof(string), null);
        public static readonly BindableProperty HorizontalTextJustifyProperty = Create(nameof(HorizontalTextJustify), typeof(TextAlignment), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextJustifyProperty = Create(nameof(VerticalTextJustify), typeof(TextAlignment), TextAlignment.Start);
        public static readonly BindableProperty VerticalJustifyProperty = Create(nameof(VerticalJustify), typeof(LayoutOptions), LayoutOptions.Start);
        public static readonly BindableProperty IconHeightProperty = Create(nameof(IconHeight), typeof(GridLength), GridLength.Auto);
        public static readonly BindableProperty IconMarginProperty = Create(nameof(IconMargin), typeof(Thickness), default(Thickness));

        /// <summary>
        /// Kept as a field so Update can change its Height after the grid is built; this Auto lasts
        /// only until the constructor's Update applies IconHeight.
        /// </summary>
        private readonly RowDefinition _iconRow = new RowDefinition { Height = GridLength.Auto };
        private readonly DefaultBranelinLabel _subHeader = new DefaultBranelinLabel { AutomationId = "BlurbSubHeader", FontAttributes = FontAttributes.Bold };
        private readonly StackLayout _textStack;

        /// <summary>
        /// Order matters: the icon and text label must exist before the stack and grid that hold
        /// them, and _textStack must be assigned before Update runs, since Update returns early
        /// while it is null.
        /// </summary>
        public BlurbControl()
        {
            SVGControl = new SVGControl { AutomationId = "BlurbIcon", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            BlurbLabelControl = new DefaultBranelinLabel { AutomationId = "BlurbText", TextType = TextType.Html, AutoSizeText = false };
            _textStack = new StackLayout { Children = { _subHeader, BlurbLabelControl } };
            // Puts the text in the star row; SVGControl sets no row, so it stays in the default
            // row 0, the one IconHeight sizes.
            Grid.SetRow(_textStack, 1);
            Content = new Grid
            {
                RowDefinitions = { _iconRow, new RowDefinition { Height = GridLength.Star } },
                Children = { SVGControl, _textStack }
            };
            // Default values do not raise propertyChanged, so without this call the children would
            // keep their own settings, not the control's defaults, until some property was set.
            Update();
        }

        public SVGControl SVGControl { get; }
        public DefaultBranelinLabel BlurbLabelControl { get; }

        public string SubHeader { get => (string)GetValue(SubHeaderProperty); set => SetValue(SubHeaderProperty, value); }
        public string Blurb { get => (string)GetValue(BlurbProperty); set => SetValue(BlurbProperty, value); }
        public TextAlignment HorizontalTextJustify { get => (TextAlignment)GetValue(HorizontalTextJustifyProperty); set => SetValue(HorizontalTextJustifyProperty, value); }
        public TextAlignment VerticalTextJustify { get => (TextAlignment)GetValue(VerticalTextJustifyProperty); set => SetValue(VerticalTextJustifyProperty, value); }
        public LayoutOptions VerticalJustify { get => (LayoutOptions)GetValue(VerticalJustifyProperty); set => SetValue(VerticalJustifyProperty, value); }
        public GridLength IconHeight { get => (GridLength)GetValue(IconHeightProperty); set => SetValue(IconHeightProperty, value); }
        public Thickness IconMargin { get => (Thickness)GetValue(IconMarginProperty); set => SetValue(IconMarginProperty, value); }

        /// <summary>
        /// The callback ignores the old and new values and simply reruns Update on the instance
        /// whose value changed.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(BlurbControl), defaultValue,
                propertyChanged: (b, o, n) => ((BlurbControl)b).Update());

        private void Update()
        {
            // Returns without work for any call made before the constructor has built the text
            // stack.
            if (_textStack == null)
                return;
            _subHeader.Text = SubHeader;
            // A StackLayout gives no space to an invisible child, so an empty subheader takes no
            // room above the blurb.
            _subHeader.IsVisible = !string.IsNullOrEmpty(SubHeader);
            BlurbLabelControl.Text = Blurb;
            _subHeader.HorizontalTextAlignment = BlurbLabelControl.HorizontalTextAlignment = HorizontalTextJustify;
            _subHeader.VerticalTextAlignment = BlurbLabelControl.VerticalTextAlignment = VerticalTextJustify;
            _textStack.VerticalOptions = VerticalJustify;
            // Changing Height on the kept RowDefinition lets the grid resize the icon row in
            // place, and the star row takes what is left.
            _iconRow.Height = IconHeight;
            SVGControl.Margin = IconMargin;
        }
    }
}
