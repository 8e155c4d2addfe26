/*
 * These handlers run when the app's state machines enter a state, and each one makes the
 * Xamarin.Forms navigation stack match that state. They resolve views through AutoFacResolver,
 * push them or pop back to them, set titles, headers and back buttons, and dispose view models
 * when a flow ends or restarts. View and view-model fields on App carry state from one handler to
 * the next: for example, the STEADI Plus initial handler creates the view model that later STEADI
 * Plus handlers and the back handler use. Most game machines follow one pattern: their Stop state
 * pushes StopExerciseView with the game's stats and sub-states, and their Load state pops that
 * view again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Feedback;
using RenneDex.Views;
using RenneDex.Views.FeatureBlurbs;
using RenneDex.Views.Feedback;
using RenneDex.Views.Menu;
using RenneDex.Views.STEADIPlus;
using RenneDex.Views.Training.Checkins.SitToStand;
using RenneDex.ViewModels;
using RenneDex.ViewModels.FeatureBlurbs;
using RenneDex.ViewModels.Menu;

namespace RenneDex
{
    public partial class App : Application
    {
        // RequestReview State Machine handlers
        async void RequestReviewStateMachine_OnThanksReviewState (object sender, EventArgs e)
        {
            // The page's back navigation is disabled before the push, so it is already set up when
            // it appears. The same happens for ThanksFeedbackView below.
            var view = AutoFacResolver.Resolve<ThanksReviewView> ();
            DisableBackButton (view);
            // ConfigureAwait(true) keeps the continuation on the UI context, because AnimateText
            // and later navigation calls touch UI objects. The other navigation awaits in this
            // file use it for the same reason.
            await MainPage.Navigation.PushAsync (view)
                .ConfigureAwait (true);
            // The text animation starts only after PushAsync completes, so it runs on a page that
            // is already on the stack.
            view.AnimateText ();

            // The handler is async void, so an exception that escaped here would have no caller to
            // catch it. A failed review request is reported to the debug service instead, and the
            // thanks page stays shown.
            try
            {
                await Plugin.StoreReview.CrossStoreReview.Current.RequestReview (false);
            }
            catch (Exception exc)
            {
                _debugService.TrackError (exc);
            }
        }

        async void RequestReviewStateMachine_OnThanksFeedbackState (object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<ThanksFeedbackView> ();
            DisableBackButton (view);
            await MainPage.Navigation.PushAsync (view)
                .ConfigureAwait (true);
        }

        async void RequestReviewStateMachine_OnBackButtonPressed(object sender, EventArgs e)
        {

            // The back button only fires PreviousState on the review sub-machine. Whatever page
            // change follows is done by the handler for the state the machine moves to.
            await AutoFacResolver.Resolve<RequestReviewStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState)
                .ConfigureAwait(true);
        }

        // Celebration State Machine handlers
        async Task CelebrationStateMachine_OnCelebrationViewState(object sender, EventArgs e)
        {
            // There are three cases. If the page is already on top, the out value is reused. If it
            // is deeper in the stack, the app pops down to it. If it is absent, a resolved
            // instance is pushed. In every case presentedView ends up referring to the page that
            // is shown.
            if (!TopOfStack(typeof(CelebrationView), out var presentedView))
            {
                if (PageOnStack(typeof(CelebrationView), out presentedView))
                {
                    await PopToPage(presentedView);
                }
                else
                {
                    presentedView = AutoFacResolver.Resolve<CelebrationView>();
                    await MainPage.Navigation.PushAsync(presentedView);
                }
            }

            // The as-cast with ?. leaves celebrationViewModel null if the page is not a
            // CelebrationView. The Done handler uses ?. as well, so it tolerates that null.
            celebrationViewModel = (presentedView as CelebrationView)?.ViewModel;
        }

        async Task CelebrationStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // The celebration view model is disposed first. NextState is then fired on the PDEF
            // machine, so finishing the celebration moves the outer PDEF flow forward.
            celebrationViewModel?.Dispose();

            await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState)
                .ConfigureAwait(true);
        }

        // Settings State Machine handlers
        async Task SettingsStateMachine_OnCountdownTimerState(object sender, EventArgs e)
        {
            // The view is created once and kept in a field. Later entries reuse the same instance,
            // so PopToPage can find it on the stack.
            if (settingsCountdownTimerView == null)
            {
                settingsCountdownTimerView = AutoFacResolver.Resolve<TimerSettingsView>();
            }

            // This is a hard cast: if the view's BindingContext is not a TimerSettingsViewModel,
            // an InvalidCastException is thrown here.
            _timerSettingsViewModel = (TimerSettingsViewModel) settingsCountdownTimerView.BindingContext;

            // Me may be null, in which case a null id is passed to the repository.
            var preferences = await _settingsRepository.GetPreferencesAsync(_dataCache.Me?.Id)
                              .ConfigureAwait(true);

            // If there are no stored preferences or no CountdownTime, the countdown falls back to
            // 7. For example, a new user with no preferences gets Init(7), while a stored value of
            // 10 gives Init(10).
            _timerSettingsViewModel.Init(preferences?.CountdownTime ?? 7);

            if (!TopOfStack(typeof(TimerSettingsView), out var presentedView))
            {
                // When the timer page is not on top, the handler pops back to the cached instance.
                // Unlike the celebration handler, it has no push branch.
                await PopToPage(settingsCountdownTimerView).ConfigureAwait(true);
            }

            // Set the title, back button, and top header
            SetTopHeaderColor (balanceMenuView, Color.Transparent, Color.Black, Color.Black, null, "HeaderBold");
            SetPageTitle (settingsCountdownTimerView, Strings.AppResources.Settings_CountdownTitle, null, SvgDataType.SvgImage, "BoldFont");
            // Back is routed to the view model's OnBackClicked, so leaving this page is handled by
            // the view model rather than by a plain pop.
            EnableBackButton (settingsCountdownTimerView, _timerSettingsViewModel.OnBackClicked);
        }

        async Task SettingsStateMachine_OnGameSettingsState(object sender, EventArgs e)
        {
            if (settingsGameView == null)
            {
                settingsGameView = AutoFacResolver.Resolve<DifficultySettingsView>();
            }

            // The view model comes from the cached view, so it is the same instance every time
            // this state is entered.
            _settingsDifficultyViewModel = settingsGameView.ViewModel;

            var gameStyle = _dataCache.UserTrainingSetupModel?.GameStyle ?? TrainingSetupGameStyle.None;

            // None counts as "no choice yet" and becomes Medium. For example, a missing setup
            // model gives None, which leads to Init(Medium), while a stored Hard stays Hard.
            _settingsDifficultyViewModel.Init (gameStyle == TrainingSetupGameStyle.None ? TrainingSetupGameStyle.Medium : gameStyle);

            if (!TopOfStack(typeof(DifficultySettingsView), out var presentedView))
            {
                await PopToPage(settingsGameView);
            }

            // Set the title, back button, and top header
            SetTopHeaderColor (balanceMenuView, Color.Transparent, Color.Black, Color.Black, null, "HeaderBold");
            SetPageTitle (settingsGameView, Strings.AppResources.Settings_GameTitle, null, SvgDataType.SvgImage, "BoldFont");
            EnableBackButton (settingsGameView, _settingsDifficultyViewModel.OnBackClicked);
        }

        void SetLanguagePageTitle (string title)
        {
            // Set the title, back button, and top header
            SetTopHeaderColor (balanceMenuView, Color.Transparent, Color.Black, Color.Black, null, "HeaderBold");
            // The title is cleared before the real one is set, so the second call always changes
            // the value from empty to the new title, even when that title matches the one already
            // shown.
            SetPageTitle (settingsLanguageView, string.Empty, null, SvgDataType.SvgImage, "BoldFont");
            SetPageTitle (settingsLanguageView, title, null, SvgDataType.SvgImage, "BoldFont");
        }

        async Task SitToStandStateMachine_OnSitToStandViewState(object sender, EventArgs e)
        {
            if(sitToStandEntryView == null)
            {
                sitToStandEntryView = AutoFacResolver.Resolve<SitToStandEntryView>();
            }

            // The view model is read from BindingContext only while the field is null. The Done
            // state nulls it, so the next entry reads it again from the cached view.
            if(sitToStandViewModel == null)
            {
                sitToStandViewModel = (ViewModels.Training.SitToStand.SitToStandViewModel)sitToStandEntryView.BindingContext;
            }

            if (!TopOfStack(typeof(SitToStandEntryView), out var topPage))
            {
                // Even when a SitToStandEntryView is found on the stack, the pop targets the
                // cached field instance, not the sitStandPage value that was found.
                if(PageOnStack(typeof(SitToStandEntryView), out var sitStandPage))
                {
                    await PopToPage(sitToStandEntryView).ConfigureAwait(true);
                }
                else
                {
                    // Clearing Parent detaches the cached page from any earlier owner before it is
                    // pushed again.
                    sitToStandEntryView.Parent = null;
                    await MainPage.Navigation.PushAsync (sitToStandEntryView).ConfigureAwait(true);
                }
            }
        }

        void SitToStandStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // The view model is disposed and the field is set to null, so the next SitToStand
            // entry reads a fresh view model from the view.
            if(sitToStandViewModel != null)
            {
                sitToStandViewModel.Dispose();
                sitToStandViewModel = null;
            }
        }

        /// <summary>
        /// STEADI Plus
        /// </summary>

        async void SteadiPlusStateMachine_OnInitialState(object sender, EventArgs e)
        {
            // A view model left over from an earlier run is disposed before a new intro view is
            // resolved.
            if (steadiPlusViewModel != null)
            {
                steadiPlusViewModel.Dispose();
                steadiPlusViewModel = null;
            }

            steadiPlusIntroView = AutoFacResolver.Resolve<STEADIPlusIntroView>();

            // The intro view's BindingContext becomes the single view model shared by the whole
            // STEADI Plus flow, including STEADIPlusView and the back handler.
            steadiPlusViewModel = (STEADIPlusViewModel) steadiPlusIntroView.BindingContext;

            await MainPage.Navigation.PushAsync(steadiPlusIntroView).ConfigureAwait (true);
        }

        void SteadiPlusStateMachine_OnIntroState(object sender, EventArgs e)
        {
            // This uses the intro view stored by the initial state, so the initial state must have
            // run first.
            DisableBackButton (steadiPlusIntroView);
        }

        async void SteadiPlusStateMachine_OnSTEADIPlus (object sender, EventArgs e)
        {
            // If a STEADIPlusView is already on the stack, it is reused as it is. Otherwise a new
            // one is given the shared view model, so question progress carries over from the
            // intro.
            if (!PageOnStack(typeof(STEADIPlusView), out var steadiPlusView))
            {
                steadiPlusView = AutoFacResolver.Resolve<STEADIPlusView>();
                steadiPlusView.BindingContext = steadiPlusViewModel;

                await MainPage.Navigation.PushAsync(steadiPlusView).ConfigureAwait (true);
            }

            // Get and setup the back button
            EnableBackButton (steadiPlusView, SteadiPlusStateMachine_BackButtonClicked);
        }

        async void SteadiPlusStateMachine_BackButtonClicked(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<STEADIPlusStateMachine>();
            // On the first question (index 0 or lower), back pops the STEADI Plus page and moves
            // the machine to its previous state. Otherwise the handler steps back one question:
            // for example, index 3 becomes 2, and the NextQuestion event then presents question 2.
            if (this.steadiPlusViewModel.CurrentQuestion <= 0)
            {
                await MainPage.Navigation.PopAsync()
                    .ConfigureAwait(true);

                await stateMachine.SubMachineStates.Fire (NTAStateEnums.StateEvent.PreviousState)
                    .ConfigureAwait (true);
            }
            else
            {
                // Move to the previous question
                this.steadiPlusViewModel.CurrentQuestion -= 1;
                steadiPlusViewModel.RightToLeft = false;

                // NextQuestion is reused for moving backward. The index has already been lowered,
                // and RightToLeft is set false for this step.
                await stateMachine.SubMachineStates.Fire (STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion).ConfigureAwait (true);
            }
        }

        void SteadiPlusStateMachine_OnDoneState(object sender, EventArgs e)
        {
            DisableBackButton (steadiPlusIntroView);
            // The field still refers to the disposed instance after this. The next initial state
            // disposes it and replaces it.
            steadiPlusViewModel.Dispose();
        }

        /// <summary>
        /// END STEADI Plus
        /// </summary>

        async void TriviaStateMachine_OnLoadState(object sender, object e)
        {
            // Entering Load while the stop screen is on top means the game is resuming. That
            // screen is popped without animation. The other games' load handlers below do the
            // same.
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void TriviaStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // The sender is cast to TriviaStateMachine, so this handler must only be subscribed to
            // that machine.
            var stateMachine = (TriviaStateMachine)sender;

            // The stop screen shows the running game's stats and receives this machine's
            // sub-states together with a game key string, which is empty for this game. The push
            // happens before the back button is disabled.
            exerciseViewModel.CurrentTriviaStats = triviaViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void TriviaStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Post-results exit, done and restart each dispose the trivia view model without
            // clearing the field. Whatever sets triviaViewModel must do so again before a later
            // Stop state reads its stats.
            triviaViewModel.Dispose();
        }

        void TriviaStateMachine_OnDoneState(object sender, EventArgs e)
        {
            triviaViewModel.Dispose();
        }

        void TriviaStateMachine_OnRestartState(object sender, EventArgs e)
        {
            triviaViewModel.Dispose();
        }

        // SurveyTrivia State Machine handlers
        async void SurveyTriviaStateMachine_OnLoadState(object sender, Models.BuiltIn.PickerListItem e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        void SurveyTriviaStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // The survey trivia view model is disposed when the flow ends, and the field is not
            // cleared.
            surveyTriviaViewModel.Dispose();
        }

        // Stroop State Machine handlers
        async void StroopStateMachine_OnLoadState(object sender, object e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void StroopStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // This follows the trivia stop flow, but the sender must be a StroopStateMachine and
            // the stats come from stroopViewModel.
            var stateMachine = (StroopStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = stroopViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void StroopStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each Stroop exit path disposes stroopViewModel and leaves the field set.
            stroopViewModel.Dispose();
        }

        void StroopStateMachine_OnDoneState(object sender, EventArgs e)
        {
            stroopViewModel.Dispose();
        }

        void StroopStateMachine_OnRestartState(object sender, EventArgs e)
        {
            stroopViewModel.Dispose();
        }

        // Shapes State Machine handlers
        async void ShapesStateMachine_OnLoadState(object sender, object e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void ShapesStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // This is the same stop-screen flow, driven by the Shapes machine and shapesViewModel.
            var stateMachine = (ShapesStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = shapesViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void ShapesStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each Shapes exit path disposes shapesViewModel and leaves the field set.
            shapesViewModel.Dispose();
        }

        void ShapesStateMachine_OnDoneState(object sender, EventArgs e)
        {
            shapesViewModel.Dispose();
        }

        void ShapesStateMachine_OnRestartState(object sender, EventArgs e)
        {
            shapesViewModel.Dispose();
        }

        // ShapesOddManOut State Machine handlers
        async void ShapesOddManOutStateMachine_OnLoadState(object sender, object e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void ShapesOddManOutStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // This is the same stop-screen flow for the odd-man-out variant. The sender must be a
            // ShapesOddManOutStateMachine.
            var stateMachine = (ShapesOddManOutStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = shapesOddManOutViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void ShapesOddManOutStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each odd-man-out exit path disposes shapesOddManOutViewModel.
            shapesOddManOutViewModel.Dispose();
        }

        void ShapesOddManOutStateMachine_OnDoneState(object sender, EventArgs e)
        {
            shapesOddManOutViewModel.Dispose();
        }

        void ShapesOddManOutStateMachine_OnRestartState(object sender, EventArgs e)
        {
            shapesOddManOutViewModel.Dispose();
        }

        // NameTheImage State Machine handlers
        async void NameTheImageStateMachine_OnLoadState(object sender, object e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void NameTheImageStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // This is the same stop-screen flow, driven by NameTheImageStateMachine and
            // nameTheImageViewModel.
            var stateMachine = (NameTheImageStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = nameTheImageViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void NameTheImageStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each Name the Image exit path disposes nameTheImageViewModel.
            nameTheImageViewModel.Dispose();
        }

        void NameTheImageStateMachine_OnDoneState(object sender, EventArgs e)
        {
            nameTheImageViewModel.Dispose();
        }

        void NameTheImageStateMachine_OnRestartState(object sender, EventArgs e)
        {
            nameTheImageViewModel.Dispose();
        }

        // SimonSays State Machine handlers
        async void SimonStateMachine_OnLoadState(object sender, object e)
        {
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void SimonStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            // This is the same stop-screen flow, driven by SimonStateMachine and simonViewModel.
            var stateMachine = (SimonStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = simonViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void SimonStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each Simon exit path disposes simonViewModel.
            simonViewModel.Dispose();
        }

        void SimonStateMachine_OnDoneState(object sender, EventArgs e)
        {
            simonViewModel.Dispose();
        }

        void SimonStateMachine_OnRestartState(object sender, EventArgs e)
        {
            simonViewModel.Dispose();
        }

        // SingleScreen State Machine handlers
        async void SingleScreenStateMachine_OnSingleScreenState(object sender, object e)
        {
            // For this machine, the stop screen is removed on entering its SingleScreen state
            // instead of a Load state.
            if (TopOfStack (typeof(StopExerciseView), out var topPage))
            {
                await MainPage.Navigation.PopAsync (false)
                    .ConfigureAwait(true);
            }
        }

        async void SingleScreenStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            var stateMachine = (SingleScreenStateMachine)sender;

            // This is the same stop-screen flow, driven by SingleScreenStateMachine and
            // singleScreenViewModel.
            exerciseViewModel.CurrentTriviaStats = singleScreenViewModel.CurrentTriviaStats;
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        void SingleScreenStateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Each single-screen exit path disposes singleScreenViewModel.
            singleScreenViewModel.Dispose();
        }

        void SingleScreenStateMachine_OnDoneState(object sender, EventArgs e)
        {
            singleScreenViewModel.Dispose();
        }

        void SingleScreenStateMachine_OnRestartState(object sender, EventArgs e)
        {
            singleScreenViewModel.Dispose();
        }

        // Match State Machine handlers
        async void MatchStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            var stateMachine = (MatchStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = matchViewModel.CurrentTriviaStats;
            // Unlike the games above, Match passes a non-empty game key string along with its
            // sub-states. Dots, Digit and FocusPoint below each pass their own key in the same
            // way.
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "game_match");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        async void DotsStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            var stateMachine = (DotsStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = dotsViewModel.CurrentTriviaStats;
            // This is the same stop-screen flow for Dots, using dotsViewModel stats and the
            // "game_dots" key.
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "game_dots");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        async void DigitStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            var stateMachine = (DigitStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = digitViewModel.CurrentTriviaStats;
            // This is the same stop-screen flow for Digit, using digitViewModel stats and the
            // "game_digit" key.
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "game_digit");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        async void FocusPointStateMachine_OnStopState(object sender, EventArgs e)
        {
            var exerciseView = AutoFacResolver.Resolve<StopExerciseView>();
            var exerciseViewModel = (StopExerciseViewModel)exerciseView.BindingContext;
            var stateMachine = (FocusPointStateMachine)sender;

            exerciseViewModel.CurrentTriviaStats = focusPointViewModel.CurrentTriviaStats;
            // This is the same stop-screen flow for FocusPoint, using focusPointViewModel stats
            // and the "game_focuspoint" key.
            exerciseViewModel.SetStateMachineStates(stateMachine.SubMachineStates, "game_focuspoint");

            await MainPage.Navigation.PushAsync(exerciseView).ConfigureAwait(true);
            DisableBackButton(exerciseView);
        }

        async  Task  WhatsNewStateMachine_OnWhatsNewState(object sender, EventArgs e)
        {
            if (!TopOfStack (typeof(WhatsNewView), out var topPage))
            {
                // When another page is on top, the handler pops back to the cached _whatsNewView.
                // No new instance is pushed.
                await PopToPage (_whatsNewView);
            }

            SetPageTitle (_whatsNewView, Strings.AppResources.WhatsNew_Title, null, SvgDataType.SvgImage, "BoldFont");
            // Here the back button is given the view model itself, not a handler method as in the
            // settings pages.
            EnableBackButton (_whatsNewView, _whatsNewView.ViewModel);
        }

        async
            Task
            WhatsNewStateMachine_OnLearnMoreState(object sender, object args)
        {
            // An activity popup covers the fetch and is hidden once the highlights arrive.
            await _popupService.ShowActivityPopup (false, false);

            // The state argument is unboxed as a DateTime. Any other payload throws an
            // InvalidCastException at this point.
            var date = (DateTime)args;
            var featureHighlights = await _featureFlagService.GetFeatureHighlights (_dataCache.Token, date);

            await _popupService.HideActivityPopup();

            // If no highlights are returned for that date, nothing is shown and the user stays on
            // What's New.
            if (featureHighlights.Any ())
            {
                var featureHighlightsView = AutoFacResolver.Resolve<FeatureHighlightsView>();
                ((FeatureHighlightsViewModel)featureHighlightsView.BindingContext).Init(featureHighlights, true);

                // The highlights page is pushed modally, on top of the navigation stack rather
                // than into it.
                await MainPage.Navigation.PushModalAsync(featureHighlightsView);
            }
        }

        /// <summary>
        /// Disposing is the only work here and it is synchronous, so the method returns an already
        /// completed task instead of being async.
        /// </summary>
        Task WhatsNewStateMachine_OnDoneState(object sender, EventArgs e)
        {
            _whatsNewViewModel.Dispose();

            return Task.CompletedTask;
        }
    }
}
