/*
 * Shows an activity popup while a web view navigates and hides it once navigation ends, using the
 * injected popup service.
 */
using System;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsView : ContentPage
    {
        private readonly IPopupService _popupService;

        public TermsAndConditionsView(IPopupService popupService)
        {
            // Assigned before the XAML loads, so a navigation event raised during loading already
            // finds the service set.
            _popupService = popupService;

            InitializeComponent();
        }

        private async void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false);
        }

        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Pairs with the show call in the navigating handler.
            _popupService.HideActivityPopup();
        }
    }
}
