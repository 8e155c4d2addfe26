/*
 * Sends the signed-in user's account changes to the API server with Flurl. Every method except the
 * password reset runs its request inside a lambda given to
 * PollyConfig.NoInternetOrUnauthorizedPolicy, along with a Polly Context that carries
 * _debugService and _dataCache for that policy. Each request copies _request.Settings, sets JSON
 * headers and the UI culture's language, and adds the caller's bearer token. Failures go to
 * _debugService, mostly tagged with the cached user's Id. The tuple-returning methods report
 * failure through an ErrorMessage instead of throwing, while the others only log.
 */
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.Extensions;
using Polly;
using RenneDex.DataAccess.Services;
using RenneDex.Services.Polly;
using NullValueHandling = Flurl.NullValueHandling;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// No bearer token or retry policy is used here. The caller gets no outcome, because a
        /// Flurl error is only logged.
        /// </summary>
        public async Task RequestPasswordResetAsync(string email)
        {
            // A null or empty email returns at once, with no request sent.
            if (!string.IsNullOrEmpty(email))
            {
                try
                {
                    // The email and emitHtml go in the query string of a GET to
                    // Auth/PasswordResetRequest. The response itself is discarded.
                    _ = await ApiServerUrl.AppendPathSegments("Auth", "PasswordResetRequest")
                                          .SetQueryParam("email", email, NullValueHandling.Ignore)
                                          .SetQueryParam("emitHtml", false, NullValueHandling.Ignore)
                                          .GetAsync()
                                          .ConfigureAwait(continueOnCapturedContext: true);
                }
                catch (FlurlHttpException e)
                {
                    // The logged text is the HTTP status when a response exists, so 404 gives
                    // "404". When there is no response, such as on a network failure, the fixed
                    // text is logged instead. A null cached user logs a null USERID.
                    _debugService.TrackError(new Exception(e.StatusCode?.ToString() ?? "Error requesting password reset"), new Dictionary<string, string>() { { "HttpService", nameof(RequestPasswordResetAsync) }, { "USERID", _dataCache.Me?.Id } });
                }
            }
        }

        /// <summary>
        /// Name and gender go in a JSON body posted to Me, while email, password and phone go as
        /// query parameters. Returns (true, null) on success. Returns (false, error) on failure,
        /// including Flurl and other exceptions caught below.
        /// </summary>
        public async Task<Tuple<bool, ErrorMessage>> UpdateAccountInfoAsync(string firstName, string lastName, string email, string phone, string password, Gender gender, string token)
        {
            // Phone is the only optional value. Any other value that is null or empty skips the
            // request and returns a locally built BadRequest result.
            if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(token))
            {
                // The Url is built once, outside the policy lambda, so every run of the lambda
                // reuses and changes the same Url object.
                var url = new Url(ApiServerUrl).AppendPathSegment("Me");

                try
                {
                    // The policy reads _debugService and _dataCache from the Context under the
                    // keys EventService and DataCache. The tuple returned by the lambda becomes
                    // this method's result.
                    return await PollyConfig
                        .NoInternetOrUnauthorizedPolicy
                        .ExecuteAsync(async (context) => 
                        {
                            // isActive is always sent as true, and gender is sent as the enum
                            // value passed in.
                            var content = new
                            {
                                firstName = firstName,
                                lastName = lastName,
                                gender = gender,
                                isActive = true
                            };

                            // A null phone leaves the phone parameter off the query entirely.
                            if (phone != null)
                            {
                                // SetQueryParam changes url itself. Setting the same name again
                                // replaces the earlier value, so a repeated run of the lambda does
                                // not stack phone values.
                                url.SetQueryParam("updateUserAccountRequest.phoneNumber", phone, NullValueHandling.Ignore);
                            }

                            // Each run builds a fresh request that takes the shared settings from
                            // _request. In Flurl these settings decide, among other things, which
                            // response statuses throw.
                            var request = new FlurlRequest(url) { Settings = _request.Settings };

                            // The same password fills both password and confirmPassword.
                            // Accept-Language gets the two-letter code of AppResources.Culture,
                            // such as "fr", or "en-US" when no culture is set.
                            IFlurlResponse response = await request.WithHeader("Content-Type", "application/json")
                                   .WithHeader("Accept", "application/json")
                                   .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                   .WithOAuthBearerToken(token)
                                   .SetQueryParam("updateUserAccountRequest.password", password, NullValueHandling.Ignore)
                                   .SetQueryParam("updateUserAccountRequest.confirmPassword", password, NullValueHandling.Ignore)
                                   .SetQueryParam("updateUserAccountRequest.email", email, NullValueHandling.Ignore)
                                   .PostJsonAsync(content)
                                   .ConfigureAwait(continueOnCapturedContext: true);

                            // Whether a failing status reaches this else branch or surfaces as the
                            // FlurlHttpException caught below depends on those request settings.
                            if (response.ResponseMessage.IsSuccessStatusCode)
                            {
                                return new Tuple<bool, ErrorMessage>(true, null);
                            }
                            else
                            {
                                _debugService.TrackError(new Exception(response.ResponseMessage.ReasonPhrase), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateAccountInfoAsync) } });
                                // The response body is read as JSON into an ErrorMessage. An empty
                                // body deserializes to null, so the result is then (false, null).
                                var apiError = JsonConvert.DeserializeObject<ErrorMessage>(await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true));
                                return new Tuple<bool, ErrorMessage>(false, apiError);
                            }
                        }, 
                        new Context() 
                        { 
                            { "EventService", _debugService },
                            { "DataCache", _dataCache }
                        })
                        .ConfigureAwait(continueOnCapturedContext: true);
                }
                catch (FlurlHttpException e)
                {
                    // Logs the reason phrase when a response exists, or null when there is none.
                    // The returned error is built from the exception by ComposeErrorMessage.
                    _debugService.TrackError(new Exception(e.Call?.Response?.ResponseMessage?.ReasonPhrase), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateAccountInfoAsync) } });
                    var apiError = await ComposeErrorMessage(e).ConfigureAwait(true);
                    return new Tuple<bool, ErrorMessage>(false, apiError);
                }
                catch (Exception e)
                {
                    // Any other exception is logged as is, and ComposeErrorMessage gets null
                    // because there is no Flurl call to read.
                    _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateAccountInfoAsync) } });
                    var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                    return new Tuple<bool, ErrorMessage>(false, apiError);
                }
            }
            else
            {
                // The log and the returned BadRequest both use the UpdateAccount_NullDataAPI text,
                // whichever required field was missing.
                _debugService.TrackError(new Exception(AppResources.UpdateAccount_NullDataAPI), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateAccountInfoAsync) } });

                return new Tuple<bool, ErrorMessage>(false, new ErrorMessage
                {
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    Message = AppResources.UpdateAccount_NullDataAPI
                });
            }
        }

        /// <summary>
        /// Posts to Me a new MeObject built from a few fields of me plus the optional date of birth
        /// and reminder settings. The name, gender, account and other fields of me are not copied.
        /// The result has the same (bool, ErrorMessage) shape as UpdateAccountInfoAsync.
        /// </summary>
        public async Task<Tuple<bool, ErrorMessage>> UpdateMeAsync(MeObject me, string token, DateTime? DOB = null, bool? dailyReminder = null, int? dailyReminderTime = null)
        {
            // A null me or an empty token skips the request. The error is then built by
            // ComposeErrorMessage with no exception.
            if (me != null && !string.IsNullOrEmpty(token))
            {
                var url = new Url(ApiServerUrl).AppendPathSegment("Me");
                try
                {
                    return await PollyConfig
                        .NoInternetOrUnauthorizedPolicy
                        .ExecuteAsync(async (context) => 
                        {
                            // newDOB ends up equal to DOB either way, so it is null when no date
                            // was passed.
                            DateTime? newDOB = null;
                            if (DOB != null)
                            {
                                newDOB = DOB;
                            }

                            // Only these properties are set, and the rest stay null on the posted
                            // object. DailyReminder and DailyReminderTime come from the arguments,
                            // not from me, so leaving them out sets them to null.
                            var newMe = new MeObject
                            {
                                Id = me.Id,
                                NeedsSteadiAssessment = me.NeedsSteadiAssessment,
                                TrainingDaysCount = me.TrainingDaysCount,
                                DeviceDetails = me.DeviceDetails.Truncate(5000),
                                DateOfBirth = newDOB,
                                DailyReminder = dailyReminder,
                                DailyReminderTime = dailyReminderTime
                            };

                            var request = new FlurlRequest(url) { Settings = _request.Settings };

                            IFlurlResponse response = await request.WithHeader("Content-Type", "application/json")
                                                                    .WithHeader("Accept", "application/json")
                                                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                                    .WithOAuthBearerToken(token)
                                                                    .PostJsonAsync(newMe)
                                                                    .ConfigureAwait(true);

                            // Status handling matches UpdateAccountInfoAsync, and so depends on
                            // the shared request settings in the same way.
                            if (response.ResponseMessage.IsSuccessStatusCode)
                            {
                                return new Tuple<bool, ErrorMessage>(true, null);
                            }
                            else
                            {
                                var apiError = JsonConvert.DeserializeObject<ErrorMessage>(await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true));
                                // The Location tag only separates calls with a DOB from all
                                // others. A call without one is tagged "Updating Device Details"
                                // even when it only changed the reminders.
                                var dict = new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", DOB != null ? "Updating DOB" : "Updating Device Details" } };
                                _debugService.TrackError(new Exception(response.ResponseMessage.ReasonPhrase), dict);

                                return new Tuple<bool, ErrorMessage>(false, apiError);
                            }
                        }, 
                        new Context() 
                        { 
                            { "EventService", _debugService },
                            { "DataCache", _dataCache }
                        })
                        .ConfigureAwait(continueOnCapturedContext: true);

                }
                catch (FlurlHttpException e)
                {
                    // Unlike UpdateAccountInfoAsync, this logs the exception itself and adds no
                    // Location tag.
                    _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                    var apiError = await ComposeErrorMessage(e).ConfigureAwait(true);
                    return new Tuple<bool, ErrorMessage>(false, apiError);
                }
                catch (Exception e)
                {
                    _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                    var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                    return new Tuple<bool, ErrorMessage>(false, apiError);
                }
            }
            else
            {
                _debugService.TrackError(new Exception("UpdateMeAsync Missing Data"), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                return new Tuple<bool, ErrorMessage>(false, apiError);
            }
        }

        /// <summary>
        /// Links an anonymous id to the signed-in user with a PUT that has no body, sent to
        /// Me/AnonymousUserCent. Here a token that is only whitespace also counts as missing.
        /// </summary>
        public async Task<Tuple<bool, ErrorMessage>> SetAnonymousUserInfo(string token, Guid anonymousId)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                // Without a token, the log carries the anonymous id instead of USERID. The
                // returned error has a fixed message and no status code set.
                _debugService.TrackError(new Exception("No token provided for updating user."), new Dictionary<string, string> { { "Anonymous Id", anonymousId.ToString() } });
                return new Tuple<bool, ErrorMessage>(false, new ErrorMessage { Message = "Authentication token not specified." });
            }

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "AnonymousUserCent");
            try
            {
                return await PollyConfig
                    .NoInternetOrUnauthorizedPolicy
                    .ExecuteAsync(async (context) => 
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        IFlurlResponse response = await request.WithHeader("Content-Type", "application/json")
                                                                .WithHeader("Accept", "application/json")
                                                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                                .WithOAuthBearerToken(token)
                                                                .SetQueryParams(new Dictionary<string, string> { { "anonymousId", anonymousId.ToString() }, { "source", "App" } })
                                                                .PutAsync()
                                                                .ConfigureAwait(true);

                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            return new Tuple<bool, ErrorMessage>(true, null);
                        }
                        else
                        {
                            // The error body is read only after a non-success status. An empty
                            // body gives a null ErrorMessage in the result.
                            var apiError = JsonConvert.DeserializeObject<ErrorMessage>(await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true));
                            Dictionary<string, string> dict = new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } };

                            _debugService.TrackError(new Exception(response.ResponseMessage.ReasonPhrase), dict);

                            return new Tuple<bool, ErrorMessage>(false, apiError);
                        }
                    }, 
                    new Context() 
                    { 
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    })
                    .ConfigureAwait(continueOnCapturedContext: true);

            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                var apiError = await ComposeErrorMessage(e).ConfigureAwait(true);
                return new Tuple<bool, ErrorMessage>(false, apiError);
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                return new Tuple<bool, ErrorMessage>(false, apiError);
            }
        }


        /// <summary>
        /// Posts a JSON body holding only the ethnicity to Me, with the same result shape as the
        /// other update methods.
        /// </summary>
        public async Task<Tuple<bool, ErrorMessage>> UpdateEthnicityAsync(string ethnicity, string token)
        {
            // A missing ethnicity or token returns BadRequest with a null Message. The log gets
            // generic account-update text rather than the name of the missing field.
            if (string.IsNullOrEmpty(ethnicity) || string.IsNullOrEmpty(token))
            {
                _debugService.TrackError(new Exception("There was an error updating your account information."), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateEthnicityAsync) } });
                return new Tuple<bool, ErrorMessage>(false, new ErrorMessage
                {
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    Message = null
                });
            }

            var url = new Url(ApiServerUrl).AppendPathSegment("Me");
            try
            {
                return await PollyConfig
                    .NoInternetOrUnauthorizedPolicy
                    .ExecuteAsync(async (context) => 
                    {
                        var updateEthnicityRequest = new
                        {
                            ethnicity = ethnicity
                        };

                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        IFlurlResponse response = await request.WithHeader("Content-Type", "application/json")
                                                                .WithHeader("Accept", "application/json")
                                                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                                                .WithOAuthBearerToken(token)
                                                                .PostJsonAsync(updateEthnicityRequest).ConfigureAwait(true);

                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            return new Tuple<bool, ErrorMessage>(true, null);
                        }
                        else
                        {
                            _debugService.TrackError(new Exception(response.ResponseMessage.ReasonPhrase), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateEthnicityAsync) } });
                            var apiError = JsonConvert.DeserializeObject<ErrorMessage>(await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true));
                            return new Tuple<bool, ErrorMessage>(false, apiError);
                        }
                    }, 
                    new Context() 
                    { 
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    })
                    .ConfigureAwait(continueOnCapturedContext: true);

            }
            catch (FlurlHttpException e)
            {
                // As in UpdateAccountInfoAsync, this logs the reason phrase when a response exists
                // and builds the error from the exception.
                _debugService.TrackError(new Exception(e.Call?.Response?.ResponseMessage?.ReasonPhrase), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateEthnicityAsync) } });
                var apiError = await ComposeErrorMessage(e).ConfigureAwait(true);
                return new Tuple<bool, ErrorMessage>(false, apiError);
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id }, { "Location", nameof(UpdateEthnicityAsync) } });
                var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                return new Tuple<bool, ErrorMessage>(false, apiError);
            }
        }


        /// <summary>
        /// Records acceptance of the latest terms with a POST that has no body. The first tuple
        /// item is null on every path. Success gives (null, null), while a null token or any caught
        /// exception gives (null, error).
        /// </summary>
        public async Task<Tuple<TrainingSessionResponseModel, ErrorMessage>> PostTandCAccepted(string token)
        {
            // Only a null token counts as missing here, so an empty string is still sent as the
            // bearer token.
            if (token != null)
            {
                var url = new Url(ApiServerUrl).AppendPathSegments("TermsAndConditions", "AcceptLatest");
                try
                {
                    await PollyConfig
                    .NoInternetOrUnauthorizedPolicy
                    .ExecuteAsync(async (context) => 
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // The response is discarded, so a non-success status that Flurl does not
                        // throw on is treated as success.
                        _ = await request.WithHeader("Content-Type", "application/json")
                                          .WithHeader("Accept", "application/json")
                                          .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                          .WithOAuthBearerToken(token)
                                          .PostAsync().ConfigureAwait(true);
                    }, 
                    new Context() 
                    { 
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    })
                    .ConfigureAwait(continueOnCapturedContext: true);

                }
                catch (FlurlHttpException e)
                {
                    _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                    var apiError = await ComposeErrorMessage(e).ConfigureAwait(true);
                    return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, apiError);
                }
                catch (Exception e)
                {
                    _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                    var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                    return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, apiError);
                }
            }
            else
            {
                _debugService.TrackError(new Exception("PostTandCAccepted Missing Token"), new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
                var apiError = await ComposeErrorMessage(null).ConfigureAwait(true);
                return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, apiError);
            }

            // Reached only when the policy call finishes without throwing.
            return new Tuple<TrainingSessionResponseModel, ErrorMessage>(null, null);
        }

        /// <summary>
        /// Sends the feedback text to Me/Feedback/Improvement and returns nothing. Null, empty or
        /// whitespace-only feedback returns before any request, and failures are only logged.
        /// </summary>
        public async Task PostUserFeedback(string feedback, string token)
        {
            if (string.IsNullOrWhiteSpace(feedback)) return;

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "Feedback", "Improvement");
            // The body is serialized once, before the policy runs, and posted as a plain string
            // with the Content-Type header set by hand. For example, "Too slow" becomes
            // {"feedback":"Too slow"}.
            string feedbackJson = JsonConvert.SerializeObject(new
            {
                feedback = feedback
            });

            try
            {
                await PollyConfig
                .NoInternetOrUnauthorizedPolicy
                .ExecuteAsync(async (context) => 
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    _ = await request.WithHeader("Content-Type", "application/json")
                                      .WithHeader("Accept", "application/json")
                                      .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                      .WithOAuthBearerToken(token)
                                      .PostStringAsync(feedbackJson)
                                      .ConfigureAwait(true);
                }, 
                new Context() 
                { 
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                })
                .ConfigureAwait(continueOnCapturedContext: true);

            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Sets or clears a game as a favorite with a PUT to Me/GamePreferences/{gameCode}. No
        /// argument is checked first, and the caller cannot tell success from failure because
        /// errors are only logged.
        /// </summary>
        public async Task UpdateUserFavoriteGame(string gameCode, bool isFavorite, string token)
        {
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "GamePreferences", gameCode);

            // isFavorite is sent as a JSON string, not a boolean: true gives {"isFavorite":"true"}
            // and false gives {"isFavorite":"false"}.
            string favoriteJsonString = JsonConvert.SerializeObject(new
            {
                isFavorite = isFavorite.ToString().ToLowerInvariant()
            });

            try
            {
                await PollyConfig
                .NoInternetOrUnauthorizedPolicy
                .ExecuteAsync(async (context) => 
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    _ = await request.WithHeader("Content-Type", "application/json")
                                      .WithHeader("Accept", "application/json")
                                      .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                      .WithOAuthBearerToken(token)
                                      .PutStringAsync(favoriteJsonString)
                                      .ConfigureAwait(true);
                }, 
                new Context() 
                { 
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                })
                .ConfigureAwait(continueOnCapturedContext: true);

            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
            }
            catch (Exception e)
            {
                _debugService.TrackError(e, new Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
            }
        }
    }
}
