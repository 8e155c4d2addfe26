/*
 * Links a user's course record to a lesson, with the time it was completed.
 */
using System;

namespace RenneDex.DataAccess.Models
{
    public class UserEducationLesson
    {
        public Guid Id { get; set; }
        public Guid UserEducationCourseId { get; set; }
        public Guid LessonId { get; set; }
        public DateTimeOffset CompletedAt { get; set; }
    }
}
