/*
 * Handles onboarding, training session, training setup, dual task and micro-evaluation calls
 * against the same API. Most methods build a URL, define a local ActionAsync that creates a
 * FlurlRequest with the shared _request settings, and run it through a PollyConfig policy with a
 * Context holding _debugService and _dataCache. DeleteMeAsync is the exception and sends its
 * request directly. Every exception is tracked with the user id and turned into a fallback value:
 * null, false, an empty list or a new model. The methods share state as follows.
 * _dataCache.CurrentProgram picks the session URL, and GetBranelinSessionAsync rebuilds
 * _dataCache.DualTasksPlayedThisSession. Training setup and dual task results are kept in the
 * _cache memory cache for _cacheDuration, under keys that include the token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl.Http;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Services;

namespace RenneDex.Services
{
    using System.Linq;
    using Microsoft.Extensions.Caching.Memory;
    using Newtonsoft.Json;
    using RenneDex.DataAccess.Enums;
    using RenneDex.DataAccess.Models;
    using RenneDex.DataAccess.Models.BranelinSession;
    using RenneDex.DataAccess.Models.OnBoarding;
    using RenneDex.Models;
    using RenneDex.Models.DB;
    using RenneDex.Services.Polly;
    using RenneDex.Strings;
    using global::Polly;

    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService {
        /// <summary>
        /// Marks the training intro as complete with a body-less POST to Me/TrainingIntro/Complete.
        /// The token is not checked first, and failures are only tracked, so the caller cannot see
        /// the outcome.
        /// </summary>
        public async Task TrainingIntroCompleteAsync(string token)
        {
            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("Me", "TrainingIntro", "Complete");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                // This local function captures url and token from the method, so the policy can
                // run it with nothing but its Context.
                async Task ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    await request
                          .WithHeader("Content-Type", "application/json")
                          .WithHeader("Accept", "application/json")
                          .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                          .WithOAuthBearerToken(token)
                          .PostAsync();
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Fetches the login education blurbs. The call sends no bearer token and runs under
        /// NoInternetPolicy rather than the unauthorized-aware policy used elsewhere. On failure it
        /// returns an empty list instead of null.
        /// </summary>
        public async Task<List<BlurbModel>> GetEducationalBlurbsAsync()
        {
            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("Education", "LoginBlurbs");

            try
            {
                var policy = PollyConfig.NoInternetPolicy;

                async Task<List<BlurbModel>> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // The app version goes in the version query parameter without further
                    // encoding; with NullValueHandling.Ignore, a null version leaves the parameter
                    // out.
                    return await request
                                 .WithHeader("Content-Type", "application/json")
                                 .WithHeader("Accept", "application/json")
                                 .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                 .SetQueryParam("version", ReflectionStuff.SoftwareVersion(), false, Flurl.NullValueHandling.Ignore)
                                 .GetJsonAsync<List<BlurbModel>>();
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                return await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (FlurlHttpException httpExc)
            {
                _debugService.TrackError(httpExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return new List<BlurbModel>();
        }

        /// <summary>
        /// Deletes the current user's account with DELETE Me. It returns true only when the
        /// response reports success, and false for a missing or whitespace token or any exception.
        /// The request is sent once, directly, without a policy.
        /// </summary>
        public async Task<bool> DeleteMeAsync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                string error = "Missing token";
                // A missing token is reported as an error but nothing is thrown; the method just
                // returns false.
                _debugService.TrackError(new Exception(error),
                                         new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return false;
            }

            var url = new Flurl.Url(ApiServerUrl).AppendPathSegment("Me");

            try
            {
                var request = new FlurlRequest(url) { Settings = _request.Settings };

                var req = await request
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept", "application/json")
                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                .WithOAuthBearerToken(token)
                                .DeleteAsync();

                // A status that Flurl treats as a failure arrives as a FlurlHttpException and ends
                // at the final return false, not here.
                return req.ResponseMessage.IsSuccessStatusCode;
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return false;
        }

        /// <summary>
        /// Starts or fetches the current training session with a POST, then shapes the result for
        /// the app. It sorts the plan parts and plan exercises, and rebuilds the list of dual tasks
        /// played this session in _dataCache. It returns null for a missing token, a null response
        /// body or any failure.
        /// </summary>
        public async Task<BranelinSession> GetBranelinSessionAsync(string token, string version)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                string error = "Missing token";
                _debugService.TrackError(new Exception(error),
                                         new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            // For Bladder the URL is Me/BranelinSessions/Bladder/Current; for every other program
            // it is Me/BranelinSessions/Current.
            var url = _dataCache.CurrentProgram == BranelinProgram.Bladder
                          ? new Flurl.Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Bladder/Current")
                          : new Flurl.Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Current");

            try
            {
                // Only whole hours are sent, so +05:30 becomes 5. The value is computed once,
                // outside the action.
                int timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<BranelinSession> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // NullValueHandling.Ignore drops softwareVersion when version is null.
                    // utcOffset is an int, so it is always sent.
                    var req = await request
                                    .WithHeader("Content-Type", "application/json")
                                    .WithHeader("Accept", "application/json")
                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                    .WithOAuthBearerToken(token)
                                    .SetQueryParam("utcOffset", timeZoneOffset, Flurl.NullValueHandling.Ignore)
                                    .SetQueryParam("softwareVersion", version, false, Flurl.NullValueHandling.Ignore)
                                    .PostAsync();

                    // The body is read as a string and parsed with Newtonsoft, so a body of "null"
                    // gives a null session.
                    string tempJson = await req.GetStringAsync();

                    var resp = JsonConvert.DeserializeObject<BranelinSession>(tempJson);

                    // This early return happens before DualTasksPlayedThisSession is cleared, so a
                    // null session leaves the earlier list in the cache untouched.
                    if (resp == null)
                    {
                        return null;
                    }

                    // Do client side sorting for plan parts
                    if (resp.PlanParts != null && resp.TrainingPlan != null)
                    {
                        // Sorting happens only when both PlanParts and TrainingPlan are present.
                        // OrderBy is stable, so parts with SortIndex 3, 1, 1 come out as 1, 1, 3
                        // and the two 1s keep their server order. A null Exercises list becomes an
                        // empty list.
                        resp.PlanParts = resp.PlanParts.OrderBy(pp => pp.SortIndex)
                                             .ToList();
                        resp.TrainingPlan.Exercises = resp.TrainingPlan.Exercises?.OrderBy(pp => pp.SortIndex)
                                                      .ToList() ?? new List<Exercise>();
                    }

                    // Figure out which dual tasks are played in this session
                    _dataCache.DualTasksPlayedThisSession.Clear();

                    // Matching runs only when the plan defines dual tasks and the session has
                    // exercises; otherwise the list stays empty after the clear.
                    if (resp.TrainingPlan?.DualTasks?.Count > 0)
                    {
                        if (resp.Exercises?.Count > 0)
                        {
                            // Exercises are walked in ActivityAt order. Each one whose
                            // CognitiveCode equals a plan DualTaskCode (ordinal, case-sensitive)
                            // adds the first matching dual task. With exercise codes A, B, A and
                            // both codes in the plan, the list becomes A, B, A, because repeats
                            // are kept. Clearing first means that running the action again
                            // rebuilds the list instead of adding to it.
                            foreach (var exercise in resp.Exercises.OrderBy(e => e.ActivityAt))
                            {
                                var dualTask = resp.TrainingPlan.DualTasks.FirstOrDefault(dt => string.Equals(dt.DualTaskCode,
                                                                                                               exercise
                                                                                                                  .CognitiveCode,
                                                                                                               StringComparison.Ordinal));

                                if (dualTask != null)
                                {
                                    _dataCache.DualTasksPlayedThisSession.Add(dualTask);
                                }
                            }
                        }
                    }

                    return resp;
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                return await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Reads the session status with a GET to Me/BranelinSessions/Status. A single catch
        /// handles Flurl and other errors alike, and every failure returns null.
        /// </summary>
        public async Task<BranelinSessionStatus> GetSessionStatus(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                string error = "Missing token";
                _debugService.TrackError(new Exception(error),
                                         new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("Me", "BranelinSessions", "Status");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<BranelinSessionStatus> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    var req = await request
                                    .WithHeader("Content-Type", "application/json")
                                    .WithHeader("Accept", "application/json")
                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                    .WithOAuthBearerToken(token)
                                    .GetAsync();

                    string tempJson = await req.GetStringAsync();
                    // A body of "null" or an empty body gives null, which is passed back to the
                    // caller as is.
                    return JsonConvert.DeserializeObject<BranelinSessionStatus>(tempJson);
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                return await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Saves the user's training setup with a PUT to Me/TrainingSetup and returns the server's
        /// response model, or null on any failure. The token is not checked first. The setup entry
        /// that GetUserTrainingSetupAsync keeps in _cache is not changed here.
        /// </summary>
        public async Task<UserTrainingSetupResponseModel> PutUserTrainingSetupAsync(
            string token,
            UserTrainingSetupModel trainingSetup)
        {
            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("Me", "TrainingSetup");

            try
            {
                // With DateTimeZoneHandling.Unspecified, dates are written without a zone marker
                // or offset, so the server gets the wall-clock values as they are.
                var settings = new JsonSerializerSettings
                               {
                                   DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
                               };

                // The body is serialized once, before the policy runs, so every run of the action
                // sends the same JSON text.
                var json = JsonConvert.SerializeObject(trainingSetup, settings);

                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<UserTrainingSetupResponseModel> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                                 .WithHeader("Content-Type", "application/json")
                                 .WithHeader("Accept", "application/json")
                                 .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                 .WithOAuthBearerToken(token)
                                 .PutStringAsync(json)
                                 .ReceiveJson<UserTrainingSetupResponseModel>();
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                return await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Returns the training setup for a token, serving it from _cache when possible. The key is
        /// "getTrainingSetupCacheKey" followed by the token, so each token has its own entry, and a
        /// hit makes no network call. On failure it returns a new, empty UserTrainingSetupModel;
        /// that fallback is not cached, so the next call asks the server again.
        /// </summary>
        public async Task<UserTrainingSetupModel> GetUserTrainingSetupAsync(string token)
        {
            // Get from cache
            var cachedResult = _cache.Get<UserTrainingSetupModel>("getTrainingSetupCacheKey" + token);

            if (cachedResult != null)
            {
                return cachedResult;
            }

            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("Me", "TrainingSetup");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<UserTrainingSetupModel> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // The cache is written inside the action, right after the response is parsed,
                    // and kept for _cacheDuration.
                    var result = await request
                                       .WithHeader("Content-Type", "application/json")
                                       .WithHeader("Accept", "application/json")
                                       .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                       .WithOAuthBearerToken(token)
                                       .GetJsonAsync<UserTrainingSetupModel>();

                    // Update cache
                    _cache.Set("getTrainingSetupCacheKey" + token, result, _cacheDuration);

                    return result;
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                var resp = await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
                return resp;
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return new UserTrainingSetupModel();
        }

        /// <summary>
        /// Fetches dual task content for the at-home flow, cached per updatedSince and token. It
        /// returns null for a missing token or any failure, and failures are not cached.
        /// </summary>
        public async Task<DualTasks> GetDualTaskAsync(string token, DateTime? updatedSince)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(new Exception("Missing token"),
                                         new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            // updatedSince is formatted into the key with the current culture. A null value adds
            // nothing, so token "abc" with no date gives "getDualTaskabc", and each different date
            // gets its own entry.
            var getDualTaskCacheKey = $"getDualTask{updatedSince}{token}";

            // Get from cache
            var cachedResult = _cache.Get<DualTasks>(getDualTaskCacheKey);

            if (cachedResult != null)
            {
                return cachedResult;
            }

            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegments("DualTasks", "ContentDetailsForAtHome");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<DualTasks> ActionAsync(Context context)
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // updatedSince is left out of the query when it is null. include3qt is always
                    // sent as true.
                    return await request
                                 .WithHeader("Content-Type", "application/json")
                                 .WithHeader("Accept", "application/json")
                                 .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                 .WithOAuthBearerToken(token)
                                 .SetQueryParam("updatedSince", updatedSince, Flurl.NullValueHandling.Ignore)
                                 .SetQueryParam("include3qt", true, Flurl.NullValueHandling.Ignore)
                                 .GetJsonAsync<DualTasks>()
                                 .ConfigureAwait(true);
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                var result = await policy.ExecuteAsync(ActionAsync, policyExecutionContext);

                // The cache is written only after the policy returns successfully, outside the
                // action. The cached value is the same object that is returned.
                _cache.Set(getDualTaskCacheKey, result, _cacheDuration);

                return result;
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Loads micro-evaluation survey questions, always with includeQuestions=true. It filters
        /// by surveyCode only when exerciseCode is not empty. It returns null for a missing token
        /// or any failure.
        /// </summary>
        public async Task<List<SurveyQuestionModel>> GetMicroEvalQuestionsAsync(string token, string exerciseCode = null)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(new Exception("Missing token"),
                                         new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            var url = new Flurl.Url(ApiServerUrl)
                                  .AppendPathSegment("MicroEvalSurveys");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;

                async Task<List<SurveyQuestionModel>> ActionAsync(Context context)
                {
                    if (!string.IsNullOrEmpty(exerciseCode))
                    {
                        // SetQueryParam here changes the captured url object itself. Setting the
                        // same name again replaces the value rather than adding a second one, so
                        // running the action again yields the same query, such as
                        // MicroEvalSurveys?surveyCode=X&includeQuestions=true.
                        url.SetQueryParam("surveyCode", exerciseCode, false, Flurl.NullValueHandling.Ignore);
                    }

                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    var data = await request
                                     .WithHeader("Content-Type", "application/json")
                                     .WithHeader("Accept", "application/json")
                                     .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                     .WithOAuthBearerToken(token)
                                     .SetQueryParam("includeQuestions", "true", false, Flurl.NullValueHandling.Ignore)
                                     .GetJsonAsync<List<SurveyQuestionModel>>()
                                     .ConfigureAwait(true);

                    return data;
                }

                var policyExecutionContext = new Context
                                             {
                                                 { "EventService", _debugService },
                                                 { "DataCache", _dataCache }
                                             };

                return await policy.ExecuteAsync(ActionAsync, policyExecutionContext);
            }
            catch (FlurlHttpException flurlExc)
            {
                _debugService.TrackError(flurlExc, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }
    }
}
