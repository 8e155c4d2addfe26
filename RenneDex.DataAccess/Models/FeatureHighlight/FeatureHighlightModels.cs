/*
 * Holds a feature highlight view history read from JSON. The key featureHighlightHistories lists
 * items, each with a viewDate and the highlight headers under featureHighlightHeaders, which land
 * in the property FeatureHeaders.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models.FeatureHighlight
{
    public class FeatureHighlightHistoryItem
    {
        [JsonProperty("viewDate")]
        public DateTime ViewDate { get; set; }

        [JsonProperty("featureHighlightHeaders")]
        public IEnumerable<string> FeatureHeaders { get; set; }
    }

    public class FeatureHighlightHistory
    {
        [JsonProperty("featureHighlightHistories")]
        public IEnumerable<FeatureHighlightHistoryItem> FeatureHighlights { get; set; }
    }
}
