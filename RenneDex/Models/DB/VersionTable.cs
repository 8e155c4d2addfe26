/*
 * Maps the Version table, whose one column holds an integer version.
 */
using SQLite;

namespace RenneDex.Models.DB
{
    [Table("Version")]
    public class VersionTable
    {
        [Column("version")]
        public int Version { get; set; }
    }
}
