/*
 * Lists the lessons of the cached education course and starts a chosen lesson. It stores the
 * lesson's id in the data cache and fires the Lesson event on the course-work state machine.
 * IsExecuting blocks StartLessonCommand while a start is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.StateMachine;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.TabbedContent
{
    public class CourseHubLessonsViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly BladderCourseWorkStateMachine _bladderCourseWorkStateMachine;
        private bool _isExecuting;
        private IReadOnlyList<UserLesson> _courseLessons;

        public CourseHubLessonsViewModel(IDataCache dataCache,
            BladderCourseWorkStateMachine bladderCourseWorkStateMachine)
        {
            _dataCache = dataCache;
            _bladderCourseWorkStateMachine = bladderCourseWorkStateMachine;
            // The lesson id is ignored by CanExecute; only IsExecuting decides.
            StartLessonCommand = new AsyncCommand<Guid>(ExecuteStartLessonCommandAsync, _ => !IsExecuting);
        }

        public ICommand StartLessonCommand { get; }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (StartLessonCommand as AsyncCommand<Guid>)?.ChangeCanExecute();
            }
        }

        public IReadOnlyList<UserLesson> CourseLessons
        {
            get => _courseLessons;
            set => Set(ref _courseLessons, value);
        }

        /// <summary>
        /// Requires CurrentEducationCourse to be non-null. The cached lesson list is assigned
        /// directly to CourseLessons.
        /// </summary>
        public void Init()
        {
            IsExecuting = true;
            try
            {
                CourseLessons = _dataCache.CurrentEducationCourse.Lessons;
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private async Task ExecuteStartLessonCommandAsync(Guid lessonId)
        {
            IsExecuting = true;
            try
            {
                var lesson = CourseLessons.FirstOrDefault(l => l.Id == lessonId);
                // && binds tighter than ||, so the lesson is skipped when it is not found or is
                // neither active nor complete. Completed lessons can therefore be reopened.
                if (lesson == null || !lesson.IsActive && !lesson.IsComplete)
                {
                    return;
                }

                // The id is cached before the event fires. IsExecuting stays true until Fire
                // returns, so repeated taps are refused during that time.
                _dataCache.CurrentBladderLessonId = lessonId;
                await _bladderCourseWorkStateMachine.SubMachineStates.Fire(BladderCourseWorkStateMachine.BladderCourseWorkEvent.Lesson);
            }
            finally
            {
                IsExecuting = false;
            }
        }
    }
}
