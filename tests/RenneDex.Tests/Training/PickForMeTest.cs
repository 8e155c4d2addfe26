using System.Linq;
using RenneDex.DataAccess.Models;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xunit;

namespace RenneDex.Tests.Training
{
    // "Pick for me" on the game picker: a random game of the level, never one played this session nor one of the
    // category played last, and no challenging game before the member's twelfth training day.
    public class PickForMeTest
    {
        [Fact]
        public void PickLeavesOutPlayedGamesTheLastCategoryAndChallengingGamesBeforeDayTwelve()
        {
            var math = Game("mathTrivia_2", "Trivia", "1");
            var history = Game("3qt_history", "Trivia", "1");
            var dots = Game("game_dots", "Memory", "Challenging");
            var simon = Game("game_simon", "Memory", "1");
            var shapes = Game("playground_shapes_1", "Shapes", "1");
            var cache = new DataCache { Me = new MeObject { TrainingDaysCount = 3 } };
            cache.DualTasksPlayedThisSession.Add(shapes);
            cache.DualTasksPlayedThisSession.Add(math);
            var picker = new CategoryViewModel(null, null, cache, null, null, null);
            var options = new[] { math, history, dots, simon, shapes };

            Assert.Equal(new[] { "game_simon" }, Enumerable.Range(0, 50).Select(_ => picker.SelectRandomDualTask(options).DualTaskCode).Distinct());

            cache.Me.TrainingDaysCount = 12;
            Assert.Equal(new[] { "game_dots", "game_simon" },
                Enumerable.Range(0, 50).Select(_ => picker.SelectRandomDualTask(options).DualTaskCode).Distinct().OrderBy(c => c));
        }

        private static DualTask Game(string code, string category, string challenge) =>
            new DualTask { DualTaskCode = code, Category = category, ChallengeLevelText = challenge, Enabled = true };
    }
}
