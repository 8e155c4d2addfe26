/*
 * Wraps the lesson, challenge, quiz and sharing endpoints of the remote API. Each public method
 * first checks that the token is present, then builds a URL under ApiServerUrl and sends one
 * authenticated Flurl request. The request runs inside a PollyConfig policy whose Context carries
 * _debugService and _dataCache. Several reads exist only for the Bladder program and return null
 * for any other _dataCache.CurrentProgram. Errors never reach the caller: they are reported
 * through _debugService.TrackError, tagged with the current user id, and the method returns null
 * or simply ends.
 */
using Flurl;
using Flurl.Http;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using static RenneDex.DataAccess.Models.EducationCourse;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services.Polly;
using RenneDex.Strings;
using FluentValidation;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Microsoft.Extensions.Caching.Memory;
using NullValueHandling = Flurl.NullValueHandling;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI :  IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Static readonly, so each Guid is parsed once for the type and the same value is shared
        /// by every instance.
        /// </summary>
        private readonly static Guid BalanceProgramId = new Guid("9D43F6A1-4A3B-4AAB-B4F2-58E74EEF2E3A");
        private readonly static Guid BladderProgramId = new Guid("A2CA82BF-68AD-422F-80B6-9D6B9BB5E691");

        /// <summary>
        /// Returns the step image as raw SVG text. It returns null for an empty token, for any
        /// program other than Bladder, and for any failed request, so callers cannot tell these
        /// cases apart.
        /// </summary>
        public async Task<string> GetLessonStepImage(string token, Guid educationCourseId, Guid lessonId, Guid lessonStepId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            Url url;
            if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
            {
                // For Bladder the path becomes
                // {ApiServerUrl}/{BladderProgramCode}/Content/EducationCourses/{courseId}/Lessons/{lessonId}/Steps/{stepId}/image.svg,
                // with each Guid appended as its own path segment.
                url = new Url(ApiServerUrl).AppendPathSegments(
                    BladderProgramCode, "Content",
                    "EducationCourses", educationCourseId,
                    "Lessons", lessonId,
                    "Steps", lessonStepId,
                    "image.svg");
            }
            else
            {
                return null; // Not supported for other programs for now
            }

            try
            {
                // The Context gives the policy access to the event service and the data cache
                // under fixed key names, and every method in this class passes the same two
                // entries.
                var result = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    // The request is built inside the lambda, so each run of the policy starts
                    // from a fresh request that reuses the settings object of the shared _request.
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    // Accept-Language carries the two-letter code of the app culture, such as "de"
                    // for a German culture, and falls back to the literal "en-US" only when
                    // AppResources.Culture is null.
                    return await request
                        .WithHeader("Accept", "image/svg+xml")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetStringAsync(cancellationToken: cancellationToken, completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });

                return result;
            }
            catch (FlurlHttpException ex)
            {
                // Flurl errors are caught first but handled exactly like every other exception;
                // control then falls through to the final return null.
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            return null;
        }

        /// <summary>
        /// Sends the lesson as a JSON body in a PUT to
        /// Bladder/Me/EducationCourses/{courseId}/Lessons/{lessonId}. The path is fixed to Bladder
        /// whatever the current program is. The method returns nothing and swallows failures, so
        /// the caller gets no sign of whether the save succeeded.
        /// </summary>
        public async Task SaveUserEducationLessonAsync(string token, Guid educationCourseId, Guid lessonId, UserEducationLesson userEducationLesson)
        {
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            var url = new Url(ApiServerUrl).AppendPathSegments(
                "Bladder/Me/EducationCourses", educationCourseId,
                "Lessons", lessonId);
            try
            {
                // TimeSpan.Hours keeps only whole hours, so an offset of +05:30 is sent as 5 and
                // -03:30 as -3. The value is read once, before the policy runs.
                var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .SetQueryParam("utcOffset", timeZoneOffset, NullValueHandling.Remove)
                        .PutJsonAsync(userEducationLesson, completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException ex)
            {
                // Unlike the other methods here, this one also logs the operation name and the
                // exception message next to the user id.
                var dict = new Dictionary<string, string>
                {
                    { "HttpService", "PUT SaveUserEducationLessonAsync" },
                    { "Error", ex.Message },
                    { "UserId",  _dataCache.Me?.Id }
                };

                _debugService.TrackError(ex, dict);
            }
            catch (Exception ex)
            {
                var dict = new Dictionary<string, string>
                {
                    { "HttpService", "PUT SaveUserEducationLessonAsync" },
                    { "Error", ex.Message },
                    { "UserId",  _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, dict);
            }
        }

        /// <summary>
        /// Fetches the completed courses from {BladderProgramCode}/Me/EducationCourses/Complete. It
        /// returns null, not an empty list, for an empty token, a non-Bladder program or a failure.
        /// </summary>
        public async Task<IReadOnlyList<EducationCourse>> GetCompletedCourses(string token, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            Url url;
            if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
            {
                url = new Url(ApiServerUrl).AppendPathSegments(
                    BladderProgramCode, "Me",
                    "EducationCourses", "Complete");
            }
            else
            {
                return null; // Not supported for other programs for now
            }

            try
            {
                // The lambda ignores the policy context, so it is discarded as _.
                var result = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async _ =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<IReadOnlyList<EducationCourse>>(cancellationToken: cancellationToken, completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

                return result;
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            return null;
        }

        /// <summary>
        /// Loads the challenge steps of a course from the Bladder content path. The result is null
        /// for an empty token, a non-Bladder program or any error.
        /// </summary>
        public async Task<List<ChallengeStep>> GetChallengeSteps(string token, Guid educationCourseId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            Url url;
            if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
            {
                url = new Url(ApiServerUrl).AppendPathSegments(
                    BladderProgramCode, "Content",
                    "EducationCourses", educationCourseId,
                    "ChallengeSteps");
            }
            else
            {
                return null; // Not supported for other programs for now
            }

            try
            {
                var result = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<List<ChallengeStep>>(cancellationToken: cancellationToken, completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });

                return result;
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            return null;
        }

        /// <summary>
        /// Reads the latest quiz of a course. The Bladder path is fixed, and there is no program
        /// check and no cancellation token.
        /// </summary>
        public async Task<UserEducationQuiz> GetLatestQuiz(string token, Guid educationCourseId)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            // The whole path is appended as one segment without full encoding, so its slashes stay
            // path separators; for example the URL ends in
            // Bladder/Me/EducationCourses/{id}/LatestQuiz.
            var url = new Url(ApiServerUrl).AppendPathSegment($"Bladder/Me/EducationCourses/{educationCourseId}/LatestQuiz", false);
            try
            {
                var result = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<UserEducationQuiz>(completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
                return result;
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            return null;
        }

        /// <summary>
        /// Gets the app sharing content from Me/Sharing/App, which does not depend on the current
        /// program. It returns null on an empty token or on failure.
        /// </summary>
        public async Task<ShareContentModel> GetAppSharing(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            var url = new Url(ApiServerUrl).AppendPathSegment($"Me/Sharing/App", false);

            try
            {
                var result = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<ShareContentModel>(completionOption: HttpCompletionOption.ResponseContentRead);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
                return result;
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            return null;
        }

        /// <summary>
        /// Builds an ErrorMessage from an optional Flurl exception. The server's response body is
        /// exposed as the message only when HttpServiceUtils.IsTestServer is true and a response
        /// exists; in every other case the message is null and only the status code is kept.
        /// </summary>
        private async Task<ErrorMessage> ComposeErrorMessage(FlurlHttpException ex = null)
        {
            var error = new ErrorMessage();

            if (HttpServiceUtils.IsTestServer)
            {
                if (ex?.Call?.Response is not null)
                {
                    // ConfigureAwait(true) makes the rest of the method resume on the captured
                    // context. The body is read as plain text and is not parsed.
                    var text = await ex.Call.Response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);

                    return new ErrorMessage
                    {
                        HttpStatusCode = (HttpStatusCode)ex.StatusCode.GetValueOrDefault(),
                        Message = text
                    };
                }
            }

            error.Message = null;
            // If there is no exception, or no response (for example a connection that never
            // reached the server), the status becomes (HttpStatusCode)0.
            error.HttpStatusCode = ex?.Call?.Response?.ResponseMessage?.StatusCode ?? 0;

            return error;
        }

        /// <summary>
        /// Creates a request with no URL and only a timeout of
        /// HttpServiceUtils.RequestTimeoutSeconds seconds; the caller must set the URL before
        /// sending it.
        /// </summary>
        private FlurlRequest DefaultFlurlRequest()
        {
            return new FlurlRequest()
            {
                Settings = new Flurl.Http.Configuration.FlurlHttpSettings
                {
                    Timeout = TimeSpan.FromSeconds(HttpServiceUtils.RequestTimeoutSeconds)
                }
            };
        }
    }
}
