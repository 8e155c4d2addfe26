/*
 * Maps the SQLite Features table: one row per feature keyed by string id, with an enabled flag and
 * an optional expiry time.
 */
using System;
using SQLite;

namespace RenneDex.Models.DB
{
    [Table("Features")]
    public class BranelinFeatures
    {
        [PrimaryKey]
        [Column("id")]
        public string Id { get; set; }

        [Column("featureName")]
        public string FeatureName { get; set; }

        [Column("enabled")]
        public bool Enabled { get; set; }

        [Column("expireOn")]
        public DateTime? ExpireOn { get; set; }
    }
}
