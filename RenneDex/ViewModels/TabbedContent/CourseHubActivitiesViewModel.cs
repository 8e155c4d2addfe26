/*
 * Computes the state of three activity cards for the cached education course: quiz, challenge and
 * post-challenge check-in. Init derives each card's active, locked and percent values in sequence.
 * The quiz opens once all lessons are complete, the challenge once a quiz exists, and the check-in
 * 48 hours after the challenge's check-in started. Each command tests those flags. Taps on a card
 * that cannot be launched are logged as an "app_link_tapped" event and go no further. Launchable
 * cards fire an event on the course-work state machine. IsExecuting disables all three commands
 * while it is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.TabbedContent
{
    public class CourseHubActivitiesViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        private readonly BladderCourseWorkStateMachine _bladderCourseWorkStateMachine;
        private bool _isExecuting;
        private string _quizDescription;
        private bool _quizActive;
        private int _quizPercent;

        /// <summary>
        /// True when the challenge card can be launched; ExecuteChallengeCommandAsync goes on only
        /// in that case.
        /// </summary>
        private bool _challengeInActive;
        private int _challengePercent;
        private bool _challengePostActive;
        private int _challengePostPercent;
        private bool _challengePostLocked;
        private ICommand _quizCommand;
        private ICommand _challengeCommand;
        private ICommand _challengePostCommand;

        public CourseHubActivitiesViewModel(IDataCache dataCache,
            BladderCourseWorkStateMachine bladderCourseWorkStateMachine,
            IEventService eventService)
        {
            _dataCache = dataCache;
            _bladderCourseWorkStateMachine = bladderCourseWorkStateMachine;
            _eventService = eventService;

            // Each command can execute only while IsExecuting is false. Their CanExecute is
            // re-queried whenever IsExecuting is assigned.
            QuizCommand = new AsyncCommand(ExecuteQuizCommandAsync, () => !IsExecuting);
            ChallengeCommand = new AsyncCommand(ExecuteChallengeCommandAsync, () => !IsExecuting);
            ChallengePostCommand = new AsyncCommand(ExecuteChallengePostCommandAsync, () => !IsExecuting);
        }

        /// <summary>
        /// This setter does not go through Set, so no property change is raised for IsExecuting
        /// itself. It only refreshes the three commands' CanExecute.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (QuizCommand as AsyncCommand)?.ChangeCanExecute();
                (ChallengeCommand as AsyncCommand)?.ChangeCanExecute();
                (ChallengePostCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public string QuizDescription
        {
            get => _quizDescription;
            set => Set(ref _quizDescription, value);
        }

        public int QuizPercent
        {
            get => _quizPercent;
            set => Set(ref _quizPercent, value);
        }

        public bool QuizActive
        {
            get => _quizActive;
            set => Set(ref _quizActive, value);
        }

        public int ChallengePercent
        {
            get => _challengePercent;
            set => Set(ref _challengePercent, value);
        }

        public bool ChallengeInActive
        {
            get => _challengeInActive;
            set => Set(ref _challengeInActive, value);
        }

        public int ChallengePostPercent
        {
            get => _challengePostPercent;
            set => Set(ref _challengePostPercent, value);
        }

        public bool ChallengePostActive
        {
            get => _challengePostActive;
            set => Set(ref _challengePostActive, value);
        }

        public bool ChallengePostLocked
        {
            get => _challengePostLocked;
            set => Set(ref _challengePostLocked, value);
        }

        public ICommand QuizCommand
        {
            get => _quizCommand;
            set => Set(ref _quizCommand, value);
        }

        public ICommand ChallengeCommand
        {
            get => _challengeCommand;
            set => Set(ref _challengeCommand, value);
        }

        public ICommand ChallengePostCommand
        {
            get => _challengePostCommand;
            set => Set(ref _challengePostCommand, value);
        }

        /// <summary>
        /// Synchronous. IsExecuting is true only for the length of this body.
        /// </summary>
        public void Init()
        {
            IsExecuting = true;

            try
            {
                // Requires CurrentEducationCourse to be non-null. All returns true for an empty
                // lesson list, so a course with no lessons starts with the quiz active.
                QuizActive = _dataCache.CurrentEducationCourse.Lessons.All(l => l.IsComplete);
                // Every other flag is reset first so values from an earlier Init do not carry
                // over.
                QuizPercent = 0;
                ChallengeInActive = false;
                ChallengePercent = 0;
                ChallengePostActive = false;
                ChallengePostPercent = 0;
                ChallengePostLocked = false;

                // Any saved quiz counts as taken. The quiz card then turns inactive at 100%, and
                // ExecuteQuizCommandAsync treats it as a retake. This branch is only reached when
                // all lessons are complete.
                if (QuizActive && _dataCache.CurrentEducationCourse?.UserEducationCourse?.Quizzes?.Any() == true)
                {
                    QuizActive = false;
                    QuizPercent = 100;
                    // No check-in yet means the challenge can be started.
                    if (_dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn == null)
                    {
                        ChallengeInActive = true;
                    }
                    else
                    {
                        ChallengePercent = 100;

                        // An open check-in unlocks the follow-up 48 hours after StartedAt. For
                        // example, a check-in started at 09:00 becomes active after 09:00 two days
                        // later and is locked until then. A stopped check-in marks the follow-up
                        // at 100%.
                        if (!_dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn.StoppedAt.HasValue)
                        {
                            if (_dataCache.CurrentEducationCourse.UserEducationCourse.CheckIn.StartedAt.AddHours(48) < DateTimeOffset.Now)
                            {
                                ChallengePostActive = true;
                            }
                            else
                            {
                                ChallengePostLocked = true;
                            }
                        }
                        else
                        {
                            ChallengePostPercent = 100;
                        }
                    }
                }

                // The first argument is the full question count when QuizPercent is 100 and 0
                // otherwise, and the second is always the full count. For 10 questions, that gives
                // 10 and 10, or 0 and 10.
                QuizDescription = string.Format(CultureInfo.InvariantCulture, AppResources.Bladder_Activity_Quiz_Description, QuizPercent == 100 ? _dataCache.CurrentEducationCourse.QuizQuestions.Count : 0, _dataCache.CurrentEducationCourse.QuizQuestions.Count);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// A quiz that is neither active nor taken is logged as a disabled tap. An active quiz
        /// fires QuizPrimer, and a taken quiz fires QuizRetakePrimer.
        /// </summary>
        private async Task ExecuteQuizCommandAsync()
        {
            if (!QuizActive && QuizPercent == 0)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                {
                    ["screen"] = "bladder activities",
                    ["type"] = "disabled button",
                    ["purpose"] = "launch activity",
                    ["label"] = "quiz"
                });
                return;
            }

            var bladderCourseWorkEvent = QuizActive ? BladderCourseWorkStateMachine.BladderCourseWorkEvent.QuizPrimer : BladderCourseWorkStateMachine.BladderCourseWorkEvent.QuizRetakePrimer;
            await _bladderCourseWorkStateMachine.SubMachineStates.Fire(bladderCourseWorkEvent);
        }

        /// <summary>
        /// Logs a disabled tap and returns unless ChallengeInActive is true.
        /// </summary>
        private async Task ExecuteChallengeCommandAsync()
        {
            if (!ChallengeInActive)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                {
                    ["screen"] = "bladder activities",
                    ["type"] = "disabled button",
                    ["purpose"] = "launch activity",
                    ["label"] = "challenge"
                });
                return;
            }

            await _bladderCourseWorkStateMachine.SubMachineStates.Fire(BladderCourseWorkStateMachine.BladderCourseWorkEvent.ChallengePrimer);
        }

        /// <summary>
        /// Logs a disabled tap and returns whether the follow-up is locked, already done or not yet
        /// reached; only ChallengePostActive lets it through.
        /// </summary>
        private async Task ExecuteChallengePostCommandAsync()
        {
            if (!ChallengePostActive)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                {
                    ["screen"] = "bladder activities",
                    ["type"] = "disabled button",
                    ["purpose"] = "launch activity",
                    ["label"] = "how did it go"
                });
                return;
            }

            await _bladderCourseWorkStateMachine.SubMachineStates.Fire(BladderCourseWorkStateMachine.BladderCourseWorkEvent.CheckInPrimer);
        }
    }
}
