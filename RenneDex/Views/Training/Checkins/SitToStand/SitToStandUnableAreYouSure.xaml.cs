/*
 * Page code-behind that binds the injected view model and sets its ExecuteAnswer flag to true
 * whenever the page appears.
 */
using RenneDex.ViewModels.Training.SitToStand;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Checkins.SitToStand
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitToStandUnableAreYouSure : ContentPage
    {
        private readonly SitToStandUnableAreYouSureViewModel viewModel;
        public SitToStandUnableAreYouSure(SitToStandUnableAreYouSureViewModel vm)
        {
            InitializeComponent();

            // A null vm leaves the field and BindingContext unset, so OnAppearing then skips the
            // flag.
            if (vm != null)
            {
                viewModel = vm;

                this.BindingContext = viewModel;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel != null)
            {
                // Runs on every appearance, not only the first.
                viewModel.ExecuteAnswer = true;
            }
        }
    }
}
