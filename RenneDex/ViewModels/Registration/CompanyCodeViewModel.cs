/*
 * Builds a radio-button list of the employers cached for the user, plus a "none" choice, and
 * drives the Next step from the one checked button. Init must run after CompanyStack is assigned;
 * it fills radioButtons, and CheckedCommand keeps one checked and records it in selectedButton.
 * NextButtonCommand reads that selection: "none" fires the not-found event, otherwise the
 * eligibility lookup decides between caching the user's id, tokens and feature flags and
 * advancing, or firing the not-eligible or not-found event. The selection and the busy flag
 * together decide whether Next can run.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Models.Eligibility;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using static RenneDex.StateMachine.Registration.NewRegistrationStateMachine;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.AppTracking;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using Microsoft.AppCenter;
using RenneDex.AppTracking.AppCenter;
using RadioButton = RenneDex.Controls.RadioButton;

#nullable disable

namespace RenneDex.ViewModels.Registration
{
	public class CompanyCodeViewModel : ViewModel, IDisposable
	{
		/// <summary>
		/// Assigned only when the constructor receives a non-null machine.
		/// </summary>
		private readonly NewRegistrationStateMachine newRegStateMachine;
		private readonly BranelinCloudAPI _cloudApi;
		private readonly IPopupService _popupService;
		private readonly IDataCache _dataCache;
		private readonly IEventService _eventService;

		/// <summary>
		/// The option Next acts on; null means nothing is chosen, which keeps Next disabled.
		/// </summary>
		private RadioButton selectedButton;
		/// <summary>
		/// Every option Init built, in display order, including the none option; emptied at the
		/// start of each Init.
		/// </summary>
		private readonly List<RadioButton> radioButtons = new List<RadioButton>();

		private bool _executingNext;
		/// <summary>
		/// The setter raises ChangeCanExecute because the command's canExecute delegate reads the
		/// backing field, so the button only updates when told.
		/// </summary>
		private bool ExecutingNext
		{
			get => _executingNext;
			set
			{
				_executingNext = value;
				((Xamarin.CommunityToolkit.ObjectModel.Internals.BaseCommand<object>)(NextButtonCommand as AsyncCommand))?.ChangeCanExecute();
			}
		}

		/// <summary>
		/// Called by each option's CheckedChangedCommand. A null argument clears the selection;
		/// otherwise every checked option whose title differs is unchecked and the one with the
		/// same title becomes selectedButton.
		/// </summary>
		public void CheckedCommand(RadioButton btn)
		{
			if (btn == null)
			{
				selectedButton = null;
				return;
			}

			foreach (var b in radioButtons)
			{
				if (b.IsChecked)
				{
					if (b.Title != btn.Title)
						b.IsChecked = false;
					else
						selectedButton = b;
				}
			}

			((Xamarin.CommunityToolkit.ObjectModel.Internals.BaseCommand<object>)(NextButtonCommand as AsyncCommand))?.ChangeCanExecute();
		}

		private ICommand nextButtonCommand;
		public ICommand NextButtonCommand
		{
			get
			{
				// Created once and cached, so the ChangeCanExecute calls elsewhere reach the same
				// instance.
				return nextButtonCommand ??= new AsyncCommand
				(
					async () => {
						ExecutingNext = true;
						await _popupService.ShowActivityPopup();

						// With no selection, the busy flag is cleared and the popup hidden so the
						// page is usable again.
						if (selectedButton is null)
						{
							ExecutingNext = false;
							await _popupService.HideActivityPopup();
							((Xamarin.CommunityToolkit.ObjectModel.Internals.BaseCommand<object>)(NextButtonCommand as AsyncCommand))?.ChangeCanExecute();
						}
						else if (selectedButton.Title == AppResources.Registration_CompanyCode_None)
						{
							// The none option skips the lookup and goes straight to not-found,
							// passing its title.
							await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateEvent.CompanyCodeNotFoundEvent, selectedButton.Title);
							await _popupService.HideActivityPopup();
						}
						else
						{
							// The lookup sends MetaData, which holds the company name, not the
							// display title.
							var result = await _cloudApi.LookupUserVerifiedAsync(_dataCache.Me.Account.Username, _dataCache.Me.FirstName, _dataCache.Me.LastName, _dataCache.Me.DateOfBirth, selectedButton.MetaData, _dataCache.ZipCode);

							// Only a Confirmed match proceeds; a null result goes to the else
							// branch.
							if (result?.MatchType == UserEligibilityMatchType.Confirmed)
							{
								// This retrieved their user ID
								_dataCache.Me.Id = result.UserId.ToString();
								_dataCache.Reference = result.Reference; // Store this for verification and registration later

								AppCenter.SetUserId(_dataCache.Me?.Id);

								// They're eligible for this, record which one it is
								_dataCache.EligibleCompanies.Clear();
								// Replacing the list leaves only the confirmed company, so a later
								// Init shows just that one plus none.
								_dataCache.EligibleCompanies.Add(new()
								{
									CompanyName = selectedButton.MetaData,
									CompanyDisplayName = selectedButton.Title
								});

								// get their authentication token for the rest of the app
								var authToken = await _cloudApi.GetUserTokenAsync(_dataCache.Reference?.Substring(0, 4), _dataCache.Reference?.Substring(4)).ConfigureAwait(true);
								// The token request above splits the reference after its fourth
								// character, e.g. "ABCD1234" becomes "ABCD" and "1234"; a null
								// reference sends two nulls. A null token leaves the cached values
								// unchanged.
								if (authToken != null)
								{
									// Accesstoken is preferred, with Token as the fallback.
									_dataCache.Token = authToken.Accesstoken ?? authToken.Token;
									_dataCache.RefreshToken = authToken.RefreshToken;
									// A missing ExpiresIn counts as 3600 seconds, so a token
									// fetched at 10:00 local time expires at 11:00.
									_dataCache.TokenExpires = DateTime.Now.AddSeconds(authToken.ExpiresIn ?? 3600);
								}
								// Uses the token just stored, or the previously cached one if none
								// came back.
								await _cloudApi.SetUserSettings(_dataCache.Token, new()
								{
									AppVersion = ReflectionStuff.SoftwareVersion()
								}).ConfigureAwait(true);
								var featureFlags = await _cloudApi.GetFeatureFlagsAsync(_dataCache.Token).ConfigureAwait(true);
								// Flags are replaced wholesale only when the service returns some;
								// otherwise the existing store is kept.
								if (featureFlags != null)
								{
									FeatureFlagsStore.FeatureFlags.Clear();
									foreach (var z in featureFlags)
									{
										FeatureFlagsStore.FeatureFlags.Add(z.Key, z.Value);
									}
								}

								// Recorded before NextState is fired so the machine holds the
								// origin when the transition runs.
								newRegStateMachine.PreviousState = NewRegistrationStateMachine.NewRegistrationState.CompanyCodeState;
								await newRegStateMachine.SubMachineStates.Fire(StateEvent.NextState);
							}
							else
							{
								// The reason route needs a result with IsEligible explicitly false
								// and an Error; any other failure, including a null result,
								// becomes not-found with the title.
								if (result is not null && result.IsEligible == false && result.Error != null)
								{
									await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NotEligibleWithReasonEvent, result.Error).ConfigureAwait(true);
								}
								else
								{
									await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.CompanyCodeNotFoundEvent, selectedButton.Title);
								}
							}

							await _popupService.HideActivityPopup();
						}
					},
					() => HasButtonBeenSelected() && !_executingNext
				);
			}
		}

		public StackLayout CompanyStack { get; set; }

		public CompanyCodeViewModel(NewRegistrationStateMachine stateMachine,
									BranelinCloudAPI branelinCloudApi,
									IPopupService popupService,
									IDataCache dataCache,
									IEventService eventService)
		{
			_cloudApi = branelinCloudApi;
			_popupService = popupService;
			_dataCache = dataCache;
			_eventService = eventService;

			if (stateMachine != null)
			{
				newRegStateMachine = stateMachine;
			}
		}

		/// <summary>
		/// Rebuilds the options on each call; clearing first stops repeated calls from duplicating
		/// buttons.
		/// </summary>
		public void Init()
		{
			radioButtons.Clear();
			selectedButton = null;
			CompanyStack.Children.Clear();

			CompanyStack.IsVisible = true;

			var labelStyle = Application.Current.Resources.GetStyle("RegistrationRadioButtonText");

			// With no cached companies nothing is shown and not-found is fired on a machine
			// resolved from the container.
			if (_dataCache.EligibleCompanies.Count > 0)
			{
				for (int i = 0; i < _dataCache.EligibleCompanies.Count; i++)
				{
					var c = _dataCache.EligibleCompanies[i];
					var f = new RadioButton
					{
						AutomationId = c.CompanyName,
						Title = string.IsNullOrWhiteSpace(c.CompanyDisplayName)
											? c.CompanyName
											: c.CompanyDisplayName,
						MetaData = c.CompanyName,
						BorderImageSource = "Branelin9RadioBorder",
						CheckmarkImageSource = "Branelin9RadioChecked",
						BackgroundColor = Color.Transparent,
						CheckedChangedCommand = new Command<RadioButton>(CheckedCommand),
						LabelStyle = labelStyle,
						MaxLines = 3,
					};
					radioButtons.Add(f);
					CompanyStack.Children.Add(f);
				}

				// The none option has no MetaData; Next recognises it by its title.
				var g = new RadioButton
				{
					AutomationId = "None",
					Title = AppResources.Registration_CompanyCode_None,
					BorderImageSource = "Branelin9RadioBorder",
					CheckmarkImageSource = "Branelin9RadioChecked",
					CheckedChangedCommand = new Command<RadioButton>(CheckedCommand),
					LabelStyle = labelStyle
				};
				radioButtons.Add(g);
				CompanyStack.Children.Add(g);

				CompanyStack.ForceLayout();
				// Resets the busy flag so Next can enable again after the page is revisited.
				ExecutingNext = false;
			}
			else
			{
				var stateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
				stateMachine.SubMachineStates.Fire(NewRegistrationStateEvent.CompanyCodeNotFoundEvent);
			}
		}

		private bool HasButtonBeenSelected()
		{
			return selectedButton is not null;
		}

		// Public implementation of Dispose pattern, protected virtual implementation for derived classes
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Holds nothing to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
