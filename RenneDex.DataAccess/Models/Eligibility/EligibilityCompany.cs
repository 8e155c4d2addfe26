/*
 * Maps one company from the JSON keys companyName and companyDisplayName to its name and its
 * display name.
 */
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models.Eligibility
{
    public class EligibilityCompany
    {
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("companyDisplayName")]
        public string CompanyDisplayName { get; set; }
    }
}
