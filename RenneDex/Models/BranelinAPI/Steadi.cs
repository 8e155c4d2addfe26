/*
 * Records one questionnaire attempt for a user at a test time: yes/no answers to questions 1 to 12
 * with some follow-ups, a numeric score, and multi-choice answers to questions 13 to 15 using
 * SteadiResponseType.
 */
using Newtonsoft.Json;
using System;


namespace RenneDex.Models.BranelinAPI
{
    public class Steadi
    {
		[JsonProperty("Id")]
		public Guid Id { get; set; }
		
		[JsonProperty("UserId")]
		public Guid UserId { get; set; }

		[JsonProperty("TestTime")]
		public DateTime TestTime { get; set; }

		[JsonProperty("AssessmentVersion")]
		public string AssessmentVersion { get; set; }

		[JsonProperty("Response01")]
		public bool? Response01 { get; set; }

		/// <summary>
		/// Follow-up answers use a lowercase letter in the JSON key and an uppercase one in the
		/// property name.
		/// </summary>
		[JsonProperty("Response01b")]
		public bool? Response01B { get; set; }

		[JsonProperty("Response02")]
		public bool? Response02 { get; set; }

		[JsonProperty("Response03")]
		public bool? Response03 { get; set; }

		[JsonProperty("Response03b")]
		public bool? Response03B { get; set; }

		[JsonProperty("Response04")]
		public bool? Response04 { get; set; }

		[JsonProperty("Response05")]
		public bool? Response05 { get; set; }

		[JsonProperty("Response06")]
		public bool? Response06 { get; set; }

		[JsonProperty("Response07")]
		public bool? Response07 { get; set; }

		[JsonProperty("Response08")]
		public bool? Response08 { get; set; }

		[JsonProperty("Response09")]
		public bool? Response09 { get; set; }

		[JsonProperty("Response10")]
		public bool? Response10 { get; set; }

		[JsonProperty("Response11")]
		public bool? Response11 { get; set; }

		[JsonProperty("Response12")]
		public bool? Response12 { get; set; }

		/// <summary>
		/// Not nullable and starts at 0, so a payload without Score keeps 0.
		/// </summary>
		[JsonProperty("Score")]
		public long Score { get; set; } = 0L;

		/// <summary>
		/// Null means no answer was given; otherwise it holds one of the four enum values.
		/// </summary>
		[JsonProperty("Response13")]
		public SteadiResponseType? Response13 { get; set; }

		[JsonProperty("Response13b")]
		public SteadiResponseType? Response13B { get; set; }

		[JsonProperty("Response13c")]
		public SteadiResponseType? Response13C { get; set; }

		[JsonProperty("Response14")]
		public SteadiResponseType? Response14 { get; set; }

		[JsonProperty("Response15")]
		public SteadiResponseType? Response15 { get; set; }

		/// <summary>
		/// No StringEnumConverter is applied, so these values travel as their numbers, and changing
		/// the 0 to 3 values changes what is read and written.
		/// </summary>
		public enum SteadiResponseType
		{
			No = 0,
			Yes = 1,
			DontHave = 2,
			NotSure = 3
		}
    }
}
