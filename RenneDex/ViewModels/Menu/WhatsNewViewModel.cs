/*
 * Builds the "What's New" list each time its state machine signals a load: the feature history is
 * fetched and each day becomes a group of header rows plus one "learn more" row. Visibility flags
 * choose between the grouped list and an empty message, and the machine is then moved to its next
 * state. The load handler is attached in the constructor and removed in Dispose, and back
 * navigation stops the machine and returns to the settings launchpad.
 */
using Autofac;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Plugin.StoreReview;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Menu
{
	public class FeatureData
	{
		public string Header { get; set; }
		public bool IsLearnMore { get; set; }

		/// <summary>
		/// Header rows show text, and the learn-more row has no header, so it hides it.
		/// </summary>
		public bool ShowHeader => !string.IsNullOrEmpty(Header);

		public ICommand LearnMoreCommand { get; set; }
	}

	public class FeatureDayData : ObservableCollection<FeatureData>
	{
		/// <summary>
		/// One group per history day, with its date text as the group label.
		/// </summary>
		public string DateDisplay { get; set; }
	}

	public class WhatsNewViewModel : ViewModel, IDisposable
	{
		public BranelinListView FeaturesListView { get; set; }

		private readonly WhatsNewStateMachine _stateMachine;
		private readonly IFeatureFlagService _featureFlagService;
		private readonly IEventService _eventService;
		private readonly IDataCache _dataCache;
		private readonly IPopupService _popupService;

		/// <summary>
		/// Full month name, two-digit day and four-digit year.
		/// </summary>
		public string FeatureDateFormat = "MMMM dd, yyyy";

		private bool _isGroupingEnabled;
		public bool IsGroupingEnabled
		{
			get => _isGroupingEnabled;
			set => Set(ref _isGroupingEnabled, value);
		}

		private bool _newFeaturesVisible;
		public bool NewFeaturesVisible 
		{
			get => _newFeaturesVisible;
			set => Set(ref _newFeaturesVisible, value);
		}

		private bool _noFeatureDisplayVisible;
		public bool NoFeatureDisplayVisible
		{
			get => _noFeatureDisplayVisible;
			set => Set(ref _noFeatureDisplayVisible, value);
		}

		public string SoftwareVersion => string.Format(AppResources.SoftwareVersion, ReflectionStuff.SoftwareVersion());


		private ObservableCollection<FeatureDayData> _featuresList;
		public ObservableCollection<FeatureDayData> FeaturesList
		{
			get => _featuresList;
			set => Set(ref _featuresList, value);
		}

		public WhatsNewViewModel(
			WhatsNewStateMachine stateMachine,
			IFeatureFlagService featureFlagService,
			IEventService eventService,
			IDataCache dataCache,
			IPopupService popupService)
		{
			_stateMachine = stateMachine;
			_featureFlagService = featureFlagService;
			_eventService = eventService;
			_dataCache = dataCache;

			_popupService = popupService;

			// The load handler is attached only when a state machine is supplied, and Dispose
			// detaches it the same way.
			if (_stateMachine != null)
			{
				_stateMachine.OnLoadState += WhatsNewStateMachine_OnLoadState; ;
			}
		}

		public async Task WhatsNewStateMachine_OnLoadState(object sender, EventArgs args)
		{
			await _popupService.ShowActivityPopup(false, false);
			try
			{

			var featureHistory = await _featureFlagService.GetNewFeaturesHistory(_dataCache.Token);

			// A new collection each time, so reloading replaces the list instead of adding to it.
			FeaturesList = new ObservableCollection<FeatureDayData>();

			foreach (FeatureHighlightHistoryItem day in featureHistory.FeatureHighlights)
			{
				var fv = new FeatureDayData
				{
					DateDisplay = day.ViewDate.ToString(FeatureDateFormat)
				};

				foreach (var header in day.FeatureHeaders)
				{
					fv.Add(new FeatureData { Header = header });
				}

				// A day with two headers gives three rows: two headers and one learn-more row; a
				// day with no headers stays as an empty group.
				if (day.FeatureHeaders.Any())
				{
					fv.Add(new FeatureData
					{
						IsLearnMore = true,
						LearnMoreCommand = new AsyncCommand(async () => {
							// The day's date goes with the LearnMore event, then the machine moves
							// on to its next state.
							await _stateMachine.SubMachineStates.Fire(WhatsNewStateMachine.WhatsNewStateEvent.LearnMore, day.ViewDate);
							await _stateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
						})
					});
				}

				FeaturesList.Add(fv);
			}

			// Any group, even an empty one, counts as content here.
			if (FeaturesList.Any())
			{
				IsGroupingEnabled = true;
				NewFeaturesVisible = true;
			}
			else
			{
				NoFeatureDisplayVisible = true;
			}
			await _stateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
			}
			finally
			{
				await _popupService.HideActivityPopup();
			}

			// Placed after the finally block, so it runs only when the load finished without an
			// exception.
			_eventService.TrackEvent("app_section_viewed", new System.Collections.Generic.Dictionary<string, object>
			{
				{ "name", "What's New" },
			});
		}


		public override async void OnMainMenu(object sender, EventArgs e)
		{
			// Moves the What's New machine to its next state.
			await _stateMachine.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
			return;
		}

		public override void OnBackClicked(object sender, EventArgs e)
		{
			// The What's New machine is stopped before the main menu machine starts at
			// LaunchpadSettings.
			_stateMachine.StopMachine();

			AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(
				MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
		}

		public void Dispose()
		{
			if (_stateMachine != null)
			{
				// Detaching the handler keeps the state machine from calling back into this
				// instance after it is disposed.
				_stateMachine.OnLoadState -= WhatsNewStateMachine_OnLoadState;
			}
		}
	}
}
