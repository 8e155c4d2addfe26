/*
 * Builds the page and hands its named XAML controls to the given view model, which then works on
 * them directly.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Training;

namespace RenneDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DotsView : ContentPage
	{
		public DotsView(DotsViewModel vm)
		{
			InitializeComponent();

			if (vm != null)
			{
				BindingContext = vm;
				// These assignments need InitializeComponent to have run first, since the named
				// controls are only created there.
				vm.DotsLayout = DotsLayout;
				vm.TimerView = ExerciseTimer;
				vm.MemorizeLabel = MemorizeLabel;
				vm.InputLabel = InputLabel;
			}
		}
	}
}
