/*
 * Wraps the server's eligibility-flow, feature-highlight, profile, reminder and settings endpoints
 * under ApiServerUrl as async calls. Each call builds a Url and sends a FlurlRequest with a JSON
 * Accept header and an Accept-Language taken from the app culture's two-letter code, falling back
 * to "en-US". The calls that carry a bearer token run inside
 * PollyConfig.NoInternetOrUnauthorizedPolicy, with a Polly Context holding _debugService and, for
 * some, _dataCache. Errors from the requests are reported through _debugService.TrackError and
 * swallowed, so callers get null, an empty list or nothing. Profile, reminder and settings replies
 * are kept in the shared _cache for _cacheDuration; Logout replaces that cache and SetUserSettings
 * clears part of it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Polly;
using Polly.Wrap;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Microsoft.Extensions.Caching.Memory;
using RenneDex.Strings;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services.Polly;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Opts the user into push messages and out of e-mail ones by PUTting four fixed flags to
        /// EligibilityFlow/User/{userId}/SignUp. Only FlurlHttpException is caught, so other
        /// exceptions reach the caller. The tracked message is the HTTP status when there is one.
        /// </summary>
        public async Task EnrollUserCommunications(string userId)
        {
            var url = new Url(ApiServerUrl).AppendPathSegments("EligibilityFlow", "User", userId, "SignUp");
            try
            {
                var request = new
                {
                    emailMarketing = false,
                    pushMarketing = true,
                    emailOther = false,
                    pushOther = true
                };

                // The request takes the Flurl settings held by _request, so these calls without a
                // token share its configuration.
                var flurlRequest = new FlurlRequest(url) { Settings = _request.Settings };
                await flurlRequest
                    .WithHeader("Accept", "application/json")
                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                    .PutJsonAsync(request)
                    .ConfigureAwait(true);
            }
            catch (FlurlHttpException ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "InApp EnrollUserCommunications" },
                    { "UserID", _dataCache.Me?.Id }
                };
                _debugService.TrackError(new Exception(ex.StatusCode?.ToString() ?? "Error enrolling user in communications"), errors);
            }
        }

        /// <summary>
        /// Records a named checkpoint for a signed-in user. Nothing is sent when either the user id
        /// or the checkpoint is null or empty.
        /// </summary>
        public async Task PostInAppCheckpointAsync(string userId, string checkpoint, string note = null)
        {
            if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(checkpoint))
            {
                var url = new Url(ApiServerUrl).AppendPathSegments("EligibilityFlow", "User", userId, "Checkpoint");
                try
                {
                    // A null note is sent as an empty string, so the body always carries both
                    // fields.
                    var request = new
                    {
                        checkpoint,
                        note = note ?? string.Empty
                    };

                    var flurlRequest = new FlurlRequest(url) { Settings = _request.Settings };
                    await flurlRequest
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .PostJsonAsync(request)
                        .ConfigureAwait(true);
                }
                catch (FlurlHttpException ex)
                {
                    // HTTP failures are tracked with the user id attached; the general catch below
                    // tracks any other exception without it.
                    var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "InApp Checkpoint" },
                    { "UserId", userId }
                };
                    _debugService.TrackError(new Exception(ex.StatusCode?.ToString() ?? "Error posting in app checkpoint"), errors);
                }
                catch (Exception ex)
                {
                    var errors = new Dictionary<string, string>()
                    {
                        { "HttpService", "In App Checkpoint" }
                    };
                    _debugService.TrackError(ex, errors);
                }
            }
        }

        /// <summary>
        /// As PostInAppCheckpointAsync, for a user who has no account yet: the install's id stands
        /// for the user.
        /// </summary>
        public async Task PostInAppAnonymousCheckpointAsync(string deviceId, string checkpoint, string note = null)
        {
            // Same guard as the signed-in variant: no request unless both the device id and the
            // checkpoint are non-empty.
            if (!string.IsNullOrEmpty(deviceId) && !string.IsNullOrEmpty(checkpoint))
            {
                // The Anonymous segment takes the place of User, and the device id fills the
                // user-id position, keeping the same URL shape.
                var url = new Url(ApiServerUrl).AppendPathSegments("EligibilityFlow", "Anonymous", deviceId, "Checkpoint");
                try
                {
                    var request = new
                    {
                        checkpoint,
                        note = note ?? string.Empty
                    };

                    var flurlRequest = new FlurlRequest(url) { Settings = _request.Settings };
                    await flurlRequest
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .PostJsonAsync(request)
                        .ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    var errors = new Dictionary<string, string>()
                    {
                        { "HttpService", "In App Anonymous Checkpoint" }
                    };
                    _debugService.TrackError(ex, errors);
                }
            }
        }

        /// <summary>
        /// Fetches the highlights that are new for the given app version from
        /// Me/FeatureHighlights/New. A missing token and any caught failure both give an empty
        /// list, so callers can iterate the result without a null check. This differs from the date
        /// overload, which returns null.
        /// </summary>
        public async Task<IList<FeatureHighlights>> GetFeatureHighlights(string token, string appVersion)
        {
            if (string.IsNullOrEmpty(token))
            {
                _debugService.TrackError(new Exception("Missing Token"), new Dictionary<string, string> {
                    { "HttpService", "MeFeatureHighlights" }
                });
                return new List<FeatureHighlights>();
            }

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "FeatureHighlights","New");
            try
            {
                // The request runs as the policy's delegate. The Context entry named EventService
                // hands the policy _debugService.
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .SetQueryParam("appVersion", appVersion)
                        .GetJsonAsync<List<FeatureHighlights>>();
                }, new Context() { { "EventService", _debugService } });

                return response;
            }
            catch (FlurlHttpException ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "MeFeatureHighlights" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "MeFeatureHighlights" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
            // Reached only after a caught failure; a successful call returned inside the try.
            return new List<FeatureHighlights>(); //return empty list
        }

        public async Task PutFeatureHighlightsViewed(string token, IList<Guid> highlightsViewed)
        {
            // Nothing is sent when the token is missing or the id list is empty. Both cases are
            // tracked as one "Missing data" error.
            if (string.IsNullOrEmpty(token) || highlightsViewed.Count == 0)
            {
                _debugService.TrackError(new Exception("Missing data"), new Dictionary<string, string>
                        {
                           {"HttpService", "PUT MeFeatureHighlights"}
                        });
                return;
            }
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "FeatureHighlights", "Viewed");
            try
            {
                // Get Users Time Zone offset
                var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                
                await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    // utcOffset carries only the whole-hour part of the local offset: +05:30 sends
                    // 5 and −03:30 sends −3. The body is the list of viewed highlight ids as a
                    // JSON array.
                    await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .SetQueryParam("utcOffset", timeZoneOffset)
                        .PutJsonAsync(highlightsViewed);

                }, new Context() { { "EventService", _debugService } });
            }
            catch (FlurlHttpException ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "PUT MeFeatureHighlights" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", " PUT MeFeatureHighlights" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
        }

        /// <summary>
        /// Returns the user's highlight history, or null when the token is missing or the request
        /// fails. A single catch covers every exception.
        /// </summary>
        public async Task<FeatureHighlightHistory> GetNewFeaturesHistory(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                _debugService.TrackError(new Exception("Access token is missing"), new Dictionary<string, string>
                        {
                           {"HttpService", "MeFeatureHighlightsHistory"}
                        });
                return null;
            }

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "FeatureHighlights", "History");
            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<FeatureHighlightHistory>();

                }, new Context() { { "EventService", _debugService } });
                return response;

            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "MeFeatureHighlightsHistory" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
            return null;
        }

        /// <summary>
        /// Returns the highlights for one day from Me/FeatureHighlights/History/{date}. Unlike the
        /// appVersion overload, a missing token or a failure gives null rather than an empty list.
        /// </summary>
        public async Task<IList<FeatureHighlights>> GetFeatureHighlights(string token, DateTime date)
        {
            if (string.IsNullOrEmpty(token))
            {
                _debugService.TrackError(new Exception("Access token is missing"), new Dictionary<string, string>
                        {
                           {"HttpService", "MeFeatureHighlightsDate"}
                        });
                return null;
            }

            // The date becomes a path segment of four-digit year, two-digit month and two-digit
            // day joined by hyphens. Its time of day plays no part.
            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "FeatureHighlights", "History", date.ToString("yyyy-MM-dd"));
            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .GetJsonAsync<IList<FeatureHighlights>>();

                }, new Context() { { "EventService", _debugService } });
                return response;

            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "MeFeatureHighlightsHistory" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }
            return null;
        }

        /// <summary>
        /// Empties every cached reply by disposing _cache and putting a fresh, empty MemoryCache in
        /// its place. The next profile, reminder or settings read then goes to the server.
        /// </summary>
        public void Logout()
        {
            _cache.Dispose();
            _cache = new MemoryCache(new MemoryCacheOptions());
        }

        #region My Me/Profile

        /// <summary>
        /// Returns the profile for a token from _cache while a stored copy is within
        /// _cacheDuration, otherwise from the Me endpoint. A null token and any caught failure give
        /// null.
        /// </summary>
        public async Task<MeObject> GetMeAsync(string token)
        {
            if (token == null)
            {
                return null;
            }

            // The key ends with the token, so each token has its own cached profile.
            var cachedMe = _cache.Get<MeObject>(GetMeCacheKey + token);

            if (cachedMe != null)
            {
                return cachedMe;
            }

            var url = new Url(ApiServerUrl).AppendPathSegment("Me");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                await policy.ExecuteAsync(async context =>
                {
                    // Unlike the other calls, this request is configured from the Url itself
                    // instead of taking _request.Settings. It sets its own timeout of
                    // HttpServiceUtils.RequestTimeoutSeconds and a Newtonsoft serializer whose
                    // Local handling converts dates in the reply to the device's local time.
                    var request = url.ConfigureRequest(settings =>
                    {
                        var jsonSettings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Local
                        };
                        settings.JsonSerializer = new Flurl.Http.Configuration.NewtonsoftJsonSerializer(jsonSettings);
                        settings.Timeout = TimeSpan.FromSeconds(HttpServiceUtils.RequestTimeoutSeconds);
                    });

                    // Get Users Time Zone offset
                    var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

                    // offsetHoursFromGmt carries whole hours only, in the same way as utcOffset in
                    // PutFeatureHighlightsViewed.
                    var me = await request
                                .WithHeader("Accept", "application/json")
                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                .WithOAuthBearerToken(token)
                                .SetQueryParam("offsetHoursFromGmt", timeZoneOffset)
                                .GetJsonAsync<MeObject>().ConfigureAwait(true);

                    cachedMe = me;

                    // The cache is filled inside the delegate, after deserialisation has finished
                    // without throwing, so a failed call stores nothing.
                    _cache.Set(GetMeCacheKey + token, cachedMe, _cacheDuration);

                }, new Context() { { "EventService", _debugService },
                    { "DataCache", _dataCache } });

                return cachedMe;
            }
            catch (FlurlHttpException flurlException)
            {
                // The response body text, not the exception message, goes into the error report
                // for HTTP failures.
                var responseErrorString = await flurlException.GetResponseStringAsync().ConfigureAwait(true);
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "GetMe" },
                    { "Error", responseErrorString },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(flurlException, errors);
            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    { "HttpService", "GetMe" },
                    { "Error", ex.Message },
                    { "UserId", _dataCache.Me?.Id }
                };
                _debugService.TrackError(ex, errors);
            }

            return null;
        }

        /// <summary>
        /// Fetches the daily reminder list with no token and without the retry policy. One fixed
        /// cache key serves every user, so the list is shared until it expires or Logout clears it.
        /// Failures return null and cache nothing.
        /// </summary>
        public async Task<List<DailyReminders>> GetMeRemindersAsync()
        {
            const string remindersKey = "System/DailyReminders";
            var url = new Url(ApiServerUrl).AppendPathSegments("System", "DailyReminders");

            var reminders = _cache.Get<List<DailyReminders>>(remindersKey);
            if (reminders != null)
            {
                return reminders;
            }

            List<DailyReminders> apiResponse = null;
            try
            {
                var request = new FlurlRequest(url) { Settings = _request.Settings };
                apiResponse = await request
                                    .WithHeader("Accept", "application/json")
                                    .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                    .GetJsonAsync<List<DailyReminders>>().ConfigureAwait(true);
                // Cached only after the request succeeds, for _cacheDuration.
                _cache.Set(remindersKey, apiResponse, _cacheDuration);
                return apiResponse;
            }
            catch (FlurlHttpException flurlException)
            {
                var errors = new Dictionary<string, string>()
                {
                    {"HttpService", "GetMeReminders"},
                    {"USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(flurlException, errors);
                return null;
            }
            catch (Exception ex)
            {
                var errors = new Dictionary<string, string>()
                {
                    {"HttpService", "GetMeReminders"},
                    {"USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(ex, errors);
                return null;
            }
        }

        /// <summary>
        /// Fetches usage statistics for the token. The result is not cached, so each call goes to
        /// the server; a null token or any caught failure gives null.
        /// </summary>
        public async Task<UserStats> GetMeStats(string token)
        {
            if (token == null)
            {
                return null;
            }

            var url = new Url(ApiServerUrl).AppendPathSegment("Me/Stats");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                var response = await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    return await request
                                .WithHeader("Accept", "application/json")
                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                .WithOAuthBearerToken(token)
                                .GetJsonAsync<UserStats>().ConfigureAwait(true);

                }, new Context() { { "EventService", _debugService },
                    { "DataCache", _dataCache } });

                return response;
            }
            catch (FlurlHttpException flurlException)
            {
                _debugService.TrackError(flurlException, new Dictionary<string, string>
                {
                    { "USERID", _dataCache.Me?.Id }
                });
                return null;
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string>
                {
                    { "USERID", _dataCache.Me?.Id }
                });
                return null;
            }
        }

        /// <summary>
        /// Wraps the app version and reminder time in a new UserSettings, leaving its other fields
        /// at their defaults.
        /// </summary>
        public Task SetUserSettings(string token, string appVersion, DateTime? reminderTime) =>
            SetUserSettings(token, new UserSettings { AppVersion = appVersion, ReminderTime = reminderTime });

        /// <summary>
        /// Sends the settings with PUT to Me/Settings, and changes the passed object in place. A
        /// blank or whitespace AppVersion is filled from ReflectionStuff.SoftwareVersion(), and
        /// TimeZone is always overwritten with the device's time-zone id. Failures are tracked and
        /// not rethrown.
        /// </summary>
        public async Task SetUserSettings(string token, UserSettings settings)
        {
            var programId = CurrentProgramId();
            // The home summary key is the prefix plus the current program id, so only that
            // program's summary is dropped. Removing both entries before the request means later
            // reads refetch even if the PUT fails.
            var homeSummaryKey = $"{HomeSummaryCacheKey}{programId}";
            _cache.Remove(homeSummaryKey);
            _cache.Remove(UserSettingsCacheKey);

            if (string.IsNullOrWhiteSpace(settings.AppVersion))
            {
                settings.AppVersion = ReflectionStuff.SoftwareVersion();
            }

            settings.TimeZone = TimeZoneInfo.Local.Id;

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "Settings");

            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                await policy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };
                    await request
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .WithOAuthBearerToken(token)
                        .PutJsonAsync(settings).ConfigureAwait(true);

                }, new Context() { { "EventService", _debugService},
                    { "DataCache", _dataCache } });

            }
            catch (FlurlHttpException flurlException)
            {
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string>
                    {
                        { "USERID", _dataCache.Me?.Id }
                    });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string>
                {
                    { "USERID", _dataCache.Me?.Id }
                });
            }
        }

        /// <summary>
        /// Returns settings from _cache when present, otherwise GETs Me/Settings. The key does not
        /// include the token, so one cached copy serves any token until it expires, Logout runs or
        /// SetUserSettings removes it.
        /// </summary>
        public async Task<UserSettings> GetUserSettings(string token)
        {
            UserSettings settings;
            if (_cache.TryGetValue(UserSettingsCacheKey, out settings))
            {
                return settings;
            }

            var url = new Url(ApiServerUrl).AppendPathSegments("Me", "Settings");

            UserSettings response = null;
            try
            {
                var policy = PollyConfig.NoInternetOrUnauthorizedPolicy;
                await policy.ExecuteAsync(
                    async _ =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };
                        response = await request
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept", "application/json")
                                .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                                .WithOAuthBearerToken(token)
                                .GetJsonAsync<UserSettings>().ConfigureAwait(true);
                    }, new Context { { "EventService", _debugService } });

                // Reached only when the policy finished without throwing, so a failed call never
                // writes the cache and the method returns null.
                _cache.Set(UserSettingsCacheKey, response, _cacheDuration);
            }
            catch (FlurlHttpException flurlException)
            {
                _debugService.TrackError(flurlException,
                    new Dictionary<string, string>
                    {
                        { "USERID", _dataCache.Me?.Id }
                    });
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string>
                {
                    { "USERID", _dataCache.Me?.Id }
                });
            }

            return response;
        }
        #endregion
    }
}
