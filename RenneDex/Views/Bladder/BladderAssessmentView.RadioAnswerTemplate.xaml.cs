/*
 * Creates the data template for a radio-button answer row in the bladder assessment. Title and
 * checked state come from the answer item. Colors, converters and label style come from named
 * resources. Visibility combines the answer's GenderApplicability with SelectedAnatomy from the
 * nearest BladderAssessmentViewModel.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using RadioButton = RenneDex.Controls.RadioButton;

namespace RenneDex.Views.Bladder
{
	public partial class BladderAssessmentView : ContentPage
	{
		private DataTemplate CreateAnswerItemTemplate()
		{
			// The lambda runs once per item, so every resource lookup below happens when each row
			// is created, not when the template is made.
			return new DataTemplate(() =>
			{
				var radioButton = new RadioButton();

				radioButton.SetBinding(RadioButton.TitleProperty, nameof(BladderAssessmentAnswerViewModel.AnswerText));
				radioButton.SetBinding(RadioButton.IsCheckedProperty, nameof(BladderAssessmentAnswerViewModel.IsSelected), BindingMode.TwoWay);
				radioButton.SetValue(RadioButton.BorderImageSourceProperty, "Branelin9RadioBorder");
				radioButton.SetValue(RadioButton.CheckmarkImageSourceProperty, "Branelin9RadioChecked");
				radioButton.LabelStyle = (Style)FindTemplateResource("AssessmentRadioButtonLabelStyle");
				radioButton.HorizontalOptions = LayoutOptions.StartAndExpand;
				radioButton.SetValue(RadioButton.MaxLinesProperty, 3);

				radioButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding(
					nameof(BladderAssessmentAnswerViewModel.IsSelected),
					converter: (IValueConverter)FindTemplateResource("BoolToAnswerBackgroundColorConverter")));

				// The row is enabled only while its answer is not selected, because IsSelected is
				// inverted.
				radioButton.SetBinding(VisualElement.IsEnabledProperty, new Binding(
					nameof(BladderAssessmentAnswerViewModel.IsSelected),
					converter: (IValueConverter)FindTemplateResource("BoolInverterConverter")));

				radioButton.WidthRequest = 1920d;
				radioButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d, 10d, 0d, 10d));

				var visibilityBinding = new MultiBinding
				{
					Converter = (IMultiValueConverter)FindTemplateResource("GenderApplicabilityToBoolMultiConverter")
				};
				visibilityBinding.Bindings.Add(new Binding("GenderApplicability"));
				// The row's own binding context is the answer item, so SelectedAnatomy is read
				// from the nearest ancestor whose binding context is a BladderAssessmentViewModel.
				visibilityBinding.Bindings.Add(new Binding(
					"SelectedAnatomy",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BladderAssessmentViewModel))));
				radioButton.SetBinding(VisualElement.IsVisibleProperty, visibilityBinding);

				return radioButton;
			});
		}

		/// <summary>
		/// Looks in the page's resources, then the application's, and returns null if neither has
		/// the key; casting null to a style or converter type does not throw.
		/// </summary>
		private object FindTemplateResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;

			return null;
		}
	}
}
