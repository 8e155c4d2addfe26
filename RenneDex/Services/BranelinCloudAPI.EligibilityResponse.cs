/*
 * Turns a failed eligibility-check HTTP call into an EligibilityCheckResponse when the server put
 * results in a 404 or 403 body, and otherwise yields null. It also holds the enums used with those
 * results and the mapping from a response's match type to the sign-in outcome. A 404 body is
 * returned as sent, while a 403 body is returned with IsEligible forced to false. In both cases
 * the body must parse as an object with a userId key before it is read into the typed model.
 */
using Flurl.Http;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Reads the eligibility check results from the error response of a failed eligibility check request.
        /// </summary>
        /// <param name="ex">The exception thrown by the eligibility check request.</param>
        /// <returns>Task with EligibilityCheckResponse read from the error response; or, NULL if the response holds no user.</returns>
        private async Task<EligibilityCheckResponse> GetEligibilityFromErrorResponse(FlurlHttpException ex)
        {
            // A 404 can still carry eligibility results. The body is first parsed untyped to check
            // that it is an object holding userId, and only then deserialised into
            // EligibilityCheckResponse.
            if (ex.Call?.Response?.ResponseMessage?.StatusCode == HttpStatusCode.NotFound)
            {
                dynamic errorBody = await ex.GetResponseJsonAsync();
                // A body that does not parse into an ExpandoObject has no keys to check, so it is
                // treated as having no user.
                if (!(errorBody is ExpandoObject))
                {
                    return null;
                }

                if (!((IDictionary<string, object>)errorBody).ContainsKey("userId"))
                {
                    return null;
                }

                return await ex.GetResponseJsonAsync<EligibilityCheckResponse>();
            }

            // A 403 can also carry results, but its content may be empty. The raw text is read and
            // checked before any JSON parsing is tried.
            if (ex.Call?.Response?.ResponseMessage?.StatusCode == HttpStatusCode.Forbidden && ex.Call?.Response?.ResponseMessage?.Content != null)
            {
                var content = await ex.Call.Response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);
                if (!string.IsNullOrEmpty(content))
                {
                    dynamic errorBody = await ex.GetResponseJsonAsync();
                    if (errorBody is ExpandoObject)
                    {
                        if (!((IDictionary<string, object>)errorBody).ContainsKey("userId"))
                        {
                            return null;
                        }

                        var result = await ex.GetResponseJsonAsync<EligibilityCheckResponse>();
                        if (result != null)
                        {
                            // A 403 means the user is not eligible whatever the body says, so
                            // IsEligible is overwritten here. In the 404 branch it is left as the
                            // server sent it.
                            result.IsEligible = false;
                            return result;
                        }
                    }
                }
            }

            // Any other status, a missing response, or a 403 without a usable body with a userId
            // ends here with null.
            return null;
        }

        /// <summary>
        /// White, Grey and Black take 0 to 2 and Error takes 3. OK is another name for 0, so it
        /// compares equal to White.
        /// </summary>
        public enum AppCompatibilityEnum
        {
            White = 0,
            Grey = 1,
            Black = 2,
            Error = 3,
            // The app may run as it is.
            OK = White,
        }

        /// <summary>
        /// What the sign-in screens do with an e-mail address, read from the eligibility check.
        /// </summary>
        public enum UserLookupResult
        {
            NewUser,
            ReturningUser,
            UnenrolledUser,
            EnrolledUser,
        }

        /// <summary>
        /// Normal maps to ReturningUser. Confirmed, Preliminary and Multiple map to EnrolledUser.
        /// None and Mismatch map to UnenrolledUser. A null response, a null MatchType or any other
        /// value falls to NewUser.
        /// </summary>
        public static UserLookupResult ToUserLookupResult(EligibilityCheckResponse response)
        {
            switch (response?.MatchType)
            {
                case UserEligibilityMatchType.Normal:
                    return UserLookupResult.ReturningUser;
                case UserEligibilityMatchType.Confirmed:
                case UserEligibilityMatchType.Preliminary:
                case UserEligibilityMatchType.Multiple:
                    return UserLookupResult.EnrolledUser;
                case UserEligibilityMatchType.None:
                case UserEligibilityMatchType.Mismatch:
                    return UserLookupResult.UnenrolledUser;
                default:
                    return UserLookupResult.NewUser;
            }
        }

        public enum Gender
        {
            Undefined = 0,
            Female = 1,
            Male = 2,
            GenderDiverse = 3,
            Rather_not_say = 4,
            // Not yet chosen: the same as Undefined.
            Unspecified = Undefined,
            /// <summary>
            /// Undeclared is a third name for 0, so Undefined, Unspecified and Undeclared all
            /// compare equal.
            /// </summary>
            Undeclared = Undefined,
        }
    }
}
