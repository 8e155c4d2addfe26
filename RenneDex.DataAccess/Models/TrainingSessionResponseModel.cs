/*
 * Training session result from JSON: promotion flag, next level code, message, trivia state,
 * blurbs in two forms, an icon and an NPS flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class TrainingSessionResponseModel
    {
        [JsonProperty("promotion")]
        public bool Promotion { get; set; }

        [JsonProperty("nextTrainingLevelCode")]
        public string NextTrainingLevelCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Typed as object, so the trivia state arrives as whatever Newtonsoft.Json builds, such as
        /// a JObject, not a TriviaGameState.
        /// </summary>
        [JsonProperty("triviaGameState")]
        public object TriviaGameState { get; set; }

        [JsonProperty("blurbs")]
        public List<string> ObsoleteBlurbs { get; set; }

        [JsonProperty("blurbModels")]
        public List<BlurbModel> Blurbs { get; set; }

        [JsonProperty("blurbIcon")]
        public string BlurbIcon { get; set; }

        [JsonProperty("isPostFeedBackNPSRequestEnabled")]
        public bool IsNpsRequestEnabled { get; set; }
    }
}
