/*
 * Tracks a difficulty level from a table of formation-shift flags and repeat limits, keeping a
 * history that SetCurrentLevel empties each time it runs. A correct answer raises the level when
 * at least four of the last five answers are correct. A wrong answer lowers the level when it
 * completes three wrong answers in a row. Levels are clamped to 1..17, and play starts at level 2.
 */
using System.Collections.Generic;

namespace RenneDex.Directors.Training
{
    //Public only because of tests
    public class FocusPointDirector
    {
        // Minimum level 1
        private readonly IList<LevelInfo> FocusPointLevels = new List<LevelInfo>()
        {
            new LevelInfo(0, false, 3),
            new LevelInfo(1, false, 3),
            
            new LevelInfo(2, false, 4),
            new LevelInfo(3, false, 4),
            
            new LevelInfo(4, false, 5),
            new LevelInfo(5, false, 5),

            new LevelInfo(6, true, 5),
            new LevelInfo(7, true, 5),
            new LevelInfo(8, true, 5),
            new LevelInfo(9, true, 5),

            new LevelInfo(10, true, 6),
            new LevelInfo(11, true, 6),
            new LevelInfo(12, true, 6),
            new LevelInfo(13, true, 6),

            new LevelInfo(14, true, 7),
            new LevelInfo(15, true, 7),
            new LevelInfo(16, true, 7),
            new LevelInfo(17, true, 7)
        };

        private readonly IList<(bool, LevelInfo)> _previousProgress;
        private LevelInfo _currentLevel;

        public FocusPointDirector()
        {
            _previousProgress = new List<(bool, LevelInfo)>();
            SetCurrentLevel(2);
        }

        public int LevelNumber => _currentLevel.LevelNumber;
        public bool FormationShift => _currentLevel.FormationShift;
        public int MaxRepeatCount => _currentLevel.MaxRepeatCount;

        // Public only because of tests
        public void SetCurrentLevel(int levelNum)
        {
            var actualLevelNum = System.Math.Min(FocusPointLevels.Count - 1, System.Math.Max(1, levelNum));
            _currentLevel = FocusPointLevels[actualLevelNum];
            // Clearing here means every count covers only answers given at the current level. Even
            // a clamped move at either end clears the history, so at least four answers are needed
            // after any change before the level can rise.
            _previousProgress?.Clear();
        }

        public void OnAnswerProvided(bool correct)
        {
            _previousProgress.Add((correct, _currentLevel));
            if (correct)
            {
                var forwardMatchCount = 1; // the last one added
                var tailIndex = _previousProgress.Count - 2; // do not forward match the last that was added
                const int totalBack = FiveOfSeven;
                // Visits indices Count-5 through Count-2, which are the four answers before the
                // new one, so the window is the last five answers. Example: a history of T, F, T,
                // T followed by a new T counts 1+3=4 and moves up.
                for (var i = tailIndex; i >= 0 && i >= _previousProgress.Count - totalBack; i--)
                {
                    if (_previousProgress[i].Item1)
                    {
                        forwardMatchCount++;
                    }
                }

                if (forwardMatchCount >= FourOfSeven)
                {
                    SetCurrentLevel(LevelNumber + 1);
                }
            }
            else
            {
                var backwardMatchCount = 1; // the last one added
                var tailIndex = _previousProgress.Count - 2;
                // Counts the trailing run of wrong answers, and the first correct answer stops it.
                // Three wrong in a row, counting the new one, lower the level once. The break
                // right after is needed because SetCurrentLevel has just emptied the list.
                for (var i = tailIndex; i >= 0; i--)
                {
                    if (_previousProgress[i].Item1)
                    {
                        break;
                    }

                    backwardMatchCount++;

                    if (backwardMatchCount >= TwoOfThree)
                    {
                        SetCurrentLevel(LevelNumber - 1);
                        break;
                    }
                }
            }
        }

        private const int FiveOfSeven = 5;
        private const int FourOfSeven = 4;
        private const int TwoOfThree = 3;

        private struct LevelInfo
        {
            public LevelInfo(int levelNumber, bool formationShift, int maxRepeatCount)
            {
                LevelNumber = levelNumber;
                FormationShift = formationShift;
                MaxRepeatCount = maxRepeatCount;
            }

            public int LevelNumber { get; }
            public bool FormationShift { get; }
            public int MaxRepeatCount { get; }
        }
    }
}
