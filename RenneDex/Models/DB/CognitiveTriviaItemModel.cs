/*
 * Row of the CognitiveTriviaItems table and JSON form of one question with a correct answer and up
 * to three wrong ones. Properties marked Ignore are not stored as columns. CompareTo lets lists of
 * items sort by SortIndex.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace RenneDex.Models.DB
{
    [Table("CognitiveTriviaItems")]
    public class CognitiveTriviaItemModel : IComparable
    {
        [Column("Id")]
        public Guid Id { get; set; }

        [JsonProperty("sortIndex")]
        [Column("sortIndex")]
        public long SortIndex { get; set; }

        [JsonProperty("question"), Column("question")]
        public string Question { get; set; }

        [JsonProperty("answerCorrect"), Column("answerCorrect")]
        public string AnswerCorrect { get; set; }

        [JsonProperty("answerWrong"), Column("answerWrong")]
        public string AnswerWrong { get; set; }

        [JsonProperty("answerMoreWrong"), Column("answerMoreWrong")]
        public string AnswerMoreWrong { get; set; }

        [JsonProperty("answerMostWrong"), Column("answerMostWrong")]
        public string AnswerMostWrong { get; set; }

        [Ignore]
        public GameType StroopGameType { get; set; }

        /// <summary>
        /// Orders by SortIndex ascending, so an item with index 3 comes before one with 7.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                var item = obj as CognitiveTriviaItemModel;
                if (item != null)
                {
                    return SortIndex.CompareTo(item.SortIndex);
                }
            }

            return 1; // if the object is empty, sort it at the end.
        }

        public enum GameType
        {
            ColorToTextEasy = 0,
            ColorToTextMedium = 1,
            ColorToTextHard = 2,
            ColorToColor = 3,
            TextToText = 4,
            TextToColor = 5,
        }

        [Ignore]
        public string PreQuestion { get; set; }
    }
}
