/*
 * Xamarin.Forms page that builds its compiled XAML layout and, when given a view model, binds the
 * page's controls to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.FLEP;

namespace RenneDex.Views.FLEP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FLEPNameView : ContentPage
    {
        readonly FLEPNameViewModel viewModel;

        public FLEPNameView(FLEPNameViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves both the viewModel field and BindingContext unset.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
