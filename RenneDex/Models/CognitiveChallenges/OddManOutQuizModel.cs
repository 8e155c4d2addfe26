/*
 * Builds odd-one-out questions from category and item rows read out of a CSV resource embedded in
 * the assembly. Initialize loads the rows and the distinct category names, and
 * GenerateOddManOutTriviaItem calls it on first use when no rows are loaded. Each question takes
 * one item from a random category as the correct answer and two or three items from a different
 * category as the wrong answers. ChooseItems picks them without repeats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CsvHelper;
using RenneDex.Models.DB;
using RenneDex.Strings;

namespace RenneDex.Models.CognitiveChallenges
{
    public class OddManModel
    {
        public string Category { get; set; }

        public string Item { get; set; }
    }

    public class OddManOutQuizModel
    {
        #region properties

        public List<OddManModel> GameItems
        {
            get
            {
                return _gameItems;
            }
        }

        #endregion

        #region fields

        private List<OddManModel> _gameItems = new List<OddManModel>();
        private List<string> _categories = new List<string>();
        private Random _random = new Random();

        #endregion

        public OddManOutQuizModel(Random random = null)
        {
            if (random != null)
            {
                _random = random;
            }
        }

        public void Initialize()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = AppResources.OddManOut_Csv;

            using (var sr = new StreamReader(assembly.GetManifestResourceStream(resourceName), Encoding.UTF8))
            using (var reader = new CsvReader(sr, CultureInfo.InvariantCulture, false))
            {
                // CsvHelper maps columns to Category and Item by header name.
                _gameItems = reader.GetRecords<OddManModel>().ToList();
            }

            _categories = _gameItems.GroupBy(g => g.Category)
                .Select(categoryGrp => categoryGrp.Key).ToList();
        }

        public CognitiveTriviaItemModel GenerateOddManOutTriviaItem()
        {
            if (_gameItems.Count == 0)
            {
                Initialize();
            }

            // Next(2, 4) yields 2 or 3; with 2, AnswerMostWrong is left unset.
            var correctAnswers = _random.Next(2, 4);

            var categories = new List<string>(_categories);
            var numCategories = _categories.Count;
            var correctAppCategoryIndex = _random.Next(numCategories);
            var correctAppCategory = categories[correctAppCategoryIndex];
            categories.RemoveAt(correctAppCategoryIndex);
            // The wrong category is drawn from the list with the correct one removed, so the two
            // always differ; at least two categories are required.
            var wrongAppCategory = categories[_random.Next(numCategories - 1)];

            var correctAppIds = ChooseItems(1, correctAppCategory);
            var wrongAppIds = ChooseItems(correctAnswers, wrongAppCategory);

            var item = new CognitiveTriviaItemModel
            {
                SortIndex = 0,
                Question = AppResources.OddManOut_Question,
                AnswerCorrect = correctAppIds[0],
                AnswerWrong = wrongAppIds[0],
                AnswerMoreWrong = wrongAppIds[1],
            };

            if (correctAnswers == 3)
            {
                item.AnswerMostWrong = wrongAppIds[2];
            }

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
            // Partial random selection: each pass picks one of the remaining items and removes it,
            // so none repeats; choosing 3 of 5 draws Next(5), Next(4), Next(3). The request is
            // capped at the category's size, so callers indexing the result need that many items.
            var shuffleItems = _gameItems.Where(g => g.Category == category).Select(s => s.Item).ToList();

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
