/*
 * Current and next course, a tip and resource kinds; Resources starts as an empty array so it is
 * not null until reassigned.
 */
using RenneDex.DataAccess.Enums;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class EducationSummary
    {
        public EducationCourse CurrentCourse { get; set; }
        public EducationCourse NextCourse { get; set; }
        public Tip Tip { get; set; }
        public IReadOnlyList<BladderResourceKind> Resources { get; set; } = new BladderResourceKind[] { };
    }
}
