/*
 * Tells the app from JSON whether to prompt a change of training level, which level comes next,
 * and the blurbs for each outcome.
 */
using Newtonsoft.Json;
using RenneDex.DataAccess.Models;


namespace RenneDex.Models.BranelinAPI
{
	public class PromptLevelChangeResponse
	{
		/// <summary>
		/// Read from the JSON key PromptLevelChange.
		/// </summary>
		[JsonProperty("PromptLevelChange")]
		public bool ShouldShowPrompt { get; set; }

		[JsonProperty("NextLevelCode")]
		public string NextTrainingLevelCode { get; set; }

		[JsonProperty("PromptBlurb")]
		public BlurbModel PromptBlurb { get; set; }

		[JsonProperty("ConfirmBlurb")]
		public BlurbModel ConfirmBlurb { get; set; }

		[JsonProperty("CancelBlurb")]
		public BlurbModel CancelBlurb { get; set; }

		[JsonProperty("NoPromptBlurb")]
		public BlurbModel NoPromptBlurb { get; set; }
	}
}
