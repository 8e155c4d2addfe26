/*
 * Code-behind for a compiled XAML page that optionally binds itself to a supplied coach view
 * model.
 */
using RenneDex.ViewModels;
using RenneDex.AppTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoachView : ContentPage
    {
        private readonly CoachViewModel viewModel;

        public CoachView(CoachViewModel vm)
        {
            InitializeComponent();
            // When the view model is null, the field stays null and the page gets no binding
            // context.
            if (vm != null)
            {
                this.viewModel = vm;
                BindingContext = viewModel;
            }
        }
    }
}
