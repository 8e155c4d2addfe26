/*
 * Models end-of-session feedback sent as JSON: SessionFeedback holds flat pain, headache,
 * exertion, fall and subjective answers, and nests a PainFeedback that records pain by body region
 * with sub-regions and sides. PainFeedback.Validate clears each sub-region flag whose parent
 * region is unset, PropertiesFrom copies the region flags from another instance, and
 * BranelinSessionPainLevel converts its pain level into the data-access PainLevel enum.
 */
using Newtonsoft.Json;
using RenneDex.DataAccess.Models.BranelinSession;
using System;


namespace RenneDex.Models.BranelinAPI
{
	/// <summary>
	/// Most answer fields are nullable, so answers absent from the JSON stay null instead of taking
	/// a default.
	/// </summary>
	public class SessionFeedback
	{
		[JsonProperty("FeedbackTime")]
		public DateTime FeedbackTime { get; set; }

		[JsonProperty("SoftwareVersion")]
		public string SoftwareVersion { get; set; }

		[JsonProperty("User_Id")]
		public Guid UserId { get; set; }

		/// <summary>
		/// A plain number here, whereas PainFeedback uses a PainLevel enum.
		/// </summary>
		[JsonProperty("PainLevel")]
		public long? PainLevel { get; set; }

		[JsonProperty("PainHead")]
		public bool? PainHead { get; set; }

		[JsonProperty("PainNeck")]
		public bool? PainNeck { get; set; }

		[JsonProperty("PainChest")]
		public bool? PainChest { get; set; }

		[JsonProperty("PainStomach")]
		public bool? PainStomach { get; set; }

		[JsonProperty("PainShoulder")]
		public bool? PainShoulder { get; set; }

		[JsonProperty("PainElbow")]
		public bool? PainElbow { get; set; }

		[JsonProperty("PainWristHand")]
		public bool? PainWristHand { get; set; }

		[JsonProperty("PainHip")]
		public bool? PainHip { get; set; }

		[JsonProperty("PainThigh")]
		public bool? PainThigh { get; set; }

		[JsonProperty("PainKnee")]
		public bool? PainKnee { get; set; }

		[JsonProperty("PainShin")]
		public bool? PainShin { get; set; }

		[JsonProperty("PainAnkle")]
		public bool? PainAnkle { get; set; }

		[JsonProperty("PainFoot")]
		public bool? PainFoot { get; set; }

		[JsonProperty("PainUpperBack")]
		public bool? PainUpperBack { get; set; }

		[JsonProperty("PainLowerBack")]
		public bool? PainLowerBack { get; set; }

		[JsonProperty("PainHamstring")]
		public bool? PainHamstring { get; set; }

		[JsonProperty("PainCalf")]
		public bool? PainCalf { get; set; }

		[JsonProperty("PainHeel")]
		public bool? PainHeel { get; set; }

		[JsonProperty("PainCausedBy")]
		public string PainCausedBy { get; set; }

		[JsonProperty("HeadacheLevel")]
		public long? HeadacheLevel { get; set; }

		[JsonProperty("DegreeOfExertion")]
		public long? DegreeOfExertion { get; set; }

		[JsonProperty("IsFallsFree")]
		public bool? IsFallsFree { get; set; }

		[JsonProperty("ClarifyFallInjury")]
		public bool? ClarifyFallInjury { get; set; }

		[JsonProperty("ClarifyFallMedicalHelp")]
		public bool? ClarifyFallMedicalHelp { get; set; }

		[JsonProperty("PhysicalSubjective")]
		public long? PhysicalSubjective { get; set; }

		[JsonProperty("CognitiveSubjective")]
		public long? CognitiveSubjective { get; set; }

		[JsonProperty("PainFeedback")]
		public PainFeedback PainFeedback { get; set; }
	}

	public class PainFeedback
	{
		[JsonProperty("Id")]
		public Guid Id { get; set; }

		[JsonProperty("UserId")]
		public Guid UserId { get; set; }

		/// <summary>
		/// Set to the local time at construction; JSON that contains FeedbackAt overwrites it.
		/// </summary>
		[JsonProperty("FeedbackAt")]
		public DateTimeOffset FeedbackAt { get; set; } = DateTimeOffset.Now;

		/// <summary>
		/// Resolves to the PainLevel in this namespace, not the imported data-access one;
		/// BranelinSessionPainLevel converts between the two.
		/// </summary>
		[JsonProperty("PainLevel")]
		public PainLevel PainLevel { get; set; }

		/// <summary>
		/// Unlike SessionFeedback, the region flags here are plain bools and default to false.
		/// </summary>
		[JsonProperty("PainBack")]
		public bool PainBack { get; set; }

		[JsonProperty("PainBackUpper")]
		public bool PainBackUpper { get; set; }

		[JsonProperty("PainBackLower")]
		public bool PainBackLower { get; set; }

		[JsonProperty("PainHip")]
		public bool PainHip { get; set; }

		[JsonProperty("PainHipLeft")]
		public bool PainHipLeft { get; set; }

		[JsonProperty("PainHipRight")]
		public bool PainHipRight { get; set; }

		[JsonProperty("PainLeg")]
		public bool PainLeg { get; set; }

		[JsonProperty("PainLegUpper")]
		public bool PainLegUpper { get; set; }

		[JsonProperty("PainLegUpperLeft")]
		public bool PainLegUpperLeft { get; set; }

		[JsonProperty("PainLegUpperRight")]
		public bool PainLegUpperRight { get; set; }

		[JsonProperty("PainLegLower")]
		public bool PainLegLower { get; set; }

		[JsonProperty("PainLegLowerLeft")]
		public bool PainLegLowerLeft { get; set; }

		[JsonProperty("PainLegLowerRight")]
		public bool PainLegLowerRight { get; set; }

		[JsonProperty("PainKnee")]
		public bool PainKnee { get; set; }

		[JsonProperty("PainKneeLeft")]
		public bool PainKneeLeft { get; set; }

		[JsonProperty("PainKneeRight")]
		public bool PainKneeRight { get; set; }

		[JsonProperty("PainAnkle")]
		public bool PainAnkle { get; set; }

		[JsonProperty("PainAnkleLeft")]
		public bool PainAnkleLeft { get; set; }

		[JsonProperty("PainAnkleRight")]
		public bool PainAnkleRight { get; set; }

		[JsonProperty("PainFoot")]
		public bool PainFoot { get; set; }

		[JsonProperty("PainFootLeft")]
		public bool PainFootLeft { get; set; }

		[JsonProperty("PainFootRight")]
		public bool PainFootRight { get; set; }

		[JsonProperty("PainOther")]
		public bool PainOther { get; set; }

		/// <summary>
		/// Keeps the rule that a side or sub-region flag is set only under a set parent. The leg
		/// block must run before the upper, lower and knee blocks: with PainLeg false and
		/// PainLegUpperLeft true, PainLegUpper is cleared first, then the next check clears
		/// PainLegUpperLeft. In the other order the side flag would survive. PainOther has no
		/// children and is left as it is.
		/// </summary>
		public void Validate()
		{
			if (!PainBack)
			{
				PainBackUpper = false;
				PainBackLower = false;
			}
			
			if (!PainHip)
			{
				PainHipLeft = false;
				PainHipRight = false;
			}
			
			// The knee counts as part of the leg, so clearing the leg clears it too, and its sides
			// are cleared below.
			if (!PainLeg)
			{
				PainLegUpper = false;
				PainLegLower = false;
				PainKnee = false;
			}
				
			if (!PainLegUpper)
			{
				PainLegUpperLeft = false;
				PainLegUpperRight = false;
			}
			
			if (!PainLegLower)
			{
				PainLegLowerLeft = false;
				PainLegLowerRight = false;
			}
			
			if (!PainKnee)
			{
				PainKneeLeft = false;
				PainKneeRight = false;
			}

			// Ankle and foot do not depend on PainLeg and are cleared only through their own
			// flags.
			if (!PainAnkle)
			{
				PainAnkleLeft = false;
				PainAnkleRight = false;
			}
			
			if (!PainFoot)
			{
				PainFootLeft = false;
				PainFootRight = false;
			}
		}

		/// <summary>
		/// Copies only the region flags; Id, UserId, FeedbackAt and PainLevel keep their current
		/// values. It does not run Validate, so the copied flags keep whatever combination the
		/// source had, and a null source throws a NullReferenceException.
		/// </summary>
		public void PropertiesFrom(PainFeedback other)
		{
			PainBack = other.PainBack;
			PainBackUpper = other.PainBackUpper;
			PainBackLower = other.PainBackLower;
			PainHip = other.PainHip;
			PainHipLeft = other.PainHipLeft;
			PainHipRight = other.PainHipRight;
			PainLeg = other.PainLeg;
			PainLegUpper = other.PainLegUpper;
			PainLegUpperLeft = other.PainLegUpperLeft;
			PainLegUpperRight = other.PainLegUpperRight;
			PainLegLower = other.PainLegLower;
			PainLegLowerLeft = other.PainLegLowerLeft;
			PainLegLowerRight = other.PainLegLowerRight;
			PainKnee = other.PainKnee;
			PainKneeLeft = other.PainKneeLeft;
			PainKneeRight = other.PainKneeRight;
			PainAnkle = other.PainAnkle;
			PainAnkleLeft = other.PainAnkleLeft;
			PainAnkleRight = other.PainAnkleRight;
			PainFoot = other.PainFoot;
			PainFootLeft = other.PainFootLeft;
			PainFootRight = other.PainFootRight;
			PainOther = other.PainOther;
		}

		/// <summary>
		/// Matches Mild, Moderate and Severe by name; any other value of the enum, including
		/// undefined numbers, falls to None.
		/// </summary>
		public RenneDex.DataAccess.Models.BranelinSession.PainLevel BranelinSessionPainLevel()
		{
			return PainLevel switch
			{
				BranelinAPI.PainLevel.Mild => DataAccess.Models.BranelinSession.PainLevel.Mild,
				BranelinAPI.PainLevel.Moderate => DataAccess.Models.BranelinSession.PainLevel.Moderate,
				BranelinAPI.PainLevel.Severe => DataAccess.Models.BranelinSession.PainLevel.Severe,
				_ => DataAccess.Models.BranelinSession.PainLevel.None,
			};
		}
	}
}
