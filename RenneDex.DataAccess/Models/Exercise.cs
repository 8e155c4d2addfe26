using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    [JsonObject("exercises")]
    public class Exercise
    {
        /// <summary>
        /// Name of the Balance Exercise
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Description of what the balance exercise is. This can be displayed to the user before the session starts
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Code unique to the Balance Exercise
        /// </summary>
        [JsonProperty("exerciseCode")]
        public string ExerciseCode { get; set; }

        /// <summary>
        /// Name of the Balance Exercise animation (svg) file that can be used to display the user how the exercise should be performed
        /// </summary>
        [JsonProperty("exerciseAnimationFileName")]
        public object ExerciseAnimationFileName { get; set; }

        [JsonProperty("sortIndex")]
        public long SortIndex { get; set; }

        /// <summary>
        /// Balance Exercise has a repetition target, that the user should try to reach
        /// </summary>
        [JsonProperty("hasRepetitionTarget")]
        public bool HasRepetitionTarget { get; set; }

        /// <summary>
        /// Balance Exercise posistion is static, where user should attempt to hold the position for that time instead of repeating the action
        /// </summary>
        [JsonProperty("isPositionStatic")]
        public bool IsPositionStatic { get; set; }

        /// <summary>
        /// The assigned time in seconds for the Balance Exercise
        /// </summary>
        [JsonProperty("assignedTime")]
        public long AssignedTime { get; set; }

        /// <summary>
        /// Time in seconds that the user should mmax for this exercise to move to the next game level
        /// </summary>
        [JsonProperty("passLevelTime")]
        public long PassLevelTime { get; set; }

        /// <summary>
        /// Number of reps that the user should atleast complete for this exercise in order to move to the next game level
        /// </summary>
        [JsonProperty("passLevelReps")]
        public long PassLevelReps { get; set; }

        /// <summary>
        /// Is Balance Exercise movement detection required?
        /// </summary>
        [JsonProperty("isMovementDataCollected")]
        public bool IsMovementDataCollected { get; set; }

        /// <summary>
        /// Minimum sensor sensity level required by this exercisee to detect the balance exercise.For instance, in multitask this may need to be set higher since multitask exercise are clear distinct movments
        /// </summary>
        [JsonProperty("sensorSensityLevel")]
        public long SensorSensityLevel { get; set; }

        /// <summary>
        /// Hint that is displayed to the user to make the Balance Exercise easier to perform
        /// </summary>
        [JsonProperty("hintEasier")]
        public string HintEasier { get; set; }

        /// <summary>
        /// Hint that is displayed to the user to make the Balance Exercise more challenging.This information COULD be shown before the user starts the game
        /// </summary>
        [JsonProperty("hintHarder")]
        public string HintHarder { get; set; }

        /// <summary>
        /// Whether this exercise is active as necessary, as a non-bonus component of each steadi program session, when in on-site
        /// </summary>
        [JsonProperty("isCognitiveActiveInClass")]
        public bool IsCognitiveActiveInClass { get; set; }

        /// <summary>
        /// Whether this exercise is active as necessary, as a non-bonus component of each steadi program session, when at-home
        /// </summary>
        [JsonProperty("isCognitiveActiveAtHome")]
        public bool IsCognitiveActiveAtHome { get; set; }

        [JsonProperty("isSingleScreenActiveInClass")]
        public bool IsSingleScreenActiveInClass { get; set; }

        [JsonProperty("isSingleScreenActiveAtHome")]
        public bool IsSingleScreenActiveAtHome { get; set; }

        /// <summary>
        /// Hints that are displayed to the user to make the Balance Exercise more challenging or easier based on the context
        /// </summary>
        [JsonProperty("exerciseHints")]
        public List<string> ExerciseHints { get; set; }

        /// <summary>
        /// The dual tasks that are part of this exercise
        /// </summary>
        [JsonProperty("dualTasks")]
        public List<DualTask> DualTasks { get; set; }

        /// <summary>
        /// Image embedded in the API
        /// </summary>
        [JsonProperty("svgImage")]
        public string SvgImage { get; set; }

        [JsonProperty("isAttempted")]
        public bool? IsAttempted { get; set; }

        [JsonProperty("BalanceRationale")]
        public string BalanceRationale { get; set; }

        /// <summary>
        /// Signals for how to build dynamic content for exercise.
        /// </summary>
        [JsonProperty("svgVersion")]
        public int? SvgVersion { get; set; }
    }
}
