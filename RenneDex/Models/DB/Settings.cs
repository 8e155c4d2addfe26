/*
 * Maps the Settings table keyed by string id; every string property starts as an empty string
 * rather than null.
 */
using SQLite;

namespace RenneDex.Models.DB
{
    [Table("Settings")]
    public class Settings
    {
        [PrimaryKey]
        [Column("id")]
        public string Id { get; set; } = string.Empty;

        [Column("username")]
        public string Username { get; set; } = string.Empty;

        [Column("password")]
        public string Password { get; set; } = string.Empty;

        [Column("token")]
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// The property is named Location but maps to the column locationStr.
        /// </summary>
        [Column("locationStr")]
        public string Location { get; set; } = string.Empty;

        [Column("locationServer")]
        public string LocationServer { get; set; } = string.Empty;

        [Column("targetServer")]
        public int TargetServer { get; set; }
    }
}
