/*
 * Describes a subscription group with its identifier, name, channel and status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenneDex.Models.BranelinAPI
{
    public class SubscriptionGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Reads and writes the enum as its member name instead of a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SubscriptionChannel Channel { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SubscriptionStatus Status { get; set; }
    }
}
