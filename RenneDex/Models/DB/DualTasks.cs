/*
 * Holds a JSON payload with a timestamp, a list of active dual task strings and the full task
 * definitions; unlike its neighbors, it maps to no table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenneDex.Models.DB
{
    public class DualTasks
    {
		[JsonProperty("timeStamp")]
		public DateTimeOffset TimeStamp { get; set; }

		[JsonProperty("activeDualTasks")]
		public List<string> ActiveDualTasks { get; set; }

		[JsonProperty("dualTasksWithContent")]
		public List<DualTasksWithContent> DualTasksWithContent { get; set; }

	}
}
