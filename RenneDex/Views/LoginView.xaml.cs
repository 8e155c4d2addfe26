/*
 * Code-behind for a login page that binds to a supplied view model and draws the SVG logo, tinted
 * with the branelin_green resource, each time the page appears. Entry text and picker selection
 * changes go to the view model only while the page is shown. Tapping the eye icon runs the view
 * model's show command, and focusing the entry hides the logo and the link below it.
 */
using System;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        private readonly LoginViewModel viewModel;

        public LoginView(LoginViewModel vm)
        {
            InitializeComponent();
            // A null view model leaves the binding context unset.
            if(vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SVGServices.LoadImageFromFile(Logo, "RenneDex.Graphics.Logo.svg", (Color)Application.Current.Resources["branelin_green"]);
            // These handlers are detached in OnDisappearing, so repeated appearances do not stack
            // duplicate subscriptions.
            Entry.TextChanged += viewModel.EntryTextChanged;
            Picker.SelectedIndexChanged += viewModel.SelectedIndexChanged;
        }

        protected override void OnDisappearing()
        {
            Entry.TextChanged -= viewModel.EntryTextChanged;
            Picker.SelectedIndexChanged -= viewModel.SelectedIndexChanged;
            base.OnDisappearing();
        }

        private void EyeSVG_OnTappedEvent(object sender, EventArgs e)
        {
            // Only the Pressed phase of the touch acts, so one tap runs the command once.
            if (e is TouchTracking.TouchActionEventArgs args
                && args.Type == TouchTracking.TouchActionType.Pressed
                && viewModel != null)
            {
                viewModel.ShowCommand.Execute(null);

                if (!String.IsNullOrEmpty(Entry.Text))
                {
                    // Moves the cursor to the end after the command runs: with 8 characters, it
                    // lands at position 8.
                    Entry.CursorPosition = Entry.Text.Length;
                }
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Entry_Unfocused shows both of these again.
            Logo.IsVisible = false;
            ForgotOrShowPassword.IsVisible = false;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Logo.IsVisible = true;
            ForgotOrShowPassword.IsVisible = true;
        }
    }
}
