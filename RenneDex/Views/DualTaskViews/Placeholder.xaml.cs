/*
 * A page that binds to a PlaceholderViewModel, taken from the constructor or, if none was passed,
 * resolved through AutoFacResolver on appearing, and disposed on disappearing.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.DualTaskViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Placeholder : ContentPage
    {
        PlaceholderViewModel viewModel;

        public Placeholder(PlaceholderViewModel vm)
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
            // Resolves only when the constructor got null, so a passed-in view model is kept.
            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<PlaceholderViewModel>();
                BindingContext = viewModel;
            }

        }

        protected override void OnDisappearing()
        {
            // Relies on OnAppearing having set viewModel first.
            viewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
