using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    /// <summary>
    /// Represents the page displaying the welcome screen for Branelin application.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeToBranelinView : ContentPage
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="WelcomeToBranelinView"/> class.
        /// </summary>
        /// <param name="vm">
        /// ViewModel responsible for managing the data and logic of the welcome screen.
        /// </param>
        public WelcomeToBranelinView(WelcomeToBranelinViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                viewModel = vm;
                viewModel.Logo = Logo;
                BindingContext = viewModel;
            }

            EyeSvg.AssignOnTappedHandler(EyeSVG_OnTappedEvent);
        }

        private readonly WelcomeToBranelinViewModel viewModel;

        /// <summary>
        /// Invoked when the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            EmailEntry.TextChanged += viewModel.EmailTextChanged;
            PasswordEntry.TextChanged += viewModel.PasswordTextChanged;
        }

        /// <summary>
        /// Invoked when the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            EmailEntry.TextChanged -= viewModel.EmailTextChanged;
            PasswordEntry.TextChanged -= viewModel.PasswordTextChanged;

            base.OnDisappearing();
        }

        private void EyeSVG_OnTappedEvent(object sender, EventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.ShowCommand.Execute(null);
                if (string.IsNullOrEmpty(PasswordEntry.Text) == false)
                {
                    PasswordEntry.CursorPosition = PasswordEntry.Text.Length;
                }
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            ForgotOrShowPassword.IsVisible = false;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            ForgotOrShowPassword.IsVisible = true;
        }

        private void EmailEntry_OnCompleted(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (LocationPicker.IsFocused)
                {
                    LocationPicker.Unfocus();
                }
                LocationPicker.Focus();
            });
        }
    }
}
