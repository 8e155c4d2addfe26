/*
 * A training level read from JSON: its id, tier color, code and display name, plus its exercises,
 * trivia game states and dual tasks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    [JsonObject("rtTrainingLevel")]
    public class RtTrainingLevel
    {
        [JsonProperty("rtTrainingLevelId")]
        public Guid RtTrainingLevelId { get; set; }

        [JsonProperty("tierColor")]
        public long TierColor { get; set; }

        [JsonProperty("trainingLevelCode")]
        public string TrainingLevelCode { get; set; }
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        [JsonProperty("exercises")]
        public List<Exercise> Exercises { get; set; }

        [JsonProperty("triviaGameStates")]
        public List<TriviaGameState> TriviaGameStates { get; set; }

        /// <summary>
        /// Dual tasks appear here at level scope and also inside each Exercise.
        /// </summary>
        [JsonProperty("dualTasks")]
        public List<DualTask> DualTasks { get; set; }

        /// <summary>
        /// Nullable, so a missing hasDualTaskUnlock key leaves this null rather than false.
        /// </summary>
        [JsonProperty("hasDualTaskUnlock")]
        public bool? HasDualTaskUnlock { get; set; }
    }
}
