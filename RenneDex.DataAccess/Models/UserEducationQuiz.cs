/*
 * A quiz result for a user's course, with its completion time and per-question correctness flags.
 */
using System;

namespace RenneDex.DataAccess.Models
{
    public class UserEducationQuiz
    {
        public Guid UserEducationCourseId { get; set; }
        public DateTimeOffset CompletedAt { get; set; }

        /// <summary>
        /// Ten fixed nullable flags, so a result holds at most ten questions and null keeps an
        /// unset slot apart from a wrong answer.
        /// </summary>
        public bool? Question01Correct { get; set; }
        public bool? Question02Correct { get; set; }
        public bool? Question03Correct { get; set; }
        public bool? Question04Correct { get; set; }
        public bool? Question05Correct { get; set; }
        public bool? Question06Correct { get; set; }
        public bool? Question07Correct { get; set; }
        public bool? Question08Correct { get; set; }
        public bool? Question09Correct { get; set; }
        public bool? Question10Correct { get; set; }
    }
}
