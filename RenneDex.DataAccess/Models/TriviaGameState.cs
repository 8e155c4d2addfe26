using Newtonsoft.Json;
using System;

namespace RenneDex.DataAccess.Models
{
    public class TriviaGameState
    {
        [JsonProperty("Id")]
        public Guid? Id { get; set; }

        /// <summary>
        /// UserId property
        /// </summary>
        [JsonProperty("UserId")]
        public Guid? UserId { get; set; }

        /// <summary>
        /// Code property
        /// </summary>
        [JsonProperty("Code")]
        public string Code { get; set; }

        /// <summary>
        /// Current Question index of the game
        /// </summary>
        [JsonProperty("CurrentQuestionIndex")]
        public long CurrentQuestionIndex { get; set; }

        /// <summary>
        /// CorrectFast property
        /// </summary>
        [JsonProperty("CorrectFast")]
        public long CorrectFast { get; set; }

        /// <summary>
        /// CorrectMedium property
        /// </summary>
        [JsonProperty("CorrectMedium")]
        public long CorrectMedium { get; set; }

        /// <summary>
        /// CorrectSlow property
        /// </summary>
        [JsonProperty("CorrectSlow")]
        public long CorrectSlow { get; set; }

        /// <summary>
        /// DateStarted property
        /// </summary>
        [JsonProperty("DateStarted")]
        public DateTimeOffset? DateStarted { get; set; }

        /// <summary>
        /// DateCompleted property
        /// </summary>
        [JsonProperty("DateCompleted")]
        public DateTimeOffset? DateCompleted { get; set; }

        /// <summary>
        /// DateLastUpdated property
        /// </summary>
        [JsonProperty("DateLastUpdated")]
        public DateTimeOffset? DateLastUpdated { get; set; }

        /// <summary>
        /// IsFirstPlay property
        /// </summary>
        [JsonProperty("IsFirstPlay")]
        public bool IsFirstPlay{ get; set; }

        [JsonProperty("is4qtSingleSession")]
        public bool? Is4qtSingleSession { get; set; }
    }
}
