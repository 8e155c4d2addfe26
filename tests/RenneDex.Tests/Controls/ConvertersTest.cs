/*
 * Each test builds a converter and calls its Convert directly, as a binding would, with the
 * invariant culture, then checks the value a page would show; no page or binding takes part.
 */
using System.Globalization;
using RenneDex.Models.BuiltIn;
using RenneDex.Services;
using Xamarin.Forms;
using Xunit;

namespace RenneDex.Tests.Controls
{
    // Pages show these converters' results: the lesson step's call to action, answer colours,
    // the view phase shown, a game's score row.
    public class ConvertersTest
    {
        [Theory]
        [InlineData(false, false, "Submit")]
        [InlineData(false, true, "Submit")]
        [InlineData(true, false, "Next")]
        [InlineData(true, true, "Done")]
        public void LessonStepButtonFollowsSubmissionAndLastStep(bool submitted, bool last, string expected)
        {
            // The three texts are set on the converter itself, so the test checks which one it
            // picks, not their wording.
            var converter = new CustomLessonStepButtonTextConverter { ContinueText = "Next", SubmitText = "Submit", DoneText = "Done" };

            // The values come in the order (submitted, last): not submitted gives Submit whatever
            // last is, submitted and not last gives Next, and submitted and last gives Done.
            Assert.Equal(expected, converter.Convert(new object[] { submitted, last }, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void BoolToColorGivesTrueAndFalseColors()
        {
            var converter = new BoolToColorConverter { TrueColor = Color.Red, FalseColor = Color.White };

            Assert.Equal(Color.Red, converter.Convert(true, typeof(Color), null, CultureInfo.InvariantCulture));
            Assert.Equal(Color.White, converter.Convert(false, typeof(Color), null, CultureInfo.InvariantCulture));
            // A null value takes FalseColor, the same as false, rather than throwing.
            Assert.Equal(Color.White, converter.Convert(null, typeof(Color), null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A test-local enum gives the converter values of a type it cannot know, so what is
        /// checked is value against parameter.
        /// </summary>
        private enum Phase { Question, Response }

        [Fact]
        public void ValueEqualsParameterShowsOnlyTheCurrentPhase()
        {
            var converter = new ValueEqualsParameterToBoolConverter();

            // A value equal to the parameter gives true and any other gives false, so of several
            // views bound to one phase only the matching one shows.
            Assert.Equal(true, converter.Convert(Phase.Response, typeof(bool), Phase.Response, CultureInfo.InvariantCulture));
            Assert.Equal(false, converter.Convert(Phase.Question, typeof(bool), Phase.Response, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void GameRowShowsScoreOnlyWhenThereIsOne()
        {
            var scored = new GameInfoStruct { HighScore = "12", HighScoreTitle = "High score:" };

            Assert.Equal(true, new GamePickerHighScoreVisibleConverter().Convert(scored, typeof(bool), null, CultureInfo.InvariantCulture));
            // A default GameInfoStruct, with no HighScore set, hides the row.
            Assert.Equal(false, new GamePickerHighScoreVisibleConverter().Convert(new GameInfoStruct(), typeof(bool), null, CultureInfo.InvariantCulture));
            // The text is the title, one space, then the score: "High score:" and "12" give "High
            // score: 12".
            Assert.Equal("High score: 12", new GamePickerHighScoreConverter().Convert(scored, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
