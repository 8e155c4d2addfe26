/*
 * Xamarin.Forms page that takes a LanguageViewModel in its constructor, binds to it, and sets its
 * IsExecuting flag to false each time the page appears.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageView : ContentPage
    {
        private readonly LanguageViewModel _viewModel;

        /// <summary>
        /// Use New Constructor.
        /// </summary>
        /// <param name="viewModel">Current view model context.</param>
        public LanguageView(LanguageViewModel viewModel)
        {
            InitializeComponent();
            // One instance serves as both binding source and field, so the reset in OnAppearing
            // reaches the object the bindings use.
            BindingContext = _viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including returns from pages navigated to later, and
            // before the base handler.
            _viewModel.IsExecuting = false;
            base.OnAppearing();
        }
    }
}
