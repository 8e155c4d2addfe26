/*
 * A quiz question in an education course, with answer text slots and the index of the correct
 * answer, counted from 1.
 */
using System;

namespace RenneDex.DataAccess.Models
{
    public class CourseQuizQuestion
    {
        public Guid Id { get; set; }
        public Guid EducationCourseId { get; set; }

        public string Code { get; set; }
        public int SortIndex { get; set; }
        public int AnswerCount { get; set; }
        public int CorrectAnswer1BasedIndex { get; set; }
        public string Question { get; set; }

        /// <summary>
        /// There are seven fixed answer fields, so one question cannot hold more than seven
        /// answers.
        /// </summary>
        public string Answer01 { get; set; }
        public string Answer02 { get; set; }
        public string Answer03 { get; set; }
        public string Answer04 { get; set; }
        public string Answer05 { get; set; }
        public string Answer06 { get; set; }
        public string Answer07 { get; set; }

        public string CorrectSelected { get; set; }
        public string IncorrectSelected { get; set; }
    }
}
