/*
 * An error's HTTP status and message; only Message has a JsonProperty name, message.
 */
using Newtonsoft.Json;
using System.Net;

namespace RenneDex.DataAccess.Models
{
    [JsonObject]
    public class ErrorMessage
    {
        public HttpStatusCode HttpStatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
