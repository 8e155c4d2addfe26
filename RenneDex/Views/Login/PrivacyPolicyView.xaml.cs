/*
 * Displays a page bound to the privacy policy view model, showing an activity popup while its web
 * view navigates and hiding it once navigation completes; the two handlers pair up around each
 * page load.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xamarin.Forms;

namespace RenneDex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyView : ContentPage
    {
        private readonly IPopupService _popupService;

        public PrivacyPolicyView(PrivacyPolicyViewModel viewModel, IPopupService popupService)
        {
            // Stored before InitializeComponent so the XAML-wired navigation handlers can already
            // use it.
            _popupService = popupService;
            
            InitializeComponent ();

            BindingContext = viewModel;
        }

        private async void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // The handler is async void because event handlers must return void.
            await _popupService.ShowActivityPopup(false, false);
        }

        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            _popupService.HideActivityPopup();
        }
    }
}
