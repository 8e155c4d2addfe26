/*
 * Shows a checklist of six sleep-related options in which the last one is exclusive with the other
 * five. A change handler on every option enforces that rule in both directions. The continue
 * command works in two presses. The first picks a header and body text depending on whether the
 * exclusive option is checked and marks the selection as submitted. The second finishes the step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Bladder
{
	public class CustomNighttimeImproveSleepStepViewModel : BaseStepViewModel
	{
		private bool _isSelectionSubmitted;
		public bool IsSelectionSubmitted
		{
			get => _isSelectionSubmitted;
			set => Set(ref _isSelectionSubmitted, value);
		}

		private string _submittedHeaderText;
		public string SubmittedHeaderText
		{
			get => _submittedHeaderText;
			set => Set(ref _submittedHeaderText, value);
		}

		private string _submittedBodyText;
		public string SubmittedBodyText
		{
			get => _submittedBodyText;
			set => Set(ref _submittedBodyText, value);
		}

		public IReadOnlyList<SelectableOption> CheckOptions { get; set; }
		public ICommand ContinueCommand { get; set; }

		public CustomNighttimeImproveSleepStepViewModel()
		{
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync);

			// Six options with their texts taken from resources; only the sixth is flagged as the
			// exclusive option.
			CheckOptions = new List<SelectableOption>
			{
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption1),
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption2),
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption3),
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption4),
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption5),
				new SelectableOption(AppResources.CustomNighttime_ImproveSleep_CheckOption6, isNoneOfTheAbove: true),
			}.AsReadOnly();
			
			// The view model subscribes to every option, so any IsSelected change passes through
			// the handler below.
			foreach (var option in CheckOptions)
				option.PropertyChanged += CheckOptionOnPropertyChanged;
		}

		/// <summary>
		/// When the exclusive option is checked, every other option is unchecked. When any other
		/// option is checked, the exclusive one is unchecked. The changes the handler makes fire it
		/// again, but only with an option turning false, and unchecking does nothing here, so the
		/// chain stops after one level.
		/// </summary>
		void CheckOptionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var senderOption = (SelectableOption)sender;
			if (senderOption.IsNoneOfTheAbove)
			{
				if (senderOption.IsSelected)
					foreach (var option in CheckOptions)
					{
						if (!option.IsNoneOfTheAbove)
							option.IsSelected = false;
					}
			}
			else
			{
				if (senderOption.IsSelected)
				{
					var noneOfTheAboveOption = CheckOptions.FirstOrDefault(co => co.IsNoneOfTheAbove);
					if (noneOfTheAboveOption != null)
						noneOfTheAboveOption.IsSelected = false;
				}
			}
		}

		async Task ExecuteContinueCommandAsync()
		{
			// Once the texts have been shown, a further press completes the step with null
			// arguments and leaves the texts unchanged.
			if (IsSelectionSubmitted)
			{
				var stepCompletedTask = StepCompleted?.Invoke(null, null);
				if (stepCompletedTask != null)
					await stepCompletedTask;
				return;
			}

			// Comparing with true turns a missing exclusive option into false. There is no
			// can-execute check, so with nothing checked the "Great" texts are chosen.
			var noneOfTheAbove = CheckOptions.FirstOrDefault(co => co.IsNoneOfTheAbove)?.IsSelected == true;

			SubmittedHeaderText = noneOfTheAbove
				? AppResources.CustomNighttime_ImproveSleep_Wow
				: AppResources.CustomNighttime_ImproveSleep_Great;
			SubmittedBodyText = noneOfTheAbove
				? AppResources.CustomNighttime_ImproveSleep_WowBody
				: AppResources.CustomNighttime_ImproveSleep_GreatBody;

			// Set last, after both texts are assigned, so anything bound to this flag finds the
			// text already in place.
			IsSelectionSubmitted = true;
		}
	}

	/// <summary>
	/// A checklist entry whose IsSelected raises a property change notice. IsNoneOfTheAbove is
	/// fixed when the entry is created and marks the exclusive entry.
	/// </summary>
	public class SelectableOption : BaseNotifyPropertyChanged
	{
		private bool _isSelected;
		public readonly bool IsNoneOfTheAbove;

		public SelectableOption(string text, bool isNoneOfTheAbove = false)
		{
			Text = text;
			IsNoneOfTheAbove = isNoneOfTheAbove;
		}

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				// Skipping unchanged values means re-assigning the same state raises no notice,
				// which keeps the handler in the step view model from running for nothing.
				if (value == _isSelected)
					return;

				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		public string Text { get; set; }
	}
}
