/*
 * Drives a language picker with three mutually exclusive options whose selection immediately
 * switches the app's resource culture, so the page previews the chosen language.
 * GetUserCultureCode loads the stored preference to set the starting option. Save compares that
 * preference with the current pick: a change is written locally and to the cloud, tracked,
 * announced and followed by a re-login, while no change simply returns to the settings menu.
 * Backing out restores the culture from the stored preference, which undoes any preview.
 */
using Autofac;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Models;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Menu
{
	public class LanguageSettingsViewModel : ViewModel
	{
		private readonly IPopupService _popupServices;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IDataCache _dataCache;
		private readonly IRepository _repository;
		private readonly IEventService _eventService;

		private bool _englishSelected;
		public bool EnglishSelected
		{
			get
			{
				return _englishSelected;
			}
			set
			{
				Set(ref _englishSelected, value);
				// Only a true value acts: it routes the code through CurrentSelection and clears
				// the other two flags, and because those are set to false they do not recurse back
				// into this branch.
				if (value)
				{
					CurrentSelection = "en-US";
					SpanishSelected = false;
					SwahiliSelected = false;
				}
			}
		}

		private bool _spanishSelected;
		public bool SpanishSelected
		{
			get
			{
				return _spanishSelected;
			}
			set
			{
				Set(ref _spanishSelected, value);
				if (value)
				{
					CurrentSelection = "es-US";
					EnglishSelected = false;
					SwahiliSelected = false;
				}
			}
		}

		private bool _swahiliSelected;
		public bool SwahiliSelected
		{
			get
			{
				return _swahiliSelected;
			}
			set
			{
				Set(ref _swahiliSelected, value);
				if (value)
				{
					CurrentSelection = "sw";
					EnglishSelected = false;
					SpanishSelected = false;
				}
			}
		}

		private string _saveButtonText;
		public string SaveButtonText
		{
			get
			{
				return _saveButtonText;
			}
			set
			{
				Set(ref _saveButtonText, value);
			}
		}

		private string _currentSelection;
		public string CurrentSelection
		{
			get
			{
				return _currentSelection;
			}
			set
			{
				Set(ref _currentSelection, value);

				// The culture changes app-wide as soon as an option is picked, before anything is
				// saved; OnBackClicked is what puts the stored culture back if the user leaves
				// without saving.
				AppResources.Culture = new System.Globalization.CultureInfo(value);

				// The page title is refreshed from the new culture so the heading follows the
				// preview.
				SetPageTitle?.Invoke(AppResources.Language);

				// Clearing the text and notifying before setting the localized Save string means
				// bindings always see a change and re-read the text, even if the new string equals
				// the old one.
				SaveButtonText = string.Empty;
				this.NotifyPropertyChanged(nameof(SaveButtonText));
				SaveButtonText = AppResources.Save;
				this.NotifyPropertyChanged(nameof(SaveButtonText));
			}
		}

		/// <summary>
		/// Swahili is offered only when HttpServiceUtils.IsTestServer is true.
		/// </summary>
		public bool IsSwahiliVisible => HttpServiceUtils.IsTestServer;

		public ICommand SaveCommand { get; }

		private async Task ExecuteSaveCommandAsync()
		{
			try
			{
				Executing = true;
				await _popupServices.ShowActivityPopup(false, false);

				var currentLanguagePreferences = await _repository.GetPreferencesAsync(_dataCache.Me?.Id);
				// A null preference record gives a null culture code, which never matches a
				// selection, so the save path runs.
				if (currentLanguagePreferences?.CultureCode != CurrentSelection)
				{
					await _repository.UpdateLanguageSettingAsync(_dataCache.Me?.Id, CurrentSelection);
					// AppResources.Culture was built from CurrentSelection in its setter, so its
					// Name is the code just stored locally.
					await _cloudApi.SetUserSettings(_dataCache.Token, new UserSettings { CultureCode = AppResources.Culture.Name });

					_eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
					{
						{ "screen", "settings - change language" },
						{ "type", "button" },
						{ "purpose", "select language" },
						{ "label", AppResources.Culture.EnglishName }
					});
					
					await _popupServices.DisplaySmallMessage(AppResources.Settings_Language_Restart, AppResources.Modal_Ok, null, null);
					// LanguageRefresh is set before ReLogin fires, so it is already true when the
					// re-login flow starts.
					_dataCache.LanguageRefresh = true;
					await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(BranelinShared.NTAStateEnums.StateEvent.ReLogin);
				}
				else
				{
					// Nothing changed, so nothing is stored and the user goes straight back to the
					// settings menu.
					await AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachineAsync(
						MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
				}
			}
			finally
			{
				// Runs on success or failure, so the activity popup is hidden and the Save button
				// is enabled again.
				await _popupServices.HideActivityPopup();
				Executing = false;
			}
		}

		private bool _executing;
		public bool Executing
		{
			get
			{
				return _executing;
			}
			set
			{
				// Refreshing CanExecute here is what disables SaveCommand while a save runs.
				Set(ref _executing, value);
				(SaveCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		#region constructors

		public LanguageSettingsViewModel(
			IPopupService popupService,
			BranelinCloudAPI cloudApi,
			IDataCache dataCache,
			IRepository repository,
			IEventService eventService
		)
		{
			_popupServices = popupService;
			_cloudApi = cloudApi;
			_dataCache = dataCache;
			_repository = repository;
			_eventService = eventService;

			SaveButtonText = AppResources.Save;
			SaveCommand = new AsyncCommand(ExecuteSaveCommandAsync, () => !Executing);
		}
		#endregion

		#region Methods

		public async Task GetUserCultureCode()
		{
			// A null user, missing preferences or an unknown code all fall to English; for example
			// "es-US" sets SpanishSelected, whose setter makes es-US the app culture.
			string userLanguage = (await _repository.GetPreferencesAsync(_dataCache.Me?.Id))?.CultureCode;
			switch (userLanguage)
			{
				case "en-US":
					EnglishSelected = true;
					break;
				case "es-US":
					SpanishSelected = true;
					break;
				case "sw":
					SwahiliSelected = true;
					break;
				default:
					EnglishSelected = true;
					break;
			}
		}

		public override async void OnBackClicked(object sender, EventArgs e)
		{
			Preferences currentPreferences = await this._repository.GetPreferencesAsync(_dataCache.Me?.Id);

			// With no stored preferences the device's current culture is used instead of a saved
			// code.
			AppResources.Culture = currentPreferences == null ? System.Globalization.CultureInfo.CurrentCulture : new System.Globalization.CultureInfo(currentPreferences?.CultureCode);

			await AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachineAsync(
				MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
		}

		#endregion
	}
}
