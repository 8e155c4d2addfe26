/*
 * Code-behind for a page that binds its XAML to the given view model, hides the navigation bar,
 * and reloads the user's balance commitment whenever it appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using RenneDex.Utilities;
using RenneDex.ViewModels.Menu;

namespace RenneDex.Views.Commitments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceCommitmentView : ContentPage
	{
		public BalanceCommitmentViewModel ViewModel {get;}

        public BalanceCommitmentView (BalanceCommitmentViewModel viewModel)
		{
			InitializeComponent ();

            // One instance serves as both binding source and ViewModel, so the load in OnAppearing
            // updates what the bindings show.
            BindingContext = ViewModel = viewModel;

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
		}

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await ViewModel.GetUserBalanceCommitment();
        }
    }
}
