/*
 * Models a training session record and the TriviaGameState it can carry, with JSON keys in
 * PascalCase matching the property names. TrainingSession stores timing, targets, repetitions and
 * results as longs, sensor data as strings, how the session ended as a TerminationCode, and survey
 * answers keyed by string. TriviaGameState tracks a trivia game's current question index, counts
 * of fast, medium and slow correct answers, and nullable ids and timestamps.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using RenneDex.ViewModels;

using RenneDex.DataAccess.Enums;

namespace RenneDex.Models.BranelinAPI
{
	public class TrainingSession
	{
		[JsonProperty("TestTime")]
		public DateTime TestTime
		{
			get;
			set;
		}

		[JsonProperty("SoftwareVersion")]
		public string SoftwareVersion
		{
			get;
			set;
		}

		[JsonProperty("HasPassed")]
		public bool HasPassed
		{
			get;
			set;
		}

		[JsonProperty("CognitiveSystem")]
		public string CognitiveSystem
		{
			get;
			set;
		}

		[JsonProperty("QuestionsAsked")]
		public long QuestionsAsked
		{
			get;
			set;
		}

		[JsonProperty("QuestionsCorrect")]
		public long QuestionsCorrect
		{
			get;
			set;
		}

		/// <summary>
		/// The enum has no converter attribute, so Newtonsoft writes it as its integer value, for
		/// example Skip as 3.
		/// </summary>
		[JsonProperty("TerminationCode")]
		public TerminationCode TerminationCode
		{
			get;
			set;
		}

		[JsonProperty("AccelerometerData")]
		public string AccelerometerData
		{
			get;
			set;
		}

		[JsonProperty("GyroscopeData")]
		public string GyroscopeData
		{
			get;
			set;
		}

		[JsonProperty("EndFeeling")]
		public long EndFeeling
		{
			get;
			set;
		}

		[JsonProperty("TrainingLevelCode")]
		public string TrainingLevelCode
		{
			get;
			set;
		}

		[JsonProperty("ExerciseType")]
		public string ExerciseType
		{
			get;
			set;
		}

		[JsonProperty("Target")]
		public long Target
		{
			get;
			set;
		}

		[JsonProperty("PassLevel")]
		public long PassLevel
		{
			get;
			set;
		}

		[JsonProperty("ActualResult")]
		public long ActualResult
		{
			get;
			set;
		}

		[JsonProperty("PassLevelReps")]
		public long PassLevelReps
		{
			get;
			set;
		}

		[JsonProperty("ActualReps")]
		public long ActualReps
		{
			get;
			set;
		}

		[JsonProperty("AssignedTime")]
		public long AssignedTime
		{
			get;
			set;
		}

		[JsonProperty("ActualTime")]
		public long ActualTime
		{
			get;
			set;
		}

		[JsonProperty("PassLevelTime")]
		public long PassLevelTime
		{
			get;
			set;
		}

		[JsonProperty("LastExercise")]
		public bool LastExercise
		{
			get;
			set;
		}

        [JsonProperty("IsSurpriseMeSelected")]
        public bool IsSurpriseMeSelected
	    {
	        get;
	        set; 
	    }

		/// <summary>
		/// Nullable, so a missing coach id stays null instead of becoming Guid.Empty.
		/// </summary>
		[JsonProperty("CoachId")]
		public Guid? CoachId
		{
			get;
			set;
		}

		[JsonProperty("TriviaGameState")]
		public TriviaGameState TriviaGameState
		{
			get;
			set;
		}

        /// <summary>
        /// Newtonsoft writes the dictionary keys out as JSON property names, with each long as the
        /// value.
        /// </summary>
        [JsonProperty("SurveyAnswerSet")]
		public Dictionary<string, long> SurveyAnswerSet
        {
            get;
            set;
        }

        /// <summary>
        /// These three have no JsonProperty attribute but still serialize under their own names;
        /// being int?, they need an explicit cast when filled from DualTask's long? levels.
        /// </summary>
        public int? ChallengeLevel1 { get; set; } = null;
        
        public int? ChallengeLevel2 { get; set; } = null;
        
        public int? ChallengeLevel3 { get; set; } = null;
	}

	public class TriviaGameState
	{
		[JsonProperty("Id")]
		public Guid? Id
		{
			get;
			set;
		}

		[JsonProperty("UserId")]
		public Guid? UserId
		{
			get;
			set;
		}

		[JsonProperty("Code")]
		public string Code
		{
			get;
			set;
		}

		[JsonProperty("CurrentQuestionIndex")]
		public long CurrentQuestionIndex
		{
			get;
			set;
		}

		[JsonProperty("CorrectFast")]
		public long CorrectFast
		{
			get;
			set;
		}

		[JsonProperty("CorrectMedium")]
		public long CorrectMedium
		{
			get;
			set;
		}

		[JsonProperty("CorrectSlow")]
		public long CorrectSlow
		{
			get;
			set;
		}

		/// <summary>
		/// Each timestamp stays null until assigned, so a game can have a start date and no
		/// completion date.
		/// </summary>
		[JsonProperty("DateStarted")]
		public DateTimeOffset? DateStarted
		{
			get;
			set;
		}

		[JsonProperty("DateCompleted")]
		public DateTimeOffset? DateCompleted
		{
			get;
			set;
		}

		[JsonProperty("DateLastUpdated")]
		public DateTimeOffset? DateLastUpdated
		{
			get;
			set;
		}

		[JsonProperty("IsFirstPlay")]
		public bool IsFirstPlay
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike its siblings, this key begins in lowercase, so the JSON must use
		/// is4qtSingleSession exactly.
		/// </summary>
		[JsonProperty("is4qtSingleSession")]
		public bool? Is4qtSingleSession
		{
			get;
			set;
		}
	}
}
