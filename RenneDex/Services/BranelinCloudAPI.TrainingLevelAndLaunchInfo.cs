/*
 * Wraps the training-level, training-intro, bladder-assessment, exercise-media, launch-info and
 * education-summary endpoints of the REST server as async methods. Each method builds a Url from
 * ApiServerUrl at call time. Inside PollyConfig.NoInternetOrUnauthorizedPolicy it creates a fresh
 * FlurlRequest that takes the Settings object of the _request template, and passes the policy a
 * Context carrying _debugService and _dataCache. Every method catches its exceptions instead of
 * throwing, reports them through _debugService.TrackError with the user id from _dataCache.Me, and
 * returns null, an empty string or an empty list. Most calls take the bearer token as a parameter;
 * the animation update call reads _dataCache.Token instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using RenneDex.AppTracking;
using RenneDex.Models.BranelinAPI;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.Services.Polly;
using RenneDex.Strings;
using Newtonsoft.Json;
using Polly;
using BranelinProgram = RenneDex.DataAccess.Enums.BranelinProgram;
using LaunchInfoModel = RenneDex.DataAccess.Models.LaunchInfoModel;
using NullValueHandling = Flurl.NullValueHandling;

namespace RenneDex.Services
{
    /// <summary>
    /// Service to retrieve from Branelin Cloud API (REST)
    /// </summary>
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Asks the server about a training level change for the physical difficulty the user
        /// reported. The GET reply body is read as text and deserialized with Newtonsoft into
        /// PromptLevelChangeResponse. A non-success status is logged with its code and reason
        /// phrase and yields null, and any exception is logged and ends in the final null, so
        /// callers must handle null.
        /// </summary>
        public async Task<PromptLevelChangeResponse> GetLevelChangePrompt(string token, long physicalFeedbackValue)
        {
            // The address is ApiServerUrl followed by the two segments SessionFeedback and
            // PromptLevelChange.
            Url url = new Url(ApiServerUrl).AppendPathSegments("SessionFeedback", "PromptLevelChange");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        // The request is built inside the delegate, so each run of the policy
                        // starts clean and headers or query values never pile up on the shared
                        // template. Assigning Settings hands over the same settings object, so a
                        // timeout set through SetRequestTimeout applies here too.
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // Accept-Language is the two-letter code of AppResources.Culture, for
                        // example "de" for a German culture, or "en-US" when no culture is set.
                        // physicalDifficulty is a long and so always has a value, which means
                        // NullValueHandling.Remove never drops it from the query.
                        IFlurlResponse response = await
                            request.WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept", "application/json")
                                .WithHeader("Accept-Language",
                                    AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                .WithOAuthBearerToken(token)
                                .SetQueryParam("physicalDifficulty", physicalFeedbackValue, NullValueHandling.Remove)
                                .GetAsync();
                        // A success status is the only case that produces a model from this
                        // delegate.
                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<PromptLevelChangeResponse>(
                                await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true));
                        }
                        else
                        {
                            // A failed status is logged rather than thrown, together with the
                            // status code and the reason phrase. The delegate then returns null,
                            // and that null becomes the method result.
                            _debugService.TrackError(
                                new Exception($"Prompt level change error with code {response.StatusCode}"),
                                new Dictionary<string, string>
                                {
                                    { "USERID", _dataCache.Me?.Id },
                                    { "Reason", response.ResponseMessage.ReasonPhrase }
                                });
                        }

                        return null;
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                // The log message is the HTTP status code as text, or a fixed text when there was
                // no response at all. The response body is attached as Message, and the method
                // then falls through to return null.
                _debugService.TrackError(
                    new Exception(ex.StatusCode?.ToString() ?? "Error confirming training level change"),
                    new Dictionary<string, string>
                    {
                        { "USERID", _dataCache.Me?.Id },
                        { "Message", await ex.GetResponseStringAsync() }
                    });
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its own message, and the method returns null.
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { 
                    { "USERID", _dataCache.Me?.Id },
                   { "Message", ex.Message } });
            }

            return null;
        }

        /// <summary>
        /// Sends a PUT with no body that carries the chosen training level code and the reported
        /// physical difficulty as query parameters. Success and every failure both complete the
        /// task normally. Failures show up only through _debugService, so callers cannot tell from
        /// the task whether the change was stored.
        /// </summary>
        public async Task ConfirmTrainingLevelChange(string token, string trainingLevelCode, long physicalFeedback)
        {
            Url url = new Url(ApiServerUrl).AppendPathSegments("SessionFeedback", "ConfirmLevelChange");

            try
            {
                await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };
                        var response = await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .SetQueryParam("trainingLevelCode", trainingLevelCode)
                            .SetQueryParam("physicalDifficulty", physicalFeedback, NullValueHandling.Remove)
                            .PutAsync().ConfigureAwait(true);

                        // A success status returns at once with nothing logged.
                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            return;
                        }

                        // A non-success status is logged with the user id only, without the status
                        // code or reason phrase.
                        _debugService.TrackError(
                            new Exception("Error confirming training level change"),
                            new Dictionary<string, string>
                            {
                                { "USERID", _dataCache.Me?.Id }
                            });

                        return;
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                // The status code, or a fixed text when there is none, becomes the log message,
                // and the response body is attached.
                _debugService.TrackError(
                    new Exception(ex.StatusCode?.ToString() ?? "Error confirming training level change"),
                    new Dictionary<string, string>
                    {
                        { "USERID", _dataCache.Me?.Id },
                       { "Message", await ex.GetResponseStringAsync() }
                    });
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its message and swallowed.
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id },
                        { "Message", ex.Message } });
            }
        }

        /// <summary>
        /// Fetches the user's training intro state from Me/TrainingIntro/State. On success the
        /// tuple's ErrorMessage is always null. On a blank token or any exception the whole tuple
        /// is null, so callers test the tuple itself and not Item2.
        /// </summary>
        public async Task<Tuple<TrainingIntroState, ErrorMessage>> GetUserTrainingIntroState(string token)
        {
            // IsNullOrWhiteSpace also rejects a token made only of spaces. It is logged as Missing
            // token under the key UserID, and no request is sent.
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(
                    new Exception("Missing token"),
                    new Dictionary<string, string>
                    {
                        { "UserID", _dataCache.Me?.Id }
                    });

                return null;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments("Me", "TrainingIntro", "State");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };


                        // GetJsonAsync deserializes the reply straight into TrainingIntroState,
                        // which is then paired with a null error.
                        return new Tuple<TrainingIntroState, ErrorMessage>(await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<TrainingIntroState>(), null);

                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                // Both catch blocks log the same way, with only the user id as extra data.
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Returns the intro Exercise for a body and game category, or null on a blank token or any
        /// failure.
        /// </summary>
        public async Task<Exercise> GetTrainingIntroExerciseAsync(string token, string bodyCategory, string gameCategory)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(
                    new Exception("Missing token"),
                    new Dictionary<string, string>
                    {
                        { "UserID", _dataCache.Me?.Id }
                    });

                return null;
            }

            // The categories go in the query, and a null one is dropped. With bodyCategory "Back"
            // and gameCategory null the address ends in Me/TrainingIntro?BodyCategory=Back. The
            // Url is built once outside the delegate, so every run of the policy sends the same
            // address.
            Url url = new Url(ApiServerUrl).AppendPathSegment("Me")
                .AppendPathSegment("TrainingIntro")
                .SetQueryParam("BodyCategory", bodyCategory, NullValueHandling.Remove)
                .SetQueryParam("GameCategory", gameCategory, NullValueHandling.Remove);

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<Exercise>();
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Loads the initial bladder assessment from Bladder/Content/Assessment/Initial, with
        /// BladderProgramCode as the first segment. It uses the same tuple rule as
        /// GetUserTrainingIntroState: ErrorMessage is null on success, and the whole tuple is null
        /// on failure.
        /// </summary>
        public async Task<Tuple<BladderAssessmentModel, ErrorMessage>> GetInitialBladderAssessmentAsync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(
                    new Exception("Missing token"),
                    new Dictionary<string, string>
                    {
                        { "UserID", _dataCache.Me?.Id }
                    });

                return null;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments(BladderProgramCode, "Content", "Assessment", "Initial");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return new Tuple<BladderAssessmentModel, ErrorMessage>(await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<BladderAssessmentModel>(), null);
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Same as GetInitialBladderAssessmentAsync except that the last path segment is FollowUp.
        /// </summary>
        public async Task<Tuple<BladderAssessmentModel, ErrorMessage>> GetFollowUpBladderAssessmentAsync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                _debugService.TrackError(
                    new Exception("Missing token"),
                    new Dictionary<string, string>
                    {
                        { "UserID", _dataCache.Me?.Id }
                    });

                return null;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments(BladderProgramCode, "Content", "Assessment", "FollowUp");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return new Tuple<BladderAssessmentModel, ErrorMessage>(await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<BladderAssessmentModel>(), null);
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        #region Exercise

        /// <summary>
        /// Downloads the SVG markup of one exercise as a string. The check uses IsNullOrEmpty, so a
        /// whitespace-only token is still sent. A missing token or code returns an empty string
        /// with no request and no log entry.
        /// </summary>
        public async Task<string> GetExerciseMedia(string token, string exerciseCode)
        {
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(exerciseCode))
            {
                return string.Empty;
            }

            // The code plus ".svg" is one path segment: exerciseCode "A12" gives
            // ExerciseMedia/A12.svg.
            Url url = new Url(ApiServerUrl).AppendPathSegments("ExerciseMedia", $"{exerciseCode}.svg");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // The ?? string.Empty keeps the result non-null, so callers get "" both
                        // for missing media and for every error path.
                        return await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetStringAsync() ?? string.Empty;
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends the id and version of each animation kept on the phone; the server answers with
        /// the animations that have a newer version.
        /// </summary>
        public async Task<List<RenneDex.Models.DB.BranelinAnimations>> RequestAnimationUpdatesAsync(IList<RenneDex.Models.DB.BranelinAnimations> animations)
        {
            // This empty list is returned for null or empty input without a request. It is also
            // the fallback when the call fails.
            var updates = new List<RenneDex.Models.DB.BranelinAnimations>();
            if (animations == null || animations.Count == 0)
            {
                return updates;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments("ExerciseMedia", "Updates");

            try
            {
                // Collects one anonymous entry with id and svgVersion per animation, in input
                // order.
                var request = new List<object>();
                foreach (var animation in animations)
                {
                    request.Add(new { id = animation.Id, svgVersion = animation.SvgVersion });
                }

                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // The token comes from _dataCache.Token rather than from a parameter. If
                        // the reply deserializes to null, the empty updates list is returned
                        // instead.
                        return await request.WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(_dataCache.Token)
                            .PostJsonAsync(request)
                            .ReceiveJson<List<RenneDex.Models.DB.BranelinAnimations>>() ?? updates;
                    }, new Context().AddEventService(_debugService).AddDataCache(_dataCache));
            }
            catch (Exception ex)
            {
                // A single catch covers every exception type, and the HttpService entry names this
                // call in the log.
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "HttpService", "RequestAnimationUpdates" }, { "USERID", _dataCache.Me?.Id } });
            }

            return updates;
        }

        #endregion Exercise

        #region LaunchInfo

        // Get the initial info about the user need for the main page
        public async Task<LaunchInfoModel> GetBalanceLaunchInfoAsync(string token)
        {
            // A null or empty token returns null at once, with no log entry, unlike the
            // training-intro methods.
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            // The program code is the first path segment (Balance/Me/LaunchInfo), so the bladder
            // variant below differs only in that segment and in its reply type.
            Url url = new Url(ApiServerUrl).AppendPathSegments(BalanceProgramCode, "Me", "LaunchInfo");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return await request.WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<LaunchInfoModel>();

                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        /// <summary>
        /// Bladder counterpart of GetBalanceLaunchInfoAsync. It reads Bladder/Me/LaunchInfo into
        /// UserBladderLaunchInfoModel, with the same null results for a missing token and for
        /// failures.
        /// </summary>
        public async Task<UserBladderLaunchInfoModel> GetBladderLaunchInfoAsync(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            Url url = new Url(ApiServerUrl).AppendPathSegments(BladderProgramCode, "Me", "LaunchInfo");

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return await request.WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<UserBladderLaunchInfoModel>();

                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            return null;
        }

        #endregion LaunchInfo

        #region EducationSummary

        public async Task<EducationSummary> GetEducationSummaryAsync(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            string url;
            // Only the bladder program has an education summary route here. For any other
            // CurrentProgram the method returns null before any request is made.
            if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
            {
                // The relative path is passed as one text with slashes instead of as separate
                // segments. The Url is converted to the string url.
                url = new Url(ApiServerUrl)
                    .AppendPathSegment("Bladder/Me/EducationCourses/Summary");
            }
            else
            {
                return null;
            }

            try
            {
                return await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
                    async context =>
                    {
                        // FlurlRequest accepts the string address directly and shares the
                        // template's settings.
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return await request.WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .WithOAuthBearerToken(token)
                            .GetJsonAsync<EducationSummary>();
                    }, new Context()
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
            }
            catch (FlurlHttpException ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex,
                    new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }

            // Both catch blocks lead here, so callers see null for an unsupported program, a
            // missing token and an error alike.
            return null;
        }

        #endregion EducationSummary
    }
}
