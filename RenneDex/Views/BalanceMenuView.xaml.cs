/*
 * Code-behind for a compiled XAML page that keeps an injected popup service and binds the page to
 * a supplied view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels;
using RenneDex.Services;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceMenuView : ContentPage
    {
        BalanceMenuViewModel viewModel;
		readonly IPopupService _popupService;

		public BalanceMenuView(BalanceMenuViewModel vm, IPopupService popupService)
		{
			_popupService = popupService;
			InitializeComponent();

			// With a null vm, viewModel stays null and BindingContext is left unset.
			if (vm != null)
			{
				viewModel = vm;
				BindingContext = viewModel;
			}
		}
    }
}
