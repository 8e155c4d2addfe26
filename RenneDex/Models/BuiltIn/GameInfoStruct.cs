/*
 * Holds the values for one game or category entry: a name, difficulty and high-score text with
 * their titles, a count, a new flag, and a label with its style and border color.
 */
using Xamarin.Forms;

namespace RenneDex.Models.BuiltIn
{
    public struct GameInfoStruct
    {
        public string CategoryOrGameName { get; set; }
        public string Difficulty { get; set; }
        public string HighScore { get; set; }
        public int Count { get; set; }
        public bool New { get; set; }
        public string DifficultyTitle { get; set; }
        public string HighScoreTitle { get; set; }
        public string NewOrLocked { get; set; }
        public Style NewOrLockedStyle { get; set; }
        public Color NewOrLockedBorder { get; set; }
    }
}
