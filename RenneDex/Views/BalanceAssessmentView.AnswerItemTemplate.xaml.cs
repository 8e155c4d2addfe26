/*
 * Builds the page and the row used for each answer in its lists. Each row is a radio button bound
 * to an answer item's AnswerText and, in both directions, to its IsSelected flag. Below the button
 * sits an italic sub-caption that shows only when SubCaptionText has text. Converters and styles
 * are looked up by key, first in the page's resources and then in the application's. SelectedDate
 * reads and writes the score date picker directly.
 */
using RenneDex.Controls;
using RenneDex.Extensions;
using RenneDex.ViewModels;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RenneDex.ViewModels.BalanceAssessmentViewModel;
using RadioButton = RenneDex.Controls.RadioButton;

namespace RenneDex.Views
{
    public partial class BalanceAssessmentView : ContentPage
    {
        public BalanceAssessmentView()
        {
            InitializeComponent();
        }

        public DateTime SelectedDate
        {
            // Any failure reading or writing the picker is rethrown as ArgumentException, with the
            // original exception kept as its inner exception.
            get
            {
                try { return ScoreDatePicker.Date; }
                catch (Exception e) { throw new ArgumentException("getter() => 'WORKED!!!' => " + e.GetType().FullName + " => " + e.Message, e); }
            }
            set
            {
                try { ScoreDatePicker.Date = value; }
                catch (Exception e) { throw new ArgumentException("setter(" + value + ") => 'NOK!!!' => " + e.GetType().FullName + " => " + e.Message, e); }
            }

        }

        /// <summary>
        /// Each read creates a new DataTemplate. CreateAnswerItem runs once for every row the list
        /// builds, so each row gets its own controls and bindings.
        /// </summary>
        public DataTemplate AnswerItemTemplate => new DataTemplate(CreateAnswerItem);

        private object CreateAnswerItem()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var radioButton = new RadioButton();
            radioButton.SetBinding(RadioButton.TitleProperty, new Binding("AnswerText"));
            // TwoWay lets a tap on the button write IsSelected back to the answer item.
            radioButton.SetBinding(RadioButton.IsCheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));
            radioButton.SetValue(RadioButton.BorderImageSourceProperty, "Branelin9RadioBorder");
            radioButton.SetValue(RadioButton.CheckmarkImageSourceProperty, "Branelin9RadioChecked");
            radioButton.LabelStyle = (Style)FindResource("GenderRadioText");
            radioButton.SetValue(RadioButton.MaxLinesProperty, 4);
            radioButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            radioButton.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolToAnswerBackgroundColorConverter")));
            // IsEnabled is driven by IsSelected through the BoolInverterConverter resource.
            radioButton.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolInverterConverter")));
            radioButton.SetValue(VisualElement.WidthRequestProperty, 1920d);
            radioButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 10, 0, 10));
            layout.Children.Add(radioButton);

            var subCaption = new DefaultBranelinLabel();
            subCaption.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SubCaptionText", converter: (IValueConverter)FindResource("StringHasTextToBoolConverter")));
            subCaption.SetBinding(Label.TextProperty, new Binding("SubCaptionText"));
            subCaption.SetValue(Label.FontFamilyProperty, "ItalicFont");
            subCaption.SetValue(Label.FontSizeProperty, 18d);
            subCaption.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 10));
            layout.Children.Add(subCaption);

            return layout;
        }

        /// <summary>
        /// A key found in the page's resources takes precedence over the same key in the
        /// application's resources.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
