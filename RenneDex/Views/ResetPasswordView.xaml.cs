/*
 * A password-reset popup that binds to a ResetPasswordViewModel, taken from the constructor or
 * resolved from the AutoFac container when the popup appears, and disposes it when the popup
 * disappears. When the second password field gains focus, it validates the first field and shows
 * or clears an error label.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Services.Validators;
using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordView : PopupPage
    {
        private ResetPasswordViewModel viewModel;
        public ResetPasswordView(ResetPasswordViewModel vm)
        {
            InitializeComponent();
            // A null view model is left unset here so that OnAppearing resolves one.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<ResetPasswordViewModel>();
                BindingContext = viewModel;
            }
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            base.OnDisappearing();
        }

        private void Password1_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Focusing the first field again clears any earlier error so the user can retype.
            PasswordError.Text = "";
            PasswordError.IsVisible = false;
        }

        private void Password2_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Validation runs only when the event reports that focus was gained.
            if (e.IsFocused)
            {
                var validator = new PasswordValidationCollection();
                var result = validator.Validate(new ValidPassword { Password = Password1.Text });
                if (!result.IsValid)
                {
                    // Any failed rule shows the same minimum-length message.
                    PasswordError.Text = Strings.AppResources.ResetPassword_MinCharError;
                    PasswordError.IsVisible = true;
                }
                else
                {
                    PasswordError.Text = "";
                    PasswordError.IsVisible = false;
                }
            }
        }
    }
}
