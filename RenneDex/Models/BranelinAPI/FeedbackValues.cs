/*
 * Numeric feedback codes: difficulty as 0, 5 or 10, and pain as 0 to 3, matching PainLevel's
 * member order.
 */
namespace RenneDex.Models.BranelinAPI
{
    public static class FeedbackValues
    {
        public const long TooEasy = 0;
        public const long JustRight = 5;
        public const long TooHard = 10;

        public const long None = 0;
        public const long Mild = 1;
        public const long Moderate = 2;
        public const long Severe = 3;
    }
}
