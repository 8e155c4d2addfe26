/*
 * One blurb: a subheader, body text, labels for next and previous actions, and an SVG override
 * string, each mapped to its JSON key.
 */
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models
{
    public class BlurbModel
    {
        [JsonProperty("subHeader")]
        public string Subheader { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("nextActionText")]
        public string NextActionText { get; set; }

        [JsonProperty("previousActionText")]
        public string PreviousActionText { get; set; }

        [JsonProperty("svgOverride")]
        public string SvgOverride { get; set; }
    }
}
