/*
 * Runs the check-in after a bladder challenge as a short sequence of steps. First comes a question
 * where the user picks one of four outcomes, then a response showing the course text for that
 * outcome, and, when a next course is known, a what's-next step. Init must be called with the
 * course before use; it sets the question and a step total of two or three. ContinueCommand and
 * OnBackClicked move a step counter and a view phase together, report each tap to the event
 * service, and toggle back visibility through a callback. On the final Continue, the chosen
 * outcome is handed to the course work state machine and that machine is advanced.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class ChallengeCheckInViewModel : BaseStepViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        
        public ICommand ContinueCommand { get; }
        
        /// <summary>
        /// Set by Init; Respond, the tracking calls and CheckInQuestion all read from it, so Init
        /// must run before any command.
        /// </summary>
        private EducationCourse _course;
        
        public ChallengeCheckInViewModel(IDataCache dataCache, IEventService eventService)
        {
            _dataCache = dataCache;
            _eventService = eventService;
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, CanExecuteContinueCommand);
        }   

        public void Init(EducationCourse course)
        {
            _course = course;
            CheckInQuestion = _course.CheckInQuestion;
            ProgressCount = 1;
            ProgressTotal = 2;

            // A third what's-next step is added only when both a current course and a next course
            // are cached. Example: with both present, ProgressTotal becomes 3; otherwise it stays
            // 2.
            if (_dataCache.CurrentEducationCourse?.EducationCourse != null && _dataCache.NextEducationCourse != null)
            {
                ProgressTotal += 1;
                WhatNextComponents = new[]
                {
                    new LocalizedTextComponent
                    {
                        Text = RenneDex.Strings.AppResources.Bladder_WhatNext_Title,
                        Style = DataAccess.Enums.ParagraphStyle.HydrationCourseCompletedHeading
                    },
                    new()
                    {
                        Text = _dataCache.NextEducationCourse.CourseUpNext,
                        Style = DataAccess.Enums.ParagraphStyle.Large
                    }
                };
            }
        }

        public override void OnBackClicked(object sender, EventArgs e)
        {
            // On the first step, back changes no state but is still tracked below.
            if (ProgressCount > 1)
            {
                ProgressCount -= 1;

                IsLastStep = ProgressCount == ProgressTotal;

                // Back from Response returns to Question, and back from any other phase, such as
                // WhatsNext, returns to Response.
                if (CurrentViewPhase == ViewPhase.Response)
                    CurrentViewPhase = ViewPhase.Question;
                else
                    CurrentViewPhase = ViewPhase.Response;
            }

            // Hides back once the user is on the first step again; ExecuteContinueCommandAsync
            // shows it again.
            if (ProgressCount == 1)
                UpdateBackVisibility?.Invoke(false);

            // The reported step number is ProgressCount + 1, the step being left. Example: leaving
            // step 2 lowers the count to 1 and reports 2.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                {"screen", "bladder check-in step"},
                {"type", "button"},
                {"purpose", "navigate to previous screen"},
                {"label", "back"},
                {"course", EducationCourse.CourseToTitle(_course.Id)},
                {"step number", ProgressCount + 1}
            });
        }

        /// <summary>
        /// Set by the page to show or hide its back control; it may be null, hence the
        /// null-conditional calls.
        /// </summary>
        public Action<bool> UpdateBackVisibility;

        private async Task ExecuteContinueCommandAsync()
        {
            UpdateBackVisibility?.Invoke(true);

            // IsLastStep is evaluated before advancing, so it is still false when the final step
            // first appears and turns true on the tap that finishes. Example with a total of 3:
            // taps move 1→2 and 2→3, and the third tap fires NextState.
            IsLastStep = ProgressCount == ProgressTotal;

            if (IsLastStep)
            {
                var sm = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
                // The first true flag in the order Better, Same, Worse wins, and Forgot is the
                // fallback when none of those three is set.
                sm.CheckInResponse = BetterSelected
                    ? CheckInResponse.Better
                    : SameSelected
                        ? CheckInResponse.Same
                        : WorseSelected
                            ? CheckInResponse.Worse
                            : CheckInResponse.Forgot;
                await sm.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            else
            {
                ProgressCount += 1;
                // The phase order reached by Continue is Question, Response, then WhatsNext.
                // Example with a total of 2: one tap shows Response, and the next tap finishes.
                switch (CurrentViewPhase)
                {
                    // The response text is chosen as the view leaves the question, using the
                    // outcome selected at that moment.
                    case ViewPhase.Question:
                        Respond();
                        CurrentViewPhase = ViewPhase.Response;
                        break;
                    case ViewPhase.Response:
                        CurrentViewPhase = ViewPhase.WhatsNext;
                        break;
                    default:
                        CurrentViewPhase = ViewPhase.WhatsNext;
                        break;
                }
            }

            // Label and step number describe the step just left: on finishing it reports
            // ProgressCount, otherwise ProgressCount - 1 because the counter has already advanced.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                {"screen", "bladder check-in step"},
                {"type", "button"},
                {"purpose", "advance to next screen"},
                {"label", IsLastStep ? "done" : "continue"},
                {"course", EducationCourse.CourseToTitle(_course.Id)},
                {"step number", IsLastStep ? ProgressCount : ProgressCount - 1}
            });
        }

        private void Respond()
        {
            // Uses the same precedence as the state machine response, with the forgot text as the
            // fallback.
            Components = BetterSelected
                ? _course.CheckInImprovedTextComponents
                : (SameSelected
                    ? _course.CheckInNoChangeTextComponents
                    : (WorseSelected
                        ? _course.CheckInWorsenedTextComponents
                        : _course.CheckInForgotTextComponents));
        }

        private string _checkInQuestion;
        public string CheckInQuestion
        {
            get => _checkInQuestion;
            set => Set(ref _checkInQuestion, value);
        }

        private int _progressCount;

        public int ProgressCount
        {
            get => _progressCount;
            set => Set(ref _progressCount, value);
        }

        private int _progressTotal;

        public int ProgressTotal
        {
            get => _progressTotal;
            set => Set(ref _progressTotal, value);
        }

        private IReadOnlyList<LocalizedTextComponent> _components;

        public IReadOnlyList<LocalizedTextComponent> Components
        {
            get => _components;
            set => Set(ref _components, value);
        }

        private IReadOnlyList<LocalizedTextComponent> _whatNextComponents;

        public IReadOnlyList<LocalizedTextComponent> WhatNextComponents
        {
            get => _whatNextComponents;
            set => Set(ref _whatNextComponents, value);
        }

        private ChallengeCheckInViewModel.ViewPhase _currentViewPhase;

        public ChallengeCheckInViewModel.ViewPhase CurrentViewPhase
        {
            get => _currentViewPhase;
            set => Set(ref _currentViewPhase, value);
        }
        
        private bool _isLastStep;

        public bool IsLastStep
        {
            get => _isLastStep;
            set => Set(ref _isLastStep, value);
        }

        public enum ViewPhase
        {
            Question,
            Response,
            Tips,
            WhatsNext
        }

        private bool _betterSelected;
        public bool BetterSelected
        {
            get => _betterSelected;
            set
            {
                Set(ref _betterSelected, value);
                // Selecting one outcome clears the other three, which keeps the four flags
                // mutually exclusive, and re-queries Continue so it can enable.
                if (value)
                {
                    SameSelected = false;
                    WorseSelected = false;
                    ForgotSelected = false;
                    (ContinueCommand as AsyncCommand)?.ChangeCanExecute();
                }
            }
        }

        private bool _sameSelected;
        public bool SameSelected
        {
            get => _sameSelected;
            set
            {
                Set(ref _sameSelected, value);
                if (value)
                {
                    BetterSelected = false;
                    WorseSelected = false;
                    ForgotSelected = false;
                    (ContinueCommand as AsyncCommand)?.ChangeCanExecute();
                }
            }
        }

        private bool _worseSelected;
        public bool WorseSelected
        {
            get => _worseSelected;
            set
            {
                Set(ref _worseSelected, value);
                if (value)
                {
                    SameSelected = false;
                    BetterSelected = false;
                    ForgotSelected = false;
                    (ContinueCommand as AsyncCommand)?.ChangeCanExecute();
                }
            }
        }

        private bool _forgotSelected;
        public bool ForgotSelected
        {
            get => _forgotSelected;
            set
            {
                Set(ref _forgotSelected, value);
                if (value)
                {
                    SameSelected = false;
                    BetterSelected = false;
                    WorseSelected = false;
                    (ContinueCommand as AsyncCommand)?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// On the question phase Continue needs one outcome selected; in every other phase it is
        /// always executable.
        /// </summary>
        private bool CanExecuteContinueCommand()
        {
            return ((SameSelected || BetterSelected || WorseSelected || ForgotSelected) &&
                    CurrentViewPhase == ViewPhase.Question) || CurrentViewPhase != ViewPhase.Question;
        }
    }
}
