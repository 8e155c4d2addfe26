using System;
using System.Linq;
using RenneDex.Models.CognitiveChallenges;
using RenneDex.Strings;
using Xunit;

namespace RenneDex.Tests.Resources
{
    // The odd-man-out game reads its Category,Item list from the embedded CSV that
    // AppResources.OddManOut_Csv names, and builds each question from two categories.
    public class OddManOutQuizModelTest
    {
        [Fact]
        public void TheOddAnswerComesFromAnotherCategory()
        {
            var quiz = new OddManOutQuizModel(new Random(7));

            var item = quiz.GenerateOddManOutTriviaItem();

            string CategoryOf(string answer) => quiz.GameItems.Single(x => x.Item == answer).Category;
            Assert.Equal(AppResources.OddManOut_Question, item.Question);
            Assert.Equal(CategoryOf(item.AnswerWrong), CategoryOf(item.AnswerMoreWrong));
            Assert.NotEqual(CategoryOf(item.AnswerWrong), CategoryOf(item.AnswerCorrect));
        }
    }
}
