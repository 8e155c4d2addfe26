/*
 * Checks that AppResources returns the embedded text and that every formatted text has exactly the
 * placeholders its callers fill, in the invariant culture and in two others. The Formatted table
 * groups keys by how many values their calls pass. Placeholders reduces a text to its sorted
 * distinct indices, so the text and the group index can be compared as plain strings.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RenneDex.Strings;
using Xunit;

namespace RenneDex.Tests.Resources
{
    // Every screen reads its text through AppResources, whose ResourceManager looks for the
    // embedded RenneDex.Strings.AppResources resources.
    public class AppResourcesTest
    {
        // The texts the code fills with string.Format (or a binding's StringFormat), by the number of values each call passes.
        private static readonly string[][] Formatted =
        {
            System.Array.Empty<string>(),
            new[]
            {
                "BladderAssessment_Outro_Body", "BladderTraining_CommitmentStreakExplanation_Multiple", "BladderTraining_CommitmentStreakExplanation_Single",
                "Bladder_Education_Description", "Bladder_Program_Locked", "Bladder_Program_Locked_Plural", "Bladder_Training_Primer_Exercise",
                "Bladder_Training_Primer_Positions", "CategoryListView_Card_Description", "Category_ModalTitle", "Celebration_Header", "Checkin_IntroText",
                "CommitmentUpdate_OverAcheiving_Text_1", "CommitmentUpdate_UnderAcheiving_Text_1", "CommitmentUpdate_Week", "Day1DoneForTheDay_Header",
                "EasierHint_Body", "EducationCourseHub_PartsSummary", "Error_LooksWrong", "ExerciseFeedback_SelectItems", "GamesListView_HeaderText",
                "HarderHint_Body", "HomeScreen_CommitmentStreakExplanation_Multiple", "HomeScreen_CommitmentStreakExplanation_Single", "HomeSimple_Name",
                "HomeSimple_Welcome", "Launchpad_Welcome", "Match_Score", "Registration_CongratsText", "Registration_NameError_Msg",
                "Settings_CountdownSelected", "Shapes_HowManyColors", "Shapes_HowManyShapes", "Simon_CurrentScore", "Simon_HighScore", "SoftwareVersion",
                "Tutorial_Game_Title",
            },
            new[]
            {
                "Bladder_Activity_Quiz_Description", "CommitmentUpdate_OverAcheiving_Text_3", "CommitmentUpdate_UnderAcheiving_Text_3",
                "ExerciseComplete_ExerciseCount", "HomeStandard_Name", "PostExercise_BlurbNoScore", "STEADI_Title", "Training_ExerciseCount",
                "Training_MissingExerciseMessage",
            },
            new[] { "PDEF_FallsQuestion" },
            new[] { "PostExercise_Blurb", "PostExercise_BlurbMatch", "PostExercise_BlurbMatch_Plural", "PostExercise_BlurbSimon" },
        };

        /// <summary>
        /// Takes the index of each {n} and ignores any alignment or format after it. So "{0:N0} of
        /// {1}" gives "0,1", and a repeated {0} counts once. A null text, which GetString returns
        /// for an unknown key, gives no indices.
        /// </summary>
        private static string Placeholders(string text) =>
            string.Join(",", Regex.Matches(text ?? string.Empty, @"\{(\d+)").Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i));

        [Fact]
        public void PropertiesReturnTheEmbeddedText()
        {
            Assert.Equal("Welcome to Branelin!", AppResources.LoginViewModel_WelcomeToBranelin);
            Assert.Equal("Monday", AppResources.Reminders_Monday);
        }

        [Fact]
        public void FormattedTextsCarryThePlaceholdersTheirCallsFill()
        {
            // For a culture with no resources of its own, ResourceManager falls back to the
            // neutral text. A missing translation therefore still passes, while a translation that
            // drops or adds a placeholder fails.
            foreach (var culture in new[] { CultureInfo.InvariantCulture, new CultureInfo("es-US"), new CultureInfo("sw") })
            {
                // The outer index is the number of values passed. The empty first group needs no
                // placeholders, and the group at index 3 needs exactly {0}, {1} and {2}.
                for (var count = 0; count < Formatted.Length; count++)
                {
                    foreach (var key in Formatted[count])
                    {
                        var text = AppResources.ResourceManager.GetString(key, culture);
                        // For count 2 the expected string is "0,1". A text holding {0} and {2}
                        // gives "0,2" and fails, and so does one that lost its placeholders.
                        Assert.True(Placeholders(text) == string.Join(",", Enumerable.Range(0, count)), $"{culture.Name} {key}: {text}");
                    }
                }
            }
        }
    }
}
