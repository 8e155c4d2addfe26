/*
 * Registration page that binds to an ethnicity view model, sets its ExecuteNext flag each time the
 * page appears, and forwards picker selection changes to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;
using RenneDex.DeviceInterface;
namespace RenneDex.Views.Registration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EthnicityView : ContentPage
	{
        private readonly EthnicityViewModel viewModel;
		/// <summary>
		/// A null vm leaves both viewModel and BindingContext unset, so the handlers below skip
		/// forwarding.
		/// </summary>
		public EthnicityView (EthnicityViewModel vm)
		{
			InitializeComponent ();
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
                viewModel.ExecuteNext = true;
            // Logs each appearance with the device id from the App resolved at call time.
            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Ethnicity screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
        }

        private void EthnicityList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (viewModel != null)
                viewModel.SelectedIndexChanged(sender, e);
        }

        private void EthnicityList_Focused(object sender, FocusEventArgs e)
        {
            // A negative SelectedIndex means nothing is chosen, so the picker's title text is
            // cleared on focus.
            if (EthnicityList.SelectedIndex < 0)
                EthnicityList.Title = string.Empty;
        }
    }
}
