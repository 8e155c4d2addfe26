/*
 * Binds the page to a forgot-password view model, either passed in or resolved from the container
 * on first appearance, and routes auth code entry text changes to it only while the page is
 * visible.
 */
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassView
    {
        private ForgotPassViewModel viewModel;

        /// <summary>
        /// A null vm leaves the binding context unset until OnAppearing resolves one.
        /// </summary>
        public ForgotPassView(ForgotPassViewModel vm)
        {
            InitializeComponent();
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
                viewModel = AutoFacResolver.Resolve<ForgotPassViewModel>();
                BindingContext = viewModel;
            }

            // Removed again in OnDisappearing, so repeated appearances don't stack handlers.
            AuthCodeEntry.TextChanged += viewModel.AuthCodeChanged;
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                AuthCodeEntry.TextChanged -= viewModel.AuthCodeChanged;
                viewModel.Dispose();
            }
            base.OnDisappearing();
        }
    }
}
