/*
 * Describes one feature highlight as read from JSON: an enabled flag, headline, description,
 * minimum app version and feature flag key. It also carries an image held as base64 text, whose
 * format ImageType names.
 */
using System;
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models.FeatureHighlight
{
    public class FeatureHighlights
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("headline")]
        public string Headline { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("minimumAppVersion")]
        public string MinimumAppVersion { get; set; }

        [JsonProperty("featureFlagKey")]
        public string FeatureFlagKey { get; set; }

        /// <summary>
        /// With no converter attribute, this is written as a number, and a missing key leaves None
        /// (0).
        /// </summary>
        [JsonProperty("imageType")]
        public ImageType ImageType { get; set; }

        [JsonProperty("imageBase64")]
        public string ImageBase64 { get; set; }
    }
}
