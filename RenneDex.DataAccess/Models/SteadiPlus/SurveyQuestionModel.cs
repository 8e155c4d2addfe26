/*
 * A survey with its settings and questions read from JSON; type and state arrive as raw numbers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models.SteadiPlus
{
    public class SurveyQuestionModel
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("surveyCode")]
        public string SurveyCode { get; set; }
        /// <summary>
        /// Kept as long rather than an enum, so any number in the JSON is accepted without mapping.
        /// </summary>
        [JsonProperty("surveyType")]
        public long SurveyType { get; set; }
        [JsonProperty("surveyState")]
        public long SurveyState { get; set; }
        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }
        [JsonProperty("initialOffsetDays")]
        public long InitialOffsetDays { get; set; }
        [JsonProperty("periodDays")]
        public long PeriodDays { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the offset from the JSON timestamp.
        /// </summary>
        [JsonProperty("dateCreated")]
        public DateTimeOffset DateCreated { get; set; }
        [JsonProperty("dateLastUpdated")]
        public DateTimeOffset DateLastUpdated { get; set; }
        /// <summary>
        /// Each Question here carries its own SurveyId alongside this Id.
        /// </summary>
        [JsonProperty("questions")]
        public List<Question> Questions { get; set; }
    }
}
