/*
 * Builds multiple-choice arithmetic questions for a difficulty level. A fixed table of complexity
 * entries gives the operand ranges for each level and operation. GenerateMathTriviaItem picks one
 * entry for the level at random and passes its ranges to the matching generator. Each generator
 * draws operands with Random.Next, whose upper bound is exclusive, sets the correct answer and
 * builds a pool of nearby integers without it, from which PickWrongAnswers draws the distractors.
 * Every draw goes through one Random, which a caller can inject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RenneDex.Models.DB;

namespace RenneDex.Models.CognitiveChallenges
{
    /// <summary>
    /// Operand ranges for one level and operation: the first operand runs from A1 up to but not
    /// including A2, the second from B1 up to but not including B2. Subtraction entries leave B2
    /// null because their second operand is bounded by the first operand instead.
    /// </summary>
    internal class MathComplexityModel
    {
        public MathComplexityModel(int level, MathQuizModel.ArithmeticOperation op, int a1, int a2, int b1, int? b2 = null)
        {
            Level = level;
            Operation = op;
            A1 = a1;
            A2 = a2;
            B1 = b1;
            B2 = b2;
        }

        public int Level { get; set; }

        public MathQuizModel.ArithmeticOperation Operation { get; set; }

        public int A1 { get; set; }

        public int A2 { get; set; }

        public int B1 { get; set; }

        public int? B2 { get; set; }
    }

    public class MathQuizModel
    {
        #region fields

        /// <summary>
        /// Several entries can share a level, and each entry with the requested level is equally
        /// likely to be picked; every level from 1 to 10 has at least one entry.
        /// </summary>
        private List<MathComplexityModel> _complexityLevels;
        private Random _random = new Random();

        #endregion

        public MathQuizModel(Random random = null)
        {
            _complexityLevels = new List<MathComplexityModel>
            {
                new MathComplexityModel(level: 1, op: ArithmeticOperation.Add, a1: 4, a2:16, b1:1, b2:16),

                new MathComplexityModel(level: 2, op: ArithmeticOperation.Add, a1: 4, a2:16, b1:1, b2:16),

                new MathComplexityModel(level: 3, op: ArithmeticOperation.Add, a1: 4, a2:16, b1:1, b2:16),

                new MathComplexityModel(level: 4, op: ArithmeticOperation.Add, a1: 4, a2:16, b1:1, b2:16),

                new MathComplexityModel(level: 5, op: ArithmeticOperation.Add, a1: 10, a2:100, b1:1, b2:16),

                new MathComplexityModel(level: 6, op: ArithmeticOperation.Add, a1: 10, a2:100, b1:1, b2:16),

                new MathComplexityModel(level: 7, op: ArithmeticOperation.Add, a1: 10, a2:100, b1:1, b2:16),

                new MathComplexityModel(level: 8, op: ArithmeticOperation.Add, a1: 10, a2:100, b1:1, b2:16),

                //Subtract
                new MathComplexityModel(level: 2, op: ArithmeticOperation.Subtract, a1: 9, a2:31, b1:1),

                new MathComplexityModel(level: 3, op: ArithmeticOperation.Subtract, a1: 9, a2:31, b1:1),

                new MathComplexityModel(level: 4, op: ArithmeticOperation.Subtract, a1: 9, a2:31, b1:1),

                new MathComplexityModel(level: 6, op: ArithmeticOperation.Subtract, a1: 20, a2:99, b1:10),

                new MathComplexityModel(level: 7, op: ArithmeticOperation.Subtract, a1: 20, a2:99, b1:10),

                new MathComplexityModel(level: 8, op: ArithmeticOperation.Subtract, a1: 20, a2:99, b1:10),

                //Multiply
                new MathComplexityModel(level: 3, op: ArithmeticOperation.Multiply, a1: 1, a2:10, b1:1, b2:10),

                new MathComplexityModel(level: 4, op: ArithmeticOperation.Multiply, a1: 1, a2:10, b1:1, b2:10),

                new MathComplexityModel(level: 7, op: ArithmeticOperation.Multiply, a1: 6, a2:13, b1:1, b2:13),

                new MathComplexityModel(level: 8, op: ArithmeticOperation.Multiply, a1: 6, a2:13, b1:1, b2:13),

                new MathComplexityModel(level: 9, op: ArithmeticOperation.Multiply, a1: 11, a2:101, b1:3, b2:11),

                new MathComplexityModel(level: 10, op: ArithmeticOperation.Multiply, a1: 11, a2:101, b1:3, b2:11),

                //Divide
                new MathComplexityModel(level: 4, op: ArithmeticOperation.Divide, a1: 1, a2: 6, b1: 1, b2:6),

                new MathComplexityModel(level: 8, op: ArithmeticOperation.Divide, a1: 6, a2: 13, b1: 1, b2:13),

                new MathComplexityModel(level: 10, op: ArithmeticOperation.Divide, a1: 11, a2: 99, b1: 3, b2:11),
            };

            // An injected generator replaces the default one, so a seeded Random yields the same
            // questions on each run.
            if (random != null)
            {
                _random = random;
            }
        }

        public CognitiveTriviaItemModel GenerateMathTriviaItem(int level = 2)
        {
            // Levels above 10 are treated as 10; a level below 1 matches no entry, and the next
            // line cannot index the empty list.
            var levelItems = _complexityLevels.Where(j => j.Level == Math.Min(level, 10)).ToList();
            // Example: level 4 has one Add, Subtract, Multiply and Divide entry, so each operation
            // comes up a quarter of the time.
            var pickedItem = levelItems[_random.Next(0, levelItems.Count)];
            switch (pickedItem.Operation)
            {
                case ArithmeticOperation.Add:
                    return GenerateAdditionProblem(pickedItem.A1, pickedItem.A2, pickedItem.B1, pickedItem.B2.Value);
                case ArithmeticOperation.Subtract:
                    return GenerateSubtractionProblem(pickedItem.A1, pickedItem.A2, pickedItem.B1);
                case ArithmeticOperation.Multiply:
                    return GenerateMultiplicationProblem(pickedItem.A1, pickedItem.A2, pickedItem.B1, pickedItem.B2.Value);
                case ArithmeticOperation.Divide:
                    return GenerateDivisionProblem(pickedItem.A1, pickedItem.A2, pickedItem.B1, pickedItem.B2.Value);
                default:
                    return GenerateAdditionProblem(pickedItem.A1, pickedItem.A2, pickedItem.B1, pickedItem.B2.Value);
            }
        }

        /// <summary>
        /// Level 4 is the lowest level whose entries cover all four operations.
        /// </summary>
        public CognitiveTriviaItemModel GenerateHarderMathTriviaItem()
        {
            return GenerateMathTriviaItem(level: 4);
        }

        private CognitiveTriviaItemModel GenerateAdditionProblem(int a1, int a2, int b1, int b2)
        {
            var triviaItemModel = new CognitiveTriviaItemModel();
            var answerSet = new List<int>();
            // Because Next excludes its upper bound, a level 1 entry gives a from 4 to 15 and b
            // from 1 to 15.
            var a = _random.Next(a1, a2);
            var b = _random.Next(b1, b2);

            // The pool runs from 15 below to 14 above the sum, 30 values, so the preset distractor
            // 10 away always lies inside it; 23 + 17 = 40 gives pool 25..54 and preset 30 or 50.
            var answerStart = (a + b) - 15;
            var coefficient = _random.Next(2) == 1 ? 1 : -1;

            // For sums under 16 the pool is clamped to 1..30 and the preset is forced upward,
            // keeping it positive and inside the pool; 5 + 3 = 8 gives preset 18.
            if (answerStart < 1)
            {
                answerStart = 1;
                coefficient = 1;
            }

            for (var i = answerStart; i < answerStart + 30; i++)
            {
                answerSet.Add(i);
            }

            var isFirstWrongPreset = false;
            // Half of the time the first wrong answer is fixed exactly 10 from the correct one and
            // taken out of the pool so it cannot be drawn again; the flag tells PickWrongAnswers
            // to keep it.
            if (_random.Next(2) == 1)
            {
                isFirstWrongPreset = true;
                var precloseWrongAnswer = (coefficient * 10) + (a + b);
                triviaItemModel.AnswerWrong = precloseWrongAnswer.ToString(CultureInfo.InvariantCulture);
                answerSet.Remove(precloseWrongAnswer);
            }

            triviaItemModel.Question = $"{a} + {b} = ?";
            triviaItemModel.AnswerCorrect = (a + b).ToString(CultureInfo.InvariantCulture);
            // Removing the correct value guarantees no distractor equals it.
            answerSet.Remove(a + b);

            PickWrongAnswers(triviaItemModel, answerSet, isFirstWrongPreset);

            return triviaItemModel;
        }

        private CognitiveTriviaItemModel GenerateSubtractionProblem(int a1, int a2, int b1)
        {
            var triviaItemModel = new CognitiveTriviaItemModel();
            var answerSet = new List<int>();
            var a = _random.Next(a1, a2);
            // The second operand is drawn below the first, so the difference is at least 1; the
            // table's lower bounds (1 and 10) stay below every first operand (at least 9 and 20),
            // so the range is never empty.
            var b = _random.Next(b1, a);

            var answerStart = (a - b) - 15;
            var coefficient = _random.Next(2) == 1 ? 1 : -1;

            if (answerStart < 1)
            {
                answerStart = 1;
                coefficient = 1;
            }

            for (var i = answerStart; i < answerStart + 30; i++)
            {
                answerSet.Add(i);
            }

            var isFirstWrongPreset = false;
            if (_random.Next(2) == 1)
            {
                isFirstWrongPreset = true;
                var precloseWrongAnswer = (coefficient * 10) + (a - b);
                triviaItemModel.AnswerWrong = precloseWrongAnswer.ToString(CultureInfo.InvariantCulture);
                answerSet.Remove(precloseWrongAnswer);
            }

            triviaItemModel.Question = $"{a} - {b} = ?";
            triviaItemModel.AnswerCorrect = (a - b).ToString(CultureInfo.InvariantCulture);
            answerSet.Remove(a - b);

            PickWrongAnswers(triviaItemModel, answerSet, isFirstWrongPreset);

            return triviaItemModel;
        }

        private CognitiveTriviaItemModel GenerateMultiplicationProblem(int a1, int a2, int b1, int b2)
        {
            var triviaItemModel = new CognitiveTriviaItemModel();
            var answerSet = new List<int>();
            var a = _random.Next(a1, a2);
            var b = _random.Next(b1, b2);

            triviaItemModel.Question = $"{a} x {b} = ?";

            triviaItemModel.AnswerCorrect = (a * b).ToString(CultureInfo.InvariantCulture);
            // Same pool rule as addition, centred on the product; 12 x 9 = 108 gives pool 93..122.
            var answerStart = (a * b) - 15;
            var coefficient = _random.Next(2) == 1 ? 1 : -1;

            if (answerStart < 1)
            {
                answerStart = 1;
                coefficient = 1;
            }

            for (var i = answerStart; i < answerStart + 30; i++)
            {
                answerSet.Add(i);
            }

            answerSet.Remove(a * b);

            var isFirstWrongPreset = false;
            if (_random.Next(2) == 1)
            {
                var precloseWrongAnswer = (a * b) + (coefficient * 10);
                triviaItemModel.AnswerWrong = precloseWrongAnswer.ToString(CultureInfo.InvariantCulture);
                isFirstWrongPreset = true;
                answerSet.Remove(precloseWrongAnswer);
            }

            PickWrongAnswers(triviaItemModel, answerSet, isFirstWrongPreset);
            return triviaItemModel;
        }

        private CognitiveTriviaItemModel GenerateDivisionProblem(int a1, int a2, int b1, int b2)
        {
            var triviaItemModel = new CognitiveTriviaItemModel();
            var answerSet = new List<int>();
            var a = _random.Next(a1, a2);
            var b = _random.Next(b1, b2);

            // The question is built backwards from the quotient: the dividend is a * b and the
            // divisor a, so the division is exact and b is the answer; a = 4, b = 7 gives "28 ÷ 4
            // = ?" with answer 7.
            triviaItemModel.Question = $"{a * b} ÷ {a} = ?";
            triviaItemModel.AnswerCorrect = b.ToString(CultureInfo.InvariantCulture);

            // Quotients below 10 use candidates 1 to 9, larger ones the nine values from b - 4 to
            // b + 4; b always lies in the range, so eight candidates remain after it is removed.
            var answerStart = b < 10 ? 1 : b - 4;
            for (var i = answerStart; i < answerStart + 9; i++)
            {
                answerSet.Add(i);
            }

            answerSet.Remove(b);

            // No preset here, so all three wrong answers come from the pool.
            PickWrongAnswers(triviaItemModel, answerSet);
            return triviaItemModel;
        }

        /// <summary>
        /// Draws without replacement: each chosen value is removed before the next draw, so the
        /// wrong answers are distinct, and a preset answer was already taken out of the pool.
        /// </summary>
        private void PickWrongAnswers(CognitiveTriviaItemModel item, List<int> answerSet, bool isFirstWrongPreset = false)
        {
            // Drawn before the branch: with a preset, this index goes straight to the second wrong
            // answer.
            var answerPoolIndex = _random.Next(answerSet.Count);

            if (!isFirstWrongPreset)
            {
                var firstWrongAnswer = answerSet[answerPoolIndex];
                item.AnswerWrong = firstWrongAnswer.ToString(CultureInfo.InvariantCulture);
                answerSet.RemoveAt(answerPoolIndex);
                answerPoolIndex = _random.Next(answerSet.Count);
            }

            var secondWrongAnswer = answerSet[answerPoolIndex];
            item.AnswerMoreWrong = secondWrongAnswer.ToString(CultureInfo.InvariantCulture);
            answerSet.RemoveAt(answerPoolIndex);

            var thirdWrongAnswer = answerSet[_random.Next(answerSet.Count)];
            item.AnswerMostWrong = thirdWrongAnswer.ToString(CultureInfo.InvariantCulture);
        }

        public enum ArithmeticOperation
        {
            Add,
            Subtract,
            Multiply,
            Divide
        }
    }
}
