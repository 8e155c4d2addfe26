/*
 * Pairs an HTTP status code with the error text from JSON key message.
 */
using System.Net;
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
	[JsonObject]
	public class ErrorMessage
	{
		public HttpStatusCode HttpStatusCode { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
