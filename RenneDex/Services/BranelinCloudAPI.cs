/*
 * Holds the shared state of BranelinCloudAPI and its account-level calls: a ping, the app
 * compatibility check, anonymous defaults and company settings, ethnicity options, getting and
 * refreshing tokens, and eligibility lookups. The constructor stores the data cache, debug service
 * and base address and builds the _request template. Several calls share that template's settings,
 * while others start from DefaultFlurlRequest(). SetApiUrl and SetRequestTimeout change the
 * address and timeout for later calls. Apart from PingServer, which sends directly, these calls
 * run under PollyConfig.NoInternetPolicy without a bearer header, and most failures become null or
 * an Error value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services.Polly;
using RenneDex.Strings;
using Polly;
using NullValueHandling = Flurl.NullValueHandling;

namespace RenneDex.Services
{
    public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
    {
        /// <summary>
        /// Keys and a one-minute lifetime for entries in the per-instance _cache.
        /// </summary>
        private const string UserSettingsCacheKey = "Me/Settings";
        private const string GetMeCacheKey = "getMeCacheKey";
        private const string HomeSummaryCacheKey = "getHomeSummaryCacheKey_";
        private readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(1);
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;
        /// <summary>
        /// A template request: calls assign its Settings object to new requests, so all of those
        /// requests share one settings object and see changes made through SetRequestTimeout.
        /// </summary>
        private readonly FlurlRequest _request;
        /// <summary>
        /// Created in the constructor for each instance, so separate BranelinCloudAPI objects do
        /// not share cached entries.
        /// </summary>
        private IMemoryCache _cache;
        /// <summary>
        /// Program codes used as the first path segment of program-specific routes, as in
        /// Bladder/Me/LaunchInfo.
        /// </summary>
        public const string BalanceProgramCode = "Balance";
        public const string BladderProgramCode = "Bladder";
        /// <summary>
        /// Each call reads this when it builds its Url, so a new value takes effect on the next
        /// call.
        /// </summary>
        public string ApiServerUrl { get; private set; }

        public BranelinCloudAPI(IDataCache dataCache, IDebugService debugService, string apiUrlString)
        {
            _dataCache = dataCache;
            _debugService = debugService;
            _request = DefaultFlurlRequest();
            //set ApiServerUrl
            ApiServerUrl = apiUrlString;
            _cache = new MemoryCache(new MemoryCacheOptions());
        }

        public void SetRequestTimeout(int seconds)
        {
            // Against the local server target the timeout gets 30 extra seconds, so seconds = 20
            // gives 50 seconds locally and 20 elsewhere. The change is made on the shared
            // _request.Settings.
            _request.Settings.Timeout = HttpServiceUtils.CurrentApiServer == HttpServiceUtils.ApiTarget.Local ? TimeSpan.FromSeconds(seconds + 30) : TimeSpan.FromSeconds(seconds);
        }

      
        public void SetApiUrl(string apiUrlString)
        {
            // A null or empty address keeps the current ApiServerUrl and records an event instead
            // of throwing.
            if (string.IsNullOrEmpty(apiUrlString))
            {

                _debugService.TrackEvent("Attempted to set invalid server URL on BranelinCloudAPI");
                return;
            }
            ApiServerUrl = apiUrlString;
        }

        private Guid CurrentProgramId()
        {
            // Bladder maps to BladderProgramId. Balance, and any program value other than Bladder,
            // maps to BalanceProgramId.
            switch (_dataCache.CurrentProgram)
            {
                case BranelinProgram.Balance:
                    return BalanceProgramId;
                case BranelinProgram.Bladder:
                    return BladderProgramId;
                default:
                    return BalanceProgramId;
            }
        }

        #region Api Calls

        /// <summary>
        /// Reachability probe on ApiServerUrl plus Ping, with its own two-second timeout and no
        /// Polly policy. It returns true only for a success status. A FlurlHttpException, whose
        /// subclasses in Flurl include timeouts, gives false, and other exceptions reach the
        /// caller.
        /// </summary>
        public async Task<bool> PingServer()
        {
            try
            {
                var pingRequest =
                    new FlurlRequest
                    {
                        Settings =
                        {
                            Timeout = TimeSpan.FromSeconds(2),
                        },
                        Url = new Url(ApiServerUrl).AppendPathSegment("Ping")
                    };

                var result = await pingRequest.GetAsync().ConfigureAwait(false);
                return result.ResponseMessage.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Check the compatibility of the app with the server configs
        /// </summary>
        /// <param name="appModel">[Required]. The model of the device</param>
        /// <param name="version">[Required]. Version of the the app</param>
        /// <returns>AppCompatibilityEnum</returns>
        public async Task<AppCompatibilityEnum> CheckAppCompatibilityAsync(string appModel, string version)
        {
            if (string.IsNullOrEmpty(appModel) || string.IsNullOrEmpty(version))
            {
                return AppCompatibilityEnum.Error;
            }

            // The model and version are path segments, so model "X" and version "2.1" give
            // AppCompatibilityEntries/X/Version/2.1.
            var url = new Url(ApiServerUrl)
                .AppendPathSegments("AppCompatibilityEntries", appModel, "Version", version);

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    // Starts from DefaultFlurlRequest() rather than sharing _request.Settings, and
                    // no bearer token is attached.
                    var request = DefaultFlurlRequest();
                    request.Url = url;
                    var x = await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .GetStringAsync().ConfigureAwait(true);


                    // The reply is matched by case-sensitive substring in a fixed order. A body
                    // containing "black" is Black even if it also contains "gray". "gray" or
                    // "grey" gives Grey, and anything else, including an empty body, counts as
                    // White.
                    if (x.Contains("black"))
                    {
                        return AppCompatibilityEnum.Black;
                    }
                    if (x.Contains("gray") || x.Contains("grey"))
                    {
                        return AppCompatibilityEnum.Grey;
                    }
                    return AppCompatibilityEnum.White;
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                // Only FlurlHttpException is mapped to Error, and it is logged first; other
                // exceptions propagate.
                _debugService.TrackError(e);
            }

            return AppCompatibilityEnum.Error;
        }

        /// <summary>
        /// Gets The Anonymous Default fields for the request program <see cref="BranelinProgram"/>
        /// </summary>
        /// <returns>Anonymous Default Model</returns>
        public async Task<AnonymousDefaultsModel> GetAnonymousDefaults()
        {
            // Fetches System/AnonymousDefaults with no token. A FlurlHttpException is logged and
            // gives null, and other exceptions reach the caller.
            var url = new Url(ApiServerUrl)
                .AppendPathSegments("System", "AnonymousDefaults");

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = DefaultFlurlRequest();
                    request.Url = url;
                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .GetJsonAsync<AnonymousDefaultsModel>()
                        .ConfigureAwait(true);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e);
            }

            return null;
        }

        public async Task<AnonymousSettingsModel> GetReferralSourcesAsync(string companyName)
        {
            // Reads Company/AnonymousSettings, with companyName in the query and left out when
            // null. Both catch blocks log the exception, and the method then returns null.
            var url = new Url(ApiServerUrl)
                .AppendPathSegments("Company", "AnonymousSettings");

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .SetQueryParam("companyName", companyName, Flurl.NullValueHandling.Remove)
                        .GetJsonAsync<AnonymousSettingsModel>()
                        .ConfigureAwait(true); ;
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e);
            }
            catch (Exception e)
            {
                _debugService.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Gets the ethnicity options available to the given user
        /// </summary>
        /// <returns>List of ethnicity options</returns>
        public async Task<List<string>> GetEthnicityOptions(string userId)
        {
            // userId is a path segment between User and EthnicityOptions. Any exception is logged
            // and the result is null, so callers must not assume a list.
            var url = new Url(ApiServerUrl)
                .AppendPathSegments("EligibilityFlow", "User", userId, "EthnicityOptions");
            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return await request
                        .WithHeader("Accept", "application/json")
                        .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                        .GetJsonAsync<List<string>>()
                        .ConfigureAwait(true);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e);
            }
            catch (Exception e)
            {
                _debugService.TrackError(e);
            }

            return null;
        }

        public async Task<AccessToken> GetApiTokenAsync(string username, string password)
        {
            // Both values only have to be non-null, so empty strings are still sent. Null for
            // either returns null without a request.
            if (username != null && password != null)
            {
                var url = new Url(ApiServerUrl);

                // Form fields for a password grant. They are posted URL-encoded to ApiServerUrl
                // plus token, with the fixed client_id mainApp.
                var postData = new
                {
                    grant_type = "password",
                    client_id = "mainApp",
                    username,
                    password,
                };

                try
                {
                    return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        return await request
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .AppendPathSegment("token")
                            .PostUrlEncodedAsync(postData)
                               .ReceiveJson<AccessToken>().ConfigureAwait(true);
                    }, new Context
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
                }
                catch (FlurlHttpException ex)
                {
                    // The tracking event fires only when the failed call carries status 200, with
                    // the error message and the response body as payload. For every
                    // FlurlHttpException the method then returns an AccessToken holding only the
                    // status code, which is null when there was no response. This lets callers
                    // tell an HTTP failure from the plain null returned for other exceptions.
                    if (ex.StatusCode == 200)
                    {
                        var payload = await ex.GetResponseStringAsync();
                        AutoFacResolver.Resolve<IEventService>()
                            .TrackEvent("retrieve_token_failed",
                                new Dictionary<string, object>
                                {
                                    { "StatusCode", $"{ ex.StatusCode }" },
                                    { "Error", ex.Message },
                                    { "Payload", payload }
                                });
                    }

                    return new AccessToken { StatusCode = ex.StatusCode };
                }
                catch (Exception e)
                {
                    // Any other exception gives null without logging.
                    return null;
                }
            }

            return null;
        }

        public async Task<AccessToken> RefreshApiTokenAsync(string location, string refreshToken)
        {
            // Posts a refresh_token grant with client_id mainApp to ApiServerUrl plus token. Every
            // exception is logged and turned into null.
            var url = new Url(ApiServerUrl);

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = DefaultFlurlRequest();
                    request.Url = url;

                    return await request.AppendPathSegment("token")
                        .PostUrlEncodedAsync(new
                        {
                            grant_type = "refresh_token",
                            client_id = "mainApp",
                            refresh_token = refreshToken,
                        }).ReceiveJson<AccessToken>().ConfigureAwait(true);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                _debugService.TrackError(e);
                return null;
            }
            catch (Exception e)
            {
                _debugService.TrackError(e);
                return null;
            }
        }

        public async Task<AccessToken> GetUserTokenAsync(string phone, string pin)
        {
            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(pin))
            {
                return null;
            }

            // Phone and pin travel as query parameters of a GET to User/token. Missing input and
            // every exception both give null, and nothing is logged.
            var url = new Url(ApiServerUrl).AppendPathSegments("User", "token");

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = new FlurlRequest(url) { Settings = _request.Settings };

                    return
                        await request
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .SetQueryParam("phone", phone, Flurl.NullValueHandling.Remove)
                            .SetQueryParam("pin", pin, Flurl.NullValueHandling.Remove)
                            .GetJsonAsync<AccessToken>()
                            .ConfigureAwait(true);
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the email to EligibilityFlow/EligibilityCheck as a PUT with no body.
        /// hasSmartDevice is always true and enrollmentSource is always App.
        /// </summary>
        public async Task<EligibilityCheckResponse> LookupUserStatusAsync(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }

            var url = new Url(ApiServerUrl).AppendPathSegments("EligibilityFlow", "EligibilityCheck");

            try
            {
                return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                {
                    var request = DefaultFlurlRequest();
                    request.Url = url;

                    // AllowHttpStatus(NotFound) makes a 404 arrive as a response instead of an
                    // exception, so its body can still be read below.
                    var response =
                        await
                        request
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .AllowHttpStatus(HttpStatusCode.NotFound)
                            .SetQueryParam("email", username, Flurl.NullValueHandling.Remove)
                            .SetQueryParam("hasSmartDevice", true)
                            .SetQueryParam("enrollmentSource", "App", Flurl.NullValueHandling.Remove)
                            .PutAsync().ConfigureAwait(true);
                    if (response?.ResponseMessage != null)
                    {
                        if (response.ResponseMessage.IsSuccessStatusCode || response.StatusCode == 404)
                        {
                            var responseString = await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);

                            var model = JsonConvert.DeserializeObject<EligibilityCheckResponse>(responseString);

                            // A 404 body is parsed like a success. When it yields a model,
                            // MatchType is overwritten with UnknownEmail, so a 404 reply always
                            // reports an unknown email to callers.
                            if (model != null && response.StatusCode == 404)
                            {
                                model.MatchType = UserEligibilityMatchType.UnknownEmail;
                            }
                            return model;
                        }
                    }
                    // Reached when there is no response message or the status is neither success
                    // nor 404.
                    return null;
                }, new Context
                {
                    { "EventService", _debugService },
                    { "DataCache", _dataCache }
                });
            }
            catch (FlurlHttpException e)
            {
                // The response body is logged as Error under a fixed message, and the method then
                // returns null.
                var response = await e.GetResponseStringAsync().ConfigureAwait(true);
                var data = new Dictionary<string, string>
                {
                    { "HttpService", "EligibilityFlow/UserStatus" },
                    { "Error", response }
                };

                _debugService.TrackError(new Exception("Error looking up user"), data);
            }
            catch (Exception e)
            {
                var data = new Dictionary<string, string>
                {
                    { "HttpService", "EligibilityFlow/UserStatus" },
                    { "Error", e.Message }
                };

                _debugService.TrackError(new Exception("Error looking up user"), data);
            }

            return null;
        }

        /// <summary>
        /// LookupUserVerifiedAsync
        /// </summary>
        /// <returns>Eligibility check response</returns>
        public async Task<EligibilityCheckResponse> LookupUserVerifiedAsync(string email, string firstName, string lastName, DateTime? dob, string companyName = null, string zipCode = null, string confirmationCode = null)
        {
            // Email and date of birth are required. Without them the request is skipped and
            // Missing data is logged at the end.
            if (!string.IsNullOrEmpty(email) && dob.HasValue)
            {
                var url = new Url(ApiServerUrl).AppendPathSegments("EligibilityFlow", "EligibilityCheck");
                // Optional fields are added only when non-empty, so an empty string leaves the
                // parameter out entirely. SetQueryParam on a Flurl Url changes that Url in place.
                if (!string.IsNullOrEmpty(firstName))
                {
                    url.SetQueryParam("firstName", firstName);
                }
                if (!string.IsNullOrEmpty(lastName))
                {
                    url.SetQueryParam("lastName", lastName);
                }
                if (!string.IsNullOrEmpty(companyName))
                {
                    url.SetQueryParam("companyName", companyName);
                }
                if (!string.IsNullOrEmpty(zipCode))
                {
                    url.SetQueryParam("zipCode", zipCode);
                }
                if (!string.IsNullOrEmpty(confirmationCode))
                {
                    url.SetQueryParam("confirmationCode", confirmationCode);
                }

                try
                {
                    return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        // email, dateOfBirth and enrollmentSource are added on the request, on top
                        // of the optional fields already in the Url.
                        var response = await request
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .SetQueryParam("email", email, Flurl.NullValueHandling.Remove)
                            .SetQueryParam("dateOfBirth", dob)
                            .SetQueryParam("enrollmentSource", "App", Flurl.NullValueHandling.Remove)
                            .PutAsync().ConfigureAwait(true);

                        // A non-success status that arrives without an exception returns null with
                        // nothing logged.
                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            var responseJson = await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);
                            return JsonConvert.DeserializeObject<EligibilityCheckResponse>(responseJson);
                        }

                        return null;
                    }, new Context
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });
                }
                catch (FlurlHttpException ex)
                {
                    // When GetEligibilityFromErrorResponse yields a model from the failed call, it
                    // is returned like a success. Only a null result is logged, with the status
                    // code or an empty string. Exceptions other than FlurlHttpException are not
                    // caught in this method.
                    var response = await GetEligibilityFromErrorResponse(ex);
                    if (response == null)
                    {
                        var data = new Dictionary<string, string>
                        {
                            {"HttpService", "InApp LookupUserVerifiedAsync" },
                            {"UserID", _dataCache.Me?.Id },
                            {"StatusCode", ex.StatusCode.HasValue ? $"{ex.StatusCode.Value}" : "" },
                        };

                        _debugService.TrackError(ex, data);
                        return null;
                    }

                    return response;
                }
            }

            // Reached only when email or date of birth is missing, because the try block and the
            // catch both return.
            var errorData = new Dictionary<string, string>
            {
                {"HttpService", "InApp LookupUserVerifiedAsync" },
                {"UserID", _dataCache.Me?.Id },
            };
            _debugService.TrackError(new Exception("Missing data"), errorData);
            return null;
        }

        public async Task<EligibilityCheckResponse> UpdateReferralSourceAsync(string email, string firstName, string lastName, DateTime? dob, string referralSource)
        {
            // Email, first name, last name and date of birth are required. referralSource may be
            // null and is sent as it is.
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName) && dob.HasValue)
            {
                var url = new Url(ApiServerUrl)
                    .AppendPathSegments("EligibilityFlow", "Lookup");

                // Sent as a JSON body with enrollmentSource fixed to App, whereas the eligibility
                // check calls put their fields in the query.
                var model = new
                {
                    email,
                    firstName,
                    lastName,
                    dateOfBirth = dob,
                    referralSource,
                    enrollmentSource = "App"
                };

                try
                {
                    return await PollyConfig.NoInternetPolicy.ExecuteAsync(async context =>
                    {
                        var request = new FlurlRequest(url) { Settings = _request.Settings };

                        var response = await request
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
                            .PostJsonAsync(model).ConfigureAwait(true);


                        // Only a success status is deserialized; any other status that does not
                        // throw yields null.
                        if (response.ResponseMessage.IsSuccessStatusCode)
                        {
                            var responseString = await response.ResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);

                            var eligibilityCheckResponse = JsonConvert.DeserializeObject<EligibilityCheckResponse>(responseString);

                            return eligibilityCheckResponse;
                        }

                        return null;
                    }, new Context
                    {
                        { "EventService", _debugService },
                        { "DataCache", _dataCache }
                    });

                }
                catch (FlurlHttpException ex)
                {
                    // Same recovery as LookupUserVerifiedAsync, except that the result is returned
                    // whether or not it is null, after logging the null case.
                    var response = await GetEligibilityFromErrorResponse(ex);
                    if (response == null)
                    {
                        var data = new Dictionary<string, string>
                        {
                            {"HttpService", "InApp UpdateReferralSource" },
                            {"UserID", _dataCache.Me?.Id },
                        };
                        _debugService.TrackError(new Exception("Error updating referral source."), data);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    // Other exceptions are logged with a fixed message and fall through to the
                    // final null.
                    var data = new Dictionary<string, string>
                    {
                        {"HttpService", "InApp UpdateReferralSource" },
                        {"UserID", _dataCache.Me?.Id },
                    };
                    _debugService.TrackError(new Exception("Error updating referral source."), data);
                }
            }

            return null;
        }

        #endregion
    }
}
