/*
 * Page that shows its XAML layout bound to the view model passed in.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuizPrimerView : ContentPage
	{
		public QuizPrimerView(QuizPrimerViewModel viewModel)
		{
			// Set before InitializeComponent, so elements inherit it as the XAML builds them.
			BindingContext = viewModel;
			InitializeComponent();
		}
	}
}
