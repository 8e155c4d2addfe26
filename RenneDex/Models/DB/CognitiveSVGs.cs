/*
 * Maps a row of the SQLite table CognitiveSVGs, keyed by an integer id, pairing a category and
 * shape with an SVG path, a version string and a direction.
 */
using SQLite;


namespace RenneDex.Models.DB
{
	[Table("CognitiveSVGs")]
	public class CognitiveSVGs
	{
		public CognitiveSVGs()
		{

		}

		[PrimaryKey, Column("id")]
		public int Id { get; set; }

		[Column("category")]
		public string Category { get; set; }

		[Column("shape")]
		public string Shape { get; set; }

		[Column("svgPath")]
		public string SVGPath { get; set; }

		[Column("version")]
		public string Version { get; set; }

		[Column("direction")]
		public string Direction { get; set; }
	}
}
