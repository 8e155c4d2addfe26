/*
 * Groups one education course with its lessons, quiz questions and the user's course record so
 * they travel together.
 */
using System.Collections.Generic;
using RenneDex.DataAccess.Models;

namespace RenneDex.DataAccess
{
    public class EducationCourseContainer
    {
        public EducationCourse EducationCourse { get; set; }

        public IReadOnlyList<UserLesson> Lessons { get; set; }
        public IReadOnlyList<CourseQuizQuestion> QuizQuestions { get; set; }
        public UserEducationCourse UserEducationCourse { get; set; }
    }
}
