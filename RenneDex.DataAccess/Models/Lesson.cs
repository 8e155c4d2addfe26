/*
 * A course lesson, linked by EducationCourseId and ordered by SortIndex, holding its steps.
 */
using RenneDex.DataAccess.Enums;
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class Lesson
    {
        public Guid Id { get; set; }
        public Guid EducationCourseId { get; set; }

        public string Code { get; set; }
        public int SortIndex { get; set; }
        public GenderApplicability GenderApplicability { get; set; }
        
        public string Title { get; set; }

        /// <summary>
        /// Starts as an empty array; virtual so a subclass can override it.
        /// </summary>
        public virtual IReadOnlyList<LessonStep> LessonSteps { get; set; } = new LessonStep[] { };
    }
}
