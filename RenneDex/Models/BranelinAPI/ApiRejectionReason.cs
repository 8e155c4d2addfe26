/*
 * Title and body text of a rejection reason, read from the "title" and "body" keys.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
    public class ApiRejectionReason
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
