/*
 * Builds name-the-image questions from the SVG records of one category fetched through the
 * repository. InitializeAsync must complete first: it resets the position and loads and shuffles
 * the records. GenerateNameTheImageItem then steps through the records that have a path, using the
 * current record's path as the question and its Shape as the correct answer, with two other
 * records' shapes as the wrong answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.Extensions;
using RenneDex.Models.DB;
using RenneDex.Repositories;

namespace RenneDex.Models.CognitiveChallenges
{
    public class NameTheImageQuizModel
    {
        private readonly BranelinRepository _repo;

        private readonly string _categorySites;

        private readonly Random _random = new Random();
        private int _index;

        private List<CognitiveSVGs> imageSVGs = new List<CognitiveSVGs>();

        /// <summary>
        /// Initialization of image repo and randomization
        /// </summary>
        /// <param name="imageCategory"></param>
        /// <param name="rand"></param>
        /// <param name="repo"></param>
        public NameTheImageQuizModel(string imageCategory, Random rand = null, BranelinRepository repo = null)
        {
            // A null or empty category throws InvalidOperationException.
            if (string.IsNullOrEmpty(imageCategory))
            {
                throw new InvalidOperationException();
            }

            _categorySites = imageCategory;

            if (rand != null)
            {
                _random = rand;
            }

            if (repo != null)
            {
                _repo = repo;
            }
            else
            {
                // Without an injected repository, one is resolved from the container.
                _repo = AutoFacResolver.Resolve<BranelinRepository>();
            }
        }

        /// <summary>
        /// Initialization of svg items with reset index
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InitializeAsync()
        {
            _index = 0;
            imageSVGs = await _repo.GetCognitiveSVGs(_categorySites, true);

            // When the repository returns null, the method reports false and nothing is shuffled.
            if (imageSVGs != null)
            {
                imageSVGs = imageSVGs.Shuffle(_random).ToList();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Para generar items de trivia que contiene images de svgs
        /// y sus respectivas respuestas
        /// </summary>
        /// <returns></returns>
        public CognitiveTriviaItemModel GenerateNameTheImageItem()
        {
            if (!imageSVGs.Any())
            {
                throw new InvalidOperationException();
            }

            var svgList = new List<CognitiveSVGs>(imageSVGs.Where(i => !string.IsNullOrEmpty(i.SVGPath)));

            // The index is advanced before use, so the first call after InitializeAsync shows the
            // second record with a path; on reaching the end it wraps to 0 and reshuffles for
            // later calls, while this call still reads the list filtered before the reshuffle.
            if (++_index >= svgList.Count)
            {
                _index = 0;
                imageSVGs = imageSVGs.Shuffle(_random).ToList();
            }

            var item = new CognitiveTriviaItemModel
            {
                Question = svgList[_index].SVGPath,
                AnswerCorrect = svgList[_index].Shape,
            };

            // Wrong answers come from all loaded records, including those without a path, minus
            // the current one; both draws need at least three records.
            var remainingImages = new List<CognitiveSVGs>(imageSVGs);

            remainingImages.Remove(svgList[_index]);

            var wrongAnswer = remainingImages[_random.Next(remainingImages.Count)];
            item.AnswerWrong = wrongAnswer.Shape;
            remainingImages.Remove(wrongAnswer);

            var moreWrongAnswer = remainingImages[_random.Next(remainingImages.Count)];
            item.AnswerMoreWrong = moreWrongAnswer.Shape;

            return item;
        }
    }
}
