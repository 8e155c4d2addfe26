/*
 * Maps the Preferences table: one row keyed by string id, with reminder settings stored as
 * strings, an integer countdown time and a culture code.
 */
using System;
using SQLite;
using Xamarin.Essentials;

namespace RenneDex.Models.DB
{
    [Table("Preferences")]
    public class Preferences
    {
        [PrimaryKey]
        [Column("id")]
        public string Id { get; set; }

        [Column("dailyReminder")]
        public string DailyReminder { get; set; }

        /// <summary>
        /// Marked obsolete but still carries its column attribute, so the column stays in the
        /// mapped table.
        /// </summary>
        [Column("remindersSet")]
        [Obsolete("This is no longer used")]
        public string RemindersSet { get; set; }

        [Column("countdownTime")]
        public int CountdownTime { get; set; }

        [Column("cultureCode")]
        public string CultureCode { get; set; }

        [Column("reminderDays")]
        public string ReminderDays { get; set; }
    }
}
