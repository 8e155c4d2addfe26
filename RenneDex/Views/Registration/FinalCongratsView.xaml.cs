/*
 * Page code-behind that keeps the supplied view model as its binding source, so the XAML button
 * reaches NextCommand, and sets ExecuteNext on it each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalCongratsView : ContentPage
    {
        readonly FinalCongratsViewModel viewModel;

        public FinalCongratsView(FinalCongratsViewModel vm)
        {
            InitializeComponent();

            // With a null view model the page has no binding source, so the button's command binds
            // to nothing.
            if (vm != null)
            {

                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel != null)
            {
                // Set on every appearance, not only the first.
                viewModel.ExecuteNext = true;
            }
        }
    }
}
