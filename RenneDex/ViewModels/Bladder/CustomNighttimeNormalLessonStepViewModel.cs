/*
 * Step screen whose continue command only reports the step as completed, passing null for both
 * arguments.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Bladder
{
	public class CustomNighttimeNormalLessonStepViewModel : BaseStepViewModel
	{
		public ICommand ContinueCommand { get; }

		public CustomNighttimeNormalLessonStepViewModel()
		{
			ContinueCommand = new Command(ExecuteContinueCommand);
		}

		private void ExecuteContinueCommand() => StepCompleted?.Invoke(null, null);
	}
}
