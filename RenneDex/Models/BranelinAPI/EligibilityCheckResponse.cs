/*
 * Carries the result of an eligibility check as read from JSON: whether the user is eligible,
 * which company matched and how, the eligible companies, and any rejection reason or error
 * details.
 */
using Newtonsoft.Json;
using RenneDex.DataAccess.Models.Eligibility;
using System;
using System.Collections.Generic;
using RenneDex.DataAccess.Models;


namespace RenneDex.Models.BranelinAPI
{
	public class EligibilityCheckResponse
	{
		[JsonProperty("isEligible")]
		public bool? IsEligible { get; set; }

		[JsonProperty("companyName")]
		public string CompanyName { get; set; }

		[JsonProperty("companyDisplayName")]
		public string CompanyDisplayName { get; set; }

		[JsonProperty("userId")]
		public Guid? UserId { get; set; }

		/// <summary>
		/// Bound to the JSON key eligibleCompanyModels, not to a key matching the property name.
		/// </summary>
		[JsonProperty("eligibleCompanyModels")]
		public List<EligibilityCompany> EligibilityCompanies { get; set; }

		[JsonProperty("hasReferralSource")]
		public bool? HasReferralSource { get; set; }

		[JsonProperty("reference")]
		public string Reference { get; set; }

		[JsonProperty("matchType")]
		public UserEligibilityMatchType? MatchType { get; set; }

		/// <summary>
		/// Null when MatchType is null; otherwise the enum member's name.
		/// </summary>
		public string MatchTypeText => MatchType?.ToString();

		/// <summary>
		/// There is no JsonProperty here or on the error model's fields, so Newtonsoft binds them
		/// by their property names.
		/// </summary>
		public UserEligibilityErrorModel Error { get; set; }

		[JsonProperty("apiRejectionReason")]
		public ApiRejectionReason ApiRejectionReason { get; set; }
	}

	public class UserEligibilityErrorModel
	{
		public string ErrorCode { get; set; }
		public string ErrorHeader { get; set; }
		public string ErrorBody { get; set; }
		public string ErrorTrailer { get; set; }
	}
}
