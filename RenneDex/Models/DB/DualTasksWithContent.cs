/*
 * Serves as both the JSON shape of a dual task and a row of the SQLite table DualTasks, so one
 * instance can be deserialized and then stored; each field carries matching Column and
 * JsonProperty names.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace RenneDex.Models.DB
{
    [Table("DualTasks")]
    public class DualTasksWithContent
    {
		/// <summary>
		/// A Guid primary key, so storing a second task with the same id conflicts.
		/// </summary>
		[PrimaryKey,Column("Id"), JsonProperty("id")]
		public Guid Id { get; set; }

		[Column("code"),JsonProperty("code")]
		public string Code { get; set; }

		[Column("type"), JsonProperty("type")]
		public string Type { get; set; }

		[Column("name"), JsonProperty("name")]
		public string Name { get; set; }

        /// <summary>
        /// Both difficulty bounds are nullable, so a task may have neither, one or both limits.
        /// </summary>
        [Column("minDifficulty"), JsonProperty("minDifficulty")]
        public int? MinDifficulty { get; set; }

		[Column("maxDifficulty"), JsonProperty("maxDifficulty")]
		public int? MaxDifficulty { get; set; }

		[Column("minimumDuration"), JsonProperty("minimumDuration")]
		public int? MinimumDuration { get; set; }

		[Column("isEnabled"), JsonProperty("isEnabled")]
		public bool? IsEnabled { get; set; }

		[Column("isEnabledClass"), JsonProperty("isEnabledClass")]
		public bool? IsEnabledClass { get; set; }

		[Column("isEnabledAtHome"), JsonProperty("isEnabledAtHome")]
		public bool? IsEnabledAtHome { get; set; }

		[Column("sortIndex"), JsonProperty("sortIndex")]
		public int? SortIndex { get; set; }

		[Column("activeStartDate"), JsonProperty("activeStartDate")]
		public DateTime? ActiveStartDate { get; set; }

		[Column("activeDurationDays"), JsonProperty("activeDurationDays")]
		public int? ActiveDurationDays { get; set; }

		[Column("questionStructure"), JsonProperty("questionStructure")]
		public string? QuestionStructure { get; set; }

		/// <summary>
		/// These are not nullable, so a payload without these dates leaves the default
		/// DateTimeOffset value.
		/// </summary>
		[Column("dateCreated"), JsonProperty("dateCreated")]
		public DateTimeOffset DateCreated { get; set; }

		[Column("dateLastUpdated"), JsonProperty("dateLastUpdated")]
		public DateTimeOffset DateLastUpdated { get; set; }

		/// <summary>
		/// Ignore keeps the trivia items out of the table, so they exist only on objects read from
		/// JSON and are null after a database read.
		/// </summary>
		[Ignore,JsonProperty("cognitiveTriviaItemModels")]
		public List<CognitiveTriviaItemModel> CognitiveTriviaItemModels { get; set; }
    }
}
