/*
 * Builds the assessment page in code from two sections, both bound to BalanceAssessmentViewModel
 * properties. The intro section holds a Continue button; the question section holds the progress
 * bar, question text, caption and answer controls. Which section shows depends on
 * CurrentViewPhase, whose text is compared with "Intro" or "Assessment", so any other phase hides
 * both. The current question's HasMultiAnswers flag switches between two answer modes: a list of
 * answers with a Next button, or a Yes/No pair that passes true or false to AnswerCommand. The
 * three converters are shared static instances and only convert towards the view.
 */
using System;
using System.Globalization;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    public partial class BalanceAssessmentView : ContentPage
    {
        /// <summary>
        /// One instance of each converter serves every binding, since none of them holds state.
        /// </summary>
        private static readonly IValueConverter PhaseConverter = new ViewPhaseMatchConverter();
        private static readonly IValueConverter InverseConverter = new InverseBoolConverter();
        private static readonly IValueConverter HasTextConverter = new HasTextValueConverter();

        private View CreateAssessmentContent()
        {
            var continueButton = new Button { Text = "Continue" };
            continueButton.SetBinding(Button.CommandProperty, nameof(BalanceAssessmentViewModel.ContinueCommand));

            var introSection = new StackLayout { Children = { continueButton } };
            introSection.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(BalanceAssessmentViewModel.CurrentViewPhase), converter: PhaseConverter, converterParameter: "Intro"));

            var progressBar = new ProgressBar();
            progressBar.SetBinding(ProgressBar.ProgressProperty, nameof(BalanceAssessmentViewModel.AssessmentProgress));

            var questionLabel = new Label();
            questionLabel.SetBinding(Label.TextProperty, "CurrentQuestion.QuestionText");

            var infoCaptionLabel = new Label();
            infoCaptionLabel.SetBinding(Label.TextProperty, "CurrentQuestion.InfoCaptionText");
            // Hidden when the caption is null or empty, so a missing caption leaves no blank line.
            infoCaptionLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentQuestion.InfoCaptionText", converter: HasTextConverter));

            var multiAnswerList = new CollectionView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var answerLabel = new Label();
                    // Binding to "." shows each item itself, through its text form.
                    answerLabel.SetBinding(Label.TextProperty, ".");
                    return answerLabel;
                })
            };
            multiAnswerList.SetBinding(VisualElement.IsVisibleProperty, "CurrentQuestion.HasMultiAnswers");
            multiAnswerList.SetBinding(ItemsView.ItemsSourceProperty, "CurrentQuestion.MultiAnswers");

            var yesButton = new Button { Text = "Yes" };
            yesButton.SetBinding(Button.CommandProperty, nameof(BalanceAssessmentViewModel.AnswerCommand));
            // The fixed CommandParameter of true or false tells AnswerCommand which reply was
            // given.
            yesButton.CommandParameter = true;

            var noButton = new Button { Text = "No" };
            noButton.SetBinding(Button.CommandProperty, nameof(BalanceAssessmentViewModel.AnswerCommand));
            noButton.CommandParameter = false;

            var singleAnswerPanel = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { yesButton, noButton } };
            // Shown when HasMultiAnswers is not true, which is the opposite of the list and the
            // Next button.
            singleAnswerPanel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentQuestion.HasMultiAnswers", converter: InverseConverter));

            var multiAnswerButton = new Button { Text = "Next" };
            multiAnswerButton.SetBinding(VisualElement.IsVisibleProperty, "CurrentQuestion.HasMultiAnswers");
            multiAnswerButton.SetBinding(Button.CommandProperty, nameof(BalanceAssessmentViewModel.MultiAnswerCommand));

            var questionSection = new StackLayout
            {
                Children =
                {
                    progressBar,
                    questionLabel,
                    infoCaptionLabel,
                    multiAnswerList,
                    singleAnswerPanel,
                    multiAnswerButton
                }
            };
            questionSection.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(BalanceAssessmentViewModel.CurrentViewPhase), converter: PhaseConverter, converterParameter: "Assessment"));

            return new StackLayout { Children = { introSection, questionSection } };
        }

        /// <summary>
        /// Compares the bound value's ToString() with the parameter, ordinally and
        /// case-sensitively. For example, an enum value Intro matches "Intro", but a null value
        /// does not, and neither does "intro".
        /// </summary>
        private sealed class ViewPhaseMatchConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value != null && string.Equals(value.ToString(), parameter as string, StringComparison.Ordinal);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Any value that is not a bool equal to true, including null, gives true.
        /// </summary>
        private sealed class InverseBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(value is bool flag && flag);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Gives true only for a non-empty string; null and non-string values give false.
        /// </summary>
        private sealed class HasTextValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !string.IsNullOrEmpty(value as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
