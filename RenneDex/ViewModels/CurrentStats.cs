/*
 * Holds plain settable counters and a termination code describing the progress of a timed session.
 */
namespace RenneDex.ViewModels
{
    public class CurrentStats
    {
        public int TotalTime { get; set; }

        public int TimeCompleted { get; set; }

        public int QuestionsAsked { get; set; }

        public int QuestionsCorrect { get; set; }

        public DataAccess.Enums.TerminationCode TerminationCode { get; set; }
    }
}
