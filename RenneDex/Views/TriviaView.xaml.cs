/*
 * Builds a Xamarin.Forms trivia page that gives its view model an SVG control and two callbacks,
 * so the view model can have the page rebuild the question label. Each callback clears its grid
 * and adds one centred label, styled from an application resource when one exists. When the
 * constructor gets a null view model, nothing is wired and no binding context is set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriviaView : ContentPage
    {
        private TriviaViewModel viewModel;

        public TriviaView(TriviaViewModel vm)
        {
            InitializeComponent();
            if (vm != null)
            {
                this.viewModel = vm;
                this.viewModel.SvgControl = this.ExerciseSvg;
                this.viewModel.Create4QtQuestion = this.Create4QtQuestion;
                this.viewModel.Create3QtQuestion = this.Create3QtQuestion;
                BindingContext = viewModel;
            }
        }
        private void Create4QtQuestion(string text)
        {
            // Clearing first means each call replaces the previous question, so the grid holds
            // exactly one label afterwards.
            FourQtQuestionGrid.Children.Clear();
            // If the style resource is missing, an empty style for the label type is used instead,
            // so the cast below always receives a Style.
            if (!Application.Current.Resources.TryGetValue("4QTTriviaText", out var style))
            {
                style = new Style(typeof(Controls.DefaultBranelinLabel));
            }
            Controls.DefaultBranelinLabel label = new Controls.DefaultBranelinLabel
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)style
            };
            FourQtQuestionGrid.Children.Add(label);
            label.IsVisible = false;
            label.IsVisible = true;
        }
        private void Create3QtQuestion(string text)
        {
            ThreeQtQuestionGrid.Children.Clear();
            if (!Application.Current.Resources.TryGetValue("TriviaText", out var style))
            {
                style = new Style(typeof(Controls.DefaultBranelinLabel));
            }
            // Unlike the four-option label, this one uses the TriviaText resource and is limited
            // to three lines.
            Controls.DefaultBranelinLabel label = new Controls.DefaultBranelinLabel
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)style,
                MaxLines = 3
            };
            ThreeQtQuestionGrid.Children.Add(label);
        }
    }
}
