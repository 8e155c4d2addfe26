/*
 * Builds and drives a step-by-step bladder course lesson. InitAsync loads the lesson named by the
 * cached course and lesson ids, turns its steps into step view models in sort order, and then
 * selects the first step. Each step view model calls OnStepCompleted, which logs an analytics
 * event. It then either moves the index forward or, on the last step, saves the lesson as complete
 * and fires PreviousState on the course work state machine. Setting CurrentLessonStepIndex is the
 * one path that updates the current step, progress count and last-step flag together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class LessonViewModel : ViewModel
    {
        private readonly BranelinCloudAPI _api;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        private BaseStepViewModel _currentStepViewModel;
        private int _currentLessonStepIndex;
        private int _progressCount;
        private int _progressTotal;
        private Guid _educationCourseId;
        private Guid _lessonId;
        /// <summary>
        /// Derived from the index in the CurrentLessonStepIndex setter, apart from each step's own
        /// IsLastStep. OnStepCompleted reads it to choose between advancing and completing.
        /// </summary>
        private bool _isCurrentStepTheLastStep;

        /// <summary>
        /// Step codes matched in InitAsync against LessonStep.Code for non-static steps; a code not
        /// listed here produces no step view model.
        /// </summary>
        private const string NighttimeQuizCustomStep = "NP.ImproveSleep.Custom.Quiz";
        private const string NighttimeWhatIsNormalCustomStep = "NP.Nighttime.Custom.WhatIsNormal";
        private const string HydrationCustomStep = "H.Hydration101.Custom.UrineColor";
        private const string BladderIrritantsQuizCustomStep = "BI.BladderIrritants.Custom.Quiz";

        public LessonViewModel(BranelinCloudAPI api, IDataCache dataCache, IPopupService popupService,
            IEventService eventService)
        {
            _api = api;
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;
        }

        /// <summary>
        /// Raised from the CurrentStepViewModel setter after the property change notification, so a
        /// subscriber sees the new step already in place.
        /// </summary>
        public Action CurrentStepChanged;

        /// <summary>
        /// Awaited by InitAsync after StepViewModels and ProgressTotal are set but before the first
        /// step is selected.
        /// </summary>
        public Func<Task> InitCompleteAsync;

        public BaseStepViewModel CurrentStepViewModel
        {
            get => _currentStepViewModel;
            private set
            {
                Set(ref _currentStepViewModel, value);
                CurrentStepChanged?.Invoke();
            }
        }

        public int CurrentLessonStepIndex
        {
            get => _currentLessonStepIndex;
            private set
            {
                // Out-of-range values are ignored, so decrementing from 0 or incrementing past the
                // last step leaves the step unchanged. While StepViewModels is null the lifted
                // comparison is false and nothing is set.
                if (value >= 0 && value < StepViewModels?.Count)
                {
                    _currentLessonStepIndex = value;
                    CurrentStepViewModel = StepViewModels[_currentLessonStepIndex];
                    // Progress is 1-based: with 5 steps, index 4 gives ProgressCount 5 and sets
                    // the last-step flag because 4 == 5 - 1.
                    ProgressCount = CurrentLessonStepIndex + 1;
                    IsCurrentStepTheLastStep = _currentLessonStepIndex == StepViewModels.Count - 1;
                }
            }
        }

        private bool IsCurrentStepTheLastStep
        {
            get => _isCurrentStepTheLastStep;
            set => Set(ref _isCurrentStepTheLastStep, value);
        }

        public int ProgressCount
        {
            get => _progressCount;
            set => Set(ref _progressCount, value);
        }

        public int ProgressTotal
        {
            get => _progressTotal;
            set => Set(ref _progressTotal, value);
        }

        public IReadOnlyList<BaseStepViewModel> StepViewModels { get; private set; }

        public string LessonTitle { get; private set; }

        public int LessonNumber { get; private set; }

        public async Task InitAsync()
        {
            // The activity popup stays up until the end, and is also hidden on the early return
            // when no lesson comes back.
            await _popupService.ShowActivityPopup();

            _educationCourseId = _dataCache.CurrentBladderCourseId;
            _lessonId = _dataCache.CurrentBladderLessonId;

            Lesson lesson = await _api.GetLesson(_dataCache.Token, _educationCourseId, _lessonId);
            // On a null lesson StepViewModels stays unset and no step is selected.
            if (lesson == null)
            {
                await _popupService.HideActivityPopup();
                return;
            }

            LessonTitle = lesson.Title;
            LessonNumber = lesson.SortIndex;

            // Steps are shown in SortIndex order, not in the order the API returns them.
            List<LessonStep> lessonSteps = lesson.LessonSteps.OrderBy((LessonStep ls) => ls.SortIndex).ToList();
            var stepViewModelsBuildingList = new List<BaseStepViewModel>();
            for (int i = 0; i < lessonSteps.Count; i++)
            {
                LessonStep step = lessonSteps[i];
                if (step.StepMode == StepMode.Static)
                {
                    string imageData = null;

                    // Image data is fetched one step at a time, and only for static steps that
                    // report an image.
                    if (step.HasImage)
                    {
                        imageData = await _api.GetLessonStepImage(_dataCache.Token,
                            _dataCache.CurrentBladderCourseId, step.LessonId, step.Id);
                    }

                    var stepVm = new StandardLessonStepViewModel
                    {
                        SvgDataString = imageData,
                        BodyTextComponents = step.BodyTextComponents,
                        StepCompleted = OnStepCompleted,
                        HasImage = step.HasImage
                    };
                    stepViewModelsBuildingList.Add(stepVm);
                }
                else
                {
                    BaseStepViewModel stepVm;
                    switch (step.Code)
                    {
                        case BladderIrritantsQuizCustomStep:
                            stepVm = new CustomIrritantTestLessonStepViewModel();
                            break;
                        case NighttimeWhatIsNormalCustomStep:
                            stepVm = new CustomNighttimeNormalLessonStepViewModel();
                            break;
                        case HydrationCustomStep:
                            stepVm = new CustomHydrationUrineCheckViewModel();
                            break;
                        case NighttimeQuizCustomStep:
                            stepVm = new CustomNighttimeImproveSleepStepViewModel();
                            break;
                        default:
                            stepVm = null;
                            break;
                    }

                    // Custom steps with an unrecognised code are skipped, so ProgressTotal counts
                    // only the steps actually built.
                    if (stepVm == null) continue;

                    stepVm.StepCompleted = OnStepCompleted;
                    stepViewModelsBuildingList.Add(stepVm);
                }
            }

            // Flags the final built step view model; an empty lesson has no last step and is left
            // alone.
            var lastStepViewModel = stepViewModelsBuildingList.LastOrDefault();
            if (lastStepViewModel != null) lastStepViewModel.IsLastStep = true;

            StepViewModels = stepViewModelsBuildingList.AsReadOnly();
            ProgressTotal = StepViewModels.Count;

            // Invoked before the index is set to 0, so the handler runs while no step is yet
            // selected.
            if (InitCompleteAsync != null) await InitCompleteAsync.Invoke();

            // Setting 0 runs the index setter, which selects the first step and sets ProgressCount
            // to 1; with no steps the setter ignores it.
            CurrentLessonStepIndex = 0;

            await _popupService.HideActivityPopup();
        }

        private async Task OnStepCompleted(string extraTitle = null, string extraData = null)
        {
            // Step and lesson numbers are logged 1-based. "is initial view" looks up the cached
            // course's lesson at position LessonNumber when that many lessons exist. With
            // LessonNumber 2 and three cached lessons it reads Lessons[2] and reports "false" if
            // complete or "true" if not. With fewer lessons or no cached course it reports
            // "unknown".
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                { "screen", "bladder lesson step" },
                { "type", "button" },
                { "purpose", "advance to next screen" },
                { "label", IsCurrentStepTheLastStep ? "done" : "continue" },
                { "course", EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) },
                { "lesson number", LessonNumber + 1 },
                { "step number", CurrentLessonStepIndex + 1 },
                {
                    "is initial view",
                    _dataCache.CurrentEducationCourse?.Lessons?.Count > LessonNumber
                        ? (_dataCache.CurrentEducationCourse.Lessons[LessonNumber].IsComplete ? "false" : "true")
                        : "unknown"
                }
            });

            // On the last step the index is not moved; completion saves the lesson and leaves it
            // through the state machine.
            if (IsCurrentStepTheLastStep)
            {
                await CompleteLesson();
            }
            else
            {
                CurrentLessonStepIndex++;
            }
        }

        private async Task CompleteLesson()
        {
            await _popupService.ShowActivityPopup();

            // Completion is recorded with the local current time against the course and lesson ids
            // captured in InitAsync.
            await _api.SaveUserEducationLessonAsync(_dataCache.Token, _educationCourseId, _lessonId,
                new UserEducationLesson {CompletedAt = DateTimeOffset.Now});

            var sm = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();

            // The popup is hidden before PreviousState is fired, which returns from the lesson via
            // the course work state machine.
            await _popupService.HideActivityPopup();
            await sm.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
        }

        public override void OnBackClicked(object sender, EventArgs e)
        {
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                { "screen", "bladder lesson step" },
                { "type", "button" },
                { "purpose", "navigate to previous screen" },
                { "label", "back" },
                { "course", EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) },
                { "step number", CurrentLessonStepIndex + 1 }
            });

            // At the first step the setter rejects -1, so back only logs the event and the step
            // stays put.
            CurrentLessonStepIndex--;
        }
    }
}
