/*
 * Page whose view model gets the XAML-built CompanyStack, is initialised on each appearance and
 * receives a null selection when the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Controls;
using RenneDex.Strings;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
	

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompanyCodeView : ContentPage
	{
        CompanyCodeViewModel viewModel;
		public CompanyCodeView(CompanyCodeViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                viewModel = vm;
				// This must follow InitializeComponent, which is what creates CompanyStack.
				viewModel.CompanyStack = CompanyStack;
                BindingContext = viewModel;
            }
        }

		protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.Init();
        }

		protected override void OnDisappearing()
        {
            // A null button is passed as the selection when the page goes away.
            viewModel.CheckedCommand(null);
            base.OnDisappearing();
        }

		/// <summary>
		/// Each read builds a new Command that forwards the tapped radio button.
		/// </summary>
		private Command CheckedCommand => new Command<RenneDex.Controls.RadioButton>(
            btn =>
            {
            viewModel.CheckedCommand(btn);
        });
}
}
