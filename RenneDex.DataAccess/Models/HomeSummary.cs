/*
 * Home screen data mapped to JSON: blurbs in two forms, an icon, usage history keyed by date, and
 * a commitment value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    [JsonObject("homeSummary")]
    public class HomeSummary
    {
        /// <summary>
        /// Reads the plain-string blurbs key; Blurbs reads blurbModels.
        /// </summary>
        [JsonProperty("blurbs")]
        public List<string> ObsoleteBlurbs { get; set; }

        [JsonProperty("blurbModels")]
        public List<BlurbModel> Blurbs { get; set; }

        [JsonProperty("blurbIcon")]
        public string BlurbIcon { get; set; }

        [JsonProperty("usageHistory")]
        public Dictionary<System.DateTime, string> UsageHistory { get; set; }

        public int? Commitment { get; set; }
    }
}
