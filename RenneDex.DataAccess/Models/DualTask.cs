using Newtonsoft.Json;
using System;

namespace RenneDex.DataAccess.Models
{
    [JsonObject("dualTasks")]
    public class DualTask
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dualTaskCode")]
        public string DualTaskCode { get; set; }

        [JsonProperty("challengeLevel1")]
        public long? ChallengeLevel1 { get; set; }

        [JsonProperty("challengeLevel2")]
        public long? ChallengeLevel2 { get; set; }

        [JsonProperty("challengeLevel3")]
        public long? ChallengeLevel3 { get; set; }

        /// <summary>
        /// This can be QUIZ OR GAME, to determine if it can be considered eduction or exercise.
        /// </summary>
        /// <remarks>
        /// This can be a nullable enum, but the default deserialize
        /// won't use that much, so not sure if it makes any convenience.
        /// </remarks>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("challengeLevelText")]
        public string ChallengeLevelText { get; set; }

        [JsonProperty("favorite")]
        public bool? Favorite { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("promoted")]
        public bool? Promoted { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("highScore")]
        public int? HighScore { get; set; }

        [JsonProperty("lifetimeScore")]
        public int? LifetimeScore { get; set; }

        [JsonProperty("new")]
        public bool? New { get; set; }

        public bool IsNew()
        {
            return (Enabled == true) 
                   && (New == true)
                   && ((HighScore ?? 0) == 0 && (LifetimeScore ?? 0) == 0);
        }
    }
}
