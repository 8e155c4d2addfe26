/*
 * Builds a compiled Xamarin.Forms page that, given a non-null view model, passes it the page's
 * ExerciseSVG control and makes it the binding context.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StroopView : ContentPage
    {
        private readonly StroopViewModel viewModel;

        public StroopView(StroopViewModel vm)
        {
            InitializeComponent();

            // With a null argument, the page has no binding context and the field stays null.
            if (vm != null)
            {
                viewModel = vm;
                // ExerciseSVG is only assigned inside InitializeComponent, so this has to come
                // after that call.
                viewModel.SvgControl = this.ExerciseSVG;
                this.BindingContext = viewModel;
            }
        }
    }
}
