/*
 * JSON shape of a user account, with its user name, email and phone number mapped from camelCase
 * keys.
 */
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
	[JsonObject("account")]
	public class Account
	{
		[JsonProperty("userName")]
		public string Username
		{
			get;
			set;
		}

		[JsonProperty("email")]
		public string Email
		{
			get;
			set;
		}

		[JsonProperty("phoneNumber")]
		public string Phone
		{
			get;
			set;
		}
	}
}
