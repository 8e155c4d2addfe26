/*
 * Keeps the latest session feedback in a static property and turns a numeric difficulty rating
 * into its localized text.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.Strings;
using RenneDex.Models.BranelinAPI;

namespace RenneDex.Services
{
    public static class SessionFeedbackData
    {
        public static SessionFeedback SessionFeedback { get; set; }

        /// <summary>
        /// How the user rated the exercise (a UserDifficulty value), in words.
        /// </summary>
        public static string FeedbackAnswerString(long? answer)
        {
            // The long is cast to a nullable UserDifficulty. Null, or any value other than the
            // three named ones, falls to default and yields an empty string.
            switch ((UserDifficulty?)answer)
            {
                case UserDifficulty.TooEasy:
                    return AppResources.EHPDEF_TooEasy;
                case UserDifficulty.JustRight:
                    return AppResources.EHPDEF_JustRight;
                case UserDifficulty.TooHard:
                    return AppResources.EHPDEF_TooHard;
                default:
                    return string.Empty;
            }
        }
    }
}
