/*
 * Maps JSON keys companyName and companyDisplayName onto two string properties of a company entry.
 */
using Newtonsoft.Json;

namespace RenneDex.Models.BranelinAPI
{
	public class EligibilityCompany
	{
		[JsonProperty("companyName")]
		public string CompanyName { get; set; }

		[JsonProperty("companyDisplayName")]
		public string CompanyDisplayName { get; set; }
	}
}
