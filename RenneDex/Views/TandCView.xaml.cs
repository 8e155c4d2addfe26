/*
 * Hosts a page whose view model is either passed to the constructor or, if that is null, resolved
 * from AutoFacResolver when the page appears. Either way the view model gets the page's WebView
 * and becomes the binding context, and WebView navigation events are forwarded to it.
 */
using RenneDex.Services;
using RenneDex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TandCView : ContentPage
    {
        private TandCViewModel viewModel;

        public TandCView(TandCViewModel vm)
        {
            InitializeComponent();
            if (vm != null)
            {
                viewModel = vm;
                // Hands the view model the WebView declared in XAML so it can act on the control
                // directly.
                viewModel.WebView = WebView;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<TandCViewModel>();
                viewModel.WebView = WebView;

                BindingContext = viewModel;
            }
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            base.OnDisappearing();
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Events arriving before OnAppearing has supplied a view model are dropped.
            if (viewModel != null)
            {
                viewModel.WebView_Navigating(sender, e);
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.WebView_Navigated(sender, e);
            }
        }
    }
}
