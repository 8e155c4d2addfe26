/*
 * Tracks a difficulty level and changes it from answer outcomes. A fixed table gives each level a
 * sequence length and a response time in milliseconds, and play starts at level 2. Each call to
 * OnAnswerProvided appends the outcome to a history and counts the unbroken run of matching
 * outcomes at the current level. Two correct in a row raise the level by one, and two wrong in a
 * row lower it by one, always clamped by SetCurrentLevel.
 */
using System.Collections.Generic;

namespace RenneDex.Directors.Training
{
    //Public only because of tests
    public class DigitDirector
    {

        /// <summary>
        /// Each entry's level number equals its list index, so LevelNumber plus or minus one moves
        /// exactly one row. Levels come in pairs that share a length and a time.
        /// </summary>
        private readonly IList<LevelInfo> DigitLevels = new List<LevelInfo>()
        {
            new LevelInfo(0, 3, 3000),
            new LevelInfo(1, 3, 3000),

            new LevelInfo(2, 4, 3500),
            new LevelInfo(3, 4, 3500),

            new LevelInfo(4, 5, 3500),
            new LevelInfo(5, 5, 3500),

            new LevelInfo(6, 6, 4000),
            new LevelInfo(7, 6, 4000),

            new LevelInfo(8, 7, 4000),
            new LevelInfo(9, 7, 4000),

            new LevelInfo(10, 8, 4500),
            new LevelInfo(11, 8, 4500),

            new LevelInfo(12, 9, 4500),
            new LevelInfo(13, 9, 4500),

            new LevelInfo(14, 10, 5000),
            new LevelInfo(15, 10, 5000),

            new LevelInfo(16, 11, 5500),
            new LevelInfo(17, 11, 5500),

            new LevelInfo(18, 12, 5500),
            new LevelInfo(19, 12, 5500),

            new LevelInfo(20, 13, 6000),
            new LevelInfo(21, 13, 6000),

            new LevelInfo(22, 14, 6000),
            new LevelInfo(23, 14, 6000),

            new LevelInfo(24, 15, 6500),
            new LevelInfo(25, 15, 6500),

            new LevelInfo(26, 16, 6500),
            new LevelInfo(27, 16, 6500),

            new LevelInfo(28, 17, 7250),
            new LevelInfo(29, 17, 7250),

            new LevelInfo(30, 18, 7250),
            new LevelInfo(31, 18, 7250),

            new LevelInfo(32, 19, 8000),
            new LevelInfo(33, 19, 8000),

            new LevelInfo(34, 20, 8000),
            new LevelInfo(35, 20, 8000),
        };

        /// <summary>
        /// Holds every answer together with the level it was given at. It is never cleared, so runs
        /// are limited by the level-number check instead.
        /// </summary>
        private readonly IList<(bool, LevelInfo)> _previousProgress;
        private LevelInfo _currentLevel;

        public DigitDirector()
        {
            _previousProgress = new List<(bool, LevelInfo)>();
            SetCurrentLevel(2);
        }

        public int LevelNumber => _currentLevel.LevelNumber;
        public int DigitCount => _currentLevel.SequenceLength;
        public int ResponseTimeMs => _currentLevel.ResponseTimeMs;

        // Public only because of tests
        public void SetCurrentLevel(int levelNum)
        {
            // Clamps to 1..35, so entry 0 is never selected. SetCurrentLevel(0) gives level 1, and
            // SetCurrentLevel(40) gives level 35.
            var actualLevelNum = System.Math.Min(DigitLevels.Count - 1, System.Math.Max(1, levelNum));
            _currentLevel = DigitLevels[actualLevelNum];
        }

        public void OnAnswerProvided(bool allCorrect)
        {
            _previousProgress.Add((allCorrect, _currentLevel));

            var tailIndex = _previousProgress.Count - 2; // skip whatever was added just before this method has been invoked
            var forwardMatchCount = 1; // need also include the one added
            // Walks back from the older entries and stops at the first one with a different
            // outcome or a different level, so answers from before a level change never count.
            for (var i = tailIndex; i >= 0; i--)
            {
                var previousResult = _previousProgress[i];
                if (previousResult.Item1 != allCorrect || previousResult.Item2.LevelNumber != LevelNumber)
                {
                    break;
                }

                forwardMatchCount++;
            }

            // Example: at level 2, two correct answers give a run of 2 and move to level 3. The
            // next correct answer at level 3 finds a level-2 entry behind it, so its run restarts
            // at 1. At the top, level 36 clamps back to 35.
            if (allCorrect && forwardMatchCount >= IncreaseDifficultyNumGames)
            {
                SetCurrentLevel(LevelNumber + 1);
            }
            else if (!allCorrect && forwardMatchCount >= DecreaseDifficultyNumGames)
            {
                SetCurrentLevel(LevelNumber - 1);
            }
        }

        private const int IncreaseDifficultyNumGames = 2;
        private const int DecreaseDifficultyNumGames = 2;

        private struct LevelInfo
        {
            public LevelInfo(int levelNumber, int length, int responseTimeMs)
            {
                LevelNumber = levelNumber;
                SequenceLength = length;
                ResponseTimeMs = responseTimeMs;
            }

            public int LevelNumber { get; }
            public int SequenceLength { get; }
            public int ResponseTimeMs { get; }
        }
    }
}
