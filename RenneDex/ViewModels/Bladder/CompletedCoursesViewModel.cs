/*
 * Lists the user's completed courses and lets the user tap one to redo it. Init fetches the
 * courses from the cloud API, downloads an image for each course that has one, publishes the list,
 * and then hides the activity popup. A tap looks the course up by id in that list, records it in
 * the data cache and on the course work state machine, and starts the machine with the redo event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class CompletedCoursesViewModel : ViewModel
    {
        private readonly BranelinCloudAPI _api;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        
        public ICommand TappedCourseCommand { get; }

        private bool _isExecuting;
        public bool IsExecuting
        {
            get => _isExecuting;
            set => Set(ref _isExecuting, value);
        }

        private IReadOnlyList<EducationCourse> _completedCourses;
        public IReadOnlyList<EducationCourse> CompletedCourses
        {
            get => _completedCourses;
            set => Set(ref _completedCourses, value);
        }
        
        public CompletedCoursesViewModel(
            BranelinCloudAPI api,
            IDataCache dataCache,
            IPopupService popupService)
        {
            _api = api;
            _dataCache = dataCache;
            _popupService = popupService;
            // The tapped course id arrives as the command parameter, and taps are refused while
            // IsExecuting is true.
            TappedCourseCommand = new AsyncCommand<Guid>(ExecuteTappedCourseCommand, _ => !IsExecuting);
        }
        
        public async Task Init()
        {
            var completedCourses = await _api.GetCompletedCourses(_dataCache.Token);

            foreach (var course in completedCourses)
            {
                // Images are fetched one course at a time, each awaited before the next, and
                // stored on the course objects before the list is published.
                if (course.HasImage)
                {
                    course.ImageContents = await _api
                        .GetEducationImage(_dataCache.Token, course.Id);
                }
            }

            CompletedCourses = completedCourses;

            // Init hides the activity popup but never shows one itself.
            await _popupService.HideActivityPopup();
        }

        private async Task ExecuteTappedCourseCommand(Guid courseId)
        {
            IsExecuting = true;
            await _popupService.ShowActivityPopup(false);

            try
            {
                var sm = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
                
                var course = CompletedCourses.FirstOrDefault(c => c.Id == courseId);
                // An id not in CompletedCourses returns without starting anything, and the finally
                // block still clears IsExecuting.
                if (course == null)
                    return;
                
                // Both the cache and the machine get the course before StartMachineAsync runs.
                _dataCache.CurrentBladderCourseId = course.Id;
                sm.Course = course;
                await sm.StartMachineAsync(BladderCourseWorkStateMachine.BladderCourseWorkEvent.RedoCourse);
            }
            finally
            {
                IsExecuting = false;
            }
        }
    }
}
