/*
 * Shows the stop-exercise page, binding it to a view model passed to the constructor or, if none
 * was passed, resolved from the container on first appearance. Each appearance redraws the logo in
 * the app's green resource colour and forces the scroll view to update; disappearing disposes the
 * view model.
 */
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopExerciseView : ContentPage
    {
        StopExerciseViewModel viewModel;

        public StopExerciseView(StopExerciseViewModel vm)
        {
            InitializeComponent();
            
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(viewModel == null)
            {
                // This runs only when the constructor received null, and only on the first
                // appearance.
                viewModel = AutoFacResolver.Resolve<StopExerciseViewModel>();
                BindingContext = viewModel;
            }
            SVGServices.LoadImageFromFile(Logo, "RenneDex.Graphics.branelin-logomark-moss.svg",
                (Color)Application.Current.Resources["branelin_green"]);

            BranelinScrollView.ForceUpdate();
        }

        protected override void OnDisappearing()
        {
            // The field keeps this disposed instance, so a later OnAppearing will not resolve a
            // new one.
            viewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
