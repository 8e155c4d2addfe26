/*
 * A tip card: TitleText over DescriptionText in a rounded frame.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class EducationTipCardView : ContentView
    {
        /// <summary>
        /// Each callback writes only its own label; _title and _description exist by then because
        /// field initializers run before any property can be set.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(EducationTipCardView), null,
                propertyChanged: (b, o, n) => ((EducationTipCardView)b)._title.Text = (string)n);
        public static readonly BindableProperty DescriptionTextProperty =
            BindableProperty.Create(nameof(DescriptionText), typeof(string), typeof(EducationTipCardView), null,
                propertyChanged: (b, o, n) => ((EducationTipCardView)b)._description.Text = (string)n);

        private readonly DefaultBranelinLabel _title = new DefaultBranelinLabel { AutomationId = "TipTitle", FontAttributes = FontAttributes.Bold };
        /// <summary>
        /// Auto-sizing is off so long tip text keeps its font size.
        /// </summary>
        private readonly DefaultBranelinLabel _description = new DefaultBranelinLabel { AutomationId = "TipDescription", AutoSizeText = false };

        public EducationTipCardView()
        {
            // The vertical margin of 5 on each card puts at least 10 units between two tip cards
            // stacked one after another.
            Content = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                Margin = new Thickness(0, 5),
                Content = new StackLayout { Children = { _title, _description } }
            };
        }

        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public string DescriptionText { get => (string)GetValue(DescriptionTextProperty); set => SetValue(DescriptionTextProperty, value); }
    }
}
