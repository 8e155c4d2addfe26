/*
 * Maps the GameSaves table: one row per game, keyed by the Game string, holding three
 * challenge-level values and a high score as 64-bit integers.
 */
using Newtonsoft.Json;
using SQLite;

namespace RenneDex.Models.DB
{
    [Table("GameSaves")]
    public class GameSaves
    {
        [PrimaryKey]
        [Column("Game")]
        public string Game { get; set; }

        [Column("ChallengeLevel1")]
        public long ChallengeLevel1 { get; set; }

        [Column("ChallengeLevel2")]
        public long ChallengeLevel2 { get; set; }

        [Column("ChallengeLevel3")]
        public long ChallengeLevel3 { get; set; }

        [Column("HighScore")]
        public long HighScore { get; set; }
    }
}
