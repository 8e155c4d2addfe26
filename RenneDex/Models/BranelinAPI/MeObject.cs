/*
 * Holds the signed-in user's profile as Newtonsoft.Json maps it: each property reads and writes
 * the JSON key named in its JsonProperty attribute. UpdateMeAsync posts a partly filled instance
 * of it to the Me endpoint.
 */
using System;
using Newtonsoft.Json;
using RenneDex.Strings;
using RenneDex.ViewModels;

namespace RenneDex.Models.BranelinAPI
{
	/// <summary>
	/// The name given to JsonObject becomes the contract's Id. Property keys still come from each
	/// JsonProperty.
	/// </summary>
	[JsonObject("Me")]
	public class MeObject
	{
		[JsonProperty("id")]
		public string Id
		{
			get;
			set;
		}

		[JsonProperty("firstName")]
		public string FirstName
		{
			get;
			set;
		}

		[JsonProperty("lastName")]
		public string LastName
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike the camel-case keys around it, this key is "Gender" with a capital G. Newtonsoft
		/// falls back to a case-insensitive match when reading, but it writes this exact name.
		/// </summary>
		[JsonProperty("Gender")]
		public int? Gender
		{
			get;
			set;
		}

		[JsonProperty("dateOfBirth")]
		public DateTime? DateOfBirth
		{
			get;
			set;
		}

		[JsonProperty("account")]
		public Account Account
		{
			get;
			set;
		}

		[JsonProperty("homeSummary")]
		public HomeSummary HomeSummary
		{
			get;
			set;
		}

		[JsonProperty("rtTrainingLevel")]
		public RtTrainingLevel RtTrainingLevel
		{
			get;
			set;
		}

		/// <summary>
		/// The nullable flags stay null when their key is absent, so "not sent" stays distinct from
		/// false.
		/// </summary>
		[JsonProperty("isLatestTandCAccepted")]
		public bool? IsLatestTandCAccepted
		{
			get;
			set;
		}

		[JsonProperty("needsSteadiAssessment")]
		public bool? NeedsSteadiAssessment
		{
			get;
			set;
		}

		/// <summary>
		/// The property name differs from its key: IsContactConfirmed reads and writes
		/// isContactInfoConfirmed.
		/// </summary>
		[JsonProperty("isContactInfoConfirmed")]
		public bool? IsContactConfirmed
		{
			get;
			set;
		}

        [JsonProperty("trainingDaysCount")]
        public int? TrainingDaysCount
        {
            get;
            set;
        }

        [JsonProperty("latestTraining")]
        public DateTimeOffset? LatestTraining
        {
            get;
            set;
        }

		[JsonProperty("deviceDetails")]
		public string DeviceDetails
		{
			get;
			set;
		}

		[JsonProperty("dailyReminder")]
		public bool? DailyReminder
		{
			get;
			set;
		}
        
		[JsonProperty("dailyReminderTime")]
		public int? DailyReminderTime
		{
			get;
			set;
		}

        [JsonProperty("ethnicity")]
        public string Ethnicity
        {
            get;
            set;
        }
	}
}
