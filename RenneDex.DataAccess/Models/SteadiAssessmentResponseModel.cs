using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    /// <summary>
    /// The steadi activity doesn't need more all other than blurbs.
    /// </summary>
    /// <remarks>
    /// Prompted extraction of blurb icon and model class.
    /// </remarks>
    public class SteadiAssessmentResponseModel
    {
        [JsonProperty("blurbs")]
        public List<BlurbModel> Blurbs { get; set; }

        [JsonProperty("blurbIcon")]
        public string BlurbIcon { get; set; }
    }
}
