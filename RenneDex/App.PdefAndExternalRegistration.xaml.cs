/*
 * Handles the physical-feedback (PDEF) flow, training-level change prompts, external quick
 * registration, reminders and app-rating screens. Each handler reacts to a state entered by a
 * machine resolved from AutoFacResolver. It usually reuses a page already on the navigation stack
 * by popping back to it, or pushes a new one, and then sets the header buttons. The prompt handler
 * stores the level-change blurbs, code and day in the _adjustTraining fields, and the accept and
 * reject handlers and the button lambdas read them. Many handlers fire events back into
 * PDEFStateMachine.SubMachineStates or the main Branelin machine to move the flow on.
 */
using Appccelerate.StateMachine;
using RenneDex.StateMachine;
using RenneDex.AppTracking;
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine.Bladder;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Feedback;
using RenneDex.ViewModels.Registration;
using RenneDex.Views;
using RenneDex.Views.BodyPain;
using RenneDex.Views.Feedback;
using RenneDex.Views.Menu;
using RenneDex.Views.Onboarding;
using RenneDex.Views.Registration;
using RenneDex.Views.Training.Onboarding;
using RenneDex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace RenneDex
{
	public partial class App : Application
	{
		// PDEF
		private async void PickerStateMachine_OnThankYouState(object sender, EventArgs e)
		{
			// Pushes the thank-you page only when none is on the stack, so entering this state
			// again never stacks two of them. The page is filled from PainPickerView's static
			// PainPointList.
			if (!PageOnStack(typeof(ThankYouView), out Page _))
			{
				ThankYouView view = AutoFacResolver.Resolve<ThankYouView>();
				view.SetList(PainPickerView.PainPointList);
				await Current.MainPage.Navigation.PushAsync(view);
				DisableBackButton(view);
			}
		}

		/// <summary>
		/// Steps the PDEF sub-machine back one state; unlike PDEFStateMachine_BackButtonClicked it
		/// passes no PDEF type.
		/// </summary>
		private void BackButton_Pressed(object sender, EventArgs e)
		{
			AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
		}

		/// <summary>
		/// Has three outcomes. On the N9 first training day, the first visit shows practice
		/// feedback and the next one closes the session and advances the main machine. In every
		/// other case the physical feedback page is brought to the top.
		/// </summary>
		private async void PDEFStateMachine_OnPhysicalTooEasy(object sender, EventArgs e)
		{
			// first day of N9, and first time going through the physical LSC feedback - go to the N9 text feedback page
			if (FeatureFlagsStore.IsN9FlowEnabled && _dataCache.FirstDayOfTraining && !_dataCache.OnBoardingFeedbackComplete)
			{
				PracticeFeedbackView feedback = AutoFacResolver.Resolve<PracticeFeedbackView>();
				if (!TopOfStack(typeof(PracticeFeedbackView), out Page _))
				{
					await PopToPage(feedback);
				}

				// Set after navigation, so the next call on the same first day takes the
				// session-closing branch below.
				_dataCache.OnBoardingFeedbackComplete = true;
				return;
			}

			if (FeatureFlagsStore.IsN9FlowEnabled && _dataCache.FirstDayOfTraining)
			{
				await HttpServiceUtils.CloseCurrentSession(_cloudApi);
				await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}

			// Reuses the PDEF page already on the stack and pops only when it is not on top; when
			// none is on the stack it falls back to the pdefView field.
			if (PageOnStack(typeof(PDEFView), out Page physicalFeedbackPage))
			{
				if (!TopOfStack(typeof(PDEFView), out Page _))
				{
					await PopToPage(physicalFeedbackPage);
				}
			}
			else
			{
				await PopToPage(pdefView);
			}

			DisableBackButton(pdefView);
		}
		
		/// <summary>
		/// Hold the offered level code and the training day captured when the prompt is shown. The
		/// button lambdas read these fields rather than locals, so a reused view logs and sends the
		/// values of the latest prompt.
		/// </summary>
		private string _adjustTrainingNextLevelCode;
		private string _adjustTrainingCurrentDay;

		/// <summary>
		/// Asks the server whether to offer a level change, passing the physical subjective rating,
		/// or 5 when none is recorded. With a null response or ShouldShowPrompt false, it shows the
		/// optional no-prompt blurb or simply advances. Otherwise it stores the prompt, confirm and
		/// cancel blurbs for the later accept and reject states, fills the adjust view and shows
		/// it.
		/// </summary>
		private async Task PdefStateMachine_OnAdjustTrainingLevelPrompt(object sender, EventArgs e)
		{
			// The as cast yields null both when no AdjustTrainingView is on the stack and when the
			// page found is another type; only then is a new view resolved.
			bool isOnStack = PageOnStack(typeof(AdjustTrainingView), out Page adjustTrainingPageInstance);
			AdjustTrainingView adjustTrainingView = adjustTrainingPageInstance as AdjustTrainingView;

			if (adjustTrainingView == null)
			{
				adjustTrainingView = AutoFacResolver.Resolve<AdjustTrainingView>();
			}

			await _popupService.ShowActivityPopup(false, false);

			PromptLevelChangeResponse changePromptResponse = await _cloudApi.GetLevelChangePrompt(_dataCache.Token, SessionFeedbackData.SessionFeedback.PhysicalSubjective ?? 5);

			await _popupService.HideActivityPopup();

			if (changePromptResponse == null || !changePromptResponse.ShouldShowPrompt)
			{
				PDEFStateMachine stateMachine = AutoFacResolver.Resolve<PDEFStateMachine>();
				if (changePromptResponse?.NoPromptBlurb != null)
				{
					// Display the NoPromptBlurb
					blurbsComplete = new TaskCompletionSource<bool>();

					await _popupService.ShowPopupBlurb(
						new List<BlurbModel> { changePromptResponse.NoPromptBlurb },
						null,
						stateMachine.SubMachineStates,
						NTAStateEnums.StateEvent.NextState,
						0,
						BlurbsComplete);

					await blurbsComplete.Task;
				}
				else
				{
					// If there is no blurb, go to the next state
					await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}

				return;
			}

			string nextTrainingLevelCode = changePromptResponse.NextTrainingLevelCode;

			_adjustTrainingPromptBlurb = changePromptResponse.PromptBlurb;
			_adjustTrainingAcceptBlurb = changePromptResponse.ConfirmBlurb;
			_adjustTrainingRejectBlurb = changePromptResponse.CancelBlurb;

			// When a prompt should be shown but has no prompt blurb, the case is logged and
			// skipped with NextState, because the view's text comes from that blurb.
			if (_adjustTrainingPromptBlurb == null)
			{
				_debugService.TrackError(new InvalidOperationException("Level change prompt should be shown, but no prompt provided"));
				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}

			string currentTrainingDay = _dataCache.CalculateTrainingDay().ToString();
			_adjustTrainingNextLevelCode = nextTrainingLevelCode;
			_adjustTrainingCurrentDay = currentTrainingDay;

			adjustTrainingView.ViewModel.BodyText = _adjustTrainingPromptBlurb.Text;
			adjustTrainingView.ViewModel.PrimaryButtonText = _adjustTrainingPromptBlurb.NextActionText;
			adjustTrainingView.ViewModel.SecondaryButtonText = _adjustTrainingPromptBlurb.PreviousActionText;
			adjustTrainingView.ViewModel.SecondaryButtonVisible = true;
			adjustTrainingView.ViewModel.HeaderText = _adjustTrainingPromptBlurb.Subheader;

			// Button handlers are attached only to a view that was not already on the stack. A
			// reused view keeps the handlers from its first showing, and those read the fields
			// above to get the current values.
			if (!isOnStack)
			{
			adjustTrainingView.ViewModel.OnPrimaryEvent += async (o, args) =>
			{
				_debugService.TrackEvent("User accepted training level", new Dictionary<string, string>
				{
					{ "Offered Training Level", _adjustTrainingNextLevelCode },
					{ "Training day", _adjustTrainingCurrentDay }
				});
				// The change is confirmed with the server before Accept is fired, so the accept
				// screen follows a finished confirmation call.
				await _cloudApi.ConfirmTrainingLevelChange(_dataCache.Token, _adjustTrainingNextLevelCode, SessionFeedbackData.SessionFeedback.PhysicalSubjective ?? 5);

				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(PDEFStateMachine.PDEFStateEvent.Accept);
			};

			adjustTrainingView.ViewModel.OnSecondaryEvent += async (o, args) =>
			{
				_debugService.TrackEvent("User rejected training level", new Dictionary<string, string>
				{
					{ "Offered Training Level", _adjustTrainingNextLevelCode },
					{ "Training day", _adjustTrainingCurrentDay }
				});

				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(PDEFStateMachine.PDEFStateEvent.Reject);
			};
			}

			// An SVG supplied by the server replaces the default embedded logomark.
			if (_adjustTrainingPromptBlurb.SvgOverride != null)
			{
				SVGServices.LoadImage(adjustTrainingView.ViewModel.SvgImage, _adjustTrainingPromptBlurb.SvgOverride, Color.White);
			}
			else
			{
				SVGServices.LoadImageFromFile(adjustTrainingView.ViewModel.SvgImage, "RenneDex.Graphics.branelin-logomark-moss.svg", Color.Blue);
			}

			// A view that was already on the stack is popped back to; a new one is pushed. The
			// back button fires PreviousState with the current PDEF type.
			if (isOnStack)
			{
				await PopToPage(adjustTrainingView);
			}
			else
			{
				await Current.MainPage.Navigation.PushAsync(adjustTrainingView).ConfigureAwait(true);
			}

			EnableBackButton(adjustTrainingView, PDEFStateMachine_BackButtonClicked);
		}

		/// <summary>
		/// Uses the confirm blurb stored by the prompt handler; a missing blurb is logged and the
		/// flow advances. The resolved view gets the blurb's text, header and primary button, whose
		/// tap fires NextState. It is then pushed with the back button hidden.
		/// </summary>
		private async Task PdefStateMachine_OnAdjustTrainingLevelAccept(object sender, EventArgs e)
		{
			if (_adjustTrainingAcceptBlurb == null)
			{
				_debugService.TrackError(new InvalidOperationException("Level change prompt should be shown, but no prompt provided"));
				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}

			AdjustTrainingView adjustTrainingView = AutoFacResolver.Resolve<AdjustTrainingView>();
			adjustTrainingView.ViewModel.BodyText = _adjustTrainingAcceptBlurb.Text;
			adjustTrainingView.ViewModel.HeaderText = _adjustTrainingAcceptBlurb.Subheader;
			adjustTrainingView.ViewModel.PrimaryButtonText = _adjustTrainingAcceptBlurb.NextActionText;

			adjustTrainingView.ViewModel.OnPrimaryEvent += async (o, args) => await AutoFacResolver.Resolve<PDEFStateMachine>()
				.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

			if (_adjustTrainingAcceptBlurb.SvgOverride != null)
			{
				SVGServices.LoadImage(adjustTrainingView.ViewModel.SvgImage, _adjustTrainingAcceptBlurb.SvgOverride, Color.White);
			}
			else
			{
				SVGServices.LoadImageFromFile(adjustTrainingView.ViewModel.SvgImage, "RenneDex.Graphics.branelin-logomark-moss.svg", Color.Blue);
			}

			await Current.MainPage.Navigation.PushAsync(adjustTrainingView).ConfigureAwait(true);

			DisableBackButton(adjustTrainingView);
		}

		/// <summary>
		/// Mirrors the accept handler but uses the cancel blurb stored by the prompt handler.
		/// </summary>
		private async Task PdefStateMachine_OnAdjustTrainingLevelReject(object sender, EventArgs e)
		{
			if (_adjustTrainingRejectBlurb == null)
			{
				_debugService.TrackError(new InvalidOperationException("Level change prompt should be shown, but no prompt provided"));
				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}

			AdjustTrainingView adjustTrainingView = AutoFacResolver.Resolve<AdjustTrainingView>();
			adjustTrainingView.ViewModel.BodyText = _adjustTrainingRejectBlurb.Text;
			adjustTrainingView.ViewModel.HeaderText = _adjustTrainingRejectBlurb.Subheader;
			adjustTrainingView.ViewModel.PrimaryButtonText = _adjustTrainingRejectBlurb.NextActionText;

			adjustTrainingView.ViewModel.OnPrimaryEvent += async (o, args) => await AutoFacResolver.Resolve<PDEFStateMachine>()
				.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

			if (_adjustTrainingRejectBlurb.SvgOverride != null)
			{
				SVGServices.LoadImage(adjustTrainingView.ViewModel.SvgImage, _adjustTrainingRejectBlurb.SvgOverride, Color.White);
			}
			else
			{
				SVGServices.LoadImageFromFile(adjustTrainingView.ViewModel.SvgImage, "RenneDex.Graphics.branelin-logomark-moss.svg", Color.Blue);
			}

			await Current.MainPage.Navigation.PushAsync(adjustTrainingView).ConfigureAwait(true);

			DisableBackButton(adjustTrainingView);
		}

		/// <summary>
		/// Unwinds the pain screens: with a thank-you page on the stack the app pops back to
		/// pdefView; otherwise, if the pain picker is on the stack, one page is popped. The PDEF
		/// page is then brought to the top. The back button is shown only for the EHPDEF type.
		/// </summary>
		private async void PDEFStateMachine_OnPDEFStateP(object sender, EventArgs e)
		{
			if (PageOnStack(typeof(ThankYouView), out Page _))
			{
				await PopToPage(pdefView);
			}
			else if (PageOnStack(typeof(PainPickerView), out Page _))
			{
				await Current.MainPage.Navigation.PopAsync().ConfigureAwait(true);
			}

			if (PageOnStack(typeof(PDEFView), out Page physicalFeedbackPage))
			{
				if (!TopOfStack(typeof(PDEFView), out Page _))
				{
					await PopToPage(physicalFeedbackPage);
				}
			}
			else
			{
				await PopToPage(pdefView);
			}

			if (currentPDEFType == PDEFStateMachine.PDEFType.EHPDEF)
			{
				EnableBackButton(pdefView, PDEFStateMachine_BackButtonClicked);
			}
			else
			{
				DisableBackButton(pdefView);
			}
		}

		/// <summary>
		/// Unwinds the pain screens the same way as the P state but does not bring the PDEF page to
		/// the top, and here the back button is always shown.
		/// </summary>
		private async void PDEFStateMachine_OnPDEFStateF(object sender, EventArgs e)
		{
			if (PageOnStack(typeof(ThankYouView), out Page _))
			{
				await PopToPage(pdefView);
			}
			else if (PageOnStack(typeof(PainPickerView), out Page _))
			{
				await Current.MainPage.Navigation.PopAsync().ConfigureAwait(true);
			}

			EnableBackButton(pdefView, PDEFStateMachine_BackButtonClicked);
		}

		/// <summary>
		/// Sends currentPDEFType along with PreviousState, so the event carries which PDEF variant
		/// is active.
		/// </summary>
		private async void PDEFStateMachine_BackButtonClicked(object sender, EventArgs e)
		{
			await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates
				.Fire(NTAStateEnums.StateEvent.PreviousState, currentPDEFType).ConfigureAwait(true);
		}

		private async void PdefStateMachine_OnPostResults(object sender, EventArgs e)
		{
			// Only pushes a blank page; this state does nothing else here.
			await Current.MainPage.Navigation.PushAsync(new BlankBackgroundView()).ConfigureAwait(true);
		}

		/// <summary>
		/// Advances to the first exercise only while ExercisesNotDone is true; otherwise the flow
		/// stays in this state.
		/// </summary>
		private async void PdefStateMachine_OnGrandCelebrationState(object sender, EventArgs e)
		{
			if (_dataCache.ExercisesNotDone)
			{
				// Continue to the first exercise
				await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState)
					.ConfigureAwait(true);
			}
		}

		private void PdefStateMachine_OnDoneState(object sender, EventArgs e)
		{
			DisableBackButton(pdefView);
			pdefViewModel.Dispose();
		}

		/// <summary>
		/// Completes the TaskCompletionSource awaited in the prompt handler. TrySetResult ignores a
		/// second completion, and an ObjectDisposedException is logged instead of thrown.
		/// </summary>
		private void BlurbsComplete(object sender, EventArgs args)
		{
			try
			{
				blurbsComplete.TrySetResult(true);
			}
			catch (ObjectDisposedException objectDisposedException)
			{
				DependencyService.Get<IDebugService>().TrackError(objectDisposedException);
			}
		}

		// External Registration

		// QuickRegPassword
		private async void ExternalRegistrationStateMachine_CreatePassword(object sender, EventArgs args)
		{
			// Gets a token by splitting Reference after its fourth character; for example, a
			// reference of ABCD123 gives ABCD and 123. A missing expiry defaults to 3600 seconds
			// from now.
			await _popupService.ShowActivityPopup(false, false);
			AccessToken newUser = await _cloudApi.GetUserTokenAsync(_dataCache.Reference?.Substring(0, 4), _dataCache.Reference?.Substring(4)).ConfigureAwait(true);

			if (newUser != null)
			{
				_dataCache.Token = newUser.Accesstoken ?? newUser.Token;
				_dataCache.RefreshToken = newUser.RefreshToken;
				_dataCache.TokenExpires = DateTime.Now.AddSeconds(newUser.ExpiresIn ?? 3600);
			}

			// Demo accounts get a fixed password and other accounts a password from
			// PasswordUtility.GeneratePassword. The same value is sent as both the new password
			// and its confirmation.
			string generatedPassword = _dataCache.RegisteringUsername.IsDemoUserEmail() ? "balance1" : PasswordUtility.GeneratePassword(10);
			await _cloudApi.ResetPasswordAsync(
				_dataCache.RegisteringUsername,
				_dataCache.Token,
				generatedPassword,
				generatedPassword);

			// If the user record cannot be loaded, the popup is hidden, an error message is shown
			// and the flow stops without advancing any machine.
			_dataCache.Me = await _cloudApi.GetMeAsync(_dataCache.Token);
			if (_dataCache.Me == null)
			{
				await _popupService.HideActivityPopup();
				await _popupService.DisplayMessage(
					AppResources.CreatePassword_MeErrorTitle,
					AppResources.CreatePassword_MeErrorMessage,
					AppResources.CreatePassword_MeErrorOK).ConfigureAwait(true);
				return;
			}
			else
			{
				// Item1 of the returned tuple reports success; on failure the popup is hidden and
				// the flow stops with no message.
				if (!(await _cloudApi.UpdateAccountInfoAsync(
					_dataCache.Me.FirstName,
					_dataCache.Me.LastName,
					_dataCache.Me.Account.Email,
					_dataCache.Me.Account.Phone,
					generatedPassword,
					(BranelinCloudAPI.Gender)(_dataCache.Me.Gender ?? 0),
					_dataCache.Token).ConfigureAwait(true)).Item1)
				{
					await _popupService.HideActivityPopup();
					return;
				}

				// All valid, so is this a new or update to the Registered version?
				Settings settings = new()
				{
					Id = _dataCache.Me.Id,
					Username = _dataCache.Me.Account.Username,
					Password = _dataCache.Password = generatedPassword,
					Token = _dataCache.Token,
					Location = HttpServiceUtils.APILocation,
					LocationServer = _cloudApi.ApiServerUrl,
					TargetServer = (int)HttpServiceUtils.CurrentApiServer,
				};

				// Stores the credentials, token and chosen API server locally; the Password
				// initialiser also writes the generated password into the cache in the same
				// assignment.
				await _settingsRepository.InsertSettingsAsync(settings).ConfigureAwait(true);

				// All done, now reset the logged out flag
				_dataCache.LoggedOut = false;

				_cloudApi.SetUserSettings(_dataCache.Token, new UserSettings { AppVersion = ReflectionStuff.SoftwareVersion() });
			}

			#region new stuff
			// Users who have not agreed to the terms reload the feature flags and then enter the
			// new registration machine at its quick-register event. Users who have agreed simply
			// advance the external registration sub-machine.
			if (!_dataCache.TandCAgreed)
			{
				await _cloudApi.SetUserSettings(_dataCache.Token, new UserSettings { AppVersion = ReflectionStuff.SoftwareVersion() }).ConfigureAwait(true);

				Dictionary<string, bool> featureFlagsFromBackend = await _cloudApi.GetFeatureFlagsAsync(_dataCache.Token).ConfigureAwait(true);
				if (featureFlagsFromBackend != null)
				{
					// The store is cleared and refilled only when the backend returns a
					// dictionary, so a failed fetch keeps the current flags.
					FeatureFlagsStore.FeatureFlags.Clear();

					foreach (KeyValuePair<string, bool> featureFlag in featureFlagsFromBackend)
					{
						FeatureFlagsStore.FeatureFlags.Add(featureFlag.Key, featureFlag.Value);
					}
				}

				NewRegistrationStateMachine registrationStateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
				// PreviousState is set to WelcomeState before the machine is started.
				registrationStateMachine.PreviousState = NewRegistrationStateMachine.NewRegistrationState.WelcomeState;
				registrationStateMachine.StartMachine(NewRegistrationStateMachine.NewRegistrationStateEvent.GetInfoFromQuickRegister);
				return;
			}
			else
			{
				ExternalRegistrationStateMachine _registrationStateMachine = AutoFacResolver.Resolve<ExternalRegistrationStateMachine>();
				await _registrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
			}

			#endregion

			await _popupService.HideActivityPopup();
		}

		// QuickRegDOB
		private async void ExternalRegistrationStateMachine_ConfirmDateOfBirth(object sender, EventArgs args)
		{
			QuickRegDOBView quickRegDobView;
			// Does nothing when the page is already on top, pops back to an existing page when
			// there is one, and pushes a new one otherwise.
			if (!TopOfStack(typeof(QuickRegDOBView), out Page _))
			{
				if (PageOnStack(typeof(QuickRegDOBView), out Page page))
				{
					quickRegDobView = (QuickRegDOBView)page;
					await PopToPage(quickRegDobView);
				}
				else
				{
					quickRegDobView = AutoFacResolver.Resolve<QuickRegDOBView>();
					await Current.MainPage.Navigation.PushAsync(quickRegDobView);
				}
			}
		}

		// ConfirmEmail
		private async void ExternalRegistrationStateMachine_OnConfirmEmailState(object sender, EventArgs args)
		{
			// Keeps one ConfirmEmailView in a field, initialises its view model with the
			// registering username, shows it, then waits on the view model's Completion task. A
			// non-empty returned email pops the page and re-checks credentials through the welcome
			// view model, which must exist at that point; an empty or null result leaves the page
			// in place.
			if (_confirmEmailView == null)
			{
				_confirmEmailView = AutoFacResolver.Resolve<ConfirmEmailView>();
			}

			if (_confirmEmailView.BindingContext is ConfirmEmailViewModel vm)
			{
				vm.Init(_dataCache.RegisteringUsername);

				if (!TopOfStack(typeof(ConfirmEmailView), out Page _))
				{
					if (PageOnStack(typeof(ConfirmEmailView), out _))
					{
						await PopToPage(_confirmEmailView);
					}
					else
					{
						_confirmEmailView.Parent = null; // This is required to unparent it from a previous push, if any.
						await Current.MainPage.Navigation.PushAsync(_confirmEmailView);
					}
				}

				string newEmail = await vm.Completion.Task;
				if (!string.IsNullOrEmpty(newEmail))
				{
					await Current.MainPage.Navigation.PopAsync();
					await _welcomeToBranelinViewModel.CheckUserCredentialsAsync(newEmail);
				}
			}
		}

		// FinalCongrats
		private async void ExternalRegistrationStateMachine_OnCongratsState(object sender, EventArgs e)
		{
			IAsyncStateMachine<IComparable, IComparable> externalRegistrationSubMachine = AutoFacResolver.Resolve<ExternalRegistrationStateMachine>().SubMachineStates;

			// The is true pattern treats a null Me or a null flag as not confirmed. Confirmed
			// users skip the congrats screen with NextState.
			if (_dataCache.Me?.IsContactConfirmed is true)
			{
				await externalRegistrationSubMachine.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}

			if (_finalCongratsView == null)
			{
				_finalCongratsView = AutoFacResolver.Resolve<FinalCongratsView>();
			}

			// The cached view's model is given the sub-machine to drive. The checkpoint below is
			// posted with the user id and AnonymousId each time the page is shown here.
			if (_finalCongratsView.BindingContext is FinalCongratsViewModel vm)
			{
				vm.SubMachineStates = externalRegistrationSubMachine;
			}

			if (!TopOfStack(typeof(FinalCongratsView), out Page _))
			{
				if (PageOnStack(typeof(FinalCongratsView), out _))
				{
					await PopToPage(_finalCongratsView);
				}
				else
				{
					_finalCongratsView.Parent = null; // This is required to unparent it from a previous push, if any.
					await Current.MainPage.Navigation.PushAsync(_finalCongratsView);
				}
			}

			await _cloudApi.PostInAppCheckpointAsync(_dataCache.Me?.Id, "RenneDex Final Congrats", AnonymousId);
		}

		// Reminders

		private async Task RemindersStateMachine_OnRemindersPrimer(object sender, EventArgs e)
		{
			// Shows the primer through PopToPage unless it is already on top, then wires the back
			// button through its view model.
			RemindersPrimerView remindersPrimerView = AutoFacResolver.Resolve<RemindersPrimerView>();

			if (!TopOfStack(typeof(RemindersPrimerView), out Page _))
			{
				await PopToPage(remindersPrimerView).ConfigureAwait(true);
			}

			EnableBackButton(remindersPrimerView, remindersPrimerView.ViewModel);
		}

		private async Task ReminderStateMachine_OnNotifications(object sender, EventArgs e)
		{
			NotificationSettingView notificationSettingView = AutoFacResolver.Resolve<NotificationSettingView>();
			// InitAsync is awaited before navigation, so the page is shown only after it finishes.
			await notificationSettingView.ViewModel.InitAsync();

			if (!TopOfStack(typeof(NotificationSettingView), out Page _))
			{
				await PopToPage(notificationSettingView);
			}

			SetPageTitle(notificationSettingView, AppResources.Notifications_TitleBarText, null, SvgDataType.SvgImage, "BoldFont");
			EnableBackButton(notificationSettingView, notificationSettingView.ViewModel.OnBackArrow);
		}

		private async Task RemindersStateMachine_OnDailyReminders(object sender, object isOnboarding)
		{
			DailyReminderView dailyReminderView = AutoFacResolver.Resolve<DailyReminderView>();
			// isOnboarding arrives as an object, and only a boxed true counts as onboarding. The
			// same test sets the from property of app_screen_viewed; for example, true gives
			// OnBoarding and null gives Main Menu.
			await dailyReminderView.ViewModel.InitAsync(isOnboarding is bool isOnboardingBool && isOnboardingBool)
							 .ConfigureAwait(true);
			if (!TopOfStack(typeof(DailyReminderView), out Page _))
			{
				await PopToPage(dailyReminderView).ConfigureAwait(true);
			}

			SetPageTitle(dailyReminderView, AppResources.Reminders_Title, null, SvgDataType.SvgImage, "BoldFont");
			EnableBackButton(dailyReminderView, dailyReminderView.ViewModel.OnBackArrow);

			var properties = new Dictionary<string, object>
			{
				{ "name", "Daily Reminders" },
				{ "from", isOnboarding is bool fromOnboarding && fromOnboarding ? "OnBoarding" : "Main Menu" }
			};
			_eventService.TrackEvent("app_screen_viewed", properties);
		}

		private async Task RemindersStateMachine_OnDoneState(object sender, object isOnboarding)
		{
			// Marks the install as done, then routes by program and onboarding. During onboarding
			// it advances the matching sub-machine: PDEF for Balance, bladder training for
			// Bladder, new registration otherwise. Outside onboarding it starts the main menu
			// machine at that program's settings screen.
			_dataCache.NewInstallDone = true;

			if (_dataCache.CurrentProgram == BranelinProgram.Balance)
			{
				if (isOnboarding is bool isOnboardingBool && isOnboardingBool)
				{
					await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}
				else
				{
					AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings);
				}
			}
			else if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
			{
				if (isOnboarding is bool isOnboardingBool && isOnboardingBool)
				{
					await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}
				else
				{
					AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(MainMenuStateMachine.MainMenuStateEvent.BladderProgramSettings);
				}
			}
			else
			{
				if (isOnboarding is bool isOnboardingBool && isOnboardingBool)
				{
					await AutoFacResolver.Resolve<NewRegistrationStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}
				else
				{
					AutoFacResolver.Resolve<MainMenuStateMachine>().StartMachine(MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
				}
			}
		}

		// App Rating

		private async void RequestReviewStateMachine_OnRecommendationState(object sender, EventArgs e)
		{
			AppRatingView appRatingView = AutoFacResolver.Resolve<AppRatingView>();
			// The back button is hidden before the rating view is pushed.
			DisableBackButton(appRatingView);
			await Current.MainPage.Navigation.PushAsync(appRatingView).ConfigureAwait(true);
		}

		private async void RequestReviewStateMachine_OnImprovementState(object sender, EventArgs e)
		{
			ImprovementsView improvementsView = AutoFacResolver.Resolve<ImprovementsView>();
			// The back button is wired to RequestReviewStateMachine_OnBackButtonPressed before the
			// improvements view is pushed.
			EnableBackButton(improvementsView, RequestReviewStateMachine_OnBackButtonPressed);
			await Current.MainPage.Navigation.PushAsync(improvementsView).ConfigureAwait(true);
		}
	}
}
