/*
 * Wraps the server's per-user subscription, commitment, micro-evaluation, training-state and
 * feature-flag endpoints, plus an auth-status check and a password reset. Each method builds one
 * URL under ApiServerUrl with Flurl. It then sends the request inside a Polly policy from
 * PollyConfig, passing a Context that carries _debugService. Every method catches all exceptions,
 * logs them through _debugService (usually with the user id from _dataCache.Me), and returns a
 * fallback: null, 0, CommitmentStatus.Unknown, false or an error tuple. Callers therefore cannot
 * tell a failure from an empty answer. Feature-flag results are kept in the shared _cache for
 * _cacheDuration. The commitment update evicts the home-summary entry that
 * GetProgramTrainingSummary fills, and also evicts the user-settings entry.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services.Polly;
using RenneDex.Strings;
using Polly;
using Xamarin.Essentials;
using NullValueHandling = Flurl.NullValueHandling;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        // Api Methods
        public async Task<IReadOnlyList<SubscriptionGroup>?> GetUserSubscription(string token)
        {
            // Builds ApiServerUrl/Me/SubscriptionGroups. PutUserSubscription writes to this same
            // endpoint.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "SubscriptionGroups");
            // Stays null unless the request completes, so null is the result both for a failed
            // call and for a call that never reached the assignment.
            IReadOnlyList<SubscriptionGroup>? response = null;

            try
            {
                // The policy receives this Context holding the debug service under the key
                // "EventService"; the lambda itself ignores its context argument.
                var context = new Context { { "EventService", _debugService } };
                // The whole request, headers included, runs inside the policy delegate, so each
                // execution of the delegate builds and sends a fresh request.
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async _ =>
                {
                    // A new FlurlRequest is built on each execution and copies the shared
                    // _request.Settings, so whatever is configured on _request applies here too.
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // Accept-Language carries the two-letter code of AppResources.Culture, for
                    // example "fr"; when no culture is set it falls back to "en-US".
                    // ConfigureAwait(true) resumes on the captured context.
                    var webResponse = await request.WithHeader("Content-Type", "application/json")
                                                    .WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .WithOAuthBearerToken(token)
                                                    .GetJsonAsync<IReadOnlyList<SubscriptionGroup>>()
                                                    .ConfigureAwait(true);

                    // The assignment happens inside the lambda because this ExecuteAsync overload
                    // returns no value.
                    response = webResponse;
                }, context);
            }
            catch (FlurlHttpException e)
            {
                // Both catch blocks do the same thing. USERID is null when _dataCache.Me has not
                // been loaded.
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return response;
        }

        /// <summary>
        /// Sends the whole list as the JSON body of a PUT. Failures are only logged, so the method
        /// returns normally whether or not the server accepted the list.
        /// </summary>
        public async Task PutUserSubscription(string token, IReadOnlyList<SubscriptionGroup> subscriptionGroups)
        {
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "SubscriptionGroups");

            try
            {
                var context = new Context { { "EventService", _debugService } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async _ =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    await request.WithHeader("Content-Type", "application/json")
                                  .WithHeader("Accept", "application/json")
                                  .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                  .WithOAuthBearerToken(token)
                                  .PutJsonAsync(subscriptionGroups)
                                  .ConfigureAwait(true);
                }, context);
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Reads the user's commitment tally for one program. Returns 0 on any failure, which is
        /// the same value as a real zero tally.
        /// </summary>
        public async Task<int> GetUserCommitmentTallyAsync(string token, string program)
        {
            // NameOnly means a null program still sends the parameter name with no value. For
            // example, "Bladder" gives .../Me/Commitments/Tally?programName=Bladder, while null
            // gives ...?programName.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "Commitments", "Tally")
                                           .SetQueryParam("programName", program, NullValueHandling.NameOnly);
            // This is the fallback returned when the request fails.
            var response = 0;

            try
            {
                var context = new Context { { "EventService", _debugService } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async (Context context) =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    var webResponse = await request.WithHeader("Content-Type", "application/json")
                                                    .WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .WithOAuthBearerToken(token)
                                                    .GetJsonAsync<int>()
                                                    .ConfigureAwait(true);

                    response = webResponse;
                }, context);
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return response;
        }

        /// <summary>
        /// Same request pattern as the tally, but the body is deserialized into the
        /// CommitmentStatus enum.
        /// </summary>
        public async Task<CommitmentStatus> GetCommitmentStatusAsync(string token, string program)
        {
            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "Commitments", "Status")
                                           .SetQueryParam("programName", program, NullValueHandling.NameOnly);

            // Unknown is returned whenever the request or deserialization throws.
            var response = CommitmentStatus.Unknown;

            try
            {
                var context = new Context { { "EventService", _debugService } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async (Context context) =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // No ConfigureAwait is used here, which leaves the default behaviour of
                    // resuming on the captured context.
                    var webResponse = await request.WithHeader("Content-Type", "application/json")
                                                    .WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .WithOAuthBearerToken(token)
                                                    .GetJsonAsync<CommitmentStatus>();

                    response = webResponse;
                }, context);
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return response;
        }

        /// <summary>
        /// Sends the program and the new commitment value as query parameters in a PUT with no
        /// body. For example, program "X" and commitment 3 produce
        /// .../Me/Commitments?programName=X&amp;commitment=3.
        /// </summary>
        public async Task PutCommitmentUpdateAsync(string token, string program, int commitment)
        {
            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "Commitments")
                                           .SetQueryParam("programName", program, NullValueHandling.NameOnly)
                                           .SetQueryParam("commitment", commitment, NullValueHandling.NameOnly);
            // Eviction happens before the request and also when the request later fails. The key
            // is HomeSummaryCacheKey followed by CurrentProgramId(), the same key
            // GetProgramTrainingSummary reads, so the next summary read fetches again.
            _cache.Remove($"{HomeSummaryCacheKey}{CurrentProgramId()}");
            // Removes the cached user settings so the next read does not see values from before
            // the commitment change.
            _cache.Remove(UserSettingsCacheKey);

            try
            {
                var context = new Context { { "EventService", _debugService } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async (Context context) =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // PutAsync(null) sends the PUT with no content; the server reads everything
                    // from the query string.
                    await request.WithHeader("Content-Type", "application/json")
                                   .WithHeader("Accept", "application/json")
                                   .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                   .WithOAuthBearerToken(token)
                                   .PutAsync(null);
                }, context);
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Returns the micro-evaluation progress for one check-in code. It returns null for a blank
        /// token or for any failure.
        /// </summary>
        public async Task<MicroEvalProgress?> GetMeMicroEvalProgress(string token, string checkinCode)
        {
            // A null, empty or whitespace-only token short-circuits without any request or log
            // entry.
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }
            
            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "MicroEvalProgress");

            MicroEvalProgress? response = null;
            try
            {
                // Unlike the earlier methods, this Context also carries _dataCache under
                // "DataCache" for the policy's use.
                var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // This is a GET with no body, so only Accept is set. The code goes in
                    // evaluationCode, and a null code sends the bare parameter name.
                    var webResponse = await request.WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .WithOAuthBearerToken(token)
                                                    .SetQueryParam("evaluationCode", checkinCode, NullValueHandling.NameOnly)
                                                    .GetJsonAsync<MicroEvalProgress>()
                                                    .ConfigureAwait(true);

                    response = webResponse;
                }, context);
            }
            catch (FlurlHttpException e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetMeMicroEvalProgress" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                // Explicitly resets to null so that a failure always yields null.
                response = null;
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetMeMicroEvalProgress" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Returns the user's feature flags as name-to-boolean pairs, cached per token.
        /// </summary>
        public async Task<Dictionary<String, Boolean>?> GetFeatureFlagsAsync(string token)
        {
            // Only null is rejected here. An empty token goes ahead and uses the cache key
            // "getFeatureFlagsCacheKey" with nothing appended.
            if (token == null)
            {
                return null;
            }

            Dictionary<String, Boolean>? response;

            // The key ends with the token itself, so a new token misses the cache and fetches
            // fresh flags. IMemoryCache.Get returns null on a miss.
            response = _cache.Get<Dictionary<String, Boolean>>("getFeatureFlagsCacheKey" + token);

            if (response != null)
            {
                return response;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "FeatureFlags");

            try
            {
                var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    var webResponse = await request.WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .WithOAuthBearerToken(token)
                                                    .GetJsonAsync<Dictionary<string, bool>>()
                                                    .ConfigureAwait(true);

                    // The response is stored in the cache only after a successful fetch inside the
                    // delegate. A failed call caches nothing, so the next call tries the server
                    // again.
                    response = webResponse;

                    // cache the response
                    _cache.Set("getFeatureFlagsCacheKey" + token, response, _cacheDuration);
                }, context);
            }
            catch (FlurlHttpException e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetFeatureFlags" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                // On failure the result is null and nothing is cached.
                response = null;
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetFeatureFlags" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Fetches system-wide feature flags without a bearer token, keyed by a device id or a
        /// persistent anonymous id, and uses NoInternetPolicy instead of the Unauthorized variant.
        /// </summary>
        public async Task<Dictionary<String, Boolean>?> GetSystemFeatureFlags(string deviceId = null)
        {
            // The anonymous id lives in Xamarin.Essentials Preferences. It is created once as a
            // new GUID on the first call and reused on later launches.
            var anonymousId = Preferences.Get("AnonymousId", null);

            if (string.IsNullOrEmpty(anonymousId))
            {
                anonymousId = Guid.NewGuid().ToString();
                Preferences.Set("AnonymousId", anonymousId);
            }

            Dictionary<String, Boolean>? response;

            // The cache key does not include the device id, so while the entry lives it is
            // returned for any deviceId argument.
            response = _cache.Get<Dictionary<String, Boolean>>("getSystemFlagsCacheKey");

            if (response != null)
            {
                return response;
            }

            // The path is System/FeatureFlags/{id}. A non-null deviceId replaces the anonymous id
            // in the URL.
            Url url = new Url(ApiServerUrl).AppendPathSegments("System", "FeatureFlags", deviceId ?? anonymousId);

            try
            {
                var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                // This overload returns the delegate's value, so response is assigned directly
                // from ExecuteAsync.
                response = await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    var webResponse = await request.WithHeader("Accept", "application/json")
                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                    .GetJsonAsync<Dictionary<string, bool>>()
                                                    .ConfigureAwait(true);

                    // cache the response
                    _cache.Set("getSystemFlagsCacheKey", webResponse, _cacheDuration);

                    return webResponse;
                }, context);

            }
            catch (FlurlHttpException e)
            {
                // Logs the anonymous id instead of a user id, since this call is not made with a
                // user token.
                var properties = new Dictionary<string, string> { { "HttpService", "GetSystemFeatureFlags" }, { "AnonymousId", anonymousId } };
                _debugService.TrackError(e, properties);

                response = null;
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetSystemFeatureFlags" }, { "AnonymousId", anonymousId } };
                _debugService.TrackError(e, properties);

                response = null;
            }

            return response;
        }

        /// <summary>
        /// Fetches the training state-machine definition for the current user, passing the local
        /// offset from GMT in hours.
        /// </summary>
        public async Task<NTAStateMachineDefinition?> GetMeTrainingStatesAsync(string token)
        {
            if (token == null)
            {
                return null;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "TrainingStateMachine");
            // TimeSpan.Hours keeps only the whole-hour part. An offset of +05:30 gives 5, and
            // -09:30 gives -9.
            int timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

            NTAStateMachineDefinition? response;
            try
            {
                var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                response = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // The delegate returns the deserialized definition straight back through
                    // ExecuteAsync.
                    return await request.WithHeader("Accept", "application/json")
                                         .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                         .WithOAuthBearerToken(token)
                                         .SetQueryParam("offsetHoursFromGmt", timeZoneOffset, NullValueHandling.NameOnly)
                                         .GetJsonAsync<NTAStateMachineDefinition>()
                                         .ConfigureAwait(true);
                }, context);
            }
            catch (FlurlHttpException e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetMeTrainingStatesAsync" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                // The result is null on any failure.
                response = null;
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { "HttpService", "GetMeTrainingStatesAsync" }, { "USERID", _dataCache.Me?.Id } };
                _debugService.TrackError(e, properties);
                response = null;
            }

            return response;
        }

        //  Auth
        public async Task<bool> IsAuthStatusSuccessAsync(string token)
        {
            Url url;

            // Returns true only when a non-null token gets a success status from Auth/Status. A
            // null token returns false without a request.
            if (token != null)
            {
                url = new Url(ApiServerUrl).AppendPathSegments("Auth", "Status");

                try
                {
                    var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                    // Uses NoInternetPolicy, the same policy variant as GetSystemFeatureFlags.
                    return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };
                        var webResponse = await request.WithHeader("Accept", "application/json")
                                                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                        .WithOAuthBearerToken(token)
                                                        .GetAsync()
                                                        .ConfigureAwait(true);

                        // IsSuccessStatusCode is true for any 2xx status, and the response body is
                        // not read.
                        return webResponse.ResponseMessage.IsSuccessStatusCode;
                    }, context);
                }
                catch (FlurlHttpException e)
                {
                    // Any exception yields false, the same answer as a failed status, and nothing
                    // is logged on either catch path.
                    return false;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns (true, null) on success. Otherwise it returns (false, error), where the error
        /// comes from the response body, from ComposeErrorMessage, or from a local BadRequest
        /// message.
        /// </summary>
        public async Task<Tuple<bool, ErrorMessage>> ResetPasswordAsync(string email, string token, string password, string confirmPassword)
        {
            // All four values must be non-empty before any request is made; otherwise the else
            // branch at the end runs.
            if (
                !string.IsNullOrEmpty(token) &&
                !string.IsNullOrEmpty(email) &&
                !string.IsNullOrEmpty(password) &&
                !string.IsNullOrEmpty(confirmPassword)
                )
            {
                // Targets ApiServerUrl/Me. The false argument only controls encoding of the single
                // segment.
                Url url = new Url(ApiServerUrl).AppendPathSegment("Me", false);

                try
                {
                    var context = new Context { { "EventService", _debugService }, { "DataCache", _dataCache } };
                    return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // The three values go as query parameters named
                        // updateUserAccountRequest.*, and the body is the empty JSON object {}.
                        var webResponse = await request.WithHeader("Content-Type", "application/json")
                                                        .WithHeader("Accept", "application/json")
                                                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                        .WithOAuthBearerToken(token)
                                                        .SetQueryParam("updateUserAccountRequest.password", password, NullValueHandling.NameOnly)
                                                        .SetQueryParam("updateUserAccountRequest.confirmPassword", confirmPassword, NullValueHandling.NameOnly)
                                                        .SetQueryParam("updateUserAccountRequest.email", email, NullValueHandling.NameOnly)
                                                        .PostJsonAsync(new { })
                                                        .ConfigureAwait(true);
                        
                        // verify if it was successful
                        if (webResponse.ResponseMessage.IsSuccessStatusCode)
                        {
                            // The success path carries no ErrorMessage.
                            return new Tuple<bool, ErrorMessage>(true, null);
                        }

                        _debugService.TrackError(new Exception(webResponse.ResponseMessage.ReasonPhrase), 
                                                 new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id }, 
                                                                                  { "Location", "ResetPasswordAsync" } });

                        // The error body is read and deserialized as ErrorMessage. An empty body
                        // makes JsonConvert return null, so the tuple can hold null.
                        var responseBody = await webResponse.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);
                        ErrorMessage? response2 = JsonConvert.DeserializeObject<ErrorMessage>(responseBody);
                        
                        return new Tuple<bool, ErrorMessage>(false, response2);
                    }, context);
                }
                catch (FlurlHttpException e)
                {
                    // The reason phrase is null when the call got no response, and the logged
                    // exception then has no meaningful message.
                    _debugService.TrackError(new Exception(e.Call?.Response?.ResponseMessage?.ReasonPhrase), 
                                             new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id }, 
                                                                              { "Location", "ResetPasswordAsync" } });
                    
                    // The Flurl exception is handed to ComposeErrorMessage to build the error
                    // returned to the caller.
                    ErrorMessage err = await ComposeErrorMessage(e).ConfigureAwait(true);
                    
                    return new Tuple<bool, ErrorMessage>(false, err);
                }
                catch (Exception e)
                {
                    _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id }, 
                                                                                 { "Location", "ResetPasswordAsync" } });
                    
                    // A non-HTTP failure passes null, because there is no call or response to draw
                    // from.
                    ErrorMessage err = await ComposeErrorMessage(null).ConfigureAwait(true);
                    
                    return new Tuple<bool, ErrorMessage>(false, err);
                }
            }
            else
            {
                _debugService.TrackError(new Exception(AppResources.ResetPassword_NullDataAPI), 
                                         new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id }, 
                                                                          { "Location", "ResetPasswordAsync" } });
                    
                // Missing input is reported as BadRequest with the localized
                // ResetPassword_NullDataAPI text, without contacting the server.
                return new Tuple<bool, ErrorMessage>(false, new ErrorMessage { HttpStatusCode = HttpStatusCode.BadRequest, Message = AppResources.ResetPassword_NullDataAPI});
            }
        }
    }
}
