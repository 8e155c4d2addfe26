/*
 * Shows the tutorial page with a TutorialViewModel as its binding context, taken from the
 * constructor or, if none was given, resolved through AutoFacResolver on first appearance. Each
 * appearance sets Executing to false, and each disappearance disposes the view model.
 */
using RenneDex.Controls;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialView : ContentPage
    {
        private TutorialViewModel viewModel;
        public TutorialView (TutorialViewModel vm)
        {
            InitializeComponent ();
            // A null argument leaves viewModel unset, so OnAppearing resolves one instead.
            if (vm != null)
            {
                this.viewModel = vm;
                this.BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<TutorialViewModel>();
                BindingContext = viewModel;
            }
            // Runs on every appearance, not only the first.
            viewModel.Executing = false;
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
