/*
 * Lesson plus user flags; ProgressPercent is 100 if IsComplete, else 0, never in between.
 */
namespace RenneDex.DataAccess.Models
{
    public class UserLesson : Lesson
    {
        public bool IsActive { get; set; }

        public bool IsComplete { get; set; }

        public int ProgressPercent
        {
            get => this.IsComplete ? 100 : 0;
        }
    }
}
