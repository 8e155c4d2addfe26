/*
 * Wires the shared page header (title, back button, menu button, colours) and the entry handlers
 * of many state machines to the navigation stack of Current.MainPage. The header helpers find
 * named elements in a page's control template with FindTemplateElementByName and skip any element
 * that is missing, so they also work on pages whose template lacks some parts. Most initial-state
 * handlers follow one order: dispose the previous view model held in an App field, resolve a new
 * view from AutoFacResolver, take its BindingContext as the new view model, push the view, then
 * adjust its header buttons. The login handlers and SetAuthCode share _welcomeToBranelinView, its
 * view model and _dataCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using RenneDex.ViewModels.FeatureBlurbs;
using RenneDex.ViewModels.Menu;
using RenneDex.ViewModels.Training;
using RenneDex.Views;
using RenneDex.Views.FeatureBlurbs;
using RenneDex.Views.Menu;
using RenneDex.Views.Training;
using RenneDex.Views.Training.DualTaskViews;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Preferences = Xamarin.Essentials.Preferences;

namespace RenneDex;

public partial class App
{
	/// <summary>
	/// Stores the code in the shared cache first, so it is kept even when the welcome view does not
	/// exist yet; only when that view exists and has an Entry named EmailEntry is the entry's text
	/// replaced with it.
	/// </summary>
	public void SetAuthCode(string authCode)
	{
		_dataCache.AuthCode = authCode;
		if (_welcomeToBranelinView != null)
		{
			var emailEntry = _welcomeToBranelinView.FindByName<Entry>("EmailEntry");
			if (emailEntry != null)
			{
				emailEntry.Text = _dataCache.AuthCode;
			}
		}
	}

	/// <summary>
	/// Writes both values to Xamarin.Essentials Preferences under the App constants
	/// LaunchFromNotification and LaunchDaysSinceLast; Preferences persist across app launches, and
	/// being static this needs no App instance.
	/// </summary>
	public static void SetFromNotification(int daysSinceLaunch)
	{
		Preferences.Set(LaunchFromNotification, true);
		Preferences.Set(LaunchDaysSinceLast, daysSinceLaunch);
	}

	/// <summary>
	/// Shows the title stack and label with the given text and font. The centre image is shown only
	/// when svg is non-empty and is hidden otherwise, so a later call without svg clears an icon
	/// left by an earlier call. The SVG is passed as a tuple whose list entry and key are the same
	/// string, and it is drawn in black.
	/// </summary>
	public void SetPageTitle(Page page, string title, string? svg = null, SvgDataType svgDataType = SvgDataType.SvgImage, string fontFamily = "BoldFont")
	{
		var center = page.FindTemplateElementByName<StackLayout>("PageTitleStack");
		if (center != null)
		{
			center.IsVisible = true;
		}

		var pageTitleLabel = page.FindTemplateElementByName<DefaultBranelinLabel>("PageTitle");
		if (pageTitleLabel != null)
		{
			pageTitleLabel.Text = title;
			pageTitleLabel.FontFamily = fontFamily;
			pageTitleLabel.IsVisible = true;
		}

		var centerImage = page.FindTemplateElementByName<SVGControl>("CenterImage");
		if (centerImage != null && !string.IsNullOrEmpty(svg))
		{
			centerImage.SetSVG(new Tuple<List<string>, string>(new List<string>() { svg }, svg), svgDataType, Color.Black);
			centerImage.IsVisible = true;
		}
		else
		{
			if (centerImage != null)
			{
				centerImage.IsVisible = false;
			}
		}
	}

	/// <summary>
	/// A null view model changes nothing, so the page keeps whatever back-button state it had;
	/// otherwise taps go to the view model's OnBackClicked.
	/// </summary>
	public void EnableBackButton(Page page, ViewModels.ViewModel? vm)
	{
		if (vm != null)
		{
			EnableBackButton(page, vm.OnBackClicked);
		}
	}

	/// <summary>
	/// Only acts when a handler is given: it shows the container and the icon, loaded in white, and
	/// routes each tap to eventHandler. Any exception raised while setting up the header is passed
	/// to _debugService rather than thrown, so the calling navigation code carries on with a partly
	/// set-up header.
	/// </summary>
	public void EnableBackButton(Page page, EventHandler? eventHandler)
	{
		try
		{
			if (eventHandler != null)
			{
				var layout = page.FindTemplateElementByName<RelativeLayout>("BackButtonRelativeLayout");
				if (layout != null)
				{
					layout.IsVisible = true;
				}

				var back = page.FindTemplateElementByName<SVGControl>("BackButton");
				SVGServices.LoadImageFromFile(back, "RenneDex.Graphics.Back.svg", Color.White);
				if (back != null)
				{
					back.IsVisible = true;
					back.AssignOnTappedHandler((sender, e) => { eventHandler(sender, e); });
				}
			}
		}
		catch (Exception ex)
		{
			var dict = new Dictionary<string, string>();
			dict.Add("Page", "page");
			_debugService.TrackError(ex);
		}
	}

	/// <summary>
	/// The menu overloads all end in the svgReference overload. A view model supplies its
	/// OnMainMenu handler with the gear icon, or with a caller-chosen embedded SVG resource. A null
	/// view model does nothing.
	/// </summary>
	public void EnableMenuButton(Page page, ViewModels.ViewModel? vm)
	{
		if (vm != null)
		{
			EnableMenuButton(page, vm.OnMainMenu, false);
		}
	}

	public void EnableMenuButton(Page page, ViewModels.ViewModel? vm, string svgReference)
	{
		if (vm != null)
		{
			EnableMenuButton(page, vm.OnMainMenu, svgReference);
		}
	}

	/// <summary>
	/// Example: true selects SettingsFigure.svg and the default false selects GearIcon.svg, both
	/// from the embedded RenneDex.Graphics resources.
	/// </summary>
	public void EnableMenuButton(Page page, EventHandler? eventHandler, bool settingsFigureMenuButton = false)
	{
		var imageName = settingsFigureMenuButton ? "RenneDex.Graphics.SettingsFigure.svg" : "RenneDex.Graphics.GearIcon.svg";
		EnableMenuButton(page, eventHandler, imageName);
	}

	/// <summary>
	/// Follows the same pattern as EnableBackButton: with a non-null handler it loads the icon in
	/// white, shows it and wires taps to the handler. Exceptions go to _debugService.
	/// </summary>
	public void EnableMenuButton(Page page, EventHandler? eventHandler, string svgReference)
	{
		try
		{
			if (eventHandler != null)
			{
				var menu = page.FindTemplateElementByName<SVGControl>("MenuButton");

				SVGServices.LoadImageFromFile(menu, svgReference, Color.White);
				if (menu != null)
				{
					menu.IsVisible = true;
					menu.AssignOnTappedHandler((sender, e) => { eventHandler(sender, e); });
				}
			}
		}
		catch (Exception ex)
		{
			var dict = new Dictionary<string, string>();
			dict.Add("Page", "page");
			_debugService.TrackError(ex);
		}
	}

	/// <summary>
	/// Requires the page's template to contain a MenuButton, because the lookup result is used
	/// without a null check. The tap handler is removed as well as the button being hidden.
	/// </summary>
	public void DisableMenuButton(Page page)
	{
		var menu = page.FindTemplateElementByName<SVGControl>("MenuButton");
		menu.RemoveOnTappedHandler();
		menu.IsVisible = false;
	}

	/// <summary>
	/// Reverses EnableBackButton: it hides the container and the icon and detaches the tap handler.
	/// Missing elements are skipped, and exceptions are reported rather than thrown.
	/// </summary>
	public void DisableBackButton(Page page)
	{
		try
		{
			var layout = page.FindTemplateElementByName<RelativeLayout>("BackButtonRelativeLayout");
			if (layout != null)
			{
				layout.IsVisible = false;
			}

			var back = page.FindTemplateElementByName<SVGControl>("BackButton");
			if (back != null)
			{
				back.IsVisible = false;
				back.RemoveOnTappedHandler();
			}
		}
		catch (Exception ex)
		{
			var dict = new Dictionary<string, string>();
			dict.Add("Page", "page");
			_debugService.TrackError(ex);
		}
	}

	/// <summary>
	/// Colours only the BranelinHeader grid; SetTopHeaderColor also colours the title stack and the
	/// title text.
	/// </summary>
	public void SetBranelinHeaderBackgroundColor(Page page, Color color)
	{
		var layout = page.FindTemplateElementByName<Grid>("BranelinHeader");

		if (layout != null)
		{
			layout.BackgroundColor = color;
		}
	}

	/// <summary>
	/// Gives the header grid and the title stack the same background so they match. It then sets
	/// the title's text colour, and its font only when pageTitleFamily is non-empty.
	/// </summary>
	public void SetTopHeaderColor(Page page, Color backgroundColor, Color backTextColor, Color pageTitleColor, string? backFontFamily = null, string? pageTitleFamily = null)
	{
		var layout = page.FindTemplateElementByName<Grid>("BranelinHeader");

		if (layout != null)
		{
			layout.BackgroundColor = backgroundColor;
		}

		var pageTitleLayout = page.FindTemplateElementByName<StackLayout>("PageTitleStack");
		if (pageTitleLayout != null)
		{
			pageTitleLayout.BackgroundColor = backgroundColor;
		}

		var center = page.FindTemplateElementByName<DefaultBranelinLabel>("PageTitle");
		if (center != null)
		{
			center.TextColor = pageTitleColor;
			if (!string.IsNullOrEmpty(pageTitleFamily))
			{
				center.FontFamily = pageTitleFamily;
			}
		}
	}

	/// <summary>
	/// Disposes any earlier welcome view model before resolving a new view, so re-entering login
	/// does not leave the old model live. _welcomeToBranelinView set here is the page that
	/// SetAuthCode and the other login handlers update.
	/// </summary>
	private async void LoginStateMachine_OnInitialState(object sender, EventArgs e)
	{
		_welcomeToBranelinViewModel?.Dispose();
		_welcomeToBranelinViewModel = null;
		_welcomeToBranelinView = AutoFacResolver.Resolve<WelcomeToBranelinView>();
		_welcomeToBranelinViewModel = (WelcomeToBranelinViewModel)_welcomeToBranelinView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(_welcomeToBranelinView).ConfigureAwait(true);
	}

	/// <summary>
	/// When the forgot-password page is on top it is popped first, so the welcome view is showing
	/// again before its back button is hidden.
	/// </summary>
	private async void LoginStateMachine_OnEmail(object sender, EventArgs e)
	{
		if (TopOfStack(typeof(ForgotPassView), out var pageToPop))
		{
			await Current.MainPage.Navigation.PopAsync().ConfigureAwait(true);
		}
		DisableBackButton(_welcomeToBranelinView);
	}

	/// <summary>
	/// Of the login handlers shown, only the password step enables the back button, wired to the
	/// welcome view model; the email, location, next-machine and done steps all hide it.
	/// </summary>
	private void LoginStateMachine_OnPassword(object sender, EventArgs e)
	{
		EnableBackButton(_welcomeToBranelinView, _welcomeToBranelinViewModel);
	}

	private void LoginStateMachine_OnLocation(object sender, EventArgs e)
	{
		DisableBackButton(_welcomeToBranelinView);
	}

	/// <summary>
	/// Leaving login hides the back button and disposes the welcome view model. The view field is
	/// kept, and the model field still refers to the disposed instance until OnInitialState
	/// replaces it.
	/// </summary>
	private void LoginStateMachine_OnNextStateMachine(object sender, EventArgs e)
	{
		DisableBackButton(_welcomeToBranelinView);
		_welcomeToBranelinViewModel.Dispose();
	}

	private void LoginStateMachine_OnDoneState(object sender, EventArgs e)
	{
		DisableBackButton(_welcomeToBranelinView);
		_welcomeToBranelinViewModel.Dispose();
	}

	/// <summary>
	/// Before a refresh, clears HaveNewStateMachine and disposes each feature view model held by
	/// App, with a null check on each, so the later flows start from new instances. A
	/// RefreshViewModel is then resolved; OnDoneState disposes it.
	/// </summary>
	private void RefreshStateMachine_OnInitialState(object sender, EventArgs e)
	{
		_dataCache.HaveNewStateMachine = false;
		_welcomeToBranelinViewModel?.Dispose();
		categoryViewModel?.Dispose();
		checkinViewModel?.Dispose();
		pdefViewModel?.Dispose();
		steadiPlusViewModel?.Dispose();
		likertViewModel?.Dispose();
		mainMenuViewModel?.Dispose();
		balanceMenuViewModel?.Dispose();
		nameTheImageViewModel?.Dispose();
		blurbPopupViewModel?.Dispose();
		triviaViewModel?.Dispose();
		stroopViewModel?.Dispose();
		shapesViewModel?.Dispose();
		shapesOddManOutViewModel?.Dispose();
		singleScreenViewModel?.Dispose();
		simonViewModel?.Dispose();

		refreshViewModel = AutoFacResolver.Resolve<RefreshViewModel>();
	}

	private void RefreshStateMachine_OnDoneState(object sender, EventArgs e)
	{
		refreshViewModel.Dispose();
	}

	/// <summary>
	/// The view model is cast from the resolved view's BindingContext, and the back button is
	/// enabled only after the push has completed.
	/// </summary>
	private async void ForgotPassStateMachine_OnInitialState(object sender, EventArgs e)
	{
		var forgotPassView = AutoFacResolver.Resolve<ForgotPassView>();
		var vm = (ForgotPassViewModel)forgotPassView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(forgotPassView).ConfigureAwait(true);
		EnableBackButton(forgotPassView, vm);
	}

	/// <summary>
	/// A blank background page is pushed first, so the reset-password view sits on top of it rather
	/// than directly on the page shown before.
	/// </summary>
	private async void ResetPassStateMachine_OnInitialState(object sender, EventArgs e)
	{
		await Current.MainPage.Navigation.PushAsync(new BlankBackgroundView()).ConfigureAwait(true);

		var resetPasswordView = AutoFacResolver.Resolve<ResetPasswordView>();
		await Current.MainPage.Navigation.PushAsync(resetPasswordView).ConfigureAwait(true);
	}

	/// <summary>
	/// When the reset finishes, this fires ReLogin on the top-level Branelin machine rather than
	/// navigating directly.
	/// </summary>
	private async void ResetPassStateMachine_OnDoneState(object sender, EventArgs e)
	{
		await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin
							 .Fire(NTAStateEnums.StateEvent.ReLogin).ConfigureAwait(true);
	}

	/// <summary>
	/// Only a value of exactly false skips the assessment, by firing NextState on the main machine;
	/// any other value goes on to the checks below. If an assessment view is already on top nothing
	/// happens. If one is deeper in the stack, navigation pops back to it instead of pushing a
	/// duplicate. A new view is resolved and pushed only when none exists.
	/// </summary>
	public async Task NavigateToBalanceAssessment()
	{
		if (_dataCache.Me.NeedsSteadiAssessment == false)
		{
			await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin
				.Fire(NTAStateEnums.StateEvent.NextState);
			return;
		}

		if (!TopOfStack(typeof(BalanceAssessmentView), out var _))
		{
			if (PageOnStack(typeof(BalanceAssessmentView), out var pageToPopTo))
			{
				await PopToPage(pageToPopTo);
				return;
			}

			var balanceAssessmentView = AutoFacResolver.Resolve<BalanceAssessmentView>();
			await Current.MainPage.Navigation.PushAsync(balanceAssessmentView);
		}
	}

	/// <summary>
	/// Replaces MainPage with a new NavigationPage, which drops the earlier stack: the new page is
	/// empty on Android and rooted on a blank page on iOS, and other platforms keep the current
	/// MainPage. Feature highlights for the current software version are pushed modally when the
	/// service returns any. The blurb popup is then set up with the Branelin machine and its
	/// NextState event.
	/// </summary>
	private async void BlurbStateMachine_OnInitialState(object sender, EventArgs e)
	{
		if (Device.RuntimePlatform == Device.Android)
		{
			Current.MainPage = new NavigationPage();
		}
		else if (Device.RuntimePlatform == Device.iOS)
		{
			Current.MainPage = new NavigationPage(new BlankBackgroundView());
		}

		var highlights = await _featureFlagService.GetFeatureHighlights(_dataCache.Token, ReflectionStuff.SoftwareVersion());
		if (highlights.Any())
		{
			var featureHighlightsView = AutoFacResolver.Resolve<FeatureHighlightsView>();
			((FeatureHighlightsViewModel)featureHighlightsView.BindingContext).Init(highlights, false);
			await Current.MainPage.Navigation
						 .PushModalAsync(featureHighlightsView);
		}

		var branelinStateMachine = AutoFacResolver.Resolve<BranelinStateMachine>();
		var page = AutoFacResolver.Resolve<BlurbPopupView>();
		blurbPopupViewModel = (BlurbPopupViewModel)page.BindingContext;
		// A null Me, HomeSummary or Blurbs list, or a count of zero, all count as missing. In that
		// case one default blurb is shown centred and the case is logged with the user id;
		// otherwise the user's own blurbs and icon are shown start-aligned.
		if ((_dataCache.Me?.HomeSummary?.Blurbs?.Count ?? 0) <= 0)
		{
			var blurbModel = new DataAccess.Models.BlurbModel
			{
				Text = AppResources.Blurb_DefaultIfMissing
			};

			blurbPopupViewModel.Init(new List<DataAccess.Models.BlurbModel>() { blurbModel },
									 "",
									 branelinStateMachine.Branelin,
									 NTAStateEnums.StateEvent.NextState,
									 0,
									 null,
									 TextAlignment.Center);
			_debugService.TrackError(new Exception("Null Blurb"), new Dictionary<string, string>() { { "UserID", _dataCache.Me?.Id } });
		}
		else
		{
			blurbPopupViewModel.Init(_dataCache.Me.HomeSummary.Blurbs,
									 _dataCache.Me.HomeSummary.BlurbIcon,
									 branelinStateMachine.Branelin,
									 NTAStateEnums.StateEvent.NextState,
									 0,
									 null,
									 TextAlignment.Start);
		}

		// Existing popups are cleared first, so the blurb popup is the only one showing.
		_popupService.PopAllPopup();
		await _popupService.PushPopupAsync(page);
	}

	private void BlurbStateMachine_OnDoneState(object sender, EventArgs e)
	{
		blurbPopupViewModel?.Dispose();
	}

	/// <summary>
	/// Returns a Task, so callers can await it. The user record is reloaded, behind the activity
	/// popup, when the training level or its display name is missing. Null user settings or a null
	/// commitment divert to the balance-commitment machine and stop here. Otherwise the N9 home
	/// screen becomes the root of a new NavigationPage, with a menu button and the Balance title,
	/// plus a back button only while the N9 flow flag is on.
	/// </summary>
	private async Task HomeScreenStateMachine_OnInitialState(object sender, EventArgs e)
	{
		try
		{
			if (_dataCache.Me?.RtTrainingLevel == null || string.IsNullOrEmpty(_dataCache.Me.RtTrainingLevel.DisplayName))
			{
				await _popupService.ShowActivityPopup(false, false);
				await HttpServiceUtils.GetMe(_dataCache.Token, false, true);
				await _popupService.HideActivityPopup();
			}

			var userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);
			if (userSettings?.BalanceTrainingCommitment == null)
			{
				await _popupService.HideActivityPopup();
				AutoFacResolver.Resolve<BalanceCommitmentStateMachine>()
							   .StartMachine(BalanceCommitmentStateMachine.BalanceCommitmentStateEvent.CommitmentIntro);
				return;
			}

			var view = AutoFacResolver.Resolve<Branelin9HomeScreenView>();
			var vm = (Branelin9HomeScreenViewModel)view.BindingContext;

			Current.MainPage = new NavigationPage(view);
			if (FeatureFlagsStore.IsN9FlowEnabled)
			{
				EnableBackButton(view, vm);
			}
			EnableMenuButton(view, vm);
			SetPageTitle(view, AppResources.Balance);
		}
		catch (Exception ex)
		{
			// Any failure is logged with the handler name and stack trace and the popup is hidden.
			// Then, on the main thread, the app resets to a blank NavigationPage, clears
			// HaveNewStateMachine and fires ReLogin, so the user is sent back through login.
			var dict = new Dictionary<string, string>
			{
				{ "Exception:", nameof(HomeScreenStateMachine_OnInitialState) },
				{ "StackTrace", ex.StackTrace }
			};
			_debugService.TrackError(ex, dict);
			await _popupService.HideActivityPopup();
			Current.Dispatcher.BeginInvokeOnMainThread(
				() =>
				{
					Current.MainPage = new NavigationPage(new BlankBackgroundView());
					_dataCache.HaveNewStateMachine = false;
					AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin);
				});
		}
	}

	/// <summary>
	/// Only prepares the main menu view and its view model; unlike the other initial-state handlers
	/// it pushes nothing, and the view is kept in mainMenuView.
	/// </summary>
	private async void MainMenuStateMachine_OnInitialState(object sender, EventArgs e)
	{
		mainMenuViewModel?.Dispose();
		mainMenuViewModel = null;
		mainMenuView = AutoFacResolver.Resolve<MainMenuView>();
		mainMenuViewModel = (MainMenuViewModel)mainMenuView.BindingContext;
	}

	/// <summary>
	/// The title is set before the push, so the page appears with its header already filled in.
	/// </summary>
	private async void WhatsNewStateMachine_OnInitialState(object sender, EventArgs e)
	{
		_whatsNewViewModel?.Dispose();
		_whatsNewViewModel = null;
		_whatsNewView = AutoFacResolver.Resolve<WhatsNewView>();
		_whatsNewViewModel = (WhatsNewViewModel)_whatsNewView.BindingContext;
		SetPageTitle(_whatsNewView, AppResources.WhatsNew_Title);
		await Current.MainPage.Navigation.PushAsync(_whatsNewView);
	}

	/// <summary>
	/// Resets isSkipPicker and takes the view model from the view's ViewModel property instead of
	/// its BindingContext. Parent is set to null before the push, which detaches the resolved view
	/// from any earlier parent. The push is not animated, the back button is hidden, and the menu
	/// button becomes an X that fires HomeStandard on the main Branelin machine.
	/// </summary>
	private async void CategoryStateMachine_OnInitialState(object sender, EventArgs e)
	{
		isSkipPicker = false;
		categoryViewModel?.Dispose();
		categoryViewModel = null;
		categoryView = AutoFacResolver.Resolve<CategoryView>();
		categoryViewModel = categoryView.ViewModel;
		categoryView.Parent = null;
		await Current.MainPage.Navigation.PushAsync(categoryView, false).ConfigureAwait(true);
		DisableBackButton(categoryView);
		EnableMenuButton(categoryView, async (_, _) =>
		{
			await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin
								 .Fire(NTAStateEnums.StateEvent.HomeStandard);
		}, "RenneDex.Graphics.X_blue.svg");
	}

	/// <summary>
	/// The training-game handlers from here on share one pattern: dispose and drop the previous
	/// view model, resolve a new view, take its BindingContext as the view model, push the view,
	/// then hide the back button on the pushed page.
	/// </summary>
	private async void TriviaStateMachine_OnInitialState(object sender, EventArgs e)
	{
		triviaViewModel?.Dispose();
		triviaViewModel = null;
		var view = AutoFacResolver.Resolve<TriviaView>();
		triviaViewModel = (TriviaViewModel)view.BindingContext;
		await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
		DisableBackButton(view);
	}

	private async void SurveyTriviaStateMachine_OnInitialState(object sender, EventArgs e)
	{
		surveyTriviaViewModel?.Dispose();
		surveyTriviaViewModel = null;
		var view = AutoFacResolver.Resolve<SurveyTriviaView>();
		surveyTriviaViewModel = (SurveyTriviaViewModel)view.BindingContext;
		await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
		DisableBackButton(view);
	}

	private async void StroopStateMachine_OnInitialState(object sender, EventArgs e)
	{
		stroopViewModel?.Dispose();
		stroopViewModel = null;
		var view = AutoFacResolver.Resolve<StroopView>();
		stroopViewModel = (StroopViewModel)view.BindingContext;
		await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
		DisableBackButton(view);
	}

	private async void ShapesStateMachine_OnInitialState(object sender, EventArgs e)
	{
		shapesViewModel?.Dispose();
		shapesViewModel = null;
		var shapesView = AutoFacResolver.Resolve<ShapesView>();
		shapesViewModel = (ShapesViewModel)shapesView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(shapesView).ConfigureAwait(true);
		DisableBackButton(shapesView);
	}

	/// <summary>
	/// Unlike most games here, the Simon view is also kept in a field rather than only in a local.
	/// </summary>
	private async void SimonStateMachine_OnInitialState(object sender, EventArgs e)
	{
		simonViewModel?.Dispose();
		simonViewModel = null;
		simonView = AutoFacResolver.Resolve<SimonView>();
		simonViewModel = (SimonViewModel)simonView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(simonView).ConfigureAwait(true);
		DisableBackButton(simonView);
	}

	private async void ShapesOddManOutStateMachine_OnInitialState(object sender, EventArgs e)
	{
		shapesOddManOutViewModel?.Dispose();
		shapesOddManOutViewModel = null;
		var shapesView = AutoFacResolver.Resolve<ShapesOddManOutView>();
		shapesOddManOutViewModel = (ShapesOddManOutViewModel)shapesView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(shapesView).ConfigureAwait(true);
		DisableBackButton(shapesView);
	}

	private async void NameTheImageStateMachine_OnInitialState(object sender, EventArgs e)
	{
		nameTheImageViewModel?.Dispose();
		nameTheImageViewModel = null;
		var sitesView = AutoFacResolver.Resolve<NameTheImageView>();
		nameTheImageViewModel = (NameTheImageViewModel)sitesView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(sitesView).ConfigureAwait(true);
		DisableBackButton(sitesView);
	}

	private async void MatchStateMachine_OnInitialState(object sender, EventArgs e)
	{
		matchViewModel?.Dispose();
		matchViewModel = null;
		var matchView = AutoFacResolver.Resolve<MatchView>();
		matchViewModel = (MatchViewModel)matchView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(matchView).ConfigureAwait(true);
		DisableBackButton(matchView);
	}

	private async void DotsStateMachine_OnInitialState(object sender, EventArgs e)
	{
		dotsViewModel?.Dispose();
		dotsViewModel = null;
		var dotsView = AutoFacResolver.Resolve<DotsView>();
		dotsViewModel = (DotsViewModel)dotsView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(dotsView).ConfigureAwait(true);
		DisableBackButton(dotsView);
	}

	private async void DigitStateMachine_OnInitialState(object sender, EventArgs e)
	{
		digitViewModel?.Dispose();
		digitViewModel = null;
		var digitView = AutoFacResolver.Resolve<DigitView>();
		digitViewModel = (DigitViewModel)digitView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(digitView).ConfigureAwait(true);
		DisableBackButton(digitView);
	}

	private async void FocusPointStateMachine_OnInitialState(object sender, EventArgs e)
	{
		focusPointViewModel?.Dispose();
		focusPointViewModel = null;
		var focusPointView = AutoFacResolver.Resolve<FocusPointView>();
		focusPointViewModel = (FocusPointViewModel)focusPointView.BindingContext;
		await Current.MainPage.Navigation.PushAsync(focusPointView).ConfigureAwait(true);
		DisableBackButton(focusPointView);
	}
}
