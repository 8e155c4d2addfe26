/*
 * JSON model for one blurb: a subheader, text, labels for the next and previous actions, and an
 * SVG override string.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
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

        /// <summary>
        /// Holds whatever string arrives under svgOverride, and stays null when the key is absent.
        /// </summary>
        [JsonProperty("svgOverride")]
        public string SvgOverride { get; set; }
    }
}
