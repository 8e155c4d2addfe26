/*
 * Edits and saves the daily training reminder for the current program. InitAsync loads the user's
 * settings from the cloud, picks the reminder matching the program (or a Monday/Wednesday/Friday
 * 9:00 default), and copies it into bindable day, time and enabled properties. Turning the toggle
 * on launches a notification permission check, and the toggle only sticks once permission is
 * granted. Saving writes the reminder back in three places: the local repository, the scheduled
 * local notifications, and the cloud settings. It then advances or rewinds the reminders state
 * machine. IsExecuting guards all of these flows and gates both commands.
 */
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Views.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DayOfWeek = System.DayOfWeek;

namespace RenneDex.ViewModels.Menu
{
	public class DailyReminderViewModel : ViewModel
	{
		/// <summary>
		/// When true, the next permission check launched by Enabled shows no "no permission" popup.
		/// GetReminderPermissionAsync resets it to false when it finishes.
		/// </summary>
		public bool ToggleSetProgramatically { get; set; }

		private string _remindersToggleTitle;

		public string RemindersToggleTitle
		{
			get
			{
				return _remindersToggleTitle;
			}
			set
			{
				Set(ref _remindersToggleTitle, value);
			}
		}

		public void Dispose() { }

		/// <summary>
		/// Picks the toggle title for the current program. Any program outside None, Balance and
		/// Bladder gets a null title.
		/// </summary>
		public void GetRemindersToggleTitle()
		{
			switch (_dataCache.CurrentProgram)
			{
				case BranelinProgram.None:
					RemindersToggleTitle = AppResources.Generic_Reminders_Toggle_Title;
					break;

				case BranelinProgram.Balance:
					RemindersToggleTitle = AppResources.Balance_Reminders_Toggle_Title;
					break;

				case BranelinProgram.Bladder:
					RemindersToggleTitle = AppResources.Bladder_Reminders_Toggle_Title;
					break;

				default:
					RemindersToggleTitle = null;
					break;
			}
		}

		private const string Time12Format = "h:mm tt";
		private const string Time24Format = "HH:mm";
		private readonly INotificationPermissionService _notificationPermissionService;
		private readonly ILocaleService _localeService;
		private readonly IDataCache _dataCache;
		private readonly IRepository _settings;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IDebugService _debugService;
		private readonly IPopupService _popupService;
		private readonly RemindersStateMachine _remindersStateMachine;
		private UserSettings _userSettings;


		private bool _permissionGranted;

		private string _timeFormat = Time12Format;

		private bool _isExecuting;
		/// <summary>
		/// Setting this re-evaluates CanExecute on Save and Back. GetReminderPermissionAsync also
		/// reads it to refuse overlapping runs.
		/// </summary>
		private bool IsExecuting
		{
			get
			{
				return _isExecuting;
			}
			set
			{
				Set(ref _isExecuting, value);
				(SaveCommand as AsyncCommand)?.ChangeCanExecute();
				(BackCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		#region -Two Way Databinding-

		private bool _enabled;
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				if (value)
				{
					// Turning the toggle on starts a permission check. The result is not awaited.
					_ = GetReminderPermissionAsync(!ToggleSetProgramatically); //don't block, just launch
				}
				// Require notification permission and RequestNotificationPermission
				// will check → terminate → return false 
				if (value && !_permissionGranted)
				{
					// If permission is still not granted when control returns here, the value is
					// dropped and the toggle stays off. Trace: the user taps on, the check runs
					// and later assigns Enabled = true. That second call re-enters this setter,
					// and the launched check returns at once because permission is now granted.
					// This time the value is stored.
					return;
				}
				Set(ref _enabled, value);
			}
		}


		private TimeSpan _reminderTime;
		public TimeSpan ReminderTime
		{
			get
			{
				return _reminderTime;
			}
			set
			{
				Set(ref _reminderTime, value);
			}
		}
		public bool EveryDay
		{
			get
			{
				return Sunday && Monday && Tuesday && Wednesday && Thursday && Friday && Saturday;
			}
			set
			{
				// Setting true ticks all seven days. Setting false clears them only if all seven
				// were ticked. Example: with only Monday, Wednesday and Friday ticked, assigning
				// false leaves those three unchanged.
				if (value || EveryDay)
				{
					Sunday = value;
					Monday = value;
					Tuesday = value;
					Wednesday = value;
					Thursday = value;
					Friday = value;
					Saturday = value;
				}
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}

		private bool _sunday; 
		public bool Sunday
		{
			get { return _sunday; }
			set
			{
				Set(ref _sunday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}

		private bool _monday;
		public bool Monday
		{
			get { return _monday; }
			set
			{
				Set(ref _monday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}
		private bool _tuesday;
		public bool Tuesday
		{
			get { return _tuesday; }
			set
			{
				Set(ref _tuesday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}
		private bool _wednesday;
		public bool Wednesday
		{
			get { return _wednesday; }
			set
			{
				Set(ref _wednesday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}
		private bool _thursday;
		public bool Thursday
		{
			get { return _thursday; }
			set
			{
				Set(ref _thursday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}
		private bool _friday;
		public bool Friday
		{
			get { return _friday; }
			set
			{
				Set(ref _friday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}
		private bool _saturday;
		public bool Saturday
		{
			get { return _saturday; }
			set
			{
				Set(ref _saturday, value);
				NotifyPropertyChanged(nameof(EveryDay));
			}
		}

        #endregion

        #region -Read-only Properties-
        public string TimeFormat
		{
			get
			{
				return _timeFormat;
			}
			set
			{
				Set(ref _timeFormat, value);
			}
		}

		public ICommand SaveCommand { get; }
		public ICommand BackCommand { get; }
		#endregion

		public DailyReminderViewModel(
			IDataCache dataCache,
			IRepository repository,
			BranelinCloudAPI cloudApi,
			IDebugService debugService,
			IPopupService popupService,
			RemindersStateMachine remindersStateMachine)
		{
			_dataCache = dataCache;
			_settings = repository;
			_cloudApi = cloudApi;
			_debugService = debugService;
			_popupService = popupService;
			_remindersStateMachine = remindersStateMachine;
			_notificationPermissionService = DependencyService.Get<INotificationPermissionService>();
			_localeService = DependencyService.Get<ILocaleService>();

			SaveCommand = new AsyncCommand(
				execute: async () => await ExecuteSaveCommandAsync(false),
				canExecute: () => !IsExecuting
			);

			BackCommand = new AsyncCommand(
				execute: ExecuteBackCommandAsync,
				canExecute: () => !IsExecuting
			);
		}

		/// <summary>
		/// A null cloud response is replaced by empty settings, so GetCurrentReminder then finds
		/// nothing and the default reminder is used.
		/// </summary>
		public async Task InitAsync(bool? isOnboarding)
		{
			_userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);
			_userSettings ??= new UserSettings();

			UserReminderSettingModel reminder = GetCurrentReminder();
			// During onboarding the stored reminder is ignored and the default is built with
			// Enabled true. Outside onboarding the default is built disabled. The default is not
			// added to _userSettings, so StateHasChanged reports a change until a save.
			if (isOnboarding.GetValueOrDefault() ||
				reminder == null)
			{
				reminder = new UserReminderSettingModel
				{
					Enabled = isOnboarding.GetValueOrDefault(),
					DaysOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Friday },
					ReminderTime = new TimeSpan(9, 0, 0),
					ReminderType = _dataCache.CurrentProgram switch
					{
						BranelinProgram.Balance => UserReminderType.BalanceTraining,
						BranelinProgram.Bladder => UserReminderType.BladderTraining,
						// There's no other flows for reminders, we should never reach this path
						_ => UserReminderType.BalanceTraining
					}
				};
			}

			// Permission is reset on every init, so enabling the toggle always re-checks the
			// platform status.
			_permissionGranted = false;
			TimeFormat = _localeService.Is12HourFormat() ? Time12Format : Time24Format;

			ReminderTime = reminder.ReminderTime;

            Sunday = reminder.DaysOfWeek.Contains(DayOfWeek.Sunday);
            Monday = reminder.DaysOfWeek.Contains(DayOfWeek.Monday);
            Tuesday = reminder.DaysOfWeek.Contains(DayOfWeek.Tuesday);
            Wednesday = reminder.DaysOfWeek.Contains(DayOfWeek.Wednesday);
            Thursday = reminder.DaysOfWeek.Contains(DayOfWeek.Thursday);
            Friday = reminder.DaysOfWeek.Contains(DayOfWeek.Friday);
            Saturday = reminder.DaysOfWeek.Contains(DayOfWeek.Saturday);

			// A stored reminder that is on turns the toggle on through its setter. The setter runs
			// the permission check silently because ToggleSetProgramatically is set.
			if (!Enabled && reminder.Enabled)
			{
				ToggleSetProgramatically = true;
				Enabled = reminder.Enabled;
			}
		}

		/// <summary>
		/// This is an async void event handler. When there are unsaved changes the user is asked
		/// whether to save. Yes saves and navigates back inside ExecuteSaveCommandAsync. No, or no
		/// changes at all, goes straight back.
		/// </summary>
		public async void OnBackArrow(object sender, EventArgs e)
		{
			IsExecuting = true;
			try
			{
				if (StateHasChanged())
				{
					IsExecuting = false;
					bool saveChanges = await _popupService.DisplaySmallMessage(AppResources.Modal_SaveChanges_Message,
						AppResources.Yes, AppResources.No, AppResources.Modal_SaveChanges_Title);
					if (saveChanges)
					{
						await ExecuteSaveCommandAsync(true);
						return;
					}
				}
				await ExecuteBackCommandAsync();
			}
			finally
			{
				IsExecuting = false;
			}
		}

		/// <summary>
		/// Having no stored reminder for the program counts as a change.
		/// </summary>
		private bool StateHasChanged()
		{
			UserReminderSettingModel reminder = GetCurrentReminder();
			if (reminder != null)
			{
				// A differing toggle counts only when permission is granted. A toggle that stays
				// off because permission was refused is not an edit.
				if (Enabled != reminder.Enabled && _permissionGranted)
				{
					return true;
				}
				if (ReminderTime != reminder.ReminderTime ||
					 Sunday != reminder.DaysOfWeek.Contains(DayOfWeek.Sunday) ||
					 Monday != reminder.DaysOfWeek.Contains(DayOfWeek.Monday) ||
					 Tuesday != reminder.DaysOfWeek.Contains(DayOfWeek.Tuesday) ||
					 Wednesday != reminder.DaysOfWeek.Contains(DayOfWeek.Wednesday) ||
					 Thursday != reminder.DaysOfWeek.Contains(DayOfWeek.Thursday) ||
					 Friday != reminder.DaysOfWeek.Contains(DayOfWeek.Friday) ||
					 Saturday != reminder.DaysOfWeek.Contains(DayOfWeek.Saturday)
					)
				{
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The back parameter selects where to go afterwards. True fires PreviousState, and false
		/// fires NextState through OnDone.
		/// </summary>
		private async Task ExecuteSaveCommandAsync(bool back)
		{
            IsExecuting = true;
			try
			{
				await _popupService.ShowActivityPopup();

				UserReminderSettingModel reminder = GetCurrentReminder();
				if (reminder == null)
				{
					reminder = new UserReminderSettingModel
					{
						ReminderType = _dataCache.CurrentProgram switch
						{
							BranelinProgram.Balance => UserReminderType.BalanceTraining,
							BranelinProgram.Bladder => UserReminderType.BladderTraining,
							_ => UserReminderType.BalanceTraining
						}
					};
					// A reminder created here is appended to the settings list, so the cloud
					// upload below includes it.
					_userSettings.Reminders ??= new List<UserReminderSettingModel>();
					_userSettings.Reminders.Add(reminder);
				}

				reminder.Enabled = Enabled;
				reminder.ReminderTime = ReminderTime;
				if (EveryDay)
				{ // Will always include everyday as `DaysOfWeek`
					// Enum.GetValues yields all seven days, Sunday through Saturday, in enum
					// order.
					reminder.DaysOfWeek = (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));
				}
				else
				{ // Build DayOfWeek from the individual flags.
					var theDays = new List<DayOfWeek>() {};
					if (Sunday) { theDays.Add(DayOfWeek.Sunday); }
					if (Monday) { theDays.Add(DayOfWeek.Monday); }
					if (Tuesday) { theDays.Add(DayOfWeek.Tuesday); }
					if (Wednesday) { theDays.Add(DayOfWeek.Wednesday); }
					if (Thursday) { theDays.Add(DayOfWeek.Thursday); }
					if (Friday) { theDays.Add(DayOfWeek.Friday); }
					if (Saturday) { theDays.Add(DayOfWeek.Saturday); }
					reminder.DaysOfWeek = theDays;
				}

				//Update Repository
				await _settings.UpdateDailyReminderTimeAsync(_dataCache.Me.Id,
					Enabled ? ReminderTime.ToString(@"hh\:mm") : null);


				//Update Local Notifications
				ILocalNotifications localNotifications = DependencyService.Get<ILocalNotifications>();
				// Before this call the repository has received the time as "hh:mm" (for example
				// "14:30"), or null when the reminder is off. Here notifications are scheduled for
				// the chosen days, or for an empty day list when disabled.
				await BranelinUtils.SetRemindersAsync(_settings, localNotifications, _cloudApi, _dataCache.Me.Id,
					!reminder.Enabled ? Array.Empty<DayOfWeek>() : reminder.DaysOfWeek);

				await _cloudApi.SetUserSettings(_dataCache.Token, _userSettings);

				if (back)
				{
					// The user answered YES to Save Changes Menu
					// So, save the reminder data and continue to back button function
					await ExecuteBackCommandAsync();
					return;
				}
				OnDone();
			}
			finally
			{
				// The cached blurbs are cleared whether or not the save succeeded, so the list
				// screen fetches them again.
				_dataCache.UpcomingBlurbs?.Clear(); //force refetch when back on ListLanding
				await _popupService.HideActivityPopup();
				IsExecuting = false;
			}
		}
		private async Task ExecuteBackCommandAsync()
		{
			IsExecuting = true;
			try
			{
				await _remindersStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
			}
			finally
			{
				IsExecuting = false;
			}
		}

		private void OnDone()
		{
			IsExecuting = true;
			try
			{
				_remindersStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
			}
			finally
			{
				IsExecuting = false;
			}
		}

		private UserReminderSettingModel GetCurrentReminder()
		{
			return GetRemindersForProgram(_dataCache.CurrentProgram);
		}

		/// <summary>
		/// Bladder maps to bladder training, and every other program maps to balance training. The
		/// result is null when settings, the list, or a matching entry is missing.
		/// </summary>
		private UserReminderSettingModel GetRemindersForProgram(BranelinProgram program)
		{
			UserReminderType reminderType = program switch
			{
				BranelinProgram.Balance => UserReminderType.BalanceTraining,
				BranelinProgram.Bladder => UserReminderType.BladderTraining,
				_ => UserReminderType.BalanceTraining
			};
			return _userSettings?.Reminders?.FirstOrDefault(x => x.ReminderType == reminderType);
		}

		public async Task GetReminderPermissionAsync(bool showPopup)
		{
			// This returns without doing anything while another operation holds IsExecuting or
			// permission is already granted. That early return is what ends the re-entrant call
			// from the Enabled setter.
			if (_permissionGranted || IsExecuting)
			{
				return;
			}

			IsExecuting = true;
			try
			{
				var status = await _notificationPermissionService.CheckPermissionStatus();
				_permissionGranted = status.Granted;

                if (!status.Granted)
                {
                    _permissionGranted = await _notificationPermissionService.RequestNotificationPermission();
                    status = await _notificationPermissionService.CheckPermissionStatus();

                    // A non-default Reason after the request marks a refusal. Permission is then
                    // forced to false, and the popup shows only for user-initiated toggles.
                    if (status.Reason != default)
                    {
                        if (showPopup)
                        {
                            var noPermissionsView = AutoFacResolver.Resolve<SettingsDailyReminderNoPermissionView>();
                            await _popupService.ShowPopupAsync(noPermissionsView);
                        }
                        _permissionGranted = false;
                    }
                }

				// This assignment runs through the Enabled setter, so a grant turns the toggle on
				// and a refusal turns it off.
				Enabled = _permissionGranted;
				return;
			}
			catch (Exception ex)
			{
				// Errors are only tracked and never rethrown. The finally block still clears both
				// flags.
				_debugService.TrackError(ex);
			}
			finally
			{
				ToggleSetProgramatically = false;
				IsExecuting = false;
			}
		}
	}
}
