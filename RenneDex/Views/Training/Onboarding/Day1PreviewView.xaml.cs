/*
 * Page that shares its instruction-steps layout and animation element with the view model it is
 * given, then hands exercise setup to that view model.
 */
using RenneDex.Models.BranelinAPI;
using RenneDex.ViewModels.Training.Onboarding;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.DataAccess.Models;

namespace RenneDex.Views.Training.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Day1PreviewView : ContentPage
	{
		readonly Day1PreviewViewModel _viewModel;

		public Day1PreviewView(Day1PreviewViewModel viewModel)
		{
			InitializeComponent();

			BindingContext = _viewModel = viewModel;
			// Runs after InitializeComponent, which creates the named layout.
			viewModel.InstructionsLayout = InstructionStepsLayout;
		}

		/// <summary>
		/// ConfigureAwait(true) resumes on the captured context after the view model finishes.
		/// </summary>
		public async Task InitializeAsync(Exercise exercise) => await _viewModel.InitializeAsync(exercise, AnimationSvg).ConfigureAwait(true);
	}
}
