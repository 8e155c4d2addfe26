/*
 * Builds the card used for each answer in the bladder assessment's answer list: a label, an
 * anatomy image, a separator and a radio button bound two-way to the answer's IsSelected. Tapping
 * the card or the image sends that card's radio button to the TapCommand of the element registered
 * as BladderAssessment.
 */
using RenneDex.Controls;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
	public partial class BladderAssessmentView : ContentPage
	{
		/// <summary>
		/// Builds only the layout; unlike the constructor taking a view model, it sets no binding
		/// context, no answer template and no callbacks.
		/// </summary>
		public BladderAssessmentView()
		{
			InitializeComponent();
		}

		// Card shown for each BladderAssessmentAnswerViewModel.
		private View CreateAnswerView()
		{
			// Looked up by name each time a card is built, and used as the source of both tap
			// command bindings.
			var assessment = FindByName("BladderAssessment");

			var genderRadioButton = new RenneDex.Controls.RadioButton
			{
				StyleId = "GenderRadioButton",
				BorderImageSource = "Branelin9RadioBorder",
				CheckmarkImageSource = "Branelin9RadioChecked",
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 40d
			};
			genderRadioButton.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));

			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand", source: assessment));
			// The parameter is the card's own radio button, so a command that sets IsChecked also
			// updates the answer's IsSelected through the two-way binding.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: genderRadioButton));

			var answerLabel = new DefaultBranelinLabel
			{
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = "RegularFont",
				FontSize = 20d
			};
			answerLabel.SetBinding(Label.TextProperty, new Binding("AnswerText"));

			var anatomyImage = new SVGControl
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			anatomyImage.SetBinding(SVGControl.SVGImageProperty, new Binding("AnatomyImage"));
			// The image carries the same command and parameter as the card's tap gesture, so
			// tapping the image selects the answer the same way.
			anatomyImage.SetBinding(SVGControl.TappedCommandProperty, new Binding("TapCommand", source: assessment));
			anatomyImage.SetBinding(SVGControl.TappedCommandParameterProperty, new Binding(".", source: genderRadioButton));

			var imageFrame = new Frame
			{
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				HasShadow = false,
				HeightRequest = 120d,
				WidthRequest = 120d,
				Content = anatomyImage
			};

			// Page resources are checked first, with application resources as the fallback; the
			// value must be a Color or the cast below throws.
			object separatorColor;
			if (!Resources.TryGetValue("BranelinPlumP200", out separatorColor))
			{
				separatorColor = Application.Current.Resources["BranelinPlumP200"];
			}

			var separator = new BoxView
			{
				HeightRequest = 2d,
				Margin = new Thickness(35d, 0d),
				BackgroundColor = (Color)separatorColor
			};

			var content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 30d
			};
			content.Children.Add(answerLabel);
			content.Children.Add(imageFrame);
			content.Children.Add(separator);
			content.Children.Add(genderRadioButton);

			var card = new Frame
			{
				HasShadow = false,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0d, 30d),
				Content = content
			};
			// The gesture sits on the whole card, so a tap on the label or the separator also
			// selects this answer.
			card.GestureRecognizers.Add(tapGesture);

			return card;
		}
	}
}
