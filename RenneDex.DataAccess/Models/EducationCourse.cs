/*
 * Describes an education course: its texts, an optional challenge length in hours, image data and
 * check-in replies split by outcome. Four known courses have fixed ids, and CourseToTitle turns
 * one of those ids into a display title.
 */
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class EducationCourse
    {
        /// <summary>
        /// Fixed ids compared by CourseToTitle; changing one here changes which course gets which
        /// title.
        /// </summary>
        public static readonly Guid BladderIrritantsId = new Guid("CD83777D-BD34-40FD-A818-AFC34CA7DF3C");
        public static readonly Guid HydrationId = new Guid("3428BE58-5501-41DA-B0F5-4E44D1A03DE5");
        public static readonly Guid NightTimePeeingId = new Guid("6C2A58A6-D813-4394-8A9A-19ECF3E7A9BE");
        public static readonly Guid EmptyingYourBladderId = new Guid("35FD994A-A6FD-49B4-A675-98EBF6D15693");

        public Guid Id { get; set; }
        public string Code { get; set; }
        public int? ChallengeDurationHours { get; set; }
        public string CourseTitle { get; set; }
        public string CourseUpNext { get; set; }
        public string CheckInQuestion { get; set; }
        public string ChallengePrimerText { get; set; }
        public bool HasImage { get; set; }
        /// <summary>
        /// Check-in reply text is kept as four separate lists of styled components, one for each
        /// outcome named by the property.
        /// </summary>
        public IReadOnlyList<LocalizedTextComponent> CheckInImprovedTextComponents { get; set; }
        public IReadOnlyList<LocalizedTextComponent> CheckInNoChangeTextComponents { get; set; }
        public IReadOnlyList<LocalizedTextComponent> CheckInWorsenedTextComponents { get; set; }
        public IReadOnlyList<LocalizedTextComponent> CheckInForgotTextComponents { get; set; }

        /// <summary>
        /// Compares the id with the four fixed ids in turn and returns the first match's title; any
        /// other id gives an empty string, not null.
        /// </summary>
        public static string CourseToTitle(Guid courseId)
        {
            if (courseId == EducationCourse.BladderIrritantsId)
                return "Bladder Irritants";
            if (courseId == EducationCourse.HydrationId)
                return "Hydration";
            if (courseId == EducationCourse.NightTimePeeingId)
                return "Nighttime Peeing";
            if (courseId == EducationCourse.EmptyingYourBladderId)
                return "Emptying Bladder";
            return string.Empty;
        }

        /// <summary>
        /// Presumed to be supplied by the program line.
        /// </summary>
        public int PercentComplete { get; set; }

        public string ImageContents { get; set; }
    }
}
