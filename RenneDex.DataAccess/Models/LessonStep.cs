/*
 * One step of a lesson, linked by LessonId and ordered by SortIndex, with a mode, heading and
 * styled body text.
 */
using RenneDex.DataAccess.Enums;
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class LessonStep
    {
        public Guid Id { get; set; }
        public Guid LessonId { get; set; }

        public string Code { get; set; }
        public StepMode StepMode { get; set; }
        public int SortIndex { get; set; }
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public IReadOnlyList<LocalizedTextComponent> BodyTextComponents { get; set; } = new LocalizedTextComponent[] { };

        public string Heading { get; set; }
        public bool HasImage { get; set; }
    }
}
