/*
 * Page that binds to the view model passed to its constructor and asks it for display text each
 * time the page appears.
 */
using RenneDex.ViewModels.Training.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RemindersPrimerView : ContentPage
	{
		public RemindersPrimerViewModel ViewModel { get; }

		public RemindersPrimerView(RemindersPrimerViewModel viewModel)
		{
			InitializeComponent();

			BindingContext = ViewModel = viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Runs on every appearance, not only the first, so the text is fetched again when the
			// user comes back to this page.
			ViewModel.GetDisplayText();
		}
	}
}
