/*
 * Maps a token response from JSON and adds an expiry time worked out locally from when the object
 * was built.
 */
using System;
using Newtonsoft.Json;


namespace RenneDex.Models.BranelinAPI
{
	[JsonObject]
	public class AccessToken
	{
		[JsonProperty("access_token")]
		public string? Accesstoken { get; set; }

		[JsonProperty("token")]
		public string? Token { get; set; }
		
		[JsonProperty("refresh_token")]
		public string? RefreshToken { get; set; }

		[JsonProperty("expires_in")]
		public int? ExpiresIn { get; set; }

		/// <summary>
		/// Set once at construction, so a null ExpiresIn makes ExpiresGMT equal the construction
		/// time.
		/// </summary>
		private readonly DateTime _received = DateTime.UtcNow;

		// When the token expires (UTC): ExpiresIn seconds after it was received.
		[JsonIgnore]
		public DateTime ExpiresGMT => _received.AddSeconds(ExpiresIn ?? 0);

		public int? StatusCode { get; set; }

		public string? ExceptionMessage { get; set; }
	}
}
