/*
 * Xamarin.Forms page that receives its view model through the constructor and binds its compiled
 * XAML to it.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChallengeSkippedView : ContentPage
    {
        public ChallengeSkippedViewModel ViewModel { get; }
        public ChallengeSkippedView (ChallengeSkippedViewModel viewModel)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the loaded XAML bindings resolve against this
            // same view model instance.
            BindingContext = ViewModel = viewModel;
        }
	}
}
