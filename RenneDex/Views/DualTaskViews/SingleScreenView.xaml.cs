/*
 * Page that binds a supplied view model, gives it the ExerciseSVG element, and calls ForceUpdate
 * on BranelinScrollView whenever the page appears.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.DualTaskViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleScreenView : ContentPage
    {
        private readonly SingleScreenViewModel viewModel;

        public SingleScreenView(SingleScreenViewModel vm)
        {
            InitializeComponent();

            // A null vm leaves the page with no binding context.
            if(vm != null)
            {
                viewModel = vm;
                // Needs InitializeComponent first, since that creates ExerciseSVG from the XAML.
                viewModel.SVGControl = ExerciseSVG;
                BindingContext = viewModel;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BranelinScrollView.ForceUpdate();
        }
    }
}
