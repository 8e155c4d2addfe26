/*
 * A lesson step that shows localized body text, optionally with an image, and reports completion
 * through the inherited StepCompleted callback when Continue is pressed.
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
	public class StandardLessonStepViewModel : BaseStepViewModel
	{
		/// <summary>
		/// The list is empty rather than null until content is assigned.
		/// </summary>
		private IReadOnlyList<LocalizedTextComponent> _bodyTextComponents = Array.Empty<LocalizedTextComponent>();
		private bool _isExecuting;

		public ICommand ContinueCommand { get; private set; }

		public IReadOnlyList<LocalizedTextComponent> BodyTextComponents
		{
			get => _bodyTextComponents;
			set => Set(ref _bodyTextComponents, value);
		}

		private bool IsExecuting
		{
			get => _isExecuting;
			set
			{
				Set(ref _isExecuting, value);
				(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public bool HasImage { get; set; }

		public StandardLessonStepViewModel()
		{
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () =>
			{
				return !IsExecuting;
			});
		}

		private async Task ExecuteContinueCommandAsync()
		{
			IsExecuting = true;
			// StepCompleted is called without a null check, so it must be assigned before Continue
			// can run; IsExecuting keeps the command disabled until the returned task finishes.
			var task = StepCompleted(null, null);
			if (task != null)
			{
				await task;
			}
			IsExecuting = false;
		}
	}
}
