/*
 * Backs a XAML page that binds to the view model passed to its constructor, and puts input focus
 * on the Email control each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmEmailView : ContentPage
    {
        private readonly ConfirmEmailViewModel _viewModel;

        public ConfirmEmailView(ConfirmEmailViewModel vm)
        {
            InitializeComponent();

            // The same view model instance is both the binding context and the stored field.
            BindingContext = _viewModel = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Email.Focus();
        }
    }
}
