/*
 * Warns the user before account deletion and performs it once the typed key word matches.
 * ConfirmationText decides whether DeleteCommand can run. DeleteCommand calls the cloud API with
 * the cached token. On failure it shows a styled error popup. On success it cancels reminders,
 * wipes on-device data and cached personal data, then shows a modal confirmation page. The
 * Executing flag is shared by both commands, so neither can start while the other runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Markdig;
using Markdig.Extensions.EmphasisExtras;
using Microcharts;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.DataAccess.Enums;
using RenneDex.DeviceInterface;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Views.Menu;
using RenneDex.Views.Onboarding;
using SkiaSharp;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenneDex.ViewModels.Menu
{
	public class AccountDeletionWarningViewModel : ViewModel
	{
		private bool _executing = false;
		/// <summary>
		/// Setting this re-evaluates CanExecute on both commands, which is what disables the
		/// buttons while a navigation or deletion is in flight.
		/// </summary>
		public bool Executing
		{
			get
			{
				return _executing;
			}
			set
			{
				_executing = value;
				(GoBackCommand as AsyncCommand)?.ChangeCanExecute();
				(DeleteCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		private readonly BranelinRepository _settingsRepository;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IDataCache _dataCache;
		private readonly IPopupService _popupService;

		/// <summary>
		/// The localized Markdown is rendered to HTML on every read, with emphasis extras enabled
		/// so markup such as strikethrough in the resource is converted too.
		/// </summary>
		public string Text => Markdown.ToHtml(AppResources.AccountDelete_Text, new MarkdownPipelineBuilder().UsePreciseSourceLocation().UseEmphasisExtras(EmphasisExtraOptions.Default).Build());

		public ICommand GoBackCommand { get; set; }
		public ICommand DeleteCommand { get; set; }

		private bool _enableDeleteButton = false;
		/// <summary>
		/// This is a write-only binding target. The input is upper-cased before comparison, so any
		/// letter case matches a key word stored in upper case. Empty or null input always disables
		/// deletion.
		/// </summary>
		public string ConfirmationText
		{
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					EnableDeleteButton = value.ToUpper() == AppResources.AccountDelete_KeyWord;
				}
				else
				{
					EnableDeleteButton = false;
				}
				(DeleteCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}
		public bool EnableDeleteButton
		{
			get
			{
				return _enableDeleteButton;
			}
			set
			{
				Set(ref _enableDeleteButton, value);
			}
		}

		private async Task ExecuteGoBackCommand()
		{
			Executing = true;
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
			//In case this was the last screen popped
			Executing = false;
		}

		private async Task ExecuteDeleteCommand()
		{
			// Display an activity indicator
			Executing = true;
			await _popupService.ShowActivityPopup();

			// The API result is a plain success flag. False selects the error branch and leaves
			// every local record untouched.
			bool requestResult = await _cloudApi.DeleteMeAsync(_dataCache.Token);
			if (!requestResult)
			{
				//Get the UI resources we need for the pop-up alert message
				Application.Current.Resources.TryGetValue("branelin_red", out var redColor);
				// Each resource lookup has a fallback (plain red, or a new style for the app's
				// label or button type), so the error popup can still be built if a key is
				// missing.
				if (redColor == null)
				{
					redColor = Color.Red;
				}

				Application.Current.Resources.TryGetValue("BodyCopy", out var bodyStyle);
				if (bodyStyle == null)
				{
					bodyStyle = new Style(typeof(DefaultBranelinLabel));
				}

				Application.Current.Resources.TryGetValue("PrimaryButton", out var buttonStyle);
				if (buttonStyle == null)
				{
					buttonStyle = new Style(typeof(DefaultBranelinButton));
				}

				await _popupService.HideActivityPopup();

				await _popupService.DisplayMessage(
					AppResources.DeleteMe_ErrorTitle,
					Color.White,
					(Color)redColor,
					AppResources.DeleteMe_ErrorMsg,
					AppResources.DeleteMe_ErrorBtn,
					null,
					true,
					null,
					(Style)bodyStyle,
					(Style)buttonStyle,
					null);
			}
			else
			{
				ILocalNotifications localNotifications = DependencyService.Get<ILocalNotifications>();
				// Reminders are cancelled while the cached user is still present. If Me is null, a
				// null id is passed.
				await BranelinUtils.CancelRemindersAsync(_settingsRepository, localNotifications, _dataCache.Me?.Id);

				//Delete everything on device
				await _settingsRepository.DeleteMeAsync();
				_dataCache.ClearPII();
				//Show the confirmation UI with no way to go back
				var accountDeleteConfirmed = AutoFacResolver.Resolve<AccountDeletionConfirmedView>();
				// The confirmation view is resolved from the dependency container and pushed
				// modally over the current navigation stack.
				await Application.Current.MainPage.Navigation.PushModalAsync(accountDeleteConfirmed);
			}

			// Hide the activity indicator
			await _popupService.HideActivityPopup();
			Executing = false;
		}

		public AccountDeletionWarningViewModel(BranelinCloudAPI branelinCloudApi,	BranelinRepository branelinRepository,
			IDataCache dataCache,
			IPopupService popupService)
		{
			_cloudApi = branelinCloudApi;
			_dataCache = dataCache;
			_popupService = popupService;

			GoBackCommand = new AsyncCommand(
				execute: ExecuteGoBackCommand,
				canExecute: () => !Executing
			);
			DeleteCommand = new AsyncCommand(
				execute: ExecuteDeleteCommand,
				canExecute: () => EnableDeleteButton && !Executing
			);
			_settingsRepository = branelinRepository;
		}

	}
}
