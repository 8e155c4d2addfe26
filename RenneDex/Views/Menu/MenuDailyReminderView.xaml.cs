/*
 * Shows the daily reminder page, binds its XAML to the supplied view model, and disposes that view
 * model when the page disappears.
 */
using RenneDex.ViewModels;
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDailyReminderView : ContentPage
    {
        private readonly DailyReminderViewModel viewModel;

        public MenuDailyReminderView(DailyReminderViewModel vm)
		{
			InitializeComponent();

			if (vm != null)
			{
                viewModel = vm;
                // XAML bindings resolve against this view model.
                this.BindingContext = viewModel;
			}
		}

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, before the base handler.
            viewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
