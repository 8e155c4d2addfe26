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
            if (ex.Call?.Response?.ResponseMessage?.StatusCode == HttpStatusCode.NotFound)
            {
                dynamic errorBody = await ex.GetResponseJsonAsync();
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
                            result.IsEligible = false;
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        public enum AppCompatibilityEnum
        {
            White = 0,
            Grey = 1,
            Black = 2,
            Error = 3,
        }

        public enum Gender
        {
            Undefined = 0,
            Female = 1,
            Male = 2,
            GenderDiverse = 3,
        }
    }
}
