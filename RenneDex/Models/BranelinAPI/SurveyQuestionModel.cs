/*
 * Three nested JSON models describe a survey. SurveyQuestionModel carries identity, scheduling and
 * state fields plus a list of Question. Each Question holds its text, explanation and sort index,
 * names its parent survey through SurveyId, and lists Answers as pairs of text and integer value.
 * Date members are DateTimeOffset, so the offset sent in the JSON is kept.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
    public class SurveyQuestionModel
    {
        [JsonProperty("id")]
        public Guid Id
        {
            get;
            set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("surveyCode")]
        public string SurveyCode
        {
            get;
            set;
        }

        /// <summary>
        /// SurveyType and SurveyState arrive as raw numbers, and nothing in this model maps them to
        /// named values.
        /// </summary>
        [JsonProperty("surveyType")]
        public long SurveyType
        {
            get;
            set;
        }

        [JsonProperty("surveyState")]
        public long SurveyState
        {
            get;
            set;
        }

        [JsonProperty("isEnabled")]
        public bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Both day counts are longs, and a missing key leaves 0.
        /// </summary>
        [JsonProperty("initialOffsetDays")]
        public long InitialOffsetDays
        {
            get;
            set;
        }

        [JsonProperty("periodDays")]
        public long PeriodDays
        {
            get;
            set;
        }

        [JsonProperty("dateCreated")]
        public DateTimeOffset DateCreated
        {
            get;
            set;
        }

        [JsonProperty("dateLastUpdated")]
        public DateTimeOffset DateLastUpdated
        {
            get;
            set;
        }

        [JsonProperty("questions")]
        public List<Question> Questions
        {
            get;
            set;
        }
    }

    public class Question
    {
        [JsonProperty("id")]
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// The order of questions comes from SortIndex, not from their position in the JSON list.
        /// </summary>
        [JsonProperty("sortIndex")]
        public long SortIndex
        {
            get;
            set;
        }

        [JsonProperty("text")]
        public string Text
        {
            get;
            set;
        }

        [JsonProperty("explanation")]
        public string Explanation
        {
            get;
            set;
        }

        [JsonProperty("surveyId")]
        public Guid SurveyId
        {
            get;
            set;
        }

        [JsonProperty("dateCreated")]
        public DateTimeOffset DateCreated
        {
            get;
            set;
        }

        [JsonProperty("dateLastUpdated")]
        public DateTimeOffset DateLastUpdated
        {
            get;
            set;
        }

        [JsonProperty("answers")]
        public List<Answers> Answers
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Answers has no JsonProperty attributes, so Newtonsoft matches its lowercase members text and
    /// value to JSON keys by name, ignoring case when reading.
    /// </summary>
    public class Answers
    {
        public string text
        {
            get;
            set;
        }

        public int value
        {
            get;
            set;
        }
    }
}
