using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenneDex.Models.BranelinAPI
{
    /// <summary>
    /// Defaults that are fetched from a remote source to be used initially for anonymous users
    /// </summary>
    public class AnonymousDefaultsModel
    {
        /// <summary>
        /// Get a list of referral sources for mapping
        /// </summary>
        [JsonProperty("referralSources")]
        public IEnumerable<string> ReferralSources { get; set; }

        /// <summary>
        /// Get a list of api to country mappings
        /// </summary>
        [JsonProperty("apiToCountryMappings")]
        public Dictionary<string, string> ApiToCountryMappings { get; set; }

        /// <summary>
        /// Get the request timeout in seconds
        /// </summary>
        [JsonProperty("requestTimeoutSeconds")]
        public int RequestTimeoutSeconds { get; set; }
    }

    /// <summary>
    /// Settings that are fetched to be used initially for anonymous users
    /// </summary>
    public class AnonymousSettingsModel
    {
        /// <summary>
        /// Get a list of referral sources for mapping
        /// </summary>
        [JsonProperty("referralSources")]
        public IEnumerable<string> ReferralSources { get; set; }

        /// <summary>
        /// Get the name of the company this white label service is for
        /// </summary>
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Daily Reminders text to be shown based on last daily reminder sent
    /// </summary>
    [JsonObject("DailyReminders")]
    public class DailyReminders
    {
        /// <summary>
        /// Number of days since the last training
        /// </summary>
        [JsonProperty("daysSinceLastTraining")]
        public int DaysSinceLastTraining { get; set; }

        /// <summary>
        /// The reminder text to show.
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
