/*
 * Shows a region picker page bound to the supplied view model, wiring the picker's selection
 * events to it only while the page is visible.
 */
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    /// <summary>
    /// SelectRegionView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectRegionView
    {
        private readonly SelectRegionViewModel viewModel;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="vm">Input ViewModel</param>
        public SelectRegionView(SelectRegionViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves the page unbound, and both lifecycle overrides then skip
            // their event wiring.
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
                // Subscribed on each appearance and removed in OnDisappearing, so repeated visits
                // never stack duplicate handlers.
                Picker.SelectedIndexChanged += viewModel.SelectedIndexChanged;
                // Reset to true on every appearance.
                viewModel.ExecuteNext = true;
            }
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                Picker.SelectedIndexChanged -= viewModel.SelectedIndexChanged;
            }

            base.OnDisappearing();
        }
    }
}
