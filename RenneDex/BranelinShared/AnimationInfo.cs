/*
 * Holds an animation's id and version strings, mapped to identically named JSON properties.
 */
using Newtonsoft.Json;

namespace RenneDex.BranelinShared
{
    [JsonObject("AnimationInfo")]
    public class AnimationInfo
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }
    }
}
