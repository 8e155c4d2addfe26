/*
 * Renders a vertical stepper: one dot per item in a left column, connecting lines between dots,
 * and each item's templated content in a right column. Changing either Items or ContentTemplate
 * discards the whole grid and rebuilds it through Update. Item i uses even grid row i*2 for its
 * dot and content. The odd row before it holds the line from the previous dot. Each item's
 * Progress state picks the dot and line styles and is also pushed as a visual state name onto its
 * content's children.
 */
using System.Collections.Generic;
using System.Linq;
using RenneDex.Extensions;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class VerticalProgressDotsControl<T> : ContentView
    {
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IReadOnlyList<ProgressItem<T>>), typeof(VerticalProgressDotsControl<T>), null,
            BindingMode.OneWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
            nameof(ContentTemplate), typeof(DataTemplate), typeof(VerticalProgressDotsControl<T>),
            propertyChanged: OnPropertyChanged);

        /// <summary>
        /// Shared change handler for both bindable properties, so setting ContentTemplate after
        /// Items still rebuilds with the new template.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is VerticalProgressDotsControl<T> control)
            {
                control.Update();
            }
        }

        public IReadOnlyList<ProgressItem<T>> Items
        {
            get => (IReadOnlyList<ProgressItem<T>>) GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate) GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>
        /// Rebuilds Content from scratch on every call. A null or empty Items list clears Content
        /// rather than leaving a stale grid.
        /// </summary>
        private void Update()
        {
            IReadOnlyList<ProgressItem<T>> items = Items;

            if (items == null || items.Count == 0)
            {
                Content = null;
                return;
            }
            
            var grid = new Grid
            {
                RowSpacing = 0, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});

            // Row bookkeeping, traced for two items: i=0 adds row 0 for the dot. i=1 adds row 1
            // for the line, row 2 as a trailing extra (last item only) and row 3 for its dot. The
            // extra row gives the last item's two-row content span a row to end in.
            for (var i = 0; i < items.Count; i++)
            {
                if (i != 0)
                {
                    grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    // The line above item i is styled from the previous item's state, so it shows
                    // as filled once the step it leaves is Previous.
                    View line = BuildProgressLine(items[i - 1].State, i);

                    if (line != null)
                    {
                        grid.Children.Add(line);
                    }
                }

                if (i == items.Count - 1)
                {
                    grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                }

                grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                
                View dot = BuildProgressDot(items[i].State, i);

                if (dot != null)
                {
                    grid.Children.Add(dot);
                }

                var templateView = new DataTemplateView
                {
                    ItemTemplate = ContentTemplate, Item = items[i].Item, VerticalOptions = LayoutOptions.Start
                };
                // Pushes the state name ("Previous", "Current", …) into the VisualStateManager of
                // each top-level child of the template. If the template produced no content, the
                // empty sequence skips this.
                foreach (VisualElement child in templateView.Content?.LogicalChildren.OfType<VisualElement>()
                    ?? Enumerable.Empty<VisualElement>())
                {
                    VisualStateManager.GoToState(child, items[i].State.ToString());
                }

                Grid.SetColumn(templateView, 1);
                Grid.SetRow(templateView, i * 2);
                // Content spans the dot row and the row below it, so tall content runs alongside
                // the connecting line instead of pushing the next dot down by itself.
                Grid.SetRowSpan(templateView, 2);
                grid.Children.Add(templateView);
            }

            Content = grid;
            // Reserves at least 105 units per item: three items give a floor of 315, raised to the
            // grid's measured minimum height if that is larger.
            double minHeight = items.Count * 105;
            SizeRequest size = grid.Measure(double.MaxValue, double.MaxValue);
            double measuredHeight = size.Minimum.Height;
            Content.HeightRequest = System.Math.Max(minHeight, measuredHeight);
        }

        /// <summary>
        /// Previous gets a filled ellipse with a white checkmark SVG layered on top, Current gets
        /// an outline ellipse, and any other state gets an empty ellipse.
        /// </summary>
        private View BuildProgressDot(Progress progress, int index)
        {
            Style style = progress switch
            {
                Progress.Previous => Application.Current.Resources.GetStyle("ProgressFilledEllipse"),
                Progress.Current => Application.Current.Resources.GetStyle("ProgressOutlineEllipse"),
                _ => Application.Current.Resources.GetStyle("ProgressEmptyEllipse")
            };

            var dot = new Grid
            {
                Children =
                {
                    new Ellipse {Style = style},
                }
            };

            if (progress == Progress.Previous)
            {
                Style check = Application.Current.Resources.GetStyle("ProgressCheckSvg");
                string checkSvg = SVGServices.LoadFromResource("RenneDex.Graphics.Checkmark_White.svg");
                var svg = new SVGControl {Style = check};
                svg.SetSVG(new System.Tuple<List<string>, string>(null, checkSvg),
                    Controls.ViewModels.SvgDataType.SvgImage, Color.Black);
                dot.Children.Add(svg);
            }

            Grid.SetColumn(dot, 0);
            Grid.SetRow(dot, index * 2);
            return dot;
        }

        private View BuildProgressLine(Progress progress, int index)
        {
            Style style = progress switch
            {
                Progress.Previous => Application.Current.Resources.GetStyle("ProgressFilledLine"),
                _ => Application.Current.Resources.GetStyle("ProgressEmptyLine")
            };

            var line = new BoxView {Style = style};
            Grid.SetColumn(line, 0);
            // Places the line on the odd row between dot rows i-1 and i; for index 1 that is row
            // 1.
            Grid.SetRow(line, index * 2 - 1);
            return line;
        }
    }

    public class ProgressItem<T>
    {
        public Progress State { get; set; }

        public T Item { get; set; }
    }
}
