/*
 * Draws a row of up to ten progress steps, each a connector line followed by a circle, and
 * rebuilds the whole row whenever TotalCount or ProgressCount changes. Both bindable properties
 * share one static change callback that forwards to UpdateAsync. UpdateAsync loads a checkmark SVG
 * once into a static cache, checks the total, then emits a filled line and check circle for each
 * completed step, a filled line and outline circle for the current step, and an empty line and
 * circle for the rest. Styles are read from the control's resources at construction.
 */
using System;
using System.Threading.Tasks;
using RenneDex.Controls.ViewModels;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace RenneDex.Controls
{
    public partial class ProgressDotsControl : ContentView
    {
        /// <summary>
        /// Shared by every instance: it is loaded on the first update and reused, so later updates
        /// skip the resource read.
        /// </summary>
        private static string _checkSvg;

        /// <summary>
        /// Filled in the constructor; if a resource key is absent the field stays null and views
        /// built with it get a null Style.
        /// </summary>
        private readonly Style _emptyEllipseStyle;
        private readonly Style _outlineEllipseStyle;
        private readonly Style _filledEllipseStyle;
        private readonly Style _emptyLineStyle;
        private readonly Style _filledLineStyle;
        private readonly Style _checkSvgStyle;

        public static readonly BindableProperty TotalCountProperty =
            BindableProperty.Create(nameof(TotalCount), typeof(int), typeof(ProgressDotsControl), 0, BindingMode.TwoWay,
                propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty ProgressCountProperty =
            BindableProperty.Create(nameof(ProgressCount), typeof(int), typeof(ProgressDotsControl), 0, BindingMode.TwoWay,
                propertyChanged: OnPropertyChanged);

        public ProgressDotsControl()
        {
            InitializeComponent();

            if (Resources.TryGetValue("EmptyEllipse", out var emptyEllipseStyle))
                _emptyEllipseStyle = (Style) emptyEllipseStyle;

            if (Resources.TryGetValue("OutlineEllipse", out var outlineEllipseStyle))
                _outlineEllipseStyle = (Style) outlineEllipseStyle;

            if (Resources.TryGetValue("FilledEllipse", out var filledEllipseStyle))
                _filledEllipseStyle = (Style) filledEllipseStyle;

            if (Resources.TryGetValue("EmptyLine", out var emptyLineStyle))
                _emptyLineStyle = (Style) emptyLineStyle;

            if (Resources.TryGetValue("FilledLine", out var filledLineStyle))
                _filledLineStyle = (Style) filledLineStyle;

            if (Resources.TryGetValue("CheckSvg", out var checkSvgStyle))
                _checkSvgStyle = (Style) checkSvgStyle;
        }

        public int TotalCount
        {
            get => (int)GetValue(TotalCountProperty);
            set => SetValue(TotalCountProperty, value);
        }

        public int ProgressCount
        {
            get => (int)GetValue(ProgressCountProperty);
            set => SetValue(ProgressCountProperty, value);
        }

        /// <summary>
        /// Property-changed callbacks return void, so the rebuild is awaited from an async void
        /// method; ConfigureAwait(true) resumes on the captured context, where MainLayout is
        /// changed.
        /// </summary>
        private static async void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ProgressDotsControl control)
                await control.UpdateAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Clears and rebuilds all children on each call, so setting both properties in turn
        /// rebuilds the row twice.
        /// </summary>
        private async Task UpdateAsync()
        {
            // load from resources
            if (_checkSvg == null)
                _checkSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Checkmark_White.svg").ConfigureAwait(true);

            var totalCount = TotalCount;
            var progressCount = ProgressCount;

            // A total outside 1..10 hides the row instead of drawing it, as with the default
            // TotalCount of 0. ProgressCount has no range check: a value at or above the total
            // marks every step checked, and a negative value leaves every step empty.
            if (totalCount is > 10 or < 1) // validate input
            {
                MainLayout.IsVisible = false;
                return;
            }

            // clear controls
            // note: first element is always initial empty line - remove
            MainLayout.Children.Clear();

            // Example: total 3, progress 1 gives a filled line and check circle, then a filled
            // line and outline circle, then an empty line and empty circle, which is six children
            // before the leading line is dropped.
            for (var i = 0; i < totalCount; i++)
            {
                // The line before the current step is filled because it leads into a step already
                // reached.
                if (i == progressCount)
                {
                    MainLayout.Children.Add(new BoxView
                    {
                        Style = _filledLineStyle
                    });

                    MainLayout.Children.Add(new Ellipse
                    {
                        Style = _outlineEllipseStyle
                    });
                }
                else if (i < progressCount)
                {
                    MainLayout.Children.Add(new BoxView
                    {
                        Style = _filledLineStyle
                    });

                    MainLayout.Children.Add(BuildCheckCircle());
                }
                else
                {
                    MainLayout.Children.Add(new BoxView
                    {
                        Style = _emptyLineStyle
                    });

                    MainLayout.Children.Add(new Ellipse
                    {
                        Style = _emptyEllipseStyle
                    });
                }
            }

            // remove extra element
            MainLayout.Children.RemoveAt(0);

            // Set again because an earlier out-of-range total may have hidden the row.
            MainLayout.IsVisible = true;
        }

        /// <summary>
        /// Puts the check SVG in the same single-cell Grid as a filled ellipse, added after it, so
        /// the check draws over the circle.
        /// </summary>
        private View BuildCheckCircle()
        {
            var svgControl = new SVGControl
            {
                Style = _checkSvgStyle
            };

            // The cached SVG text goes in the second tuple item, and the list in the first is left
            // null.
            var firstLayer = new Tuple<System.Collections.Generic.List<string>, string>(null, _checkSvg);
            svgControl.SetSVG(firstLayer, SvgDataType.SvgImage, Color.Black, false);

            var grid = new Grid();
            grid.Children.Add(new Ellipse
            {
                Style = _filledEllipseStyle
            });
            grid.Children.Add(svgControl);

            return grid;
        }
    }
}
