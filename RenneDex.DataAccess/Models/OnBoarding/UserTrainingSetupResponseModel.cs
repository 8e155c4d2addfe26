/*
 * Extends the training setup model with the blurbs that come back with a setup response, read from
 * the JSON key "blurbs".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models.OnBoarding
{
    public class UserTrainingSetupResponseModel : UserTrainingSetupModel
    {
        [JsonProperty("blurbs")]
        public List<BlurbModel> Blurbs { get; set; }
    }
}
