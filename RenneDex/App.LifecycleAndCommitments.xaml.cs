/*
 * Drives navigation for the app's state machines. Most handlers resolve their view from the
 * container, and several first dispose the view model they held. Each sets up the new view model
 * and pushes or re-stacks the page on the main navigation stack. The lifecycle hooks start crash
 * and analytics reporting and clear secure storage on first launch. They also stop the current
 * game on sleep and decide on resume whether to fire a re-login. PopToPage, PageOnStack and
 * TopOfStack inspect and reorder the stack, and screen resolution picks which style dictionary is
 * merged into the application resources. The commitment and coursework handlers configure their
 * views and wire back or close buttons to fire state machine events.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels;
using System;
using System.Threading.Tasks;
using System.Linq;
using Autofac;
using RenneDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RenneDex.Extensions;
using RenneDex.ViewModels.Registration;
using RenneDex.Views.Menu;
using RenneDex.Controls.ViewModels;
using RenneDex.Views.Registration;
using RenneDex.Views.Checkins;
using RenneDex.Views.Commitments;
using RenneDex.ViewModels.Menu;
using RenneDex.Views.Training;
using RenneDex.ViewModels.Training;
using RenneDex.Views.Likert;
using RenneDex.Controls;
using System.Globalization;
using RenneDex.Views.Training.CustomSurvey;
using System.Collections.Generic;
using BalanceCommitmentEnum = RenneDex.ViewModels.Menu.BalanceCommitmentViewModel.BalanceCommitmentEnum;
using StateEvent = RenneDex.BranelinShared.NTAStateEnums.StateEvent;
using RenneDex.Models;
using System.Runtime.ExceptionServices;
using RenneDex.Views.Bladder;
using RenneDex.ViewModels.Bladder;
using RenneDex.StateMachine.Bladder;

namespace RenneDex {
    public partial class App : Application {
        /// <summary>
        /// The page is pushed first and its back button is disabled only after the push completes.
        /// </summary>
        private async void PlaceholderStateMachine_OnInitialState(object sender, EventArgs e) {
            Views.DualTaskViews.Placeholder placeholderView = AutoFacResolver.Resolve<Views.DualTaskViews.Placeholder>();

            await MainPage.Navigation.PushAsync(placeholderView)
                          .ConfigureAwait(true);
            DisableBackButton(placeholderView);
        }

        private async void SingleScreenStateMachine_OnInitialState(object sender, EventArgs e) {
            // The previous view model is disposed and cleared before a new view is resolved, so
            // only one single-screen view model is held at a time.
            if (this.singleScreenViewModel != null) {
                this.singleScreenViewModel.Dispose();
                this.singleScreenViewModel = null;
            }

            Views.DualTaskViews.SingleScreenView singleScreenView = AutoFacResolver.Resolve<Views.DualTaskViews.SingleScreenView>();
            // The view model is taken from the view's BindingContext; the cast throws if the
            // context is of another type.
            singleScreenViewModel = (SingleScreenViewModel) singleScreenView.BindingContext;

            await MainPage.Navigation.PushAsync(singleScreenView)
                          .ConfigureAwait(true);
            DisableBackButton(singleScreenView);
        }

        private async void LikertStateMachine_OnInitialState (object sender, EventArgs e) {
            if (this.likertViewModel != null) {
                this.likertViewModel.Dispose();
                this.likertViewModel = null;
            }
            // Both the intro view and its view model are kept in fields; unlike the dual-task
            // handlers, the back button is not changed here.
            this.likertIntroView = AutoFacResolver.Resolve<LikertIntroView> ();
            this.likertViewModel = (LikertViewModel) this.likertIntroView.BindingContext;

            await MainPage.Navigation.PushAsync (this.likertIntroView)
                .ConfigureAwait (true);
        }

        /// <summary>
        /// Follows the same dispose-then-resolve order as the Likert handler before pushing the
        /// intro page.
        /// </summary>
        private async void CustomSurveyStateMachine_OnInitialState(object sender, EventArgs e) {
            if (this.customSurveyViewModel != null) {
                this.customSurveyViewModel.Dispose();
                this.customSurveyViewModel = null;
            }

            this.customSurveyIntroView = AutoFacResolver.Resolve<CustomSurveyIntroView>();
            // Here the view model is read from the view's ViewModel property rather than cast from
            // BindingContext.
            this.customSurveyViewModel = this.customSurveyIntroView.ViewModel;

            await MainPage.Navigation.PushAsync(this.customSurveyIntroView)
                          .ConfigureAwait(true);
        }

        private async void DOBStateMachine_OnInitialState (object sender, bool calledFromCheckin) {
            if (this.dobViewModel != null) {
                this.dobViewModel.Dispose ();
                this.dobViewModel = null;
            }
            this.dobView = AutoFacResolver.Resolve<Views.Registration.DOBView> ();
            this.dobViewModel = (DOBViewModel) this.dobView.BindingContext;
            // The flag is set before pushing, and it also chooses the back-button handling below.
            this.dobViewModel.CalledFromCheckin = calledFromCheckin;

            await MainPage.Navigation.PushAsync (this.dobView)
                .ConfigureAwait (true);
            // When coming from check-in the back button is disabled; otherwise it is wired to the
            // view model.
            if (calledFromCheckin) {
                DisableBackButton (this.dobView);
            } else {
                EnableBackButton (this.dobView, this.dobViewModel);
            }
        }

        /// <summary>
        /// Disposes any earlier check-in view model before resolving a new intro view and pushing
        /// it.
        /// </summary>
        private async void CheckinStateMachine_OnInitialState (object sender, EventArgs e) {
            if (checkinViewModel != null) {
                checkinViewModel.Dispose ();
                checkinViewModel = null;
            }
            checkinIntroView = AutoFacResolver.Resolve<CheckinIntroView> ();
            checkinViewModel = (CheckinViewModel) checkinIntroView.BindingContext;

            await MainPage.Navigation.PushAsync (checkinIntroView)
                          .ConfigureAwait (true);
        }

        /// <summary>
        /// Unlike the other initial-state handlers, this one does not push a page; it only replaces
        /// the view and view model, records the PDEF type and initializes the view model with it.
        /// </summary>
        private void StateMachine_OnPDEFState (object sender, PDEFStateMachine.PDEFType pdefType) {
            if (this.pdefViewModel != null) {
                this.pdefViewModel.Dispose ();
                this.pdefViewModel = null;
            }
            this.currentPDEFType = pdefType;
            this.pdefView = AutoFacResolver.Resolve<Views.PDEFView> ();
            this.pdefViewModel = (PDEFViewModel) this.pdefView.BindingContext;

            // Initialize depending on which clone of PDEFState the user is in
            this.pdefViewModel.Init (pdefType);
        }

        protected override void OnStart () {
            // Starts App Center analytics and crash reporting with one key per platform, given in
            // a single semicolon-separated string.
            AppCenter.Start ("android=<android-app-secret>;" +
                "ios=<ios-app-secret>",
                typeof (Microsoft.AppCenter.Analytics.Analytics),
                typeof (Crashes));

            // Track must run before IsFirstLaunchEver is read; on the first launch ever, every
            // secure storage entry is removed.
            VersionTracking.Track();
            if (VersionTracking.IsFirstLaunchEver) {
                SecureStorage.RemoveAll ();
            }
        }

        protected override void OnSleep() {
            // Verbose logging records the user id and the local time in invariant-culture format
            // when the app goes to sleep.
            if (FeatureFlagsStore.IsAppLoggingVerbose) {
                _debugService.TrackEvent ("OnSleep", new Dictionary<string, string> {
                                                    { "USERID", _dataCache.Me?.Id?.ToString() },
                                                    { "LocalTime", DateTime.Now.ToString(CultureInfo.InvariantCulture) } });
            }

            // The type check result is ignored; TopOfStack sets topPage to the last page whether
            // or not it matches, so the current page's view model gets OnStopGame, and topPage is
            // null only for an empty stack.
            TopOfStack (typeof(Views.BlankBackgroundView), out Page topPage);
            if (topPage != null) {
                var viewModel = (ViewModel) topPage.BindingContext;
                viewModel?.OnStopGame ();
            }
        }

        protected override async void OnResume() {
            // Resume does nothing without internet access, while the welcome page is on top, or
            // during in-app registration.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                return;
            }

            if (TopOfStack (typeof(WelcomeToBranelinView), out Page _)) {
                return;
            }

            if (_dataCache.PerformingInAppReg) {
                return;
            }

            bool reLogin;
            // A missing token or user forces re-login without a network call; otherwise the
            // server's answer about the token decides.
            if (string.IsNullOrEmpty (_dataCache.Token) || _dataCache.Me == null) {
                reLogin = true;
            } else {
                reLogin = !await _cloudApi.IsAuthStatusSuccessAsync (_dataCache.Token)
                                          .ConfigureAwait (true);
            }

            if (FeatureFlagsStore.IsAppLoggingVerbose) {
                _debugService.TrackEvent ("OnResume", new Dictionary<string, string> {
                                                      { "ReLogin", reLogin.ToString() },
                                                      { "USERID", _dataCache.Me?.Id?.ToString() },
                                                      { "LocalTime", DateTime.Now.ToString(CultureInfo.InvariantCulture) } });
            }
            // The reset runs on the main thread. It replaces the main page with a blank navigation
            // page, clears HaveNewStateMachine and fires ReLogin on the main state machine without
            // awaiting that task.
            if (reLogin) {
                Current.Dispatcher.BeginInvokeOnMainThread (() => {
                                                    MainPage = new NavigationPage (new BlankBackgroundView ());
                                                    _dataCache.HaveNewStateMachine = false;
                                                    AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire (StateEvent.ReLogin).ConfigureAwait (true);
                });
            }
        }

        /// <summary>
        /// Only call as part of a ReLogin operation
        /// </summary>
        public async Task RefreshUser() {
            // Shows the activity popup, re-initializes the server APIs and then exchanges the
            // refresh token; the popup is hidden at the end whether or not a token came back.
            await _popupService.ShowActivityPopup (false, false);
            var settingsRepo = AutoFacResolver.Resolve<BranelinRepository>();

            // Force Reinit of REST APIs due to speed sensitive operation
            await HttpServiceUtils.InitServerAPIs (settingsRepo, _cloudApi, HttpServiceUtils.APILocation)
                                  .ConfigureAwait (true);

            AccessToken tokenResult = await _cloudApi.RefreshApiTokenAsync (HttpServiceUtils.APILocation, _dataCache.RefreshToken)
                                                     .ConfigureAwait (true);

            if (tokenResult != null) {
                // Prefers Accesstoken and falls back to Token. A null ExpiresIn defaults to 3600
                // seconds, so a reply at 12:00 local time expires at 13:00. The user and dual
                // tasks are then reloaded with the new token, and a null result leaves the cached
                // tokens unchanged.
                _dataCache.Token = tokenResult.Accesstoken ?? tokenResult.Token;
                _dataCache.RefreshToken = tokenResult.RefreshToken;
                _dataCache.TokenExpires = DateTime.Now.AddSeconds (tokenResult.ExpiresIn ?? 3600);
                await HttpServiceUtils.GetMe (_dataCache.Token, false, true).ConfigureAwait (true);
                await HttpServiceUtils.GetDualTasks (settingsRepo, false).ConfigureAwait (true);
            }

            await _popupService.HideActivityPopup();
        }

        /// <summary>
        /// Scans the stack from bottom to top and matches a NavigationPage by its root page's exact
        /// type or a ContentPage by its own exact type. Subclasses do not match, other page kinds
        /// are skipped, and the first match wins.
        /// </summary>
        private bool PageOnStack (Type pageType, out Page pageFound) {
            foreach (Page page in Current.MainPage.Navigation.NavigationStack) {
                if (page is NavigationPage navPage) {
                    if (navPage.RootPage.GetType ().Equals (pageType)) {
                        pageFound = navPage.RootPage;
                        return true;
                    }
                } else {
                    if (page is ContentPage contentPage) {
                        if (contentPage.GetType ().Equals (pageType)) {
                            pageFound = contentPage;
                            return true;
                        }
                    }
                }
            }

            pageFound = null;
            return false;
        }

        async Task PopToPage (Page page) {
            try {
                // Needed for ViewModel.BindingContext to work correctly but is 
                // needed before PushAsync as has to disassosiate with old page first.'
                page.Parent = null;
                // With one page or fewer on the stack, the page is simply pushed without
                // animation.
                if (Current.MainPage.Navigation.NavigationStack.Count <= 1) {
                    await MainPage.Navigation.PushAsync (page, false);
                    return;
                }

                // A page of this type already on the stack is removed, pushed again on top, and
                // the pages between its old index and the new top are removed. For example, [A, B,
                // P, C, D] becomes [A, B, C, D, P] and then [A, B, P].
                if (PageOnStack (page.GetType (), out Page pageFound)) {
                    int pageStackIndex = Current.MainPage.Navigation.NavigationStack.ToList ().IndexOf (page);
                    Current.MainPage.Navigation.RemovePage (page);
                    await MainPage.Navigation.PushAsync (page, false);
                    // Remove all pages off stack after page
                    for (int index = Current.MainPage.Navigation.NavigationStack.Count - 2; index >= pageStackIndex; index--) {
                        Page removePage = Current.MainPage.Navigation.NavigationStack[index];
                        Current.MainPage.Navigation.RemovePage (removePage);
                    }
                    return;
                }

                // A page type not yet on the stack is pushed on top.
                await MainPage.Navigation.PushAsync (page, false);

            } catch (ArgumentException aex) {
                // When a navigation call throws ArgumentException, the error is logged and the
                // page becomes the root of a new navigation page, which replaces the whole stack.
                _debugService.TrackError (aex, new Dictionary<string, string> { {"Page", page.GetType().ToString()} });
                Current.MainPage = new NavigationPage (page);
            }
        }

        /// <summary>
        /// Checks only the last page, using the same exact-type rules as PageOnStack.
        /// </summary>
        bool TopOfStack (Type pageType, out Page pageFound) {
            pageFound = null;
            int pageCount = Current.MainPage.Navigation.NavigationStack.Count;
            if (pageCount <= 0) {
                return false;
            }

            Page lastPage = Current.MainPage.Navigation.NavigationStack[pageCount - 1];
            if ((lastPage is NavigationPage pageFirstChild && pageFirstChild.RootPage != null && pageFirstChild.RootPage.GetType().Equals(pageType)) ||
                (lastPage is ContentPage && lastPage.GetType().Equals(pageType))) {
                pageFound = lastPage;
                return true;
            }
            pageFound = lastPage;
            return false;
        }

        void LoadStyles() {
            // Exactly one device dictionary is merged according to resolution, then the shared
            // data templates and the tab item template are added; adding the TabItemTemplate key a
            // second time throws, so this runs once per resource dictionary.
            var res = GetResolution();
            switch (res) {
                case Resolution.Small:
                    GlobalDictionary.MergedDictionaries.Add (SmallDeviceStylesDictionary.SharedInstance);
                    break;
                case Resolution.HD:
                    GlobalDictionary.MergedDictionaries.Add (HDDeviceStyleDictionary.SharedInstance);
                    break;
                default:
                    GlobalDictionary.MergedDictionaries.Add (GeneralDeviceStyleDictionary.SharedInstance);
                    break;
            }

            GlobalDictionary.MergedDictionaries.Add (DataTemplatesResourceDictionary.SharedInstance);
            GlobalDictionary.Add ("TabItemTemplate", CreateTabItemTemplate());
        }

        // The application's resource dictionary, which the device styles are merged into.
        private ResourceDictionary GlobalDictionary => Resources;

        public enum Resolution {
            Small,
            HD,
            Large
        }

        /// <summary>
        /// Width and height are the main display's current pixel values, so the result follows
        /// physical pixels and orientation.
        /// </summary>
        public static Resolution GetResolution () {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;

            // An Android display of about 1440 by 2560 counts as Small. Otherwise a display below
            // either small threshold is Small, one up to either HD threshold is HD, and the rest
            // are Large.
            if (Device.RuntimePlatform == Device.Android && width.EqualWithinMargin (1440, 0.01) && height.EqualWithinMargin (2560, 0.01)) {
                return Resolution.Small;
            }

            if (width < SmallWidthResolution || height < SmallHeightResolution) {
                return Resolution.Small;
            }

            if (width <= HDWidthResolution || height <= HDHeightResolution) {
                return Resolution.HD;
            }

            return Resolution.Large;
        }

        public enum Ratio {
            FourByThree,
            SixteenByNine,
            Other
        }

        public static Ratio GetRatio () {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;

            // Height divided by width: portrait 1536 by 2048 gives 1.333, which is FourByThree,
            // and 1080 by 1920 gives 1.778, which is SixteenByNine. Landscape values fall below 1
            // and a zero width gives infinity or NaN, so both return Other.
            var ratio = height / width;

            if (ratio > 1.3 && ratio < 1.5) {
                return Ratio.FourByThree;
            }

            if (ratio > 1.76 && ratio < 1.8) {
                return Ratio.SixteenByNine;
            }

            return Ratio.Other;
        }

        #region BalanceCommitment

        private void BalanceCommitmentStateMachine_OnInitialState (object sender, EventArgs e) { }

        private async Task BalanceCommitmentStateMachine_OnBalanceCommitmentState (object sender, object balanceCommitmentDisplay) {
            // The payload arrives as object and is unboxed to the enum; a value of any other type
            // throws.
            var balanceDisplay = (BalanceCommitmentEnum) balanceCommitmentDisplay;

            if (balanceDisplay == BalanceCommitmentEnum.Intro) {
                // The intro view is resolved once and kept in the field, so later visits reuse the
                // same instance.
                _balanceCommitmentsIntroView ??= AutoFacResolver.Resolve<Views.Commitments.BalanceCommitmentsIntroView> ();
                // Don't reset back these pages when updating ones already on the stack
                if (!TopOfStack(typeof(BalanceCommitmentsIntroView), out Page _)) {
                    await PopToPage (_balanceCommitmentsIntroView)
                        .ConfigureAwait (true);
                }
            } else {
                _balanceCommitmentView ??= AutoFacResolver.Resolve<BalanceCommitmentView> ();

                // Onboarding shows Continue with extras, Initial shows Save with extras, and
                // Adjustment shows Save without extras. Any other value leaves the cached view's
                // previous flags in place.
                _balanceCommitmentView.ViewModel.BalanceCommitmentDisplay = balanceDisplay;
                // Config the Save and Continue buttons based on which state BalanceCommitment is in
                switch (balanceDisplay) {
                    case BalanceCommitmentEnum.Onboarding:
                        _balanceCommitmentView.ViewModel.ShowSaveButton = false;
                        _balanceCommitmentView.ViewModel.ShowContinueButton = true;
                        _balanceCommitmentView.ViewModel.ShowExtraItems = true;
                        break;
                    case BalanceCommitmentEnum.Initial:
                        _balanceCommitmentView.ViewModel.ShowSaveButton = true;
                        _balanceCommitmentView.ViewModel.ShowContinueButton = false;
                        _balanceCommitmentView.ViewModel.ShowExtraItems = true;
                        break;
                    case BalanceCommitmentEnum.Adjustment:
                        _balanceCommitmentView.ViewModel.ShowSaveButton = true;
                        _balanceCommitmentView.ViewModel.ShowContinueButton = false;
                        _balanceCommitmentView.ViewModel.ShowExtraItems = false;
                        break;
                }
                // Don't reset back these pages when updating ones already on the stack
                if (!TopOfStack(typeof(BalanceCommitmentView), out Page _)) {
                    await PopToPage (_balanceCommitmentView)
                        .ConfigureAwait (true);
                }

                // Back button leaves our stack
                if (balanceDisplay != BalanceCommitmentEnum.Initial) {
                    EnableBackButton (_balanceCommitmentView, _balanceCommitmentView.ViewModel.OnBackClicked);
                }

                // Only the Adjustment display gets the commitment title.
                if (balanceDisplay == BalanceCommitmentEnum.Adjustment) {
                    SetPageTitle (_balanceCommitmentView, AppResources.Commitment_Title);
                }
            }
        }
        #endregion BalanceCommitment

        #region BladderCommitment

        private void BladderCommitmentStateMachine_OnInitialState (object sender, EventArgs e) { }

        private async Task BladderCommitmentStateMachine_OnBladderCommitmentState(object sender, object initialCommitment)
        {
            _bladderCommitmentView ??= AutoFacResolver.Resolve<BladderCommitmentView>();
            
            // True gives InitialCommitment true and AdjustCommitment false, and false gives the
            // reverse. A null or non-bool payload sets both to false.
            _bladderCommitmentView.ViewModel.InitialCommitment = (initialCommitment as bool?).GetValueOrDefault();
            _bladderCommitmentView.ViewModel.AdjustCommitment = !(initialCommitment as bool? ?? true);
            
            //don't reset back these pages when updating ones already on the stack
            if (!TopOfStack(typeof (BladderCommitmentView), out Page _))
            {
                await PopToPage(_bladderCommitmentView).ConfigureAwait(true);
            }
            
            // back button always in this view
            EnableBackButton(_bladderCommitmentView, _bladderCommitmentView.ViewModel);

            // panel title for the adjustment view
            if (initialCommitment is false)
            {
                // The pattern matches only a boxed false, so a null payload gets no title.
                SetPageTitle(_bladderCommitmentView, AppResources.Commitment_Title);
            }
        }

        private void BladderCommitmentStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // After bladder onboarding the bladder machine restarts; during onboarding the
            // training sub-machine advances to its next state instead.
            if (_dataCache.BladderOnboardingComplete)
            {
                AutoFacResolver.Resolve<BladderStateMachine>().StartMachine();
            }
            else
            {
                AutoFacResolver.Resolve<BladderTrainingStateMachine>()
                               .SubMachineStates.Fire(StateEvent.NextState);
            }
        }
        #endregion BladderCommitment

        #region BladderCourseWork

        void BladderCourseWorkStateMachine_OnInitialState(object sender, EventArgs e)
        {
        }

        async void BladderCourseWorkStateMachine_OnBladderCourseWorkState(object sender, EducationCourse courseTab)
        {
            // Without a cached course the handler returns to the bladder machine instead of
            // showing the hub.
            if (_dataCache.CurrentEducationCourse == null)
            {
                AutoFacResolver.Resolve<BladderStateMachine>().StartMachine();
                return;
            }

            // The hub's view model is initialized before the page is placed on the stack, and the
            // back handler is wired afterwards.
            var educationCourseHub = AutoFacResolver.Resolve<EducationCourseHubView>();
            await educationCourseHub.ViewModel.InitAsync();
            await PopToPage(educationCourseHub);

            // Back should exit to the Bladder Dashboard
            EnableBackButton(educationCourseHub,
                             (_, _) =>
                             {
                                AutoFacResolver.Resolve<BladderStateMachine>().StartMachine();
                             }
                            );
        }

        async void BladderCourseWorkStateMachine_OnLessonState(object sender, EventArgs e)
        {
            // The lesson view model is initialized before the page is re-stacked, and no back or
            // close button is wired here.
            var view = AutoFacResolver.Resolve<LessonView>();
            await view.ViewModel.InitAsync();
            await PopToPage(view);
        }

        async void BladderCourseWorkStateMachine_OnQuizPrimerState(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<QuizPrimerView>();

            await PopToPage(view);
            // The close button restarts the whole coursework machine, while the other close
            // buttons below fire PreviousState.
            EnableMenuButton(view,
                             (_, _) =>
                             {
                                 AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().StartMachine();
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachineOnOnQuizRetakePrimerState(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<QuizRetakePrimerView>();
            await view.ViewModel.InitAsync();
            await PopToPage(view);
            // This close handler awaits the PreviousState fire, whereas the quiz and challenge
            // close handlers do not await it.
            EnableMenuButton(view,
                             async (_, _) =>
                             {
                                 await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.PreviousState);
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachine_OnQuizState(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<QuizView>();
            await view.ViewModel.InitAsync();
            await PopToPage(view);
            EnableMenuButton(view,
                             (o, args) =>
                             {
                                 AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.PreviousState);
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachineOnQuizCompleteState(object sender, UserEducationQuiz results)
        {
            var quizCompleteView = AutoFacResolver.Resolve<QuizCompleteView>();
            // The quiz results are passed to the view model before the page is shown.
            await quizCompleteView.ViewModel.Init(results);
            await PopToPage(quizCompleteView);
        }

        async void BladderCourseWorkStateMachine_OnChallengePrimerState(object sender, EducationCourse course)
        {
            // The activity popup is hidden before the challenge primer is built, and the course is
            // passed into its view model.
            await _popupService.HideActivityPopup();
            var view = AutoFacResolver.Resolve<ChallengePrimerView>();
            view.ViewModel.Init(course);
            await PopToPage(view);
            SetPageTitle(view, AppResources.Challenge);
            EnableMenuButton(view,
                             (o, args) =>
                             {
                                 AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.PreviousState);
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachine_OnChallengeState(object sender, EventArgs e)
        {
            // Reuses the cached check-in or creates one stamped with the current time. Clearing
            // IsSkipped and StoppedAt marks the challenge as running, and this is saved to the
            // server before the progress view is initialized and shown.
            UserEducationCheckIn userEdCheckIn = _dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn ??
                                                 new UserEducationCheckIn {StartedAt = DateTimeOffset.Now};
            userEdCheckIn.IsSkipped = false;
            userEdCheckIn.StoppedAt = null;
            await _cloudApi.SaveCourseCheckInState(_dataCache.Token, _dataCache.CurrentBladderCourseId,
                                                   userEdCheckIn);
            var view = AutoFacResolver.Resolve<StepProgressView>();
            await view.ViewModel.InitAsync(StepProgressMode.Challenge);
            await PopToPage(view);
        }

        async void BladderCourseWorkStateMachine_OnChallengeSkippedState(object sender, EventArgs e)
        {
            // A skip saves the check-in as skipped and stopped at the current time, before the
            // view is shown.
            UserEducationCheckIn userEdCheckIn = _dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn ??
                                                 new UserEducationCheckIn {StartedAt = DateTimeOffset.Now};
            userEdCheckIn.IsSkipped = true;
            userEdCheckIn.StoppedAt = DateTimeOffset.Now;
            await _cloudApi.SaveCourseCheckInState(_dataCache.Token, _dataCache.CurrentBladderCourseId,
                                                   userEdCheckIn);
            var view = AutoFacResolver.Resolve<ChallengeSkippedView>();
            // The title and view model are set up before the page goes onto the stack.
            SetPageTitle(view, AppResources.Challenge);
            view.ViewModel.Init();
            await PopToPage(view);
        }

        async void BladderCourseWorkStateMachine_OnCheckInPrimerState(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<CheckInPrimerView>();
            await PopToPage(view);
            // The title joins the course title for the current course id and the check-in label
            // with a single space.
            string title = EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) + " " + AppResources.Challenge_Checkin;
            SetPageTitle(view, title);
            EnableMenuButton(view,
                             (o, args) =>
                             {
                                 AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.PreviousState);
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachine_OnCheckInState(object sender, EducationCourse course)
        {
            // The course is passed to the check-in view model before the page is re-stacked and
            // titled.
            var view = AutoFacResolver.Resolve<ChallengeCheckInView>();
            view.ViewModel.Init(course);
            await PopToPage(view);
            string title = EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) + " " + AppResources.Challenge_Checkin;
            SetPageTitle(view, title);
            EnableMenuButton(view,
                             (o, args) =>
                             {
                                 AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.PreviousState);
                             }, "RenneDex.Graphics.X_blue.svg");
        }

        async void BladderCourseWorkStateMachine_OnChallengeCompleteState(object sender,
                                                                           CheckInResponse response)
        {
            // The response's string form is stored as the code, and the check-in is marked not
            // skipped and stopped at the current time. The sub-machine advances only after the
            // save has finished.
            UserEducationCheckIn userEdCheckIn = _dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn ??
                                                 new UserEducationCheckIn {StartedAt = DateTimeOffset.Now};
            userEdCheckIn.CheckInResponseCode = response.ToString();
            userEdCheckIn.IsSkipped = false;
            userEdCheckIn.StoppedAt = DateTimeOffset.Now;
            await _cloudApi.SaveCourseCheckInState(_dataCache.Token, _dataCache.CurrentBladderCourseId,
                                                   userEdCheckIn);
            await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(StateEvent.NextState);
        }
        #endregion BladderCourseWork
    }
}
