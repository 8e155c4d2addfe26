/*
 * One training level from the API: its Guid and code, display name, a numeric tier color, and the
 * exercises, trivia game states and dual tasks it contains.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
	[JsonObject("rtTrainingLevel")]
	public class RtTrainingLevel
	{
		/// <summary>
		/// This Guid is not nullable, so a missing id leaves Guid.Empty.
		/// </summary>
		[JsonProperty("rtTrainingLevelId")]
		public Guid RtTrainingLevelId
		{
			get;
			set;
		}

		[JsonProperty("trainingLevelCode")]
		public string TrainingLevelCode
		{
			get;
			set;
		}

		[JsonProperty("displayName")]
		public string DisplayName
		{
			get;
			set;
		}

		[JsonProperty("tierColor")]
		public long TierColor
		{
			get;
			set;
		}

		[JsonProperty("exercises")]
		public List<Exercise> Exercises
		{
			get;
			set;
		}

		[JsonProperty("triviaGameStates")]
		public List<TriviaGameState> TriviaGameStates
		{
			get;
			set;
		}

		[JsonProperty("dualTasks")]
		public List<DualTask> DualTasks
		{
			get;
			set;
		}
	}
}
