/*
 * Maps a row of the SQLite table CognitiveShapesKey: one row per shape name, with a plural
 * resource and boolean attributes that describe the shape.
 */
using SQLite;


namespace RenneDex.Models.DB
{
	[Table("CognitiveShapesKey")]
	public class CognitiveShapeKeys
	{
		public CognitiveShapeKeys()
		{
			
		}

		/// <summary>
		/// The shape name is the primary key, so inserting a second row with the same shape fails.
		/// </summary>
		[PrimaryKey, Column("shape")]
		public string Shape { get; set; }
		
		[Column("plural_resource")]
		public string PluralResource { get; set; }

		// Attributes
		
		[Column("can_fly")]
		public bool CanFly { get; set; }

		[Column("live_in_water")]
		public bool LiveInWater { get; set; }

		[Column("have_wings")]
		public bool HaveWings { get; set; }

		[Column("have_fins")]
		public bool HaveFins { get; set; }

		[Column("have_2_legs")]
		public bool Have2Legs { get; set; }

		[Column("have_4_legs")]
		public bool Have4Legs { get; set; }

		[Column("lay_eggs")]
		public bool LayEggs { get; set; }

		/// <summary>
		/// Column names from here on are capitalized, unlike the lowercase names above.
		/// </summary>
		[Column("Winter_Sport")]
		public bool WinterSport { get; set; }

		[Column("Summer_Sport")]
		public bool SummerSport { get; set; }

		[Column("Water_Sport")]
		public bool WaterSport { get; set; }

		[Column("Ball_Sport")]
		public bool BallSport { get; set; }

		[Column("Snow_And_Ice")]
		public bool SnowAndIce { get; set; }
	}

}
