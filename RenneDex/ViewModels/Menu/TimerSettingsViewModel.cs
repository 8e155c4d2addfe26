/*
 * Lets the user pick a countdown time from 1 to 7 through seven mutually exclusive flags and then
 * save it. Init sets the starting flag from the stored value and remembers it, the selection
 * command switches flags and updates the displayed text, and Done saves only when the pick differs
 * from that remembered value. Saving writes to the local repository and to the cloud, then stops
 * the balance settings state machine and reopens the main menu at the balance training settings. A
 * private IsExecuting flag disables both commands while either runs.
 */
using RenneDex.Models.BranelinAPI;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DataAccess.Services;

namespace RenneDex.ViewModels.Menu
{
	public class TimerSettingsViewModel : ViewModel
	{
		public class CountdownOption
		{
			public int Value;
			public bool Selected;
		}

		private readonly IRepository _settingsRepository;
		private readonly BalanceSettingsStateMachine _settingsStateMachine;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IPopupService _popupService;
		private readonly IDataCache _dataCache;
		private string _countdownSelectedText;
		/// <summary>
		/// Set in Init; SaveChangedSettings compares the current pick against it to decide whether
		/// anything is written.
		/// </summary>
		private int _originalCountdownValue;
		private ICommand _doneCommand;
		private ICommand _countdownSelectedCommand;
		private bool _isExecuting;

		public string CountdownSelectedText
		{
			get { return _countdownSelectedText; }

			set
			{
				Set(ref _countdownSelectedText, value);
			}
		}

		public ICommand CountdownSelectedCommand
		{
			get
			{
				// Created on first read; its CanExecute ignores the parameter and only checks
				// IsExecuting.
				return _countdownSelectedCommand ?? (_countdownSelectedCommand = new Command<string>(ExecuteCountdownSelectedCommand, _ => !IsExecuting));
			}
		}

		private bool _oneSelected;

		public bool OneSelected
		{
			get { return _oneSelected; }
			set
			{
				Set(ref _oneSelected, value);
				// As with the other six flags, only a true value acts: it becomes the single true
				// flag, and the others are set to false, which does not recurse.
				if (value)
				{
					// This short digit text is replaced right away by the localized text set in
					// OnCountdownItemSelected or Init.
					CountdownSelectedText = "1";
					TwoSelected = false;
					ThreeSelected = false;
					FourSelected = false;
					FiveSelected = false;
					SixSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _twoSelected;

		public bool TwoSelected
		{
			get { return _twoSelected; }
			set
			{
				Set(ref _twoSelected, value);
				if (value)
				{
					CountdownSelectedText = "2";
					OneSelected = false;
					ThreeSelected = false;
					FourSelected = false;
					FiveSelected = false;
					SixSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _threeSelected;

		public bool ThreeSelected
		{
			get { return _threeSelected; }
			set
			{
				Set(ref _threeSelected, value);
				if (value)
				{
					CountdownSelectedText = "3";
					OneSelected = false;
					TwoSelected = false;
					FourSelected = false;
					FiveSelected = false;
					SixSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _fourSelected;

		public bool FourSelected
		{
			get { return _fourSelected; }
			set
			{
				Set(ref _fourSelected, value);
				if (value)
				{
					CountdownSelectedText = "4";
					OneSelected = false;
					TwoSelected = false;
					ThreeSelected = false;
					FiveSelected = false;
					SixSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _fiveSelected;

		public bool FiveSelected
		{
			get { return _fiveSelected; }
			set
			{
				Set(ref _fiveSelected, value);
				if (value)
				{
					CountdownSelectedText = "5";
					OneSelected = false;
					TwoSelected = false;
					ThreeSelected = false;
					FourSelected = false;
					SixSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _sixSelected;

		public bool SixSelected
		{
			get { return _sixSelected; }
			set
			{
				Set(ref _sixSelected, value);
				if (value)
				{
					CountdownSelectedText = "6";
					OneSelected = false;
					TwoSelected = false;
					ThreeSelected = false;
					FourSelected = false;
					FiveSelected = false;
					SevenSelected = false;
				}
			}
		}

		private bool _sevenSelected;

		public bool SevenSelected
		{
			get { return _sevenSelected; }
			set
			{
				Set(ref _sevenSelected, value);
				if (value)
				{
					CountdownSelectedText = "7";
					OneSelected = false;
					TwoSelected = false;
					ThreeSelected = false;
					FourSelected = false;
					FiveSelected = false;
					SixSelected = false;
				}
			}
		}

		private ICommand MakeDoneCommand()
		{
			// The same factory is used by the constructor and the lazy getter, so both give a
			// command gated on IsExecuting.
			return new AsyncCommand(ExecuteDoneCommandAsync, () => !IsExecuting);
		}

		public ICommand DoneCommand
		{
			get
			{
				if (_doneCommand == null)
				{
					_doneCommand = MakeDoneCommand();
				}
				return _doneCommand;
			}
		}

		private void OnCountdownItemSelected(string countdownValueString)
		{
			// The command parameter must be a whole number in text form, or int.Parse throws.
			var countdownValue = int.Parse(countdownValueString);

			// A value outside 1 to 7 selects no flag, so the previous selection stays, but the
			// text below is still rebuilt from that value.
			switch (countdownValue)
			{
				case 1:
					OneSelected = true;
					break;
				case 2:
					TwoSelected = true;
					break;
				case 3:
					ThreeSelected = true;
					break;
				case 4:
					FourSelected = true;
					break;
				case 5:
					FiveSelected = true;
					break;
				case 6:
					SixSelected = true;
					break;
				case 7:
					SevenSelected = true;
					break;
			}

			// One second gets its own singular string; any other value is formatted into the
			// shared template, so "3" gives that template filled with 3.
			CountdownSelectedText = countdownValue == 1
				? AppResources.Settings_Countdown1SecSelected
				: string.Format(AppResources.Settings_CountdownSelected, countdownValue);
		}

		private async Task ExecuteDoneCommandAsync()
		{
			// Set before the popup so a second tap cannot start another save.
			IsExecuting = true;

			await _popupService.ShowActivityPopup(false, false);

			try
			{
				await SaveChangedSettings();

				// The settings machine is stopped before the main menu machine starts at
				// BalanceTrainingSettings.
				_settingsStateMachine.StopMachine();

				await AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachineAsync(
					MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings
				);
			}
			finally
			{
				await _popupService.HideActivityPopup();

				IsExecuting = false;
			}
		}

		private void ExecuteCountdownSelectedCommand(string value)
		{
			// Disables both commands during the selection and refreshes them again afterwards.
			IsExecuting = true;
			
			OnCountdownItemSelected(value);

			IsExecuting = false;
		}

		private async Task SaveChangedSettings()
		{
			// The first true flag wins; with no flag true the result is 7, so after Init(null),
			// whose original value is also 7, nothing is saved.
			int selectedCountdownOption = OneSelected
				? 1
				: TwoSelected
					? 2
					: ThreeSelected
						? 3
						: FourSelected
							? 4
							: FiveSelected
								? 5
								: SixSelected
									? 6
									: 7;


			// An unchanged pick skips both the local and the cloud writes.
			if (selectedCountdownOption != _originalCountdownValue)
			{
				await _settingsRepository.UpdateCountdownTimeAsync(_dataCache.Me?.Id, selectedCountdownOption);

				await _cloudApi.SetUserSettings(
					_dataCache.Token,
					new UserSettings
					{
						AppVersion = ReflectionStuff.SoftwareVersion(),
						CountdownTime = selectedCountdownOption
					});
			}
		}

		/// <summary>
		/// Going back discards the pick, stops the settings machine and reopens the main menu
		/// without saving.
		/// </summary>
		public override void OnBackClicked(object sender, EventArgs e)
		{
			_settingsStateMachine.StopMachine();
			AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(
				MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings);
		}

		private bool IsExecuting
		{
			get => _isExecuting;
			set
			{
				// Reading CountdownSelectedCommand here creates it if it does not exist yet, so
				// both commands always get refreshed.
				_isExecuting = value;
				(CountdownSelectedCommand as Command)?.ChangeCanExecute();
				(DoneCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public TimerSettingsViewModel(
			BranelinCloudAPI branelinCloudApi,
			BalanceSettingsStateMachine stateMachine,
			BranelinRepository repository,
			IPopupService popupService,
			IDataCache dataCache)
		{
			_settingsStateMachine = stateMachine;
			_settingsRepository = repository;
			_cloudApi = branelinCloudApi;
			_popupService = popupService;
			_dataCache = dataCache;

			// Built here as well so DoneCommand exists before any binding reads it.
			_doneCommand = MakeDoneCommand();
		}

		public void Init(int? countdownTime)
		{
			// A null stored time counts as 7 for the change check.
			_originalCountdownValue = countdownTime ?? 7;
			// A null time matches no case, so no flag is set until the user picks one.
			switch (countdownTime)
			{
				case 1:
					OneSelected = true;
					break;
				case 2:
					TwoSelected = true;
					break;
				case 3:
					ThreeSelected = true;
					break;
				case 4:
					FourSelected = true;
					break;
				case 5:
					FiveSelected = true;
					break;
				case 6:
					SixSelected = true;
					break;
				case 7:
					SevenSelected = true;
					break;
			}

			CountdownSelectedText = countdownTime == 1
				? AppResources.Settings_Countdown1SecSelected
				: string.Format(AppResources.Settings_CountdownSelected, countdownTime);

			(CountdownSelectedCommand as Command)?.ChangeCanExecute();

		}
	}
}
