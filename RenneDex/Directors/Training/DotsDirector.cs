/*
 * Tracks a difficulty level from a table of grid widths, grid heights and dot counts. Each answer
 * is appended to a history, and the unbroken run of matching outcomes at the current level decides
 * any move. Three correct in a row raise the level by one, and two wrong in a row lower it by one.
 * Levels are clamped to 1..18, and play starts at level 2.
 */
using System.Collections.Generic;

namespace RenneDex.Directors.Training
{
    //Public only because of tests
	public class DotsDirector
	{
        /// <summary>
        /// The level number equals the list index. Entry 0 (a 2 by 2 grid with 2 dots) is below the
        /// clamp floor and is never used.
        /// </summary>
        private readonly IList<LevelInfo> DotsLevels = new List<LevelInfo>()
        {
            new LevelInfo(0, 2 , 2 , 2 ),
            new LevelInfo(1, 3 , 3 , 2 ),
            new LevelInfo(2, 3 , 3 , 3 ),
            new LevelInfo(3, 3 , 3 , 4 ),
            new LevelInfo(4, 3 , 4 , 4 ),
            new LevelInfo(5, 3 , 4 , 5 ),
            new LevelInfo(6, 4 , 4 , 5 ),
            new LevelInfo(7, 4 , 4 , 6 ),
            new LevelInfo(8, 4 , 4 , 7 ),
            new LevelInfo(9, 4 , 5 , 7 ),
            new LevelInfo(10,4 , 5 , 8 ),
            new LevelInfo(11,4 , 5 , 9 ),
            new LevelInfo(12,5 , 5 , 9 ),
            new LevelInfo(13,5 , 5 , 10),
            new LevelInfo(14,5 , 5 , 11),
            new LevelInfo(15,5 , 5 , 12),
            new LevelInfo(16,5 , 5 , 13),
            new LevelInfo(17,5 , 5 , 14),
            new LevelInfo(18,5 , 5 , 15)
        };

        private readonly IList<(bool, LevelInfo)> _previousProgress;
        private LevelInfo _currentLevel;

        // Need 2 dots minimum.
        public DotsDirector()
        {
            _previousProgress = new List<(bool, LevelInfo)>();
            SetCurrentLevel(2);
        }

        public int LevelNumber => _currentLevel.LevelNumber;
        public int GridWidth => _currentLevel.GridWidth;
        public int GridHeight => _currentLevel.GridHeight;
        public int DotCount => _currentLevel.DotCount;

        // Public only because of tests
        public void SetCurrentLevel(int levelNum)
        {
            // Example: SetCurrentLevel(0) selects level 1, and SetCurrentLevel(19) selects level
            // 18.
            var actualLevelNum = System.Math.Min(DotsLevels.Count - 1, System.Math.Max(1, levelNum));
            _currentLevel = DotsLevels[actualLevelNum];
        }

        public void OnAnswerProvided(bool allCorrect)
        {
            _previousProgress.Add((allCorrect, _currentLevel));

            var tailIndex = _previousProgress.Count - 2; // skip whatever was added just before this method has been invoked
            var forwardMatchCount = 1; // need also include the one added
            // Stops at the first older entry whose outcome or level differs, so a change of level
            // always restarts the run.
            for (var i = tailIndex; i >= 0; i--)
            {
                var previousResult = _previousProgress[i];
                if (previousResult.Item1 != allCorrect || previousResult.Item2.LevelNumber != LevelNumber)
                {
                    break;
                }

                forwardMatchCount++;
            }

            // Example: at level 5, three correct answers give runs of 1, 2 and 3 and move to level
            // 6. A wrong answer in between resets the correct run to 1.
            if (allCorrect && forwardMatchCount >= IncreaseDifficultyNumGames)
            {
                SetCurrentLevel(LevelNumber + 1);
            }
            else if (!allCorrect && forwardMatchCount >= DecreaseDifficultyNumGames)
            {
                SetCurrentLevel(LevelNumber - 1);
            }
        }

        private const int IncreaseDifficultyNumGames = 3;
        private const int DecreaseDifficultyNumGames = 2;

        private struct LevelInfo
        {
            public LevelInfo(int levelNumber, int width, int height, int dots)
            {
                LevelNumber = levelNumber;
                GridWidth = width;
                GridHeight = height;
                DotCount = dots;
            }

            public int LevelNumber { get; }
            public int GridWidth { get; }
            public int GridHeight { get; }
            public int DotCount { get; }
        }
    }
}
