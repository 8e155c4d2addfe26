/*
 * Code-behind page that binds an optional view model, attaches a keyboard effect to the zip code
 * entry, and on each appearance waits briefly, focuses that entry, sets the view model's
 * ExecuteNext flag and tracks a view event with the device id.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZipCodeView : ContentPage
    {
        private ZipCodeViewModel viewModel;

        public ZipCodeView(ZipCodeViewModel vm)
        {
            InitializeComponent();

            // With a null vm no binding context is set, and OnAppearing skips the flag.
            if (vm != null)
            {
                this.viewModel = vm;
                this.BindingContext = viewModel;
            }

            this.ZipCode.Effects.Add(Effect.Resolve("Effects.KeyboardEntryEffect"));
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // ConfigureAwait(true) resumes on the captured UI context, so Focus below runs there
            // after the 250 ms delay.
            await Task.Delay(250).ConfigureAwait(true);

            this.ZipCode.Focus();

            if (viewModel != null)
            {
                this.viewModel.ExecuteNext = true;
            }

            DependencyService.Get<DeviceInterface.ICleverTapService>().TrackEvent("Viewed Zip Code screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
        }
    }
}
