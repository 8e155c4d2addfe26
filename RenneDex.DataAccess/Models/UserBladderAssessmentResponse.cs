/*
 * An assessment with its current and previous scores, each possibly null.
 */
namespace RenneDex.DataAccess.Models
{
    public class UserBladderAssessmentResponse
    {
        public UserBladderAssessment Assessment { get; set; }
        public int? AssessmentScore { get; set; }
        public int? PreviousAssessmentScore { get; set; }
    }
}
