/*
 * Builds the page from its XAML, then hands the view model the page's SVG control and six shape
 * elements and makes it the binding context, so the view model works on those elements directly.
 */
using RenneDex.ViewModels;
using RenneDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShapesView : ContentPage
    {
        private readonly ShapesViewModel viewModel;

        public ShapesView(ShapesViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves the page without a binding context and with the field
            // unset.
            if (vm != null)
            {
                viewModel = vm;
                viewModel.SvgControl = ExerciseSVG;
                viewModel.Shape1 = Shape1;
                viewModel.Shape2 = Shape2;
                viewModel.Shape3 = Shape3;
                viewModel.Shape4 = Shape4;
                viewModel.Shape5 = Shape5;
                viewModel.Shape6 = Shape6;
                BindingContext = viewModel;
            }
        }
    }
}
