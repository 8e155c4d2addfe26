/*
 * Deserialized description of one exercise: display text and code, sort order, timing and
 * repetition thresholds, a sensor level, hints, flags for each context in which it is active, and
 * its attached dual tasks. Most members are not nullable, so a missing JSON key leaves them at
 * false or 0, while IsAttempted is nullable and can also be null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
    [JsonObject("exercises")]
    public class Exercise
    {
        [JsonProperty("displayName")]
        public string DisplayName
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        [JsonProperty("exerciseCode")]
        public string ExerciseCode
        {
            get;
            set;
        }

        /// <summary>
        /// Typed as object, so Newtonsoft stores whatever token arrives, such as a string, a
        /// number, or a JToken for objects and arrays, and consumers must check the runtime type.
        /// </summary>
        [JsonProperty("exerciseAnimationFileName")]
        public object ExerciseAnimationFileName
        {
            get;
            set;
        }

        [JsonProperty("sortIndex")]
        public long SortIndex
        {
            get;
            set;
        }

        [JsonProperty("hasRepetitionTarget")]
        public bool HasRepetitionTarget
        {
            get;
            set;
        }

        [JsonProperty("isPositionStatic")]
        public bool IsPositionStatic
        {
            get;
            set;
        }

        /// <summary>
        /// AssignedTime, PassLevelTime and PassLevelReps have TrainingSession members with the same
        /// names and the same long type, so their values copy across without conversion.
        /// </summary>
        [JsonProperty("assignedTime")]
        public long AssignedTime
        {
            get;
            set;
        }

        [JsonProperty("passLevelTime")]
        public long PassLevelTime
        {
            get;
            set;
        }

        [JsonProperty("passLevelReps")]
        public long PassLevelReps
        {
            get;
            set;
        }

        [JsonProperty("isMovementDataCollected")]
        public bool IsMovementDataCollected
        {
            get;
            set;
        }

        /// <summary>
        /// The JSON key is spelled sensorSensityLevel, and the attribute must keep that exact
        /// spelling, or the value stays 0 with no error.
        /// </summary>
        [JsonProperty("sensorSensityLevel")]
        public long SensorSensityLevel
        {
            get;
            set;
        }

        [JsonProperty("hintEasier")]
        public string HintEasier
        {
            get;
            set;
        }

        [JsonProperty("hintHarder")]
        public string HintHarder
        {
            get;
            set;
        }

        [JsonProperty("isCognitiveActiveInClass")]
        public bool IsCognitiveActiveInClass
        {
            get;
            set;
        }

        [JsonProperty("isCognitiveActiveAtHome")]
        public bool IsCognitiveActiveAtHome
        {
            get;
            set;
        }

        [JsonProperty("isSingleScreenActiveInClass")]
        public bool IsSingleScreenActiveInClass
        {
            get;
            set;
        }

        [JsonProperty("isSingleScreenActiveAtHome")]
        public bool IsSingleScreenActiveAtHome
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null when the key is absent, because no empty list is created, so callers that
        /// iterate ExerciseHints or DualTasks must check for null first.
        /// </summary>
        [JsonProperty("exerciseHints")]
        public List<string> ExerciseHints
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

        [JsonProperty("svgImage")]
        public string SvgImage { get; set; }

        [JsonProperty("isAttempted")]
        public bool? IsAttempted
        {
            get;
            set;
        }
    }
}
