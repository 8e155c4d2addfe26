using Newtonsoft.Json;
using System;

namespace RenneDex.DataAccess.Models
{
    [JsonObject("Me")]
    public class MeObject
    {
        /// <summary>
        /// Gets/sets Me identifier
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonIgnore]
        public Guid GuidId
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Id))
                    return new Guid(Id);
                return Guid.Empty;
            }
        }
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        [JsonProperty("Gender")]
        public int? Gender { get; set; }
        /// <summary>
        /// Use this as the date of birth.
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public DateTime? DateOfBirth { get; set; }
        [JsonProperty("isDemoUser")]
        public bool? IsDemoUser { get; set; }
        [JsonProperty("account")]
        public Account Account { get; set; }
        [JsonProperty("homeSummary")]
        public HomeSummary HomeSummary { get; set; }
        /// <summary>
        /// This value is obfuscated and should not be used
        /// </summary>
        [JsonProperty("rtTrainingLevel")]
        public RtTrainingLevel RtTrainingLevel { get; set; }
        [JsonProperty("isLatestTandCAccepted")]
        public bool? IsLatestTandCAccepted { get; set; }

        [JsonProperty("needsSteadiAssessment")]
        public bool? NeedsSteadiAssessment { get; set; }

        [JsonProperty("isContactInfoConfirmed")]
        public bool? IsContactConfirmed { get; set; }

        [JsonProperty("trainingDaysCount")]
        public int? TrainingDaysCount { get; set; }

        [JsonProperty("latestTraining")]
        public DateTimeOffset? LatestTraining {get;set;}

        /// <summary>
        /// The Device Info that is set during creation or impersonation.
        /// </summary>
        [JsonProperty("deviceDetails")]
        public string DeviceDetails { get; set; }
        /// <summary>
        /// Gets set in the Edit Settings, reminder settings call.
        /// </summary>
        [JsonProperty("dailyReminderTime")]
        public int? DailyReminderTime { get; set; }
        [JsonProperty("dailyReminder")]
        public bool? DailyReminder { get; set; }
        /// <summary>
        /// Ethinicty - Race is american/indian, etc.
        /// </summary>
        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; }
    }
}
