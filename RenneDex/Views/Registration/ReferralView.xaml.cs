/*
 * Code-behind for a referral page that binds to an optional view model, sets its ExecuteNext flag
 * and logs a tracking event each time the page appears, and forwards picker selection changes to
 * the view model.
 */
using System;
using RenneDex.Controls;
using RenneDex.ViewModels.Registration;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferralView : ContentPage
    {
        /// <summary>
        /// Stays null when the constructor gets null, so every handler checks it before use.
        /// </summary>
        private readonly ReferralViewModel viewModel;

        public ReferralView(ReferralViewModel vm)
        {
            InitializeComponent();
            if (vm != null)
            {
                this.viewModel = vm;
                this.BindingContext = this.viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.viewModel != null)
                viewModel.ExecuteNext = true;
            // Runs on every appearance, so one tracking event is sent per visit, tagged with the
            // device id.
            DependencyService.Get<DeviceInterface.ICleverTapService>().TrackEvent("Viewed Referral screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
        }

        private void ReferralList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.viewModel != null)
            {
                this.viewModel.SelectedIndexChanged(sender, e);
            }
        }

        private void ReferralList_Focused(object sender, FocusEventArgs e)
        {
            // A negative index means nothing is selected yet, so the picker's title is blanked
            // once it gains focus.
            if (this.ReferralList.SelectedIndex < 0)
                this.ReferralList.Title = string.Empty;
        }
    }
}
