/*
 * A user's run through one education course: start and nullable completion times, lesson and quiz
 * records, and a check-in.
 */
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class UserEducationCourse
    {
        public Guid Id { get; set; }
        public Guid EducationCourseId { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset? CompletedAt { get; set; }
        public IReadOnlyList<UserEducationLesson> Lessons { get; set; }
        public IReadOnlyList<UserEducationQuiz> Quizzes { get; set; }
        public UserEducationCheckIn CheckIn { get; set; }
    }
}
