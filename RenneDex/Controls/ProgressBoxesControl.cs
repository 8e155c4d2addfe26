/*
 * A row of TotalCount equal boxes, the first ProgressCount of them filled (FilledColor) and the
 * rest empty (EmptyColor), each BoxHeightRequest high with CornerRadius corners. The boxes are
 * FilledProgressBoxModel/EmptyProgressBoxModel items laid out by a ProgressBoxTemplateSelector.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    /// <summary>
    /// Every property shares one callback, UpdateBoxes, which rebuilds the whole row.
    /// </summary>
    public class ProgressBoxesControl : StackLayout
    {
        public static readonly BindableProperty ProgressCountProperty = Create(nameof(ProgressCount), typeof(int), 0);
        public static readonly BindableProperty TotalCountProperty = Create(nameof(TotalCount), typeof(int), 0);
        public static readonly BindableProperty EmptyColorProperty = Create(nameof(EmptyColor), typeof(Color), Color.LightGray);
        public static readonly BindableProperty FilledColorProperty = Create(nameof(FilledColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(double), 0d);
        /// <summary>
        /// Defaults do not raise the callback, so no boxes exist until a property is set.
        /// </summary>
        public static readonly BindableProperty BoxHeightRequestProperty = Create(nameof(BoxHeightRequest), typeof(double), 4d);

        public ProgressBoxesControl()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 4;
            // Each template calls CreateBox whenever a box is made, so boxes built after a change
            // pick up the current colour, corner radius and height.
            BindableLayout.SetItemTemplateSelector(this, new ProgressBoxTemplateSelector
            {
                EmptyTemplate = new DataTemplate(() => CreateBox(() => EmptyColor)),
                FilledFormsTemplate = new DataTemplate(() => CreateBox(() => FilledColor))
            });
        }

        public int ProgressCount { get => (int)GetValue(ProgressCountProperty); set => SetValue(ProgressCountProperty, value); }
        public int TotalCount { get => (int)GetValue(TotalCountProperty); set => SetValue(TotalCountProperty, value); }
        public Color EmptyColor { get => (Color)GetValue(EmptyColorProperty); set => SetValue(EmptyColorProperty, value); }
        public Color FilledColor { get => (Color)GetValue(FilledColorProperty); set => SetValue(FilledColorProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double BoxHeightRequest { get => (double)GetValue(BoxHeightRequestProperty); set => SetValue(BoxHeightRequestProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(ProgressBoxesControl), defaultValue,
                propertyChanged: (b, o, n) => ((ProgressBoxesControl)b).UpdateBoxes());

        /// <summary>
        /// The colour comes as a Func so it is read when the box is built, not when the template is
        /// defined; FillAndExpand on every box, with Spacing 4 between them, splits the width into
        /// equal boxes.
        /// </summary>
        private View CreateBox(Func<Color> color) => new BoxView
        {
            Color = color(),
            CornerRadius = CornerRadius,
            HeightRequest = BoxHeightRequest,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        private void UpdateBoxes()
        {
            var boxes = new List<IProgressBoxModel>();
            // Example: TotalCount 5 and ProgressCount 2 give filled, filled, empty, empty, empty.
            // TotalCount 0 or below gives no boxes; ProgressCount above TotalCount fills them all.
            for (int i = 0; i < TotalCount; i++)
                boxes.Add(i < ProgressCount ? new FilledProgressBoxModel() : (IProgressBoxModel)new EmptyProgressBoxModel());
            // A new list each time makes the bindable layout rebuild its children from the
            // templates, which is how colour and size changes reach boxes already shown.
            BindableLayout.SetItemsSource(this, boxes);
        }
    }
}
