/*
 * Code-behind for the page: it loads the logo each time the page appears, closes the app through
 * the platform quit service, and can append a marker to the message.
 */
using System;
using RenneDex.DeviceInterface;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDeletionConfirmedView : ContentPage
    {
        public AccountDeletionConfirmedView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(SVGImage, "RenneDex.Graphics.branelin-logo-moss.svg", Color.Black);
            
            base.OnAppearing();
        }

        private void Quit_OnClicked(object sender, EventArgs e)
        {
            DependencyService.Get<IQuitService>().QuitApp();
        }

        public void SetFakeDeleteWarning()
        {
            // Each call appends again, so calling it twice shows the marker twice.
            this.BodyCopy.Text += " -- (FAKE DELETE)";
        }
    }
}
