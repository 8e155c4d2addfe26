/*
 * Result data for a training session: a promotion flag with the next level code, a message, trivia
 * state, blurbs in plain-string and BlurbModel form, a blurb icon and a flag enabling a feedback
 * request.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using Newtonsoft.Json;


namespace RenneDex.Models.BranelinAPI
{
	public class TrainingSessionResponseModel
	{
		[JsonProperty("promotion")]
		public bool Promotion
		{
			get;
			set;
		}

		[JsonProperty("nextTrainingLevelCode")]
		public string NextTrainingLevelCode
		{
			get;
			set;
		}

		[JsonProperty("message")]
		public string Message
		{
			get;
			set;
		}

		/// <summary>
		/// Typed as object, so the trivia state arrives as a JObject or null, not as a
		/// TriviaGameState.
		/// </summary>
		[JsonProperty("triviaGameState")]
		public object TriviaGameState
		{
			get;
			set;
		}

		[JsonProperty("blurbs")]
		[UsedImplicitly]
		public List<string> ObsoleteBlurbs
		{
			get;
			set;
		}

		[JsonProperty("blurbModels")]
		[UsedImplicitly]
		public List<BlurbModel> Blurbs
		{
			get;
			set;
		}

		[JsonProperty("blurbIcon")]
		public string BlurbIcon
		{
			get;
			set;
		}

        /// <summary>
        /// Only this attribute links the property to the differently named JSON key.
        /// </summary>
        [JsonProperty("isPostFeedBackNPSRequestEnabled")]
        public bool IsNpsRequestEnabled
        {
            get;
            set;
        }
	}
}
