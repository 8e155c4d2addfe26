/*
 * Code-behind for an onboarding page that binds the injected view model on construction and calls
 * its Initialize method on every appearance.
 */
using RenneDex.Controls;
using RenneDex.Models.BuiltIn;
using RenneDex.ViewModels.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroToBranelinView : ContentPage
    {
        private readonly IntroToBranelinViewModel _viewModel;

        public IntroToBranelinView(IntroToBranelinViewModel viewModel)
        {
            // Assigned before InitializeComponent, so the XAML bindings already see the view model
            // when they are created.
            BindingContext = _viewModel = viewModel;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Runs each time the page appears, not only once.
            _viewModel.Initialize();
            base.OnAppearing();
        }
    }
}
