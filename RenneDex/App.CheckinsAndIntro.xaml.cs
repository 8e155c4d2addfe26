/*
 * Handles the state-entry events of several state machines (category, check-in, custom survey,
 * Likert, date of birth, home screen, intro and launchpad). Each handler pushes, reuses or pops
 * pages and enables or disables the back button each page shows. Back-button handlers pop pages
 * and fire PreviousState on the matching machine, and the state handlers then react to the state
 * the machine enters. Shared view models and cached views on App carry data between these
 * handlers: categoryViewModel, checkinViewModel, likertViewModel, customSurveyViewModel,
 * _howItWorksView and others. The Done handlers dispose those view models at the end of each flow.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.FeatureBlurbs;
using RenneDex.Views;
using RenneDex.Views.Checkins;
using RenneDex.Views.FeatureBlurbs;
using RenneDex.Views.GenericViews;
using RenneDex.Views.Likert;
using RenneDex.Views.Onboarding;
using RenneDex.Views.Registration;
using RenneDex.Views.Training;
using RenneDex.Views.Training.Checkins;
using RenneDex.Views.Training.Checkins.SitToStand;
using RenneDex.Views.Training.CustomSurvey;
using RenneDex.Views.Training.Onboarding;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class App
    {
        /// <summary>
        /// Back navigation in the category flow depends on which page is on top. From CategoryView
        /// it pops that page, disposes the category view model and steps the outer Branelin machine
        /// back. From the preview or picker page, SkipCategoryView sends control straight to the
        /// outer machine; otherwise only the category sub-machine moves.
        /// </summary>
        private async void CategoryStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();

            if (TopOfStack(typeof(CategoryView), out _))
            {
                await MainPage.Navigation.PopAsync(false);

                // With isSkipPicker set, a second page is popped as well, and the sub-machine is
                // stepped back before the flow is left.
                if (isSkipPicker)
                {
                    await MainPage.Navigation.PopAsync(false);
                    await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                }

                // Dispose runs after the pops, so the view model is disposed only once its pages
                // are off the stack. The outer machine is then told to leave the category flow.
                categoryViewModel.Dispose();
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
            else if (TopOfStack(typeof(ExerciseNewPreviewView), out _))
            {
                // On the preview page there are three cases. SkipCategoryView hands control to the
                // outer machine. isSkipPicker jumps the sub-machine back to its Category state.
                // Otherwise PreviousState is fired with the current game category as its argument.
                if (_dataCache.SkipCategoryView)
                {
                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.PreviousState);
                }
                else if (isSkipPicker)
                {
                    await stateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Category);
                }
                else
                {
                    await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState, _dataCache.CurrentGameCategory);
                }
            }
            else if (TopOfStack(typeof(GamePickerView), out _))
            {
                if (_dataCache.SkipCategoryView)
                {
                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.PreviousState);
                }
                else
                {
                    await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                }
            }
        }

        /// <summary>
        /// Shows the exercise-complete screen only when training ended with TerminationCode.None, a
        /// dual task is set, and the user is not on the first training day with zero questions
        /// asked. Every other case advances the category sub-machine straight to its next state.
        /// Example: first day with no questions asked fires NextState with no screen.
        /// </summary>
        private async void CategoryStateMachine_OnCelebrationState(object sender, EventArgs e)
        {
            var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();

            if (_dataCache.TerminationCode == TerminationCode.None && _dataCache.CurrentDualTask != null)
            {
                if (!_dataCache.FirstDayOfTraining || _dataCache.CurrentGameQuestionsAsked != 0)
                {
                    var exerciseCompleteView = AutoFacResolver.Resolve<ExerciseCompleteView>();
                    DisableBackButton(exerciseCompleteView);

                    // The sender is the machine that raised the event, so the completion view
                    // model is wired to that machine's sub-states.
                    var stateMachine = (BaseStateMachine)sender;
                    ((ExerciseCompleteViewModel)exerciseCompleteView.BindingContext).Init(stateMachine.SubMachineStates);

                    await MainPage.Navigation.PushAsync(exerciseCompleteView).ConfigureAwait(true);
                }
                else
                {
                    await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                }
            }
            else
            {
                await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
        }

        private async void CategoryStateMachine_OnDay1CompleteState(object sender, EventArgs e)
        {
            var day1CompleteView = AutoFacResolver.Resolve<Day1CompleteView>();

            // PopToPage runs only when Day1CompleteView is not already on top, so entering this
            // state again does not navigate a second time. The back button is disabled either way.
            if (!TopOfStack(typeof(Day1CompleteView), out _))
            {
                await PopToPage(day1CompleteView);
            }

            DisableBackButton(day1CompleteView);
        }

        /// <summary>
        /// Ends the category flow by disabling back on the category page and disposing the shared
        /// view model.
        /// </summary>
        private void CategoryStateMachine_OnDoneState(object sender, EventArgs e)
        {
            DisableBackButton(categoryView);
            categoryViewModel.Dispose();
        }

        /// <summary>
        /// Decides whether a start screen is shown for a dual task and fills in its texts. Simon
        /// always gets the tutorial with a practice option. Dots and digit get a title formatted
        /// with the task name and a resume option, unless the high score is exactly 0; then all
        /// texts are empty and the method returns false. Any other code returns true with empty
        /// texts. Example: game_dots with HighScore 0 returns false; with HighScore null or 5 it
        /// returns true.
        /// </summary>
        private bool ShowStartWithOptionsScreen(string dualTaskCode, string dualTaskName, out string title, out string text, out string startText, out string startWithOptionsText)
        {
            switch (dualTaskCode)
            {
                case "game_simon":
                    title = AppResources.Tutorial_Simon_Title;
                    text = AppResources.Tutorial_Simon_Text;
                    startText = AppResources.Tutorial_Simon_Start;
                    startWithOptionsText = AppResources.Tutorial_PracticeButton;

                    return true;

                // Case order matters: these guarded cases must precede the unguarded dots/digit
                // case below, which then catches only a high score of 0. CurrentDualTask must be
                // set for these codes because the guard reads its HighScore.
                case "game_dots" when _dataCache.CurrentDualTask.HighScore is null || _dataCache.CurrentDualTask.HighScore != 0:
                    title = string.Format(AppResources.Tutorial_Game_Title, dualTaskName);
                    text = AppResources.Tutorial_Dots_Text;
                    startText = AppResources.Tutorial_Game_Start;
                    startWithOptionsText = AppResources.Tutorial_Game_Resume;

                    return true;

                case "game_digit" when _dataCache.CurrentDualTask.HighScore is null || _dataCache.CurrentDualTask.HighScore != 0:
                    title = string.Format(AppResources.Tutorial_Game_Title, dualTaskName);
                    text = AppResources.Tutorial_Digit_Text;
                    startText = AppResources.Tutorial_Game_Start;
                    startWithOptionsText = AppResources.Tutorial_Game_Resume;

                    return true;

                case "game_dots":
                case "game_digit":
                    title = string.Empty;
                    text = string.Empty;
                    startText = string.Empty;
                    startWithOptionsText = string.Empty;

                    return false;

                default:
                    title = string.Empty;
                    text = string.Empty;
                    startText = string.Empty;
                    startWithOptionsText = string.Empty;

                    return true;
            }
        }

        /// <summary>
        /// Entering the check-ins state hides the back button on the check-in intro page.
        /// </summary>
        private void CheckinStateMachine_OnCheckinsState(object sender, EventArgs e)
        {
            DisableBackButton(checkinIntroView);
        }

        /// <summary>
        /// If a preview page is already on the stack, it is reused and its animation replayed.
        /// Otherwise the page is built, wired to the check-in sub-machine, pushed, and then given
        /// the animation code held by the shared checkinViewModel.
        /// </summary>
        private async void CheckinStateMachine_OnPreviewState(object sender, EventArgs e)
        {
            ExerciseNewPreviewViewModel vm;
            Page view;

            if (!PageOnStack(typeof(ExerciseNewPreviewView), out view))
            {
                view = AutoFacResolver.Resolve<ExerciseNewPreviewView>();
                vm = (ExerciseNewPreviewViewModel)view.BindingContext;

                vm.SetStateMachineStates(((CheckinsStateMachine)sender).SubMachineStates);

                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);

                vm.LoadAnimation(checkinViewModel.AnimationCode);
            }
            else
            {
                vm = (ExerciseNewPreviewViewModel)view.BindingContext;

                vm.ReplayAnimation();
            }

            // Any DOBView still on the stack is removed, so going back from the preview does not
            // land on the date-of-birth page.
            if (PageOnStack(typeof(DOBView), out var page))
            {
                MainPage.Navigation.RemovePage(page);
            }

            EnableBackButton(view, CheckinStateMachine_BackButtonClicked);
        }

        private async void CheckinStateMachine_OnHintState(object sender, EventArgs e)
        {
            if (!PageOnStack(typeof(CheckinHintView), out var view))
            {
                view = AutoFacResolver.Resolve<CheckinHintView>();

                // The hint page shares checkinViewModel as its binding context. The view model
                // receives the embedded SVG resource name and the page's SVG control to load it
                // into.
                checkinViewModel.FileToLoad = "RenneDex.Graphics.TrendLine2020.svg";
                checkinViewModel.SVGControl = ((CheckinHintView)view).SVGControl;

                view.BindingContext = checkinViewModel;
                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            }

            EnableBackButton(view, CheckinStateMachine_BackButtonClicked);
        }

        /// <summary>
        /// The unable-to-stand confirmation page is pushed only if it is not already on the stack,
        /// and its back button is disabled.
        /// </summary>
        private async void CheckinStateMachine_OnUnableAreYouSureState(object sender, EventArgs e)
        {
            if (!PageOnStack(typeof(SitToStandUnableAreYouSure), out var view))
            {
                view = AutoFacResolver.Resolve<SitToStandUnableAreYouSure>();
                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            }

            DisableBackButton(view);
        }

        private async void CheckinStateMachine_OnGetReadyCountdownState(object sender, EventArgs e)
        {
            // Only the stand-up check-in shows a countdown popup. Its progress circle runs for
            // CountdownTime and then calls OnProgressCircleComplete; other check-in types show
            // nothing here.
            if (checkinViewModel.ExerciseType == CheckinViewModel.CheckinType.StandUp)
            {
                var progress = AutoFacResolver.Resolve<ProgressPopup>();

                await PopupNavigation.Instance.PushAsync(progress, true).ConfigureAwait(true);

                progress.DisplayProgressCircle(checkinViewModel.CountdownTime, checkinViewModel.OnProgressCircleComplete);
            }
        }

        private async void CheckinStateMachine_OnExerciseState(object sender, EventArgs e)
        {
            // Any popup still open, such as the countdown from the previous state, is closed
            // before the exercise page appears.
            if (PopupNavigation.Instance.PopupStack.Count >= 1)
            {
                await PopupNavigation.Instance.PopAllAsync(true).ConfigureAwait(true);
            }

            if (!PageOnStack(typeof(CheckinExerciseView), out var view))
            {
                view = AutoFacResolver.Resolve<CheckinExerciseView>();

                // Stand-up uses a PNG asset shown in the page's PNG control; every other check-in
                // type uses the SVG logomark in the SVG control.
                if (checkinViewModel.ExerciseType == CheckinViewModel.CheckinType.StandUp)
                {
                    checkinViewModel.FileToLoad = "ME_001_X";
                    checkinViewModel.PNGControl = ((CheckinExerciseView)view).PNGControl;
                }
                else
                {
                    checkinViewModel.FileToLoad = "RenneDex.Graphics.branelin-logomark-moss.svg";
                    checkinViewModel.SVGControl = ((CheckinExerciseView)view).SVGControl;
                }

                view.BindingContext = checkinViewModel;
                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            }

            DisableBackButton(view);
        }

        private async void CheckinStateMachine_OnProgressState(object sender, EventArgs e)
        {
            // A ProgressView is resolved and pushed each time this state is entered, with no check
            // for an existing page. Its button uses the check-in progress label.
            var view = AutoFacResolver.Resolve<ProgressView>();

            var stateMachine = (CheckinsStateMachine)sender;
            view.ViewModel.SetStateMachineStates(stateMachine.SubMachineStates, AppResources.CheckinProgress_NextButton, false);

            await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            DisableBackButton(view);
        }

        /// <summary>
        /// Pops the current check-in page first, then steps the check-in sub-machine back to its
        /// previous state.
        /// </summary>
        private async void CheckinStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            await MainPage.Navigation.PopAsync().ConfigureAwait(true);
            await AutoFacResolver.Resolve<CheckinsStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
        }

        private void CheckinStateMachine_OnDoneState(object sender, EventArgs e)
        {
            DisableBackButton(checkinIntroView);
            checkinViewModel.Dispose();
        }

        /// <summary>
        /// Shows an activity popup while the cloud API returns the user's commitment status for
        /// "Balance". Any status other than NoTransaction opens the status update page and leaves
        /// the home screen machine where it is. NoTransaction advances the machine to its next
        /// state. The popup is hidden on both paths before anything else happens.
        /// </summary>
        private async void HomeScreenStateMachine_OnCheckCommitmentStatusState(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false);
            var status = await _cloudApi.GetCommitmentStatusAsync(_dataCache.Token, "Balance");

            if (status != CommitmentStatus.NoTransaction)
            {
                await _popupService.HideActivityPopup();

                var view = AutoFacResolver.Resolve<CommitmentStatusUpdateView>();
                await view.ViewModel.Init(status);

                await MainPage.Navigation.PushAsync(view);
                return;
            }

            await _popupService.HideActivityPopup();

            await AutoFacResolver.Resolve<HomeScreenStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            return;
        }

        private void CustomSurveyStateMachine_OnIntroState(object sender, EventArgs e)
        {
            DisableBackButton(customSurveyIntroView);
        }

        /// <summary>
        /// The survey page is built and bound to customSurveyViewModel only if it is not already on
        /// the stack. Back presses go to the survey back handler.
        /// </summary>
        private async void CustomSurveyStateMachine_OnSurvey(object sender, EventArgs e)
        {
            if (!PageOnStack(typeof(CustomSurveyView), out var view))
            {
                view = AutoFacResolver.Resolve<CustomSurveyView>();

                view.BindingContext = customSurveyViewModel;
                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            }

            EnableBackButton(view, CustomSurveyStateMachine_BackButtonClicked);
        }

        private async void CustomSurveyStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<CustomSurveyStateMachine>();

            // At the first question (index 0 or below), back leaves the survey page and steps the
            // machine back. Otherwise the index is decremented and NextQuestion is fired for the
            // earlier question. Example: index 2 becomes 1, then NextQuestion fires.
            if (customSurveyViewModel.CurrentQuestionIndex <= 0)
            {
                await MainPage.Navigation.PopAsync().ConfigureAwait(true);
                await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
            }
            else
            {
                customSurveyViewModel.CurrentQuestionIndex--;
                await stateMachine.SubMachineStates.Fire(CustomSurveyStateMachine.CustomSurveyStateEvent.NextQuestion).ConfigureAwait(true);
            }
        }

        private void CustomSurveyStateMachine_OnDoneState(object sender, EventArgs e)
        {
            DisableBackButton(customSurveyIntroView);
            customSurveyViewModel.Dispose();
        }

        /// <summary>
        /// In the name and date-of-birth states, dobViewModel handles back presses; the confirm
        /// state below disables back.
        /// </summary>
        private void DobStateMachine_OnNameState(object sender, EventArgs e)
        {
            EnableBackButton(dobView, dobViewModel);
        }

        private void DobStateMachine_OnDOBState(object sender, EventArgs e)
        {
            EnableBackButton(dobView, dobViewModel);
        }

        private void DobStateMachine_OnConfirmState(object sender, EventArgs e)
        {
            DisableBackButton(dobView);
        }

        /// <summary>
        /// Marks the intro video as viewed, tracking the tap only on the first viewing. It reuses
        /// one cached GenericVideoView. Both the back button and the end-of-video command step the
        /// home screen machine back and pop the video page.
        /// </summary>
        private async void HomeScreenStateMachine_OnHowItWorks(object sender, EventArgs e)
        {
            if (!_dataCache.IntroVideoViewed)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                    { "screen", "home screen - how it works video" },
                    { "type", "button" },
                    { "purpose", "Watch Video" },
                });
            }

            _dataCache.IntroVideoViewed = true;

            if (_howItWorksView is null)
            {
                _howItWorksView = AutoFacResolver.Resolve<GenericVideoView>();
            }

            _howItWorksView.ViewModel.AutoPlayEnabled = true;

            SetPageTitle(_howItWorksView, AppResources.IntroToBranelin_HowItWorks_Title);
            EnableBackButton(_howItWorksView, (_, _) =>
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                    { "screen", "home screen - how it works video" },
                    { "type", "button" },
                    { "purpose", "Back Button" },
                });

                AutoFacResolver.Resolve<HomeScreenStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                MainPage.Navigation.PopAsync();
            });

            // On iOS the video path includes a Videos folder; other platforms use the resource
            // name at the root.
            var path = Device.RuntimePlatform == Device.iOS
                ? $"ms-appx:///Videos/{AppResources.IntroToBranelin_HowItWorks_Video}"
                : $"ms-appx:///{AppResources.IntroToBranelin_HowItWorks_Video}";

            _howItWorksView.ViewModel.Init(path, new AsyncCommand(async () =>
            {
                _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> {
                    { "screen", "home screen - how it works video complete" },
                });

                await AutoFacResolver.Resolve<HomeScreenStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                await MainPage.Navigation.PopAsync();
            }));

            // PopToPage runs only when the video page is not already on top. Re-entering the state
            // while it shows only refreshes its title, buttons and source.
            if (!TopOfStack(typeof(GenericVideoView), out _))
            {
                await PopToPage(_howItWorksView);
            }
        }

        /// <summary>
        /// Passes a back step on to the Branelin machine's custom machine, if one is set; otherwise
        /// nothing happens.
        /// </summary>
        private async void IntroToBranelinStateMachine_OnPreviousStateMachine(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<BranelinStateMachine>();

            if (stateMachine.CustomStateMachine != null)
            {
                await stateMachine.CustomStateMachine.Branelin.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Caches the intro page, brings it to the top only when it is not already there, and wires
        /// back to step the intro machine back.
        /// </summary>
        private async void IntroToBranelinStateMachine_OnIntroToBranelinState(object sender, EventArgs e)
        {
            if (_introToBranelinView is null)
            {
                _introToBranelinView = AutoFacResolver.Resolve<IntroToBranelinView>();
            }

            if (!TopOfStack(typeof(IntroToBranelinView), out _))
            {
                await PopToPage(_introToBranelinView);
            }

            SetPageTitle(_introToBranelinView, AppResources.IntroToBranelin_PageTitle);
            EnableBackButton(_introToBranelinView, (_, _) =>
            {
                AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            });
        }

        /// <summary>
        /// Same flow as the home-screen video handler, except that back and video completion only
        /// fire PreviousState on the intro machine without popping a page here. The tracked screen
        /// names also differ.
        /// </summary>
        private async void IntroToBranelinStateMachine_OnHowItWorks(object sender, EventArgs e)
        {
            if (!_dataCache.IntroVideoViewed)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                    { "screen", "intro to branelin - how it works video" },
                    { "type", "button" },
                    { "purpose", "Watch Video" },
                });
            }

            _dataCache.IntroVideoViewed = true;

            if (_howItWorksView is null)
            {
                _howItWorksView = AutoFacResolver.Resolve<GenericVideoView>();
            }

            _howItWorksView.ViewModel.AutoPlayEnabled = true;

            SetPageTitle(_howItWorksView, AppResources.IntroToBranelin_HowItWorks_Title);
            EnableBackButton(_howItWorksView, (_, _) =>
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                    { "screen", "how it works video" },
                    { "type", "button" },
                    { "purpose", "Back Button" },
                });

                AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            });

            var path = Device.RuntimePlatform == Device.iOS
                ? $"ms-appx:///Videos/{AppResources.IntroToBranelin_HowItWorks_Video}"
                : $"ms-appx:///{AppResources.IntroToBranelin_HowItWorks_Video}";

            _howItWorksView.ViewModel.Init(path, new AsyncCommand(async () =>
            {
                _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> {
                    { "screen", "how it works video complete" },
                });

                await AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }));

            if (!TopOfStack(typeof(GenericVideoView), out _))
            {
                await PopToPage(_howItWorksView);
            }
        }

        private async void IntroToBranelinStateMachine_OnHowItWorksTextState(object sender, EventArgs e)
        {
            // Reading the instructions also sets IntroVideoViewed, and this tap is tracked every
            // time, unlike the first-view check in the video handlers.
            _dataCache.IntroVideoViewed = true;

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                { "screen", "intro to branelin - how it works instructions" },
                { "type", "button" },
                { "purpose", "Read instructions" },
            });

            if (_howItWorksTextView is null)
            {
                _howItWorksTextView = AutoFacResolver.Resolve<HowItWorksView>();
            }

            // The view model gets callbacks to change the page title and to show or hide the back
            // and close buttons. InitAsync then starts it at the Intro phase.
            _howItWorksTextView.ViewModel.SetPageTitle = (string s) => { SetPageTitle(_howItWorksTextView, s); };
            _howItWorksTextView.ViewModel.ToggleBackButton = ToggleBackButton;
            _howItWorksTextView.ViewModel.ToggleCloseButton = ToggleCloseButton;

            await _howItWorksTextView.ViewModel.InitAsync(ViewModels.Onboarding.HowItWorks.HowItWorksViewModel.ViewPhase.Intro);

            EnableMenuButton(_howItWorksTextView, (_, _) =>
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                    { "screen", "how it works instructions" },
                    { "type", "button" },
                    { "purpose", "Close Button" },
                });

                AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }, "RenneDex.Graphics.X_blue.svg");

            if (!TopOfStack(typeof(HowItWorksView), out _))
            {
                await PopToPage(_howItWorksTextView);
            }
        }

        /// <summary>
        /// When shown, back presses are handled by the how-it-works view model itself.
        /// </summary>
        private void ToggleBackButton(bool show)
        {
            if (show)
            {
                EnableBackButton(_howItWorksTextView, _howItWorksTextView.ViewModel);
            }
            else
            {
                DisableBackButton(_howItWorksTextView);
            }
        }

        /// <summary>
        /// Re-creates the same close handler used at setup, so hiding and re-showing the close
        /// button keeps its tracking and its back step on the intro machine.
        /// </summary>
        private void ToggleCloseButton(bool show)
        {
            if (show)
            {
                EnableMenuButton(_howItWorksTextView, (_, _) =>
                {
                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> {
                        { "screen", "how it works instructions" },
                        { "type", "button" },
                        { "purpose", "Close Button" },
                    });

                    AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                }, "RenneDex.Graphics.X_blue.svg");
            }
            else
            {
                DisableMenuButton(_howItWorksTextView);
            }
        }

        /// <summary>
        /// Fetches feature highlights for this app version first and pushes them as a modal page
        /// when any exist. The cached launchpad page is then initialised, titled, given its menu
        /// handler and brought to the top with PopToPage.
        /// </summary>
        private async void LaunchpadStateMachine_OnLaunchpadState(object sender, EventArgs e)
        {
            var featureHighlights = await _featureFlagService.GetFeatureHighlights(_dataCache.Token, ReflectionStuff.SoftwareVersion());

            if (featureHighlights.Any())
            {
                var view = AutoFacResolver.Resolve<FeatureHighlightsView>();
                ((FeatureHighlightsViewModel)view.BindingContext).Init(featureHighlights, false);

                await MainPage.Navigation.PushModalAsync(view);
            }

            if (_launchpadView is null)
            {
                _launchpadView = AutoFacResolver.Resolve<LaunchpadView>();
            }

            await _launchpadView.ViewModel.Init();
            SetPageTitle(_launchpadView, AppResources.Branelin);
            EnableMenuButton(_launchpadView, LaunchPad_MenuButtonHandler, true);

            await PopToPage(_launchpadView);
        }

        /// <summary>
        /// The launchpad menu button sends the Branelin machine to its LaunchpadSettings state.
        /// </summary>
        private async void LaunchPad_MenuButtonHandler(object sender, EventArgs e)
        {
            await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.LaunchpadSettings);
        }

        private void LikertStateMachine_OnIntroState(object sender, EventArgs e)
        {
            DisableBackButton(likertIntroView);
        }

        private async void LikertStateMachine_OnLikert(object sender, EventArgs e)
        {
            // The Likert page is built and bound to likertViewModel only if it is not already on
            // the stack. Back presses go to the Likert back handler.
            if (!PageOnStack(typeof(LikertView), out var view))
            {
                view = AutoFacResolver.Resolve<LikertView>();

                view.BindingContext = likertViewModel;
                await MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            }

            EnableBackButton(view, LikertStateMachine_BackButtonClicked);
        }

        private async void LikertStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<LikertStateMachine>();

            // Same back rule as the custom survey, keyed on CurrentQuestion: at 0 or below it
            // leaves the page and steps back; otherwise it moves one question back and fires
            // NextQuestion again.
            if (likertViewModel.CurrentQuestion <= 0)
            {
                await MainPage.Navigation.PopAsync().ConfigureAwait(true);
                await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
            }
            else
            {
                likertViewModel.CurrentQuestion--;
                await stateMachine.SubMachineStates.Fire(LikertStateMachine.LikertStateEvent.NextQuestion).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Ends the Likert flow by disabling back on its intro page and disposing the shared view
        /// model.
        /// </summary>
        private void LikertStateMachine_OnDoneState(object sender, EventArgs e)
        {
            DisableBackButton(likertIntroView);
            likertViewModel.Dispose();
        }
    }
}
