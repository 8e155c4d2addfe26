/*
 * Tracks four completion flags for the training introduction; each is a non-nullable bool, so a
 * key missing from the JSON reads as false.
 */
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
	public class TrainingIntroState
	{
		[JsonProperty("introComplete")]
		public bool IntroComplete { get; set; }

		[JsonProperty("personalizeComplete")]
		public bool PersonalizeComplete { get; set; }

		[JsonProperty("notificationTimeSet")]
		public bool NotificationTimeSet { get; set; }

		[JsonProperty("healthQuestionsComplete")]
		public bool HealthQuestionsComplete { get; set; }
	}
}
