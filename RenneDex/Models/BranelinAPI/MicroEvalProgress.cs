/*
 * Holds a micro evaluation progress report read from JSON: a list of single test results plus
 * summary figures such as targets, the first and maximum results, an estimated percentile and a
 * fall risk label.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace RenneDex.Models.BranelinAPI
{
	public class MicroEvalProgress
	{
		[JsonProperty("evalResults")]
		public List<EvalResults> EvalResults { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		[JsonProperty("targetSitToStandReps")]
		public int? TargetSitToStandReps { get; set; }

		[JsonProperty("estimatedPercentile")]
		public int? EstimatedPercentile { get; set; }

		[JsonProperty("estimatedFallRisk")]
		public string EstimatedFallRisk { get; set; }

		[JsonProperty("firstResult")]
		public double? FirstResult { get; set; }

		[JsonProperty("maxResult")]
		public double? MaxResult { get; set; }

		[JsonProperty("targetZoneMinimum")]
		public int? TargetZoneMinimum { get; set; }

		[JsonProperty("targetZoneMaximum")]
		public int? TargetZoneMaximum { get; set; }
	}

	/// <summary>
	/// One test record; Result is not nullable, so a missing result reads as 0, while the reps and
	/// duration stay null when absent.
	/// </summary>
	public class EvalResults
	{
		[JsonProperty("testTime")]
		public DateTime TestTime { get; set; }

		[JsonProperty("evalCode")]
		public string EvalCode { get; set; }

		[JsonProperty("result")]
		public long Result { get; set; }

		[JsonProperty("actualReps")]
		public long? ActualReps { get; set; }

		[JsonProperty("actualDurationSecs")]
		public long? ActualDurationSecs { get; set; }
	}
}
