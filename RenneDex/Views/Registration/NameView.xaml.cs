/*
 * Xamarin.Forms page that uses a supplied NameViewModel as its binding context and sets the view
 * model's ExecuteNext flag each time the page appears.
 */
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NameView : ContentPage
    {
        #region member(s)

        private readonly NameViewModel viewModel;

        #endregion

        #region constructor(s)

        public NameView(NameViewModel vm)
        {
            this.InitializeComponent();

            // With a null vm, viewModel stays null and BindingContext is not set, so OnAppearing
            // leaves ExecuteNext untouched.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        #endregion

        #region method(s)

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel != null)
            {
                // Runs on every appearance, not only the first.
                viewModel.ExecuteNext = true;
            }
        }

        #endregion
    }
}
