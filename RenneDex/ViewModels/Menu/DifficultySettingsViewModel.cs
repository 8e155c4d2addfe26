/*
 * Lets the user pick an easy or challenging balance-game style and saves it. Two mutually
 * exclusive radio flags feed SelectedStyle. NextCommand can run only once a style other than None
 * is chosen. Running it logs an analytics event, uploads the style, mirrors it in the data cache,
 * and hands control from the balance settings machine back to the main menu machine. Going back
 * skips the upload and performs the same hand-off.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.OnBoarding;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Menu
{
	public class DifficultySettingsViewModel : ViewModel
	{
		private readonly IPopupService _popupServices;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IDataCache _dataCache;
		private readonly BalanceSettingsStateMachine _settingsStateMachine;
		private readonly IEventService _eventService;

		private TrainingSetupGameStyle _selectedStyle;

		private bool _easySelected = false;
		public bool EasySelected
		{
			get
			{
				return _easySelected;
			}
			set
			{
				Set(ref _easySelected, value);
				// Selecting one option sets the style and clears the other. Clearing an option
				// leaves SelectedStyle unchanged, so the last chosen style stays in effect.
				if (value)
				{
					SelectedStyle = TrainingSetupGameStyle.OwnPace;
					ChallengingSelected = false;
				}
			}
		}
		private bool _challengingSelected = false;
		public bool ChallengingSelected
		{
			get
			{
				return _challengingSelected;
			}
			set
			{
				Set(ref _challengingSelected, value);
				if (value)
				{
					SelectedStyle = TrainingSetupGameStyle.Challenging;
					EasySelected = false;
				}
			}
		}

		/// <summary>
		/// Each assignment re-evaluates NextCommand, which is disabled while the style is None.
		/// </summary>
		public TrainingSetupGameStyle SelectedStyle
		{
			get
			{
				return _selectedStyle;
			}
			set
			{
				_selectedStyle = value;
				(NextCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public ICommand NextCommand { get; }
		public async Task ExecuteNextCommandAsync()
		{
			Executing = true;
			await _popupServices.ShowActivityPopup();

			// Maps the style to the label sent with the analytics event. Values outside the three
			// known styles are labelled "unknown".
			var setting = SelectedStyle switch
			{
				TrainingSetupGameStyle.None => "none",
				TrainingSetupGameStyle.OwnPace => "own pace/easy/fun",
				TrainingSetupGameStyle.Challenging => "compete / challenging",
				_ => "unknown",
			};

			_eventService.TrackEvent("app_link_tapped", new System.Collections.Generic.Dictionary<string, object>()
			{
				{ "screen", "Game settings" },
				{ "type", "radio button" },
				{ "purpose", $"Adjust game settings to {setting}." },
				{ "label", setting }
			});

			try
			{
				await _cloudApi.PutUserTrainingSetupAsync(_dataCache.Token, new UserTrainingSetupModel
				{
					GameStyle = SelectedStyle,
				});
				// The cache is updated only after the upload returns, so a failed upload leaves
				// the cached style unchanged. The finally block still hides the popup.
				_dataCache.UserTrainingSetupModel.GameStyle = SelectedStyle;
				_settingsStateMachine.StopMachine();
				await AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachineAsync(MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings);
			}
			finally
			{
				await _popupServices.HideActivityPopup();
				Executing = false;
			}
		}

		private bool _executing = false;
		public bool Executing
		{
			get
			{
				return _executing;
			}
			set
			{
				Set(ref _executing, value);
				(NextCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public TrainingSetupGameStyle GetCurrentSetting()
		{
			return SelectedStyle;
		}

		public DifficultySettingsViewModel(IPopupService popupService,
			BranelinCloudAPI cloudApi,
			IDataCache dataCache,
			BalanceSettingsStateMachine settingsStateMachine,
			IEventService eventService)
		{
			_popupServices = popupService;
			_cloudApi = cloudApi;
			_dataCache = dataCache;
			_settingsStateMachine = settingsStateMachine;
			_eventService = eventService;

			NextCommand = new AsyncCommand(execute: ExecuteNextCommandAsync,
				canExecute: () => !Executing && SelectedStyle != TrainingSetupGameStyle.None);
		}

		/// <summary>
		/// Only SelectedStyle is set here. EasySelected and ChallengingSelected keep their current
		/// values.
		/// </summary>
		public void Init(TrainingSetupGameStyle gameStyle)
		{
			SelectedStyle = gameStyle;
		}

		/// <summary>
		/// The settings machine is stopped before the main menu machine starts at the balance
		/// training settings state, discarding any unsaved selection.
		/// </summary>
		public override void OnBackClicked(object sender, EventArgs e)
		{
			_settingsStateMachine.StopMachine();
			AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings);
		}
	}
}
