/*
 * Turns the entry events of the bladder, bladder training and commitment, blurb and category state
 * machines into screens. A handler usually resolves a view through AutoFacResolver and prepares
 * its view model. It then pushes the view, or calls PopToPage when the view is not on top, and
 * sets the title and back or menu button. Some handlers also fire the next event on a machine.
 * State is shared through _dataCache, cached view fields and _blurbSubMachineStates, which the
 * blurb done handlers fire NextState on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Models;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Bladder;
using RenneDex.Views;
using RenneDex.Views.Bladder;
using RenneDex.Views.Feedback;
using RenneDex.Views.GenericViews;
using GenericWebView = RenneDex.Views.GenericViews.GenericWebView;
using RenneDex.Views.Onboarding;
using RenneDex.Views.Training;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class App
    {
        /// <summary>
        /// The course is closed on the cloud first, and only then is the bladder machine restarted
        /// from its initial state.
        /// </summary>
        private async void BladderCourseWorkStateMachine_OnDoneState(object sender, EventArgs e)
        {
            await _cloudApi.CloseCourse(_dataCache.Token, _dataCache.CurrentBladderCourseId).ConfigureAwait(true);
            AutoFacResolver.Resolve<BladderStateMachine>().StartMachine(null, null);
        }

        /// <summary>
        /// When the user has no training commitment but bladder onboarding is complete, the
        /// commitment machine starts with InitialCommitment and the home screen is skipped. A null
        /// settings result counts as no commitment.
        /// </summary>
        private async void BladderHomeScreenStateMachineOnOnInitialState(object sender, EventArgs e)
        {
            var launchInfo = await _cloudApi.GetUserSettings(_dataCache.Token);
            int? commitment = launchInfo?.BladderTrainingCommitment;
            if (commitment == null && _dataCache.BladderOnboardingComplete)
            {
                await _popupService.HideActivityPopup().ConfigureAwait(true);
                AutoFacResolver.Resolve<BladderCommitmentStateMachine>().StartMachine(BladderCommitmentStateMachine.BladderCommitmentStateEvent.InitialCommitment, null);
                return;
            }

            var homeScreen = AutoFacResolver.Resolve<BladderHomeView>();
            await homeScreen.SetSelectedTabAsync().ConfigureAwait(true);

            // MainPage is replaced by a fresh NavigationPage only when TopOfStack reports that
            // neither the home view nor the commitment status view is on top. Otherwise the
            // existing stack is kept.
            if (!TopOfStack(typeof(BladderHomeView), out Page curHomePage) && !TopOfStack(typeof(CommitmentStatusUpdateView), out _))
            {
                Current.MainPage = new NavigationPage(homeScreen);
            }

            EnableBackButton(homeScreen, homeScreen.ViewModel);
            SetPageTitle(homeScreen, AppResources.Bladder, null, SvgDataType.SvgImage, "BoldFont");
        }

        /// <summary>
        /// The view model is initialized with the status carried by the event before the push. The
        /// activity popup is hidden only after the view is on the stack.
        /// </summary>
        private async void BladderHomeScreenStateMachineOnOnCheckCommitmentStatusState(object sender, TypedEventArgs<DataAccess.Enums.CommitmentStatus> e)
        {
            var view = AutoFacResolver.Resolve<CommitmentStatusUpdateView>();
            await view.ViewModel.Init(e.Data).ConfigureAwait(true);

            await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
            await _popupService.HideActivityPopup().ConfigureAwait(true);
        }

        private async void BladderHomeScreenStateMachineOnOnHowItWorksState(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<Views.Bladder.HowItWorksView>();
            await view.ViewModel.Init().ConfigureAwait(true);

            EnableBackButton(view, view.ViewModel);
            SetPageTitle(view, AppResources.Bladder_HowItWorks_Title, null, SvgDataType.SvgImage, "BoldFont");
            await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
        }

        /// <summary>
        /// The resource kind from the event is set on the view model before InitAsync runs in
        /// Resource mode.
        /// </summary>
        private async void BladderHomeScreenStateMachineOnViewResourcesState(object sender, TypedEventArgs<BladderResourceKind> e)
        {
            var view = AutoFacResolver.Resolve<StepProgressView>();
            view.ViewModel.BladderResourceKind = e.Data;
            await view.ViewModel.InitAsync(StepProgressMode.Resource).ConfigureAwait(true);
            await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
        }

        /// <summary>
        /// This picks the first bladder sub-machine event from the queued launch screens. Screens
        /// left in the queue from an earlier fetch are used without calling the cloud. Example: a
        /// fetch returning [InitialAssessment, X] fires InitialAssessment now and keeps X. The next
        /// entry then dequeues X, and any screen other than the two assessments maps to
        /// HomeEducation.
        /// </summary>
        private async void BladderStateMachine_OnInitialState(object sender, EventArgs e)
        {
            BladderStateMachine sm = AutoFacResolver.Resolve<BladderStateMachine>();
            IComparable eventValue;
            // The property pattern matches only a non-null queue holding at least one screen.
            if (_dataCache.BladderLaunchScreens is { Count: > 0 })
            {
                switch (_dataCache.BladderLaunchScreens.Dequeue())
                {
                    case BladderLaunchScreen.InitialAssessment:
                        eventValue = BladderStateMachine.BladderStateEvents.InitialAssessment;
                        break;
                    case BladderLaunchScreen.FollowupAssessment:
                        eventValue = BladderStateMachine.BladderStateEvents.FollowupAssessment;
                        break;
                    default:
                        eventValue = BladderStateMachine.BladderStateEvents.HomeEducation;
                        break;
                }
            }
            else
            {
                // The launch info stays in the cache, and a null result sends the user straight to
                // home education.
                _dataCache.BladderLaunchInfo = await _cloudApi.GetBladderLaunchInfoAsync(_dataCache.Token).ConfigureAwait(true);
                if (_dataCache.BladderLaunchInfo == null)
                {
                    await sm.SubMachineStates.Fire(BladderStateMachine.BladderStateEvents.HomeEducation).ConfigureAwait(true);
                    return;
                }

                _dataCache.BladderLaunchScreens = new Queue<BladderLaunchScreen>();
                foreach (BladderLaunchScreen screen in _dataCache.BladderLaunchInfo.LaunchScreens)
                {
                    _dataCache.BladderLaunchScreens.Enqueue(screen);
                }

                // The flag is only ever raised from the cloud value. Once it is true locally, a
                // false from the server leaves it true.
                if (!_dataCache.BladderOnboardingComplete)
                {
                    _dataCache.BladderOnboardingComplete = _dataCache.BladderLaunchInfo.OnboardingComplete;
                }

                // If the server listed no launch screens, HomeEducation is fired and there is
                // nothing to dequeue.
                if (_dataCache.BladderLaunchScreens.Count == 0)
                {
                    await sm.SubMachineStates.Fire(BladderStateMachine.BladderStateEvents.HomeEducation).ConfigureAwait(true);
                    return;
                }

                switch (_dataCache.BladderLaunchScreens.Dequeue())
                {
                    case BladderLaunchScreen.InitialAssessment:
                        eventValue = BladderStateMachine.BladderStateEvents.InitialAssessment;
                        break;
                    case BladderLaunchScreen.FollowupAssessment:
                        eventValue = BladderStateMachine.BladderStateEvents.FollowupAssessment;
                        break;
                    default:
                        eventValue = BladderStateMachine.BladderStateEvents.HomeEducation;
                        break;
                }
            }

            await sm.SubMachineStates.Fire(eventValue).ConfigureAwait(true);
        }

        private async void BladderStateMachine_OnInitialAssessment(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<BladderAssessmentView>();
            // The view model gets true here for the initial assessment, and the follow-up handler
            // passes false to the same view.
            view.ViewModel.Init(true);
            await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
        }

        private void BladderStateMachine_OnChallengeCheckIn(object sender, EventArgs e)
        {
        }

        private void BladderStateMachine_OnCommitmentCheckIn(object sender, EventArgs e)
        {
        }

        private async void BladderStateMachine_OnFollowupAssessment(object sender, EventArgs e)
        {
            var view = AutoFacResolver.Resolve<BladderAssessmentView>();
            view.ViewModel.Init(false);
            await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
        }

        /// <summary>
        /// An activity popup covers the screen while the home view is prepared. It is hidden only
        /// after the home screen machine has been started.
        /// </summary>
        private async void BladderStateMachine_OnHomeEducation(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false).ConfigureAwait(true);
            var educationHomeView = AutoFacResolver.Resolve<BladderHomeView>();
            await educationHomeView.SetSelectedTabAsync().ConfigureAwait(true);

            await PopToPage(educationHomeView).ConfigureAwait(true);
            SetPageTitle(educationHomeView, AppResources.Bladder, null, SvgDataType.SvgImage, "BoldFont");
            // Back on the bladder home leaves the bladder area by firing Launchpad on the
            // top-level Branelin machine.
            EnableBackButton(educationHomeView, (_, _) =>
            {
                AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.Launchpad);
            });

            AutoFacResolver.Resolve<BladderHomeScreenStateMachine>().StartMachine(null, null);
            await _popupService.HideActivityPopup().ConfigureAwait(true);
        }

        private async void BladderStateMachine_OnCompletedCourses(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false).ConfigureAwait(true);
            var view = AutoFacResolver.Resolve<CompletedCoursesView>();

            SetPageTitle(view, AppResources.Bladder_Education_CompletedCourses, null, SvgDataType.SvgImage, "BoldFont");
            // Back goes through the bladder machine's PreviousState event rather than popping the
            // page directly.
            EnableBackButton(view, (_, _) => { AutoFacResolver.Resolve<BladderStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState); });
            await PopToPage(view).ConfigureAwait(true);
        }

        private async void BladderTrainingStateMachine_OnDirectorState(object sender, EventArgs e)
        {
            // Both indexes become the number of exercises already attempted. Example: five
            // exercises with two attempted set both to 2. The exercise-complete handler marks an
            // exercise attempted, so each later pass here moves one step on.
            _dataCache.CurrentSortIndex = _dataCache.CurrentExerciseIndex = _dataCache.Me.RtTrainingLevel.Exercises.Count(ex => ex.IsAttempted == true);
            BladderTrainingStateMachine bsm = AutoFacResolver.Resolve<BladderTrainingStateMachine>();

            // The priority is: an exercise to do goes to the primer. A level code starting with
            // "ob_" in any case goes to practice feedback. Anything else, including a null code,
            // goes to training complete.
            if (_dataCache.CurrentExercise != null)
            {
                await bsm.SubMachineStates.Fire(BladderTrainingStateMachine.BladderTrainingStateEvent.PelvicTrainingPrimer).ConfigureAwait(true);
            }
            else if (_dataCache.Me.RtTrainingLevel.TrainingLevelCode?.StartsWith("ob_", StringComparison.OrdinalIgnoreCase) ?? false)
            {
                await bsm.SubMachineStates.Fire(BladderTrainingStateMachine.BladderTrainingStateEvent.PracticeFeedback).ConfigureAwait(true);
            }
            else
            {
                await bsm.SubMachineStates.Fire(BladderTrainingStateMachine.BladderTrainingStateEvent.TrainingComplete).ConfigureAwait(true);
            }
        }

        private async void BladderTrainingStateMachine_OnPelvicTrainingPrimerState(object sender, EventArgs e)
        {
            // The view is resolved once and reused on later entries, but its view model is
            // initialized again on every entry.
            _pelvicTrainingPrimerView ??= AutoFacResolver.Resolve<PelvicTrainingPrimerView>();
            _pelvicTrainingPrimerView.ViewModel.Init();

            // PopToPage runs only when the view is not already on top, so entering the state again
            // does not navigate again.
            if (!TopOfStack(typeof(PelvicTrainingPrimerView), out Page curHomePage))
            {
                await PopToPage(_pelvicTrainingPrimerView).ConfigureAwait(true);
            }

            SetPageTitle(_pelvicTrainingPrimerView, AppResources.Bladder_PelvicTraining, null, SvgDataType.SvgImage, "BoldFont");
            EnableBackButton(_pelvicTrainingPrimerView, _pelvicTrainingPrimerView.ViewModel);
        }

        private async void BladderTrainingStateMachine_OnPelvicTrainingState(object sender, EventArgs e)
        {
            _pelvicTrainingView ??= AutoFacResolver.Resolve<PelvicTrainingView>();
            // The view model gets whatever exercise the cache holds at the moment the state is
            // entered.
            _pelvicTrainingView.ViewModel.Initialize(_dataCache.CurrentExercise);

            if (!TopOfStack(typeof(PelvicTrainingView), out Page curHomePage))
            {
                await PopToPage(_pelvicTrainingView).ConfigureAwait(true);
            }

            SetPageTitle(_pelvicTrainingView, AppResources.Bladder_PelvicTraining, null, SvgDataType.SvgImage, "BoldFont");
            // This screen gets a menu button with an X icon instead of a back button.
            EnableMenuButton(_pelvicTrainingView, _pelvicTrainingView.ViewModel, "RenneDex.Graphics.X_blue.svg");
        }

        private async void BladderTrainingStateMachine_OnPracticeFeedbackState(object sender, EventArgs e)
        {
            _practiceFeedbackView ??= AutoFacResolver.Resolve<PracticeFeedbackView>();

            if (!TopOfStack(typeof(PracticeFeedbackView), out Page curHomePage))
            {
                await PopToPage(_practiceFeedbackView).ConfigureAwait(true);
            }
        }

        private async void BladderTrainingStateMachine_OnGotItFeedbackState(object sender, EventArgs e)
        {
            _gotItFeedbackView ??= AutoFacResolver.Resolve<GotItFeedbackView>();

            if (!TopOfStack(typeof(GotItFeedbackView), out Page curHomePage))
            {
                await PopToPage(_gotItFeedbackView).ConfigureAwait(true);
            }
        }

        private async void BladderCommitmentStateMachine_OnExerciseCompleteState(object sender, EventArgs e)
        {
            Exercise exercise = _dataCache.CurrentExercise;
            // The session plan part is matched by CurrentSortIndex, which the director state set
            // from the attempted count. Example: index 2 selects the part whose SortIndex is 2 and
            // posts against its Id.
            BranelinSessionPlanPart sessionPlanPart = _dataCache.BranelinSessionPlanParts.FirstOrDefault(p => p.SortIndex == _dataCache.CurrentSortIndex);
            // If either the exercise or the plan part is missing, nothing is recorded, but
            // NextState below is still fired.
            if (exercise != null && sessionPlanPart != null)
            {
                // The local flag is set before the post, so the director's count of attempted
                // exercises includes this exercise even if the post fails.
                exercise.IsAttempted = true;
                await _cloudApi.PostExerciseAsync(_dataCache.Token, new BranelinSessionExercise
                    {
                        ActivityAt = DateTimeOffset.Now,
                        BranelinSessionPlanPartId = sessionPlanPart.Id,
                        ExerciseCode = exercise.ExerciseCode,
                        IsSkipped = false
                    }
                );
            }

            await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        private async void BladderCommitmentStateMachine_OnTrainingCompleteState(object sender, EventArgs e)
        {
            _trainingCompleteView ??= AutoFacResolver.Resolve<TrainingCompleteView>();

            if (!TopOfStack(typeof(TrainingCompleteView), out Page curHomePage))
            {
                await PopToPage(_trainingCompleteView).ConfigureAwait(true);
            }
        }

        private async void BladderTrainingStateMachine_OnDoneState(object sender, EventArgs e)
        {
            // Onboarding is marked complete locally before the session is closed as Completed and
            // the home screen machine is restarted.
            _dataCache.BladderOnboardingComplete = true;
            await _cloudApi.CloseBranelinSessionAsync(_dataCache.Token, ClosureDisposition.Completed).ConfigureAwait(true);
            AutoFacResolver.Resolve<BladderHomeScreenStateMachine>().StartMachine(null, null);
        }

        private async void BlurbStateMachine_OnURLState(object sender, URLDataForWebView data)
        {
            if (data != null)
            {
                GenericWebView view = AutoFacResolver.Resolve<GenericWebView>();
                // The sub-machine states are kept so that BlurbStateMachine_OnURLDone can advance
                // the blurb flow once the web view is closed. Null data shows nothing.
                _blurbSubMachineStates = data.SubMachineStates;
                view.ShowWeb(data.Site);
                await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
                EnableBackButton(view, BlurbStateMachine_OnURLDone);
            }
        }

        private async void BlurbStateMachine_OnWhatsNewState(object sender, IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            if (subMachineStates != null)
            {
                GenericWebView view = AutoFacResolver.Resolve<GenericWebView>();
                // The same done handler as the URL state pops this view and advances the blurb
                // flow.
                _blurbSubMachineStates = subMachineStates;
                //We need to have cache to have the url from cloud with new arch we do not have the website in cache yet
                view.ShowWeb("https://vendor.example/apps-training-whats-new/");
                await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
                EnableBackButton(view, BlurbStateMachine_OnURLDone);
            }
        }

        private async void BlurbStateMachine_OnURLDone(object sender, EventArgs e)
        {

            // The page is popped first. When no blurb states were stored, the flow is simply left
            // on the previous page.
            await Current.MainPage.Navigation.PopAsync().ConfigureAwait(true);
            if (_blurbSubMachineStates != null)
            {
                await _blurbSubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void BlurbStateMachine_OnProgressState(object sender, IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            if (subMachineStates != null)
            {
                // Close popup if there is one
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true).ConfigureAwait(true);
                }

                ProgressView view = AutoFacResolver.Resolve<ProgressView>();
                view.ViewModel.SetStateMachineStates(null, null, true);
                _blurbSubMachineStates = subMachineStates;
                await Current.MainPage.Navigation.PushAsync(view).ConfigureAwait(true);
                // The progress machine starts only after the view is pushed. The back handler
                // stops it before the blurb flow continues.
                AutoFacResolver.Resolve<ProgressStateMachine>().StartMachine(null, null);
                EnableBackButton(view, BlurbStateMachine_OnProgressDone);
            }
        }

        private async void BlurbStateMachine_OnProgressDone(object sender, EventArgs e)
        {
            AutoFacResolver.Resolve<ProgressStateMachine>().StopMachine();
            if (_blurbSubMachineStates != null)
            {
                await _blurbSubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Called by BlurbStateMachine when user chooses Settings from the BlurbMenu
        /// </summary>
        /// <param name="sender">The event firer</param>
        /// <param name="subMachineStates">Contains pair of statemachines for us to send message to when we're done with our task</param>
        private void BlurbStateMachine_OnSettingsState(object sender, IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            if (subMachineStates != null)
            {
                // The main menu machine's normal view handler is swapped for the blurb one before
                // the machine starts, so the menu opens as a settings screen whose back button
                // returns to the blurb flow.
                MainMenuStateMachine msm = AutoFacResolver.Resolve<MainMenuStateMachine>();
                msm.OnMainMenuViewState -= MainMenuStateMachine_OnMainMenuViewState;
                msm.OnMainMenuViewState += BlurbStateMachine_OnMainMenuState;
                msm.StartMachine(null, null);

                _blurbSubMachineStates = subMachineStates;
            }
        }

        private async Task BlurbStateMachine_OnMainMenuState(object sender, EventArgs e)
        {
            // This reuses the mainMenuView field rather than resolving a new view.
            if (!TopOfStack(typeof(MainMenuView), out Page curHomePage))
            {
                await PopToPage(mainMenuView).ConfigureAwait(true);
            }
            SetPageTitle(mainMenuView, AppResources.Branelin, null, SvgDataType.SvgImage, "BoldFont");
            EnableBackButton(mainMenuView, BlurbStateMachine_OnSettingsDone);
        }

        /// <summary>
        /// Called when done using the MainMenuView as a settings screen
        /// </summary>
        private async void BlurbStateMachine_OnSettingsDone(object sender, EventArgs e)
        {
            // This undoes the handler swap made when settings were entered, so the main menu
            // behaves normally afterwards. The machine is stopped and the menu view model disposed
            // before the blurb flow advances.
            MainMenuStateMachine msm = AutoFacResolver.Resolve<MainMenuStateMachine>();
            msm.OnMainMenuViewState -= BlurbStateMachine_OnMainMenuState;
            msm.OnMainMenuViewState += MainMenuStateMachine_OnMainMenuViewState; //Add back the original event
            msm.StopMachine();
            mainMenuViewModel.Dispose();

            if (_blurbSubMachineStates != null)
            {
                await _blurbSubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Manages what screen to show when the Branelin Learn State is made
        /// </summary>
        /// <param name="sender">Who fires the message</param>
        /// <param name="e">null</param>
       private async Task CategoryStateMachine_OnCategoryViewState(object sender, EventArgs e)
        {
            // When any part of the exercise path is null, the count falls back to 0, so every
            // index returns. Example: three exercises and index 3 also returns.
            if (_dataCache.CurrentExerciseIndex >= (_dataCache.Me?.RtTrainingLevel?.Exercises?.Count ?? 0))
            {
                return; //Before crash occurs just return out of this method to prevent a crash
            }
            // The category view is resolved once. At that point any earlier category view model is
            // disposed and replaced by the new view's.
            if (categoryView == null)
            {
                categoryView = AutoFacResolver.Resolve<CategoryView>();
                categoryViewModel?.Dispose();
                categoryViewModel = categoryView.ViewModel;
            }
            //Child of Training state moved to Top Level
            SetPageTitle(categoryView, AppResources.Category_Title, null, SvgDataType.SvgImage, "BoldFont");
            if (!TopOfStack(typeof(CategoryView), out Page curHomePage))
            {
                await PopToPage(categoryView).ConfigureAwait(true);
            }
            // The category screen has no back button.
            DisableBackButton(categoryView);
        }

        private void CategoryStateMachine_OnSkipToPreview(object sender, DualTask dt)
        {
            // The flag makes the preview state build a fresh preview even if one is already on the
            // stack. The picker view model is created to hold the selected task but is never
            // pushed.
            isSkipPicker = true;
            _gamePickerViewModel?.Dispose();

            gamePickerView = AutoFacResolver.Resolve<GamePickerView>();
            _gamePickerViewModel = (GamePickerViewModel)gamePickerView.BindingContext;
            _gamePickerViewModel.SelectedItem = dt;
        }

        private async void CategoryStateMachine_OnGamePickerState(object sender, string e)
        {
            isSkipPicker = false;

            // A null or empty category is handled like pressing back.
            if (String.IsNullOrEmpty(e))
            {
                CategoryStateMachine_BackButtonClicked(sender, null);
                return;
            }
            // A new picker is built on each entry, and the previous view model is disposed first.
            _gamePickerViewModel?.Dispose();

            gamePickerView = AutoFacResolver.Resolve<GamePickerView>();
            _gamePickerViewModel = (GamePickerViewModel)gamePickerView.BindingContext;
            _gamePickerViewModel.Category = e;

            // The picker is pushed without animation. NextState is fired only after the push and
            // the back button are set up.
            await Current.MainPage.Navigation.PushAsync(gamePickerView, false);
            EnableBackButton(gamePickerView, CategoryStateMachine_BackButtonClicked);

            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        private async void CategoryStateMachine_OnPreviewState(object sender, EventArgs e)
        {
            Page exercisePreview;
            // A fresh preview is built when none is on the stack or the picker was skipped.
            // Otherwise the existing one is brought to the top and its animation replayed.
            if (PageOnStack(typeof(ExerciseNewPreviewView), out exercisePreview) == false || isSkipPicker == true)
            {
                exercisePreview = AutoFacResolver.Resolve<ExerciseNewPreviewView>();
                var vm = (ExerciseNewPreviewViewModel)exercisePreview.BindingContext;
                // The sender must be the CategoryStateMachine, because its sub-machine states
                // drive the preview's buttons.
                CategoryStateMachine cm = (CategoryStateMachine)sender;
                vm.SetStateMachineStates(cm.SubMachineStates);
                await Current.MainPage.Navigation.PushAsync(exercisePreview).ConfigureAwait(true);
                // The animation is loaded after the push, using the code held by the category view
                // model.
                vm.LoadAnimation(categoryViewModel.AnimationCode);
            }
            else
            {
                if (!TopOfStack(typeof(ExerciseNewPreviewView), out Page curHomePage))
                {
                    await PopToPage(exercisePreview).ConfigureAwait(true);
                }
                ((ExerciseNewPreviewViewModel)exercisePreview.BindingContext).ReplayAnimation();
            }

            // The exercise number is shown one-based. Example: CurrentExerciseIndex 0 with a plan
            // of 5 passes 1 and 5 to the Training_ExerciseCount format.
            SetPageTitle(exercisePreview, string.Format(CultureInfo.CurrentCulture, AppResources.Training_ExerciseCount, _dataCache.CurrentExerciseIndex + 1, _dataCache.TotalExercisePlanCount), null, SvgDataType.SvgImage, "BoldFont");
            EnableBackButton(exercisePreview, CategoryStateMachine_BackButtonClicked);
        }

        private async void CategoryStateMachine_OnTutorialState(object sender, EventArgs e)
        {
            CategoryStateMachine cm = (CategoryStateMachine)sender;
            // Outside demo mode, or when ShowStartWithOptionsScreen returns false, the tutorial is
            // skipped by firing NextState straight away.
            if (_dataCache.HasDemoMode)
            {
                if (!PageOnStack(typeof(TutorialView), out Page tutorialPreview))
                {
                    tutorialPreview = AutoFacResolver.Resolve<TutorialView>();
                    TutorialViewModel vm = (TutorialViewModel)tutorialPreview.BindingContext;
                    if (!ShowStartWithOptionsScreen(_dataCache.CurrentDualTask.DualTaskCode, _dataCache.CurrentDualTask.Name, out string percentageGoal, out string percentageCorrect, out string roundCount, out string dualtaskcode))
                    {
                        await cm.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                        return;
                    }

                    vm.SetStateMachineStates(percentageGoal, percentageCorrect, roundCount, dualtaskcode, cm.SubMachineStates);
                    await Current.MainPage.Navigation.PushAsync(tutorialPreview);
                }
                else
                {
                    if (!TopOfStack(typeof(TutorialView), out Page curHomePage))
                    {
                        await PopToPage(tutorialPreview).ConfigureAwait(true);
                    }
                }

                EnableBackButton(tutorialPreview, CategoryStateMachine_BackButtonClicked);
            }
            else
            {
                await cm.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void CategoryStateMachine_OnGetReadyCountdownState(object sender, EventArgs e)
        {
            ProgressPopup progress = AutoFacResolver.Resolve<ProgressPopup>();
            await PopupNavigation.Instance.PushAsync(progress, true).ConfigureAwait(true);
            // The countdown length and completion callback both come from the category view model,
            // which decides what follows the countdown.
            progress.DisplayProgressCircle(categoryViewModel.CountdownTime, categoryViewModel.OnProgressCircleComplete);
        }

        private async void CategoryStateMachine_OnTaskSelectedState(object sender, EventArgs e)
        {
            // Entering the selected-task state closes any popups still open, such as the countdown
            // popup.
            if (PopupNavigation.Instance.PopupStack.Count >= 1)
            {
                await PopupNavigation.Instance.PopAllAsync(true).ConfigureAwait(true);
            }
        }
    }
}
