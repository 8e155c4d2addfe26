/*
 * Xamarin.Forms page that loads its compiled XAML layout and, when given a view model, keeps it
 * and binds the page to it.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FLEPView : ContentPage
    {
        private readonly FLEPViewModel viewModel;

        public FLEPView(FLEPViewModel vm)
        {
            InitializeComponent();

            // With a null view model, the field stays null and BindingContext is left unchanged.
            if(vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }
    }
}
