using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenneDex.Models.CognitiveChallenges
{
    public class StroopQuizModel
    {
        private readonly List<string> textChoices;
        private readonly List<string> colorChoices;
        private readonly Random _random = new Random();

        public StroopQuizModel(Random random=null)
        {
            if (random != null)
            {
                _random = random;
            }

            textChoices = new List<string>();
            textChoices.AddRange(AppResources.Stroop_TextChoices.Split(',').ToList());
            colorChoices = new List<string>();
            colorChoices.AddRange(AppResources.Stroop_ColorChoices.Split(',').ToList());
        }

        public enum StroopLevel
        {
            Level1,
            Level2,
            Level3
        }

        public CognitiveTriviaItemModel GenerateStroopTriviaItem(
            StroopLevel stroopLevel)
        {
            switch (stroopLevel)
            {
                case StroopLevel.Level1:
                    return StroopLevel1();
                case StroopLevel.Level2:
                    return StroopLevel2();
                case StroopLevel.Level3:
                    return StroopLevel3();
                default:
                    return StroopLevel1();
            }
        }

        private CognitiveTriviaItemModel StroopLevel1()
        {
            return MatchColorToText(false);
        }

        private CognitiveTriviaItemModel StroopLevel2(int? choice=null)
        {
            CognitiveTriviaItemModel cognitiveTriviaItemModel = null;
            var newChoice = choice ?? _random.Next(3);

            if (newChoice == 0)
            {
                cognitiveTriviaItemModel = StroopLevel1();
            }
            else if (newChoice == 1)
            {
                cognitiveTriviaItemModel = MatchColorToColor();
            }
            else if (newChoice == 2)
            {
                cognitiveTriviaItemModel = MatchTextToText();
            }

            return cognitiveTriviaItemModel;
        }

        private CognitiveTriviaItemModel StroopLevel3()
        {
            var choice = _random.Next(4);
            if (choice == 3)
            {
                return MatchTextToColor();
            }

            return StroopLevel2(choice);
        }

        private void InitColorMap(out Dictionary<string,string> colorMap)
        {
            var names = AppResources.Stroop_TextChoices.Split(',');
            var colors = AppResources.Stroop_ColorChoices.Split(',');

            colorMap = new Dictionary<string,string>();

            for (var x=0; x < names.Length; x++)
            {
                colorMap.Add(names[x], colors[x]);
            }
        }

        /// <summary>
        /// Matches color to text. For each type of game, we have to generate the Question and three possible answers.
        /// The combination of correct/incorrect means that the color and text are mismatched.
        /// Also, for each game, we grab an element from a pool of names (i.e. __YELLOW__) and a pool of colors (i.e. red)
        /// If we were grabbing the same name/color pair as what we generate for the question, we remove them from the pool
        /// of items we can grab from.
        ///
        /// Also, game description says we always display a correct answer as well as 2 incorrect answers.
        /// **For this game ONLY** we are doing the same for colors as well as text.
        /// </summary>
        internal CognitiveTriviaItemModel MatchColorToText(bool bColorAnswers)
        {
            var newItem = new CognitiveTriviaItemModel();
            var localTextChoices = new List<string>();
            localTextChoices.AddRange(textChoices.GetRange(0, textChoices.Count));
            var localColorChoices = new List<string>();
            localColorChoices.AddRange(colorChoices.GetRange(0, colorChoices.Count));

            var index = _random.Next(localTextChoices.Count);
            var textQuestion = localTextChoices[index];
            localTextChoices.RemoveAt(index);
            localColorChoices.RemoveAt(index);

            index = _random.Next(localTextChoices.Count);
            var correctAnswer = localTextChoices[index];
            var correctColorAnswer = localColorChoices[index];
            localTextChoices.RemoveAt(index);
            localColorChoices.RemoveAt(index);

            newItem.Question = $"{textQuestion},{correctColorAnswer}";
            newItem.AnswerCorrect = correctAnswer;

            index = _random.Next(localTextChoices.Count);
            newItem.AnswerWrong = localTextChoices[index];
            localTextChoices.RemoveAt(index);

            index = _random.Next(localTextChoices.Count);
            newItem.AnswerMoreWrong = localTextChoices[index];
            localTextChoices.RemoveAt(index);

            if (bColorAnswers)
            {
                index = _random.Next(localColorChoices.Count);
                newItem.AnswerCorrect = $"{newItem.AnswerCorrect},{localColorChoices[index]}";
                localColorChoices.RemoveAt(index);
                index = _random.Next(localColorChoices.Count);
                newItem.AnswerWrong = $"{newItem.AnswerWrong},{localColorChoices[index]}";
                localColorChoices.RemoveAt(index);
                index = _random.Next(localColorChoices.Count);
                newItem.AnswerMoreWrong = $"{newItem.AnswerMoreWrong},{localColorChoices[index]}";
                localColorChoices.RemoveAt(index);
                newItem.StroopGameType = CognitiveTriviaItemModel.GameType.ColorToTextHard;
            }
            else
            {
                newItem.StroopGameType = CognitiveTriviaItemModel.GameType.ColorToTextEasy;
            }

            return newItem;
        }

        /// <summary>
        /// For each type of game, we have to generate the Question and three possible answers.
        /// The combination of correct/incorrect means that the color and text are mismatched.
        /// Also, for each game, we grab an element from a pool of names (i.e. __YELLOW__) and a pool of colors (i.e. red).
        /// If we were grabbing the same name/color pair as what we generate for the question, we remove them from the pool
        /// of items we can grab from.
        /// </summary>
        internal CognitiveTriviaItemModel MatchColorToColor()
        {
            var newItem = new CognitiveTriviaItemModel();
            var localTextChoices = new List<string>();
            localTextChoices.AddRange(textChoices.GetRange(0, textChoices.Count));
            var localColorChoices = new List<string>();
            localColorChoices.AddRange(colorChoices.GetRange(0, colorChoices.Count));

            // Generate question with a text color different from the base text value.
            var index = _random.Next(localTextChoices.Count);
            newItem.Question = localTextChoices[index];
            index = _random.Next(localColorChoices.Count);
            var currentTextColor = localColorChoices[index];
            localColorChoices.RemoveAt(index);
            newItem.Question = $"{newItem.Question},{currentTextColor}";

            //generate correct answer where color is based on text value.
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerCorrect = $"{localTextChoices[index]},{currentTextColor}";
            localTextChoices.RemoveAt(index);

            //generate wrong answer
            index = _random.Next(localColorChoices.Count);
            var wrongTextColor = localColorChoices[index];
            localColorChoices.RemoveAt(index);
            index= _random.Next(localTextChoices.Count);
            newItem.AnswerWrong = $"{localTextChoices[index]},{wrongTextColor}";

            //generate another wrong answer
            index = _random.Next(localColorChoices.Count);
            wrongTextColor = localColorChoices[index];
            localColorChoices.RemoveAt(index);
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerMoreWrong = $"{localTextChoices[index]},{wrongTextColor}";
            newItem.StroopGameType = CognitiveTriviaItemModel.GameType.ColorToColor;

            return newItem;
        }

        internal CognitiveTriviaItemModel MatchTextToText()
        {
            var newItem = new CognitiveTriviaItemModel();
            var localTextChoices = new List<string>();
            localTextChoices.AddRange(textChoices.GetRange(0, textChoices.Count));
            var localColorChoices = new List<string>();
            localColorChoices.AddRange(colorChoices.GetRange(0, colorChoices.Count));

            // Generate question with a text color same as the base text value,
            // and these answers will ALL have that property. Only the color will
            // differ.
            var index = _random.Next(localTextChoices.Count);
            newItem.Question = localTextChoices[index];
            newItem.AnswerCorrect = newItem.Question;
            localTextChoices.RemoveAt(index);
            index = _random.Next(localColorChoices.Count);
            var currentTextColor = localColorChoices[index];
            localColorChoices.RemoveAt(index);
            newItem.Question = $"{newItem.Question},{currentTextColor}";

            //generate correct answer
            index = _random.Next(localColorChoices.Count);
            newItem.AnswerCorrect = $"{newItem.AnswerCorrect},{localColorChoices[index]}";
            localColorChoices.RemoveAt(index);

            //generate wrong answer
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerWrong = $"{localTextChoices[index]},{currentTextColor}";
            localTextChoices.RemoveAt(index);

            //generate another wrong answer
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerMoreWrong = $"{localTextChoices[index]},{localColorChoices[_random.Next(localColorChoices.Count)]}";
            newItem.StroopGameType = CognitiveTriviaItemModel.GameType.TextToText;

            return newItem;
        }

        /// <summary>
        /// For each type of game, we have to generate the Question and three possible answers.
        /// The combination of correct/incorrect means that the color and text are mismatched.
        /// Also, for each game, we grab an element from a pool of names (i.e. __YELLOW__) and a pool of colors (i.e. red)
        /// If we were grabbing the same name/color pair as what we generate for the question, we remove them from the pool
        /// of items we can grab from.
        /// 
        /// Clients want every Text/Color pair to be unique, unlike other games.
        /// </summary>
        internal CognitiveTriviaItemModel MatchTextToColor()
        {
            var newItem = new CognitiveTriviaItemModel();
            InitColorMap(out var colorMap);
            var localTextChoices = new List<string>();
            localTextChoices.AddRange(textChoices.GetRange(0, textChoices.Count));
            var localColorChoices = new List<string>();
            localColorChoices.AddRange(colorChoices.GetRange(0, colorChoices.Count));

            // Generate question with a text color that is different from the color for that text,
            // but there is no need to assign a color for the question, we just need the text.
            var index = _random.Next(localTextChoices.Count);
            newItem.Question = localTextChoices[index];
            localTextChoices.RemoveAt(index);
            var correctAnswerColor = colorMap[newItem.Question];
            localColorChoices.Remove(correctAnswerColor);

            //generate correct answer where color is based on text value.
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerCorrect = $"{localTextChoices[index]},{correctAnswerColor}";
            localTextChoices.RemoveAt(index);

            //generate wrong answer
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerWrong = localTextChoices[index];
            localTextChoices.RemoveAt(index);

            //generate wrong answer
            index = _random.Next(localColorChoices.Count);
            newItem.AnswerWrong = $"{newItem.AnswerWrong},{localColorChoices[index]}";
            localColorChoices.RemoveAt(index);

            //generate another wrong answer
            index = _random.Next(localTextChoices.Count);
            newItem.AnswerMoreWrong = localTextChoices[index];
            localTextChoices.RemoveAt(index);

            //generate another wrong answer
            index = _random.Next(localColorChoices.Count);
            newItem.AnswerMoreWrong = $"{newItem.AnswerMoreWrong},{localColorChoices[index]}";
            localColorChoices.RemoveAt(index);
            newItem.StroopGameType = CognitiveTriviaItemModel.GameType.TextToColor;

            return newItem;
        }

    }
}
