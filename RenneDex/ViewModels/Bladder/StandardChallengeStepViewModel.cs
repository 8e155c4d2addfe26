/*
 * A plain content step that shows a heading, localized body text and a warning; its Continue
 * command only hands control to the StepCompleted callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms.Internals;

namespace RenneDex.ViewModels.Bladder
{
	public class StandardChallengeStepViewModel : BaseStepViewModel
	{
		private string _heading;
		private IReadOnlyList<LocalizedTextComponent> _bodyTextComponents;
		private string _warningText;
		public Func<string, string, Task> StepCompleted;

		public ICommand ContinueCommand { get; private set; }
		public bool IsLastStep { get; set; }
		public string Heading
		{
			get => _heading;
			set => Set(ref _heading, value);
		}

		public IReadOnlyList<LocalizedTextComponent> BodyTextComponents
		{
			get => _bodyTextComponents;
			set => Set(ref _bodyTextComponents, value);
		}

		public string WarningText
		{
			get => _warningText;
			set => Set(ref _warningText, value);
		}

		public StandardChallengeStepViewModel()
		{
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync);
		}

		private async Task ExecuteContinueCommandAsync()
		{
			// Both callback arguments are null. If no callback is set, or it returns no task, the
			// command finishes at once.
			var task = StepCompleted?.Invoke(null, null);
			if (task != null)
			{
				await task;
			}
		}
	}
}
