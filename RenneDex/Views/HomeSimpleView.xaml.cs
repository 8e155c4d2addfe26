/*
 * Xamarin.Forms page that binds to a HomeSimpleViewModel, taken from the constructor or resolved
 * through AutoFacResolver when the page appears without one; the page's MainCircle element is
 * handed to the view model before binding, and the view model is disposed on disappearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Services;
using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeSimpleView : ContentPage
    {
        private HomeSimpleViewModel viewModel;

        public HomeSimpleView(HomeSimpleViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                viewModel = vm;
                viewModel.MainCircle = MainCircle;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only true when the constructor received null, so a passed-in view model is never
            // replaced.
            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<HomeSimpleViewModel>();
                viewModel.MainCircle = MainCircle;
                BindingContext = viewModel;
            }
        }

        protected override void OnDisappearing()
        {
            // The field is not cleared here, so a later OnAppearing keeps this same instance
            // rather than resolving another.
            viewModel.Dispose();

            base.OnDisappearing();
        }
    }
}
