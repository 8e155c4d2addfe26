/*
 * Registration page that binds the given view model, and on each appearance sets its ExecuteNext
 * flag to true and logs a "Viewed Gender screen" event with the device id.
 */
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenderRaceView : ContentPage
    {
        private readonly GenderRaceViewModel viewModel;

        public GenderRaceView(GenderRaceViewModel vm)
        {
            InitializeComponent();

            // With a null argument, neither the field nor BindingContext is set, so OnAppearing
            // skips the flag.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel != null)
            {
                // Runs on every appearance, including returns to this page.
                viewModel.ExecuteNext = true;
            }

            DependencyService.Get<DeviceInterface.ICleverTapService>()

                             .TrackEvent("Viewed Gender screen", "DeviceId",
                              AutoFacResolver.Resolve<App>().GetDeviceId);
        }
    }
}
