/*
 * Maps a row of the SQLite table Animations, keyed by a string id, holding the animation text and
 * its version.
 */
using SQLite;
using System;


namespace RenneDex.Models.DB
{
	[Table("Animations")]
	public class BranelinAnimations
	{
        public BranelinAnimations()
        {
			
        }

		[PrimaryKey, Column("id")]
		public string Id { get; set; }

        [Column("alternateId")]
        public string AlternateId { get; set; }

		[Column("animation")]
		public string Animation { get; set; }

		[Obsolete("Use SvgVersion")]
		[Column("version")]
		public string Version { get; set; }

		/// <summary>
		/// An int, unlike the string Version column.
		/// </summary>
		[Column("svgVersion")]
		public int SvgVersion { get; set; }
	}
}
