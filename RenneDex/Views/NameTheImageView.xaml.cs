/*
 * Builds the page from its XAML, gives the supplied view model the page's two SVG controls, and
 * makes that view model the page's binding context.
 */
using RenneDex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NameTheImageView : ContentPage
    {
        readonly NameTheImageViewModel viewModel;

        public NameTheImageView(NameTheImageViewModel vm)
        {
            InitializeComponent();

            // With a null view model, the page stays without a binding context.
            if (vm != null)
            {
                viewModel = vm;
                viewModel.SvgControl = ExerciseSVG;
                viewModel.QuestionSvg = QuestionSVG;
                BindingContext = viewModel;
            }
        }
    }
}
