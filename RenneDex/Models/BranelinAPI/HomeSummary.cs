/*
 * Summary payload holding blurbs in both plain-string and BlurbModel form, a blurb icon, and usage
 * history keyed by date.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
    [JsonObject("homeSummary")]
    public class HomeSummary
    {
        [JsonProperty("blurbs")]
        [UsedImplicitly]
        public List<string> ObsoleteBlurbs { get; set; }

        [JsonProperty("blurbModels")]
        [UsedImplicitly]
        public List<BlurbModel> Blurbs { get; set; }

        [JsonProperty("blurbIcon")]
        [UsedImplicitly]
        public string BlurbIcon { get; set; }

        /// <summary>
        /// Newtonsoft parses each JSON property name into a DateTime key, so every key must be a
        /// date string it can parse.
        /// </summary>
        [JsonProperty("usageHistory")]
        public Dictionary<DateTime, string> UsageHistory { get; set; }
    }
}
