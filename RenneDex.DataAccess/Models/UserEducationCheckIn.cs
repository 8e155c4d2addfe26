/*
 * A check-in on a user's course: start, nullable stop time, skip flag and response code.
 */
using System;

namespace RenneDex.DataAccess.Models
{
    public class UserEducationCheckIn
    {
        public Guid UserEducationCourseId { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset? StoppedAt { get; set; }
        public bool IsSkipped { get; set; }
        public string CheckInResponseCode { get; set; }
    }
}
