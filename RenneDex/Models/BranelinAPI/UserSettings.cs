/*
 * Carries a user's settings: time zone, culture, app version, reminder setup and training
 * commitments, with a list of reminders by type.
 */
using Newtonsoft.Json;
using static RenneDex.Services.BranelinCloudAPI;
using System;
using System.Collections.Generic;

namespace RenneDex.Models.BranelinAPI
{
	public class UserSettings
	{
		public string TimeZone { get; set; }
		public DateTime? ReminderTime { get; set; }

		public string AppVersion { get; set; }

		public int? CountdownTime { get; set; }
		public bool? ReminderEnabled { get; set; }

		public string CultureCode { get; set; }

		public List<UserReminderSettingModel> Reminders { get; set; }

		public int? BalanceTrainingCommitment { get; set; }
		public int? BladderTrainingCommitment { get; set; }
		public Gender? BladderAnatomicalPreference { get; set; }
	}

	public class UserReminderSettingModel
	{
		public bool Enabled { get; set; }
		/// <summary>
		/// A time of day as a TimeSpan, unlike the DateTime? ReminderTime in UserSettings.
		/// </summary>
		public TimeSpan ReminderTime { get; set; }

		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public UserReminderType ReminderType { get; set; }

		/// <summary>
		/// Each day is written as its name, such as Monday; the default empty array means no days
		/// when none are given.
		/// </summary>
		[JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; set; } = Array.Empty<DayOfWeek>();
	}
}
