/*
 * Builds the cached education course when the bladder coursework state machine enters course
 * entry. It then fires the sub-machine event that picks the next course screen, and it also
 * supplies the control template for tab items. Course entry fetches, in sequence, the user's
 * course record, the lesson list, the user settings and the quiz questions from the cloud API. It
 * filters and orders the lessons and marks which are complete and which single lesson is active.
 * Only after all of that does it fire the event and hide the activity popup. The tab template
 * binds a label to the templated parent's properties and draws a thin underline beneath it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Models;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Utilities;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class App : Application
    {
        public static string RudderStackTestWriteKey = "YOUR_RUDDERSTACK_TEST_WRITE_KEY";

        public static string RudderStackProdWriteKey = "YOUR_RUDDERSTACK_PROD_WRITE_KEY";
        public static string RudderStackDataPlaneUrl = "https://dataplane.example";

        private async void BladderCourseWorkStateMachine_OnCourseEntryState(object sender, bool redoCourse)
        {
            // The container is created only when missing and is then reused, so values from an
            // earlier entry are overwritten below rather than cleared first.
            if (_dataCache.CurrentEducationCourse == null)
            {
                _dataCache.CurrentEducationCourse = new EducationCourseContainer();
            }

            // The course itself comes from the resolved state machine, while the user's own
            // progress record is fetched with the cached token.
            _dataCache.CurrentEducationCourse.EducationCourse = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().Course;
            _dataCache.CurrentEducationCourse.UserEducationCourse =
                await _cloudApi.GetCurrentUserEducationCourseAsync(_dataCache.Token);

            IReadOnlyList<UserLesson> lessons =
                await _cloudApi.GetAllCourseLessonsAsync(_dataCache.Token, _dataCache.CurrentBladderCourseId);

            // When the lesson request returns null, the filter and flag pass is skipped and an
            // empty array is stored further down.
            if (lessons != null)
            {
                // Settings are only fetched when lessons exist; a null result makes the anatomical
                // preference passed to the filter null.
                var userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);

                // Keeps lessons whose gender applicability matches the user's preference and
                // orders them by SortIndex, so the active lesson picked below is the first
                // incomplete one in that order.
                lessons = lessons
                    .Where(l => Utility.IsGenderApplicabilityMatch(l.GenderApplicability, userSettings?.BladderAnatomicalPreference))
                    .OrderBy(l => l.SortIndex)
                    .ToList();

                var activeFound = false;
                foreach (var lesson in lessons)
                {
                    // A lesson is complete when the user's course record lists its id; a null
                    // course record short-circuits to null, which the == true comparison turns
                    // into false.
                    lesson.IsComplete = _dataCache.CurrentEducationCourse?.UserEducationCourse?.Lessons
                        .Any(l => l.LessonId == lesson.Id) == true;

                    // Only the first incomplete lesson becomes active: with A complete and B, C
                    // incomplete, A and C get IsActive false and B gets true.
                    if (lesson.IsComplete || activeFound)
                    {
                        lesson.IsActive = false;
                    }
                    else
                    {
                        // The chained assignment sets the lesson flag and activeFound together, so
                        // every later lesson falls into the inactive branch.
                        lesson.IsActive = activeFound = true;
                    }
                }
            }

            // A null lesson list becomes an empty array, and All over an empty array is true, so
            // that case can lead to ActivitiesOverview below.
            _dataCache.CurrentEducationCourse.Lessons = lessons ?? Array.Empty<UserLesson>();

            _dataCache.CurrentEducationCourse.QuizQuestions =
                await _cloudApi.GetAllCourseQuizQuestions(_dataCache.Token, _dataCache.CurrentBladderCourseId);

            var course = _dataCache.CurrentEducationCourse.UserEducationCourse;
            BladderCourseWorkStateMachine.BladderCourseWorkEvent courseEvent;
            // Order sets precedence: a stopped check-in goes to CourseComplete unless redoing;
            // otherwise a completed course shows the lessons overview; otherwise all lessons
            // complete leads to activities, else to the lesson list.
            if (course?.CheckIn?.StoppedAt != null && !redoCourse)
            {
                courseEvent = BladderCourseWorkStateMachine.BladderCourseWorkEvent.CourseComplete;
            }
            else if (course?.CompletedAt.HasValue == true)
            {
                courseEvent = BladderCourseWorkStateMachine.BladderCourseWorkEvent.LessonsOverview;
            }
            else
            {
                courseEvent = _dataCache.CurrentEducationCourse.Lessons.All(l => l.IsComplete)
                    ? BladderCourseWorkStateMachine.BladderCourseWorkEvent.ActivitiesOverview
                    : BladderCourseWorkStateMachine.BladderCourseWorkEvent.Lessons;
            }

            // The activity popup is hidden only after the event has been fired and awaited.
            await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(courseEvent);
            await _popupService.HideActivityPopup();
        }

        private ControlTemplate CreateTabItemTemplate()
        {
            // Each instantiation of the template builds a fresh grid holding its own label and
            // underline.
            return new ControlTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0
                };

                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextTransform = TextTransform.None
                };
                // These relative bindings let the tab item itself drive the label's font size,
                // text, colour, family and attributes, so the tab item type has to expose those
                // property names.
                label.SetBinding(Label.FontSizeProperty, new Binding("FontSize", source: RelativeBindingSource.TemplatedParent));
                label.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));
                label.SetBinding(Label.TextColorProperty, new Binding("CurrentTextColor", source: RelativeBindingSource.TemplatedParent));
                label.SetBinding(Label.FontFamilyProperty, new Binding("CurrentFontFamily", source: RelativeBindingSource.TemplatedParent));
                label.SetBinding(Label.FontAttributesProperty, new Binding("CurrentFontAttributes", source: RelativeBindingSource.TemplatedParent));
                grid.Children.Add(label);

                // The rectangle shares the label's grid cell, bottom-aligned and 2 units above the
                // edge, so it draws a 1-unit line under the text; the colour key must exist in the
                // application resources when the template is instantiated.
                var underline = new Xamarin.Forms.Shapes.Rectangle
                {
                    BackgroundColor = (Color)Resources["GreyScale_Grey_G50"],
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                grid.Children.Add(underline);

                return grid;
            });
        }
    }
}
