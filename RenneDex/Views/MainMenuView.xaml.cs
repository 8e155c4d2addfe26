/*
 * Builds the page, then, only for a non-null view model, hands it the page's StackLayout and binds
 * the page to it.
 */
using RenneDex.Controls;
using RenneDex.ViewModels;
using Xamarin.Forms;

namespace RenneDex.Views
{
    public partial class MainMenuView : ContentPage
    {
        MainMenuViewModel viewModel;

        public MainMenuView(MainMenuViewModel vm)
        {
            InitializeComponent();
            if (vm != null)
            {
                // With a null argument, viewModel stays null and BindingContext is left unset.
                viewModel = vm;
                viewModel.StackLayout = StackLayout;
                BindingContext = viewModel;
            }
        }
    }
}
