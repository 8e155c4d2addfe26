/*
 * A survey question and its answer choices read from JSON, each choice pairing display text with
 * an integer value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models.SteadiPlus
{
    /// <summary>
    /// Has no JsonProperty attributes, so its lowercase property names text and value serialize as
    /// the JSON keys directly.
    /// </summary>
    public class Answers
    {
        public string text { get; set; }
        public int value { get; set; }
    }
    public class Question
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("sortIndex")]
        public long SortIndex { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("explanation")]
        public string Explanation { get; set; }
        /// <summary>
        /// Links the question back to its survey.
        /// </summary>
        [JsonProperty("surveyId")]
        public Guid SurveyId { get; set; }
        [JsonProperty("dateCreated")]
        public DateTimeOffset DateCreated { get; set; }
        [JsonProperty("dateLastUpdated")]
        public DateTimeOffset DateLastUpdated { get; set; }
        [JsonProperty("answers")]
        public List<Answers> Answers { get; set; }
    }
}
