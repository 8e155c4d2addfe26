/*
 * Builds odd-one-out questions from SVG images: three image paths from one category and one from
 * another, the lone one being the correct answer. Initialize must be awaited with a repository
 * first; it loads all records, keeps those with a path and collects their distinct categories.
 * Generating before that throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using RenneDex.Models.DB;
using RenneDex.Repositories;
using RenneDex.Strings;

namespace RenneDex.Models.CognitiveChallenges
{
    public class ShapeOddManOutQuizModel
    {
        public List<CognitiveSVGs> GameItems
        {
            get
            {
                return _gameItems;
            }
        }

        private List<string> _categories = new List<string>();
        private List<CognitiveSVGs> _gameItems = new List<CognitiveSVGs>();
        private Random _random = new Random();

        public ShapeOddManOutQuizModel(Random random = null)
        {
            if (random != null)
            {
                _random = random;
            }
        }

        public async Task Initialize(IRepository repo)
        {
            if (repo == null)
            {
                throw new InvalidOperationException();
            }

            // ConfigureAwait(true) resumes on the captured context, so the fields below are set
            // there.
            var items = await repo.GetCognitiveSVGs(null, false).ConfigureAwait(true);
            _gameItems = items;
            // Records without a path are dropped here, so a category holding only such records
            // never appears.
            _gameItems = _gameItems.Where(x => !string.IsNullOrEmpty(x.SVGPath)).ToList();
            _categories = _gameItems.Select(x => x.Category).Distinct().ToList();
        }

        public CognitiveTriviaItemModel GenerateOddManOutTriviaItem()
        {
            if (_gameItems.Count == 0)
            {
                throw new InvalidOperationException();
            }

            var categories = new List<string>(_categories);
            var numCategories = _categories.Count;
            var correctAppCategoryIndex = _random.Next(numCategories);
            var correctAppCategory = categories[correctAppCategoryIndex];
            categories.RemoveAt(correctAppCategoryIndex);
            // Excluding the correct category guarantees the wrong answers come from another one;
            // at least two categories are needed.
            var wrongAppCategory = categories[_random.Next(numCategories - 1)];

            var correctAppIds = ChooseItems(1, correctAppCategory);
            // Always three wrong answers; the wrong category must hold at least three images with
            // a path, since the result is indexed up to 2.
            var wrongAppIds = ChooseItems(3, wrongAppCategory);

            var item = new CognitiveTriviaItemModel
            {
                SortIndex = 0,
                Question = AppResources.OddManOut_Question,
                AnswerCorrect = correctAppIds[0],
                AnswerWrong = wrongAppIds[0],
                AnswerMoreWrong = wrongAppIds[1],
                AnswerMostWrong = wrongAppIds[2],             
            };

            return item;
        }

        /// <summary>
        /// Chooses the given items to choose
        /// </summary>
        /// <param name="numToChoose">The given items to choose</param>
        /// <param name="category">Going picking it from which category</param>
        /// <returns></returns>
        private List<string> ChooseItems(int numToChoose, string category)
        {
            // Same draw-without-repeats as the text version, returning SVG paths instead of item
            // text.
            var shuffleItems = _gameItems.Where(g => g.Category == category).Select(s => s.SVGPath).ToList();

            var randSize = shuffleItems.Count;
            numToChoose = (numToChoose <= randSize) ? numToChoose : randSize;
            var randList = new List<string>(numToChoose);

            for (var i = 0; i < numToChoose; i++)
            {
                var index = _random.Next(randSize - i);
                randList.Add(shuffleItems[index]);
                shuffleItems.RemoveAt(index);
            }

            return randList;
        }
    }
}
