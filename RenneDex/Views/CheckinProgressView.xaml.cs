/*
 * Code-behind for a check-in progress page that binds a view model and hands it the page's chart
 * control, and also the scroll view when the model comes through the constructor. The model is
 * either passed to the constructor or resolved through AutoFacResolver when the page first
 * appears, and is disposed whenever the page disappears.
 */
using Autofac;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressView : ContentPage
    {
        public CheckinProgressViewModel ViewModel = default;

        public ProgressView(CheckinProgressViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                // One instance serves as both binding context and field, so a non-null field makes
                // OnAppearing skip resolution.
                BindingContext = ViewModel = vm;
                ViewModel.BranelinScrollView = BranelinScrollView;

                vm.StandupChartView = StandupProgressChart;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel == null)
            {
                // Reached only when the constructor received null.
                BindingContext = ViewModel = AutoFacResolver.Resolve<CheckinProgressViewModel>();
                ViewModel.StandupChartView = StandupProgressChart;
            }
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, before the base handling.
            ViewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
