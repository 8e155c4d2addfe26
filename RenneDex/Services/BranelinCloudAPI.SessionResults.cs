/*
 * Sends the results of a session's steps (exercises, brain-game answers, check-ins, surveys and
 * feedback), closes the session, and posts a STEADI assessment to the API server. Each post method
 * checks the token and payload, builds a URL from ApiServerUrl (for some endpoints chosen by
 * _dataCache.CurrentProgram) and serializes the payload once. It then runs the HTTP call inside a
 * Polly policy whose Context carries _debugService and _dataCache. Failures inside the try blocks
 * are tracked through _debugService with the current user's id and become a null result, or an
 * error-message tuple for STEADI. All calls share the settings in _request, and closing a session
 * also swaps out the in-memory _cache.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services.Polly;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RenneDex.Strings;
using Polly;
using Polly.Wrap;
using IFlurlRequest = Flurl.Http.IFlurlRequest;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Returns the server's parsed reply to a posted exercise, or null when the token is blank,
        /// the exercise is null, or the request or parsing fails. The caller cannot tell these
        /// cases apart from the return value alone; only the tracked error shows which one
        /// happened.
        /// </summary>
        public async Task<BranelinSessionPartResponse> PostExerciseAsync(string token,
            BranelinSessionExercise sessionExercise)
        {
            // The input checks run before any URL or JSON work, so a bad call costs nothing but a
            // tracked error.
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            if (sessionExercise == null)
            {
                var errorMessage = "No exercise data provided";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // The endpoint depends on the active program: PT posts to Me/BranelinSessions/Exercise
            // and UI to Me/BranelinSessions/Bladder/Exercise. Any other program value throws
            // InvalidOperationException here, outside the try, so that exception reaches the
            // caller instead of becoming null.
            var url = _dataCache.CurrentProgram switch
            {
                BranelinProgram.PT => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Exercise"),
                BranelinProgram.UI => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Bladder/Exercise"),
                _ => throw new InvalidOperationException()
            };

            // With Local handling, Newtonsoft converts DateTime values to local time when writing
            // them, so timestamps go out with the device's offset.
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            // The body is serialized once, before the policy runs, so every execution of the
            // delegate sends identical JSON.
            var json = JsonConvert.SerializeObject(sessionExercise, settings);
            try
            {
                var policy = PollyConfig.BranelinSessionPostPolicies;
                // The Context hands the debug service and data cache to the policy's handlers; the
                // lambda's result becomes the awaited value of ExecuteAsync.
                var response = await policy.ExecuteAsync(async context =>
                {
                    // A new FlurlRequest is built inside the delegate so each execution by the
                    // policy starts from a fresh request. Copying _request.Settings gives it the
                    // shared client's configuration instead of Flurl defaults.
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    // Accept-Language sends the two-letter code of the app culture, for example
                    // "de" for de-DE, and "en-US" only when AppResources.Culture is null.
                    var response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);

                    // The body is read as text and deserialized by Newtonsoft into the part
                    // response, which is what the policy returns.
                    var responseString = await response.GetStringAsync();
                    return JsonConvert.DeserializeObject<BranelinSessionPartResponse>(responseString);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                // The result may still be null if the body deserializes to nothing; that value is
                // passed straight through.
                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP errors from Flurl that escape the policy are logged under the USERID key
                // and turned into null.
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
            catch (Exception generalException)
            {
                // Anything else thrown in the try, such as a JSON parsing error, is logged the
                // same way and also yields null.
                _debugService.TrackError(generalException, new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
        }

        /// <summary>
        /// Posts a set of brain-game answers for one plan part. It follows the same checks, policy
        /// and error handling as the exercise post, but its URL does not depend on the current
        /// program.
        /// </summary>
        public async Task<BranelinSessionPartResponse> PostBrainGameAnswersAsync(string token, Guid planPartId, BranelinSessionBrainGameAnswerSetModel sessionExercise)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage), new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            if (sessionExercise == null)
            {
                var errorMessage = "No exercise data provided";
                _debugService.TrackError(new Exception(errorMessage), new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return null;
            }

            // Each value becomes its own path segment, so the Guid is written as text between
            // PlanParts and BrainGameAnswers, for example
            // Me/BranelinSessions/PlanParts/{guid}/BrainGameAnswers. planPartId itself is not
            // checked, so Guid.Empty is sent as is.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "BranelinSessions", "PlanParts", planPartId, "BrainGameAnswers");
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            // Serialized once outside the policy for the same reason as in the exercise post.
            var json = JsonConvert.SerializeObject(sessionExercise, settings);
            try
            {
                var policy = PollyConfig.BranelinSessionPostPolicies;
                var response = await policy.ExecuteAsync(async context =>
                {
                    // Built fresh for each execution, with the shared settings.
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    var response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);

                    var responseString = await response.GetStringAsync();
                    // The answers endpoint replies with the same part-response type as the other
                    // session posts.
                    return JsonConvert.DeserializeObject<BranelinSessionPartResponse>(responseString);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                // Flurl HTTP failures become null after being tracked.
                _debugService.TrackError(flurlException, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                return null;
            }
            catch (Exception generalException)
            {
                // Any other exception also becomes null after being tracked.
                _debugService.TrackError(generalException, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                return null;
            }
        }

        /// <summary>
        /// Posts a check-in and returns the parsed part response, or null on missing input or
        /// failure.
        /// </summary>
        public async Task<BranelinSessionPartResponse> PostCheckInAsync(string token,
            BranelinSessionCheckIn sessionCheckin)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // A null check-in is rejected before any request is made.
            if (sessionCheckin == null)
            {
                var errorMessage = "No check-in data provided";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // Unlike the exercise and feedback posts, this URL is fixed, so PT and UI both post
            // check-ins to Me/BranelinSessions/CheckIn.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "BranelinSessions", "CheckIn");
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            var json = JsonConvert.SerializeObject(sessionCheckin, settings);
            try
            {
                // Uses the same post policy as the other session-part calls.
                var policy = PollyConfig.BranelinSessionPostPolicies;
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    var response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);

                    var responseString = await response.GetStringAsync();
                    // The reply is the shared part-response type.
                    return JsonConvert.DeserializeObject<BranelinSessionPartResponse>(responseString);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP failures are tracked and reported to the caller only as null.
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
            catch (Exception generalException)
            {
                // Other exceptions, such as parsing errors, are handled the same way.
                _debugService.TrackError(generalException, new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
        }

        /// <summary>
        /// Posts a survey and returns the parsed part response, or null on missing input or
        /// failure.
        /// </summary>
        public async Task<BranelinSessionPartResponse> PostSurveyAsync(string token,
            BranelinSessionSurvey sessionSurvey)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // A null survey is rejected before any request is made.
            if (sessionSurvey == null)
            {
                var errorMessage = "No survey data provided";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // The survey endpoint is the same for every program.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "BranelinSessions", "Survey");
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            var json = JsonConvert.SerializeObject(sessionSurvey, settings);
            try
            {
                // The request is wrapped in the same post policy as the other session parts.
                var policy = PollyConfig.BranelinSessionPostPolicies;
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    var response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);

                    var responseString = await response.GetStringAsync();
                    // The body is deserialized into the shared part-response type.
                    return JsonConvert.DeserializeObject<BranelinSessionPartResponse>(responseString);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP failures become null after tracking.
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
            catch (Exception generalException)
            {
                // Other exceptions become null after tracking.
                _debugService.TrackError(generalException, new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
        }

        /// <summary>
        /// Posts end-of-session feedback. Unlike the other posts, it deserializes the reply into
        /// BranelinSessionFeedbackResponse.
        /// </summary>
        public async Task<BranelinSessionFeedbackResponse> PostSessionFeedbackAsync(string token,
            BranelinSessionFeedback sessionFeedback)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            if (sessionFeedback == null)
            {
                var errorMessage = "No exercise data provided";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> {{"UserID", _dataCache.Me?.Id}});
                return null;
            }

            // As with exercises, PT goes to Me/BranelinSessions/SessionFeedback and UI to
            // Me/BranelinSessions/Bladder/SessionFeedback. An unknown program throws outside the
            // try and reaches the caller.
            var url = _dataCache.CurrentProgram switch
            {
                BranelinProgram.PT => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/SessionFeedback"),
                BranelinProgram.UI => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Bladder/SessionFeedback"),
                _ => throw new InvalidOperationException()
            };

            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            // Serialized once so every execution of the policy sends the same body.
            var json = JsonConvert.SerializeObject(sessionFeedback, settings);
            try
            {
                var policy = PollyConfig.BranelinSessionPostPolicies;
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    var response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);

                    var responseString = await response.GetStringAsync();
                    // The feedback type is used here, so the policy's result and the method's
                    // return type match.
                    return JsonConvert.DeserializeObject<BranelinSessionFeedbackResponse>(responseString);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP failures are tracked and reported as null.
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
            catch (Exception generalException)
            {
                // Other exceptions are tracked and reported as null.
                _debugService.TrackError(generalException, new Dictionary<string, string> {{"USERID", _dataCache.Me?.Id}});
                return null;
            }
        }

        /// <summary>
        /// Tells the server the session is closed, with the given disposition. It returns nothing,
        /// so the caller learns of a failure only through tracked errors.
        /// </summary>
        public async Task CloseBranelinSessionAsync(string token, ClosureDisposition disposition)
        {
            // The cache is disposed and replaced before the token is checked, so every call drops
            // all cached entries, even when the token is blank or the close request later fails.
            _cache.Dispose();
            _cache = new MemoryCache(new MemoryCacheOptions());
            if (string.IsNullOrWhiteSpace(token))
            {
                var errorMessage = "Missing token";
                _debugService.TrackError(new Exception(errorMessage),
                    new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                return;
            }

            // The close endpoint follows the same PT/UI split as exercises and feedback, and
            // throws the same way for any other program.
            var url = _dataCache.CurrentProgram switch
            {
                BranelinProgram.PT => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Close"),
                BranelinProgram.UI => new Url(ApiServerUrl).AppendPathSegment("Me/BranelinSessions/Bladder/Close"),
                _ => throw new InvalidOperationException()
            };
            try
            {
                // Uses NoInternetOrUnauthorizedPolicy rather than the session post policies used
                // for session parts.
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // The request has no body; the disposition travels only as the
                    // closureDisposition query parameter, in the string form Flurl gives the enum
                    // value. The response is not read.
                    await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .SetQueryParam("closureDisposition", disposition)
                        .PostAsync().ConfigureAwait(true);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP failures are tracked and then swallowed.
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception generalException)
            {
                // Other exceptions are tracked and then swallowed too, so the method completes
                // normally either way.
                _debugService.TrackError(generalException,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Posts STEADI results and returns a tuple: on success Item1 holds the built response and
        /// Item2 is null; on failure Item1 is null and Item2 holds a composed error message. Note
        /// that the parameter order is results then token, the reverse of the other methods.
        /// </summary>
        public async Task<Tuple<TrainingSessionResponseModel, ErrorMessage>> PostSTEADIAsync(Steadi results, string token)
        {
            // A null result set and a blank token are caught by one check, and both are tracked
            // with the same message.
            if (results == null || string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(new Exception("Missing token"), new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                // ComposeErrorMessage is called with no exception here and in the general catch,
                // but with the FlurlHttpException in the HTTP catch.
                var message = await ComposeErrorMessage().ConfigureAwait(true);
                return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, message);
            }

            var url = new Url(ApiServerUrl).AppendPathSegment("SteadiAssessments");
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
            var json = JsonConvert.SerializeObject(results, settings);
            // The response is declared outside the delegate because the delegate returns nothing;
            // the captured variable holds whatever the last run of the delegate assigned.
            IFlurlResponse response = null;
            try
            {
                // This post uses NoInternetOrUnauthorizedPolicy, like the close call, rather than
                // the session post policies.
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    response = await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PostStringAsync(json).ConfigureAwait(true);
                }, new Context().AddEventService(_debugService).AddDataCache(_dataCache)).ConfigureAwait(true);

                // The null-conditional chain covers a response that was never assigned or that has
                // no content; either case falls through to the final return.
                if (response?.ResponseMessage?.Content != null)
                {
                    // The body is read from the underlying HttpResponseMessage, not through
                    // Flurl's string helper.
                    var content = await response.ResponseMessage.Content.ReadAsStringAsync();
                    // Only BlurbIcon and Blurbs are copied from the assessment reply into a
                    // TrainingSessionResponseModel; every other field of the reply is dropped.
                    var surveyModel = JsonConvert.DeserializeObject<SteadiAssessmentResponseModel>(content);

                    if (surveyModel != null)
                    {
                        var responseModel = new TrainingSessionResponseModel
                        {
                            BlurbIcon = surveyModel.BlurbIcon,
                            Blurbs = surveyModel.Blurbs
                        };

                        return new Tuple<TrainingSessionResponseModel, ErrorMessage>(responseModel, null);
                    }
                }
            }
            catch (FlurlHttpException flurlException)
            {
                // HTTP failures are tracked, and the exception is passed on to build the error
                // message.
                _debugService.TrackError(flurlException, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                var message = await ComposeErrorMessage(flurlException).ConfigureAwait(true);
                return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, message);
            }
            catch (Exception generalException)
            {
                _debugService.TrackError(generalException, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                // Other failures, including parsing errors, get a message composed without an
                // exception.
                var message = await ComposeErrorMessage().ConfigureAwait(true);
                return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, message);
            }

            // Reached when there is no readable content or the reply deserializes to null: both
            // items are null, so callers must treat this as neither success nor error.
            return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, null);
        }
    }
}
