/*
 * Code-behind for a page that hands its view model two callbacks, one to slide the main grid in or
 * out and one to set the page title, then binds the view model to the page. The view model comes
 * from the constructor, or is resolved from the container on appearing if none was given. It is
 * disposed each time the page disappears.
 */
using System;
using System.Threading.Tasks;

using RenneDex.Controls.ViewModels;
using RenneDex.DeviceInterface;
using RenneDex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class STEADIView : ContentPage
	{
        private STEADIViewModel viewModel;
        private readonly App _app;

        public STEADIView(STEADIViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                this.viewModel = vm;
                this.viewModel.SlideAsync = SlideViewInOrOut;
                this.viewModel.SetPageTitle = SetPageTitle;
                BindingContext = this.viewModel;
            }
            _app = AutoFacResolver.Resolve<App>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel == null)
            {
                this.viewModel = AutoFacResolver.Resolve<STEADIViewModel>();
                this.viewModel.SlideAsync = SlideViewInOrOut;
                this.viewModel.SetPageTitle = SetPageTitle;
                BindingContext = this.viewModel;
            }
            DependencyService.Get<ICleverTapService>().TrackEvent("STEADI Started");
        }

        protected override void OnDisappearing()
        {
            this.viewModel.Dispose();
            base.OnDisappearing();
        }

        private async Task SlideViewInOrOut(bool fadeOut, bool rightToLeft)
        {
            // Negative for right-to-left, so sliding out moves the grid to x = -500.
            int direction = rightToLeft ? -1 : 1;
            if (fadeOut)
            {
                // Only slides out over 250 ms; the grid stays off screen until the next slide-in.
                await MainGrid.TranslateTo(500 * direction, 0, 250, Easing.Linear).ConfigureAwait(true);
            }
            else
            {
                // Slide-in hides the grid at once and jumps it to the opposite side (right-to-left
                // puts it at x = +500), then shows it and moves it to 0 over 250 ms.
                await MainGrid.FadeTo(0, 0).ConfigureAwait(true);
                await MainGrid.TranslateTo(500 * (direction * -1), 0, 0, Easing.Linear).ConfigureAwait(true);
                await MainGrid.FadeTo(100, 0).ConfigureAwait(true);
                await MainGrid.TranslateTo(0, 0, 250, Easing.Linear).ConfigureAwait(true);
            }
        }

        private void SetPageTitle(string title)
        {
            _app.SetPageTitle(this, title, null, SvgDataType.SvgImage);
        }
    }
}
