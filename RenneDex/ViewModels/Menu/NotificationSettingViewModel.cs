/*
 * Manages two notification toggles, a daily-reminder status text and a general push-subscription
 * switch, both gated on the device's notification permission. InitAsync checks permission
 * silently, then aligns the toggles with the user's cloud settings and subscriptions, or turns
 * them off when permission is missing. When the user flips the general switch,
 * GeneralInfoToggledTask asks for permission, showing a popup if it is denied, then sends the new
 * subscription status to the cloud. GetReminderPermissionAsync is the shared permission check that
 * both paths rely on, and _permissionGranted carries its result between them.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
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
using Xamarin.Forms;

namespace RenneDex.ViewModels.Menu
{
	public class NotificationSettingViewModel : ViewModel
	{
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IDataCache _dataCache;
		private readonly IPopupService _popupService;
		private readonly DeviceInterface.INotificationPermissionService _notificationPermissionService;

		private UserSettings _userSettings;
		/// <summary>
		/// _isExecuting stops overlapping permission checks; _permissionGranted holds the last
		/// check's result and gates both toggles.
		/// </summary>
		private bool _isExecuting;
		private bool _permissionGranted;
		private readonly IDebugService _debugService;

		/// <summary>
		/// Write-only: it stores nothing and only picks the status text, which reads "on" only when
		/// both the value and the permission are true.
		/// </summary>
		public bool RemindersEnabled
		{
			set
			{
				{
					if (value)
					{
						if (!_permissionGranted)
						{
							RemindersOnOffText = AppResources.DailyReminders_Off;
						}
						else
						{
							RemindersOnOffText = AppResources.DailyReminders_On;
						}

					}
					else
					{
						RemindersOnOffText = AppResources.DailyReminders_Off;
					}
				}
			}
		}

		private string _remindersOnOffText;

		public string RemindersOnOffText
		{
			get { return _remindersOnOffText; }
			set
			{
				Set(ref _remindersOnOffText, value);
			}
		}

		private bool _generalEnabled;

		public bool GeneralEnabled
		{
			get { return _generalEnabled; }

			set
			{
				// A request to turn on without permission is stored as false, so the switch cannot
				// stay on while notifications are blocked.
				if (value
					&& !_permissionGranted)
				{
					Set(ref _generalEnabled, false);
				}
				else
				{
					Set(ref _generalEnabled, value);
				}
			}
		}

		/// <summary>
		/// Set to true before each change the code makes to GeneralEnabled, marking it as not
		/// coming from the user.
		/// </summary>
		public bool ToggleSetProgramatically { get; set; }

		private bool _showToolTip;
		public bool ShowToolTip
		{
			get
			{
				return _showToolTip;
			}
			set
			{
				Set(ref _showToolTip, value);
			}
		}

		public ICommand DailyReminderCommand { get; }

		#region constructors 

		public NotificationSettingViewModel(
			BranelinCloudAPI cloudApi,
			IDataCache dataCache,
			IDebugService debugService,
			IPopupService popupService)
		{
			_cloudApi = cloudApi;
			_dataCache = dataCache;
			_debugService = debugService;
			_popupService = popupService;
			_notificationPermissionService = DependencyService.Get<DeviceInterface.INotificationPermissionService>();

			DailyReminderCommand = new AsyncCommand(ExecuteDailyCommandTask);
		}

		#endregion

		#region methods

		public async Task InitAsync()
		{
			await _popupService.ShowActivityPopup(false, false);

			// Reset first because GetReminderPermissionAsync returns early when permission is
			// already marked granted, which would skip a fresh check.
			_permissionGranted = false;
			await GetReminderPermissionAsync(false);
			if (_permissionGranted)
			{
				// Get user settings and reminders settings from cloud
				_userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);
				if (_userSettings == null)
				{
					_userSettings = new UserSettings();
				}
				// Only the BalanceTraining reminder drives the daily reminder text; without one
				// the text shows off.
				var reminder = _userSettings.Reminders.FirstOrDefault(
					x => x.ReminderType == UserReminderType.BalanceTraining);
				RemindersEnabled = reminder?.Enabled ?? false;

				var subscriptions = await _cloudApi.GetUserSubscription(_dataCache.Token);
				if (subscriptions == null)
				{
					subscriptions = new List<SubscriptionGroup>();
				}
				// The general push subscription is the one whose Id is the empty Guid string on
				// the Push channel, matching what GeneralInfoToggledTask sends.
				var generalReminder = subscriptions.FirstOrDefault(
					x => x.Id == Guid.Empty.ToString()
						&& x.Channel == SubscriptionChannel.Push);

				// Check if push subscription happened for first time, or state changed in the background
				if ((!GeneralEnabled
						&& (generalReminder?.Status == SubscriptionStatus.Subscribed
							|| generalReminder?.Status == SubscriptionStatus.OptedIn)))
				{
					ToggleSetProgramatically = true;
					GeneralEnabled = true;
				}
				else
				{
					if (GeneralEnabled
					&& (generalReminder?.Status == SubscriptionStatus.None
						|| generalReminder?.Status == SubscriptionStatus.Unsubscribed))
					{
						ToggleSetProgramatically = true;
						GeneralEnabled = false;
					}
				}
			}
		 else
			{
				// Without permission both controls are forced off regardless of the cloud state.
				RemindersEnabled = false;

				if (GeneralEnabled)
				{
					ToggleSetProgramatically = true;
					GeneralEnabled = false;
				}
			}

			await _popupService.HideActivityPopup();
		}

		/// <summary>
		/// Gets the reminder permission asynchronously. Also shows tooltip to user, that they can be enabled through settings.
		/// </summary>
		/// <returns>A Task.</returns>
		private async Task GetReminderPermissionAsync(bool showPopup)
		{
			// The tooltip is hidden at the start of each call and shown again only when this check
			// ends in a denial.
			ShowToolTip = false;
			if (_permissionGranted || _isExecuting)
			{
				// already have permission or already in process of checking, no need for repeat checks.
				return;
			}
			_isExecuting = true;
			try
			{
				DeviceInterface.INotificationPermissionService.StatusResult status = await _notificationPermissionService.CheckPermissionStatus();
				_permissionGranted = status.Granted;
				if (!status.Granted)
				{
					// After requesting, the status is read again because only the status carries
					// the reason, used to detect a denial.
					_permissionGranted = await _notificationPermissionService.RequestNotificationPermission();
					status = await _notificationPermissionService.CheckPermissionStatus();
					if (status.Reason == DeviceInterface.INotificationPermissionService.ResultReason.Denied)
					{
						ShowToolTip = true;
						if (showPopup)
						{
							var notificationPopup = AutoFacResolver.Resolve<SettingsDailyReminderNoPermissionView>();
							await _popupService.ShowPopupAsync(notificationPopup);
						}
						// A denial overrides whatever the request returned.
						_permissionGranted = false;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so callers continue with whatever
				// _permissionGranted held when the error occurred.
				_debugService.TrackError(ex);
			}
			finally
			{
				_isExecuting = false;
			}
		}

		private async Task ExecuteDailyCommandTask()
		{
			await AutoFacResolver.Resolve<RemindersStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
		}

		public async Task GeneralInfoToggledTask()
		{
			await GetReminderPermissionAsync(showPopup: true);

			// Without permission nothing is sent; GeneralEnabled already refused a true value.
			if (!_permissionGranted)
			{
				return;
			}

			await _popupService.ShowActivityPopup(false, false);
			// The status comes from GeneralEnabled, which the toggle has already set by the time
			// this runs.
			var general = new SubscriptionGroup
			{
				Id = Guid.Empty.ToString(),
				Name = "General",
				Channel = SubscriptionChannel.Push,
				Status = GeneralEnabled ? SubscriptionStatus.Subscribed : SubscriptionStatus.Unsubscribed,
			};

			await _cloudApi.PutUserSubscription(_dataCache.Token, new List<SubscriptionGroup> { general });

			await _popupService.HideActivityPopup();
		}

		public void OnBackArrow(object sender, EventArgs e)
		{
			// The state-machine call is fired without waiting for it to finish.
			AutoFacResolver.Resolve<RemindersStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
		}

		#endregion

	}
}
