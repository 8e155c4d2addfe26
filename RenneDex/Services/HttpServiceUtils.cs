/*
 * Holds the app's static server-selection and login-support state, and the routines that load the
 * signed-in user's profile and training data into the shared data cache. InitServerAPIs picks a
 * bootstrap URL from stored settings or an explicit location. It fetches location defaults from
 * that URL, rebuilds ServerList and UniqueLiveServerNames, and finally points the cloud client at
 * the URL for APILocation. The username-suffix and PIN-login paths call InitServerAPIs again and
 * set CurrentApiServer themselves. GetMe loads the profile and then the current session,
 * micro-eval questions and check-in exercise into the data cache, and later calls depend on that
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.AppCenter;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.Repositories;
using RenneDex.Strings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.Services
{
	public static class HttpServiceUtils
	{
		/// <summary>
		/// Resolved from the container on every read rather than held in a field.
		/// </summary>
		private static IDataCache DataCache =>
			AutoFacResolver.Resolve<IDataCache>();
		
		public enum ApiTarget
		{
			Live,
			Test,
			PreProd,
			Local,
		}

		/// <summary>
		/// Defaults to Live, the enum's first member, until InitServerAPIs reads settings or a
		/// login path sets it.
		/// </summary>
		public static ApiTarget CurrentApiServer { get; set; }
		/// <summary>
		/// Every target other than Live counts as a test server.
		/// </summary>
		public static bool IsTestServer =>
			CurrentApiServer is ApiTarget.Test or ApiTarget.PreProd or ApiTarget.Local;
		public static bool IsPreProdServer => CurrentApiServer is ApiTarget.PreProd;
		public const string LiveAPI = "https://api.balanceapp.example/";
		public const string TestAPI = "https://api-test.balanceapp.example/";
		public const string PreProdAPI = "https://api-preprod.balanceapp.example/";
		public const string UnitedStates = "United States";
		public const string Us = "US";
		public const string NewZealand = "New Zealand";
		public const string Nz = "NZ";

		/// <summary>
		/// Static and shared: once InitServerAPIs stores a positive server-supplied value, it
		/// replaces this default for all later calls.
		/// </summary>
		public static int RequestTimeoutSeconds = 15;

		/// <summary>
		/// Holds a location name used as a ServerList key, not a URL; GetServer maps it to a URL
		/// and CurrentUserCulture requires it to be non-null.
		/// </summary>
		public static string APILocation
		{
			get;
			set;
		}

		// The URL of the API server in use (the one the cloud API calls).
		public static string APIServerLocation
		{
			get => AutoFacResolver.Resolve<BranelinCloudAPI>().ApiServerUrl;
			set => AutoFacResolver.Resolve<BranelinCloudAPI>().SetApiUrl(value);
		}

		/// <summary>
		/// Maps location name to API URL; it is cleared and rebuilt by each InitServerAPIs call.
		/// </summary>
		public static Dictionary<string, string> ServerList { get; } = new Dictionary<string, string>();
		/// <summary>
		/// The ServerList keys with case-insensitive duplicates removed, in ServerList enumeration
		/// order.
		/// </summary>
		internal static List<string> UniqueLiveServerNames { get; } = new List<string>();
		public static List<string> GetUniqueLiveServerNames() => UniqueLiveServerNames;

		public const string Other = "Other";

		public const string NZDefaultCompany = "ACC";

		public const string InAppFinalCongrats = "RenneDex Final Congrats";
		public const string InAppCTANext = "RenneDex Next Button";

		/// <summary>
		/// Bootstrap URL precedence: when a repository is given, its settings decide and
		/// locationToUse is ignored; otherwise a non-empty locationToUse wins; otherwise LiveAPI.
		/// With a null repository CurrentApiServer is left unchanged, so callers set it.
		/// </summary>
		public static async Task InitServerAPIs(BranelinRepository settingsRepository, BranelinCloudAPI branelinCloudApi, string locationToUse = null)
		{
			var locationUrlToUse = LiveAPI;

			// Both collections stay empty while the awaits below run.
			ServerList.Clear();
			UniqueLiveServerNames.Clear();

			if (settingsRepository != null)
			{
				var settings = await settingsRepository.GetSettingsAsync().ConfigureAwait(true);

				if (settings != null)
				{
					string url;
					// Any stored number that is not a defined member falls through to Live.
					switch ((ApiTarget) settings.TargetServer)
					{
						case ApiTarget.Test:
							url = TestAPI;
							CurrentApiServer = ApiTarget.Test;
							break;
						case ApiTarget.PreProd:
							url = PreProdAPI;
							CurrentApiServer = ApiTarget.PreProd;
							break;
						case ApiTarget.Local:
							// Android uses the emulator's alias for the host machine; other
							// platforms use loopback on the same port.
							url = DeviceInfo.Platform == DevicePlatform.Android ? "http://10.0.2.2:5227/" : "http://localhost:5227/";
							CurrentApiServer = ApiTarget.Local;
							break;
						default:
							url = LiveAPI;
							CurrentApiServer = ApiTarget.Live;
							break;
					}
					
					// A non-empty LocationServer replaces the URL chosen above, but
					// CurrentApiServer still follows TargetServer.
					locationUrlToUse = string.IsNullOrEmpty(settings.LocationServer) ? url : settings.LocationServer;
				}
				else
				{
					locationUrlToUse = LiveAPI;
				}
			}
			else if (!string.IsNullOrEmpty(locationToUse))
			{
				locationUrlToUse = locationToUse;
			}

			branelinCloudApi.SetApiUrl(locationUrlToUse);
			var defaultLocations = await branelinCloudApi.GetAnonymousDefaults();
			// With no mappings only one US entry pointing at live is added, and the request
			// timeout is left as it was.
			if (defaultLocations?.ApiToCountryMappings == null || defaultLocations.ApiToCountryMappings.Count <= 0)
			{
				ServerList[AppResources.LoginView_Location_US] = LiveAPI;
			}
			else
			{
				// Example: a server value of 0 keeps the current 15; a value of 30 stores 30 for
				// this and later calls.
				RequestTimeoutSeconds = defaultLocations.RequestTimeoutSeconds > 0 ? defaultLocations.RequestTimeoutSeconds : RequestTimeoutSeconds;
				// The Local target always gets 90 seconds, whatever the server sent.
				branelinCloudApi.SetRequestTimeout(CurrentApiServer == ApiTarget.Local ? 90 : RequestTimeoutSeconds);
				foreach (var server in defaultLocations.ApiToCountryMappings)
				{
					// The first value seen for a repeated key is kept.
					if (!ServerList.ContainsKey(server.Key))
					{
						ServerList[server.Key] = server.Value;
					}
				}
			}

			foreach (var server in ServerList)
			{
				// FirstOrDefault yields null when no name matches ignoring case, so only new names
				// are added.
				if (string.IsNullOrEmpty(UniqueLiveServerNames.FirstOrDefault(x => x.Equals(server.Key, StringComparison.InvariantCultureIgnoreCase))))
				{
					UniqueLiveServerNames.Add(server.Key);
				}
			}

			// The bootstrap URL served only the defaults request; the client now switches to the
			// URL stored for APILocation. A null or unknown location falls back to US and LiveAPI
			// through GetServer.
			var selectedServer = GetServer(APILocation);
			branelinCloudApi.SetApiUrl(selectedServer.Value);
		}

		/// <summary>
		/// Set by CheckAndRemoveBackDoor when a server suffix was found; GetDualTasks reads it to
		/// skip its date filter and then clears it.
		/// </summary>
		private static bool _backdoorUsed;

		public static async Task<string> CheckAndRemoveBackDoor(string username, BranelinCloudAPI branelinCloudApi)
		{
			_backdoorUsed = false;
			if (string.IsNullOrEmpty(username))
				return username;

			if (username.EndsWith("~live", StringComparison.OrdinalIgnoreCase))
			{
				_backdoorUsed = true;
				if (CurrentApiServer != ApiTarget.Live)
				{
					// InitServerAPIs does not set CurrentApiServer when given no repository, so it
					// is set here afterwards.
					await InitServerAPIs(null, branelinCloudApi, HttpServiceUtils.LiveAPI).ConfigureAwait(true);
					CurrentApiServer = ApiTarget.Live;
				}

				// Cuts at the last occurrence of the suffix, which is the one EndsWith matched.
				return username.Substring(0, username.LastIndexOf("~live", StringComparison.OrdinalIgnoreCase));
			}
			
			if (username.EndsWith("~test", StringComparison.OrdinalIgnoreCase))
			{
				_backdoorUsed = true;
				if (CurrentApiServer != ApiTarget.Test)
				{
					await InitServerAPIs(null, branelinCloudApi, HttpServiceUtils.TestAPI).ConfigureAwait(true);
					CurrentApiServer = ApiTarget.Test;
				}

				return username.Substring(0, username.LastIndexOf("~test", StringComparison.OrdinalIgnoreCase));
			}
			
			if (username.EndsWith("~preprod", StringComparison.OrdinalIgnoreCase))
			{
				_backdoorUsed = true;
				if (CurrentApiServer != ApiTarget.PreProd)
				{
					await InitServerAPIs(null, branelinCloudApi, HttpServiceUtils.PreProdAPI).ConfigureAwait(true);
					CurrentApiServer = ApiTarget.PreProd;
				}

				return username.Substring(0, username.LastIndexOf("~preprod", StringComparison.OrdinalIgnoreCase));
			}
			
			if (username.EndsWith("~local", StringComparison.OrdinalIgnoreCase))
			{
				_backdoorUsed = true;
				if (CurrentApiServer != ApiTarget.Local)
				{
					var url = DeviceInfo.Platform == DevicePlatform.Android ? "http://10.0.2.2:5227/" : "http://localhost:5227/";
					// Set before InitServerAPIs, unlike the other branches, because that method
					// reads it to apply the 90-second Local timeout.
					CurrentApiServer = ApiTarget.Local;
					await InitServerAPIs(null, branelinCloudApi, url).ConfigureAwait(true);
				}

				return username.Substring(0, username.LastIndexOf("~local", StringComparison.OrdinalIgnoreCase));
			}

			return username;
		}

		/// <summary>
		/// The first four characters go as "phone" and the rest as "pin". Example: "12345678" sends
		/// phone "1234" and pin "5678"; exactly four characters sends an empty pin. Null or shorter
		/// input makes no request, and an HTTP failure yields null.
		/// </summary>
		public static async Task<AccessToken> TryPinLogin(string location, string pin)
		{
			AccessToken token = null;

			if (pin != null && pin.Length >= 4)
			{
				var phone = pin.Substring(0, 4);
				var pinPart = pin.Substring(4);

				try
				{
					token = await location
						.AppendPathSegments("User", "token")
						.SetQueryParam("phone", phone, false, NullValueHandling.Remove)
						.SetQueryParam("pin", pinPart, false, NullValueHandling.Remove)
						.GetJsonAsync<AccessToken>().ConfigureAwait(true);

				}
				catch (FlurlHttpException)
				{
					token = null;
				}
			}

			return token;
		}

		/// <summary>
		/// Tries the live or test URL first, then every other ServerList entry in order except the
		/// one keyed "united states" in any case. The first success sets APILocation and the client
		/// URL. On total failure the client stays on the URL InitServerAPIs selected.
		/// </summary>
		public static async Task<AccessToken> GetApiTokenWithPinAsync(string pin, bool isTest, BranelinCloudAPI cloudApi)
		{
			AccessToken token = null;

			if (pin != null)
			{
				var usServerLocation = isTest ? HttpServiceUtils.TestAPI : HttpServiceUtils.LiveAPI;
				CurrentApiServer = isTest ? ApiTarget.Test : ApiTarget.Live;

				await InitServerAPIs(null, cloudApi, usServerLocation).ConfigureAwait(true);
				// The same static dictionary, not a copy.
				var serverList = ServerList;

				token = await TryPinLogin(usServerLocation, pin).ConfigureAwait(true);
				if (token == null)
				{
					foreach (var server in serverList)
					{
						if (server.Key.Equals("united states", StringComparison.InvariantCultureIgnoreCase))
						{
							continue;
						}

						token = await TryPinLogin(server.Value, pin).ConfigureAwait(true);
						if (token != null)
						{
							HttpServiceUtils.APILocation = server.Key;
							cloudApi.SetApiUrl(server.Value);
							break;
                        }
					}
				}
				else
				{
					HttpServiceUtils.APILocation = RenneDex.Strings.AppResources.LoginView_Location_US;
					cloudApi.SetApiUrl(usServerLocation);
				}
			}

			return token;
		}

		public static async Task RequestPasswordResetAsync(string email, BranelinCloudAPI cloudApi)
		{
			if (!string.IsNullOrEmpty(email))
			{
				// A suffix may re-initialise the server list before it is read below.
				email = await CheckAndRemoveBackDoor(email, cloudApi);
				var serverList = ServerList;
				var unique = new List<string>();
				// Captured after the suffix check, so any server switch it made is what gets
				// restored.
				var originalServer = cloudApi.ApiServerUrl;

				foreach (var location in serverList)
				{
					// Each distinct non-blank URL, compared ignoring case, receives exactly one
					// reset request, even if several locations share it.
					if (!string.IsNullOrWhiteSpace(location.Value) && string.IsNullOrEmpty(unique.FirstOrDefault(x => x.Equals(location.Value, StringComparison.InvariantCultureIgnoreCase))))
					{
						cloudApi.SetApiUrl(location.Value);
						await cloudApi.RequestPasswordResetAsync(email).ConfigureAwait(true);

						unique.Add(location.Value);
					}
				}

				cloudApi.SetApiUrl(originalServer);
			}
		}

		/// <summary>
		/// Returns false, without touching the other cached fields, when the profile request gives
		/// null. Otherwise it stores the token and PIN flag, tags AppCenter with the user id, and
		/// records this device. When includeExtraData is set, it also loads the session, micro-eval
		/// questions, check-in exercise and home summary.
		/// </summary>
		public static async Task<bool> GetMe(string token, bool usedPin = false, bool includeExtraData = true)
		{
			var cloudApi = AutoFacResolver.Resolve<BranelinCloudAPI>();

			var cache = HttpServiceUtils.DataCache;
			var meObject = await cloudApi.GetMeAsync(token);
			cache.Me = meObject;

			if (HttpServiceUtils.DataCache.Me != null)
			{
				HttpServiceUtils.DataCache.UsedPinToLogin = usedPin;
				DataCache.Token = token;
				AppCenter.SetUserId(HttpServiceUtils.DataCache.Me.Id);
				var deviceString = $"{DeviceInfo.Manufacturer}: {DeviceInfo.Model}; v{DeviceInfo.Version?.ToString()}; HCT={(LoggingData.HighContrastText ? "1" : "0")};";
				deviceString = deviceString.TrimStart().TrimEnd();
				// The stamp is prepended only when the exact device string is not already in
				// DeviceDetails, so an unchanged device adds nothing on later logins.
				if (string.IsNullOrEmpty(HttpServiceUtils.DataCache.Me.DeviceDetails) || !HttpServiceUtils.DataCache.Me.DeviceDetails.Contains(deviceString))
				{
					// Uses the date at midnight in the invariant culture's general format, so the
					// time part is always zero.
					deviceString = "[" + DateTime.Now.Date.ToString(CultureInfo.InvariantCulture) + "] " + deviceString;
					HttpServiceUtils.DataCache.Me.DeviceDetails = deviceString + (HttpServiceUtils.DataCache.Me.DeviceDetails ?? string.Empty);
					await cloudApi.UpdateMeAsync(HttpServiceUtils.DataCache.Me, HttpServiceUtils.DataCache.Token).ConfigureAwait(true);
				}

				
                if (includeExtraData)
				{
					var branelinSession = await AutoFacResolver.Resolve<IBranelinSessionService>()
						.GetBranelinSessionAsync(token, ReflectionStuff.SoftwareVersion());
					var sessionLoaded = false;
                    // A session is adopted only if it has a plan, is not closed, and either the
                    // training day is past 1 or some exercise is still unattempted.
                    if (branelinSession != null && branelinSession.TrainingPlan != null && branelinSession.ClosureDisposition == null)
                    {
	                    if (HttpServiceUtils.DataCache.CalculateTrainingDay() > 1 ||
	                        branelinSession.TrainingPlan.Exercises.Any(x => x.IsAttempted == false))
	                    {
		                    // These assignments must come before GetMicroEval and GetCheckins,
		                    // which read the plan's exercises.
		                    HttpServiceUtils.DataCache.Me.RtTrainingLevel = branelinSession.TrainingPlan;
		                    HttpServiceUtils.DataCache.BranelinSessionId = branelinSession.SessionId;
		                    HttpServiceUtils.DataCache.BranelinSessionPlanParts = branelinSession.PlanParts;
		                    HttpServiceUtils.DataCache.UpcomingBlurbs = branelinSession.PreTrainingBlurbs;
		                    await GetMicroEval();
		                    GetCheckins();

		                    sessionLoaded = true;
	                    }
                    }

                    // This branch also covers a session that exists but failed the conditions
                    // above, and the same event is logged for it.
                    if (!sessionLoaded)
                    {
	                    // An empty plan keeps a display name, taken from the session's plan or
	                    // else from the previous level.
	                    HttpServiceUtils.DataCache.Me.RtTrainingLevel = new RtTrainingLevel()
	                    {
		                    Exercises = new List<Exercise>(),
		                    DualTasks = new(),
		                    DisplayName = branelinSession?.TrainingPlan?.DisplayName ?? HttpServiceUtils.DataCache.Me.RtTrainingLevel?.DisplayName
	                    };
                  
	                    AutoFacResolver.Resolve<RenneDex.AppTracking.IDebugService>().TrackEvent("Failed to retrieve BranelinSession from server", new Dictionary<string, string>
	                    {
		                    { "USERID", HttpServiceUtils.DataCache.Me?.Id }
	                    });
                    }

					// Fetched whether or not a session was adopted.
					HttpServiceUtils.DataCache.Me.HomeSummary = await cloudApi.GetProgramTrainingSummary(token);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Does nothing without a repository. The stored latest-training date, as a UTC date, is
		/// sent only when local dual tasks exist and no server suffix was used; forceRetrieval
		/// sends null instead.
		/// </summary>
		public static async Task GetDualTasks(IRepository settingsRepository, bool forceRetrieval = false)
		{
			if (settingsRepository != null)
			{ 
				DateTime? latestTrainingDate = null;
				if ((await settingsRepository.GetDualTaskInfoCount().ConfigureAwait(true)) > 0 && !_backdoorUsed)
				{
					latestTrainingDate = HttpServiceUtils.DataCache.Me?.LatestTraining
					                                              ?.ToUniversalTime().Date;
				}

				// Cleared on every call, so a suffix login skips the date filter only once.
				_backdoorUsed = false;


				var cloudApi = AutoFacResolver.Resolve<BranelinCloudAPI>();
				var taskModel =
					await cloudApi.GetDualTaskAsync(DataCache.Token, forceRetrieval ? null : latestTrainingDate).ConfigureAwait(true);

				if (taskModel != null)
				{
					foreach (var task in taskModel.DualTasksWithContent)
					{
						foreach (var t in task.CognitiveTriviaItemModels)
						{
							// Each trivia item takes its parent task's Id, so the filter below
							// then keeps every item of that task.
							t.Id = task.Id;
						}
						await settingsRepository
							.InsertDualTaskInfo(task,
								task.CognitiveTriviaItemModels.Where(x => x.Id == task.Id).ToList()).ConfigureAwait(true);
					}
				}

				var dataCache = AutoFacResolver.Resolve<IDataCache>();
				// Created if missing, so the loop below can enumerate it.
				dataCache.DualTaskListToDelete ??= new();
				
				var tasksToDelete = await settingsRepository.CleanupDualTasks();
				// An empty cleanup result leaves the previous delete list in place, and those
				// codes are removed from the plan again.
				if (tasksToDelete?.Count > 0)
				{
					dataCache.DualTaskListToDelete.Clear();
					dataCache.DualTaskListToDelete.AddRange(tasksToDelete);
				}
				
				foreach (var item in dataCache.DualTaskListToDelete)
				{
					dataCache.Me?.RtTrainingLevel?.DualTasks?.RemoveAll(x => x.DualTaskCode == item.dualTaskCode);
				}
			}
		}

		public static void GetCheckins()
		{
			if (DataCache.Me?.RtTrainingLevel?.Exercises != null)
			{
				// Takes the first exercise whose code starts with "ME_" ignoring case; if none
				// matches, the earlier CheckinExercise is kept.
				var meCheckInExercise = DataCache.Me.RtTrainingLevel.Exercises.Where(x => x.ExerciseCode.StartsWith("ME_", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
				if (meCheckInExercise != null)
				{
					DataCache.CheckinExercise = meCheckInExercise;
				}
			}
		}

		/// <summary>
		/// Clears all four question slots, then handles each exercise code starting with "MES". A
		/// code with '|' builds request codes from its prefix. Example: "MES1|A,B" requests
		/// "MES1_A" and "MES1_B" into a new dynamic list, so a later piped code replaces that list.
		/// Other codes fill one slot per survey type.
		/// </summary>
		public static async Task GetMicroEval()
		{
			if (DataCache.Me?.RtTrainingLevel?.Exercises != null)
			{
				var mes = DataCache.Me.RtTrainingLevel.Exercises.Where(x => x.ExerciseCode.StartsWith("MES", StringComparison.InvariantCultureIgnoreCase)).ToList();
				DataCache.CheckInSurveyQuestions = null;
				DataCache.LikertSurveyQuestions = null;
				DataCache.OtherSurveyQuestions = null;
                DataCache.DynamicCheckinSurveyQuestions = null;
                foreach (var me in mes)
				{
					if (me.ExerciseCode.Contains('|'))
					{
						DataCache.DynamicCheckinSurveyQuestions = new List<RenneDex.DataAccess.Models.SteadiPlus.SurveyQuestionModel>();
                        var questionsToGet = me.ExerciseCode.Substring(me.ExerciseCode.IndexOf('|') + 1).Split(new char[] {','});
                        string questionToRetrieve = me.ExerciseCode.Substring(0, me.ExerciseCode.IndexOf('|')) + "_";
                        foreach (var question in questionsToGet)
                        {
                            var trueCode = questionToRetrieve + question;
                            var dynamicCheckInSurveyQuestions = await AutoFacResolver.Resolve<BranelinCloudAPI>().GetMicroEvalQuestionsAsync(DataCache.Token, trueCode).ConfigureAwait(true);
                            if (dynamicCheckInSurveyQuestions is {Count: > 0})
                            {
                                DataCache.DynamicCheckinSurveyQuestions.AddRange(dynamicCheckInSurveyQuestions);
                            }
                        }
					}
					else
					{
						var microEvalSurveyQuestions = await AutoFacResolver.Resolve<BranelinCloudAPI>()
							.GetMicroEvalQuestionsAsync(DataCache.Token, me.ExerciseCode).ConfigureAwait(true);
						if (microEvalSurveyQuestions is {Count: > 0})
						{
							foreach (var question in microEvalSurveyQuestions)
							{
								// When several questions share a type, the last one returned stays
								// in the slot.
								if (question.SurveyType == (long) MicroEvalType.SteadiPlus)
								{
									DataCache.CheckInSurveyQuestions = question;
								}
								else if (question.SurveyType == (long)MicroEvalType.Likert)
								{
									DataCache.LikertSurveyQuestions = question;
								}
								else
								{
									DataCache.OtherSurveyQuestions = question;
								}
							}
						}
					}
				}
			}
		}

		public const int MicroTypeSteadiPlus = 0;
		public const int MicroTypeLikert = 1;

		/// <summary>
		/// Matches keys ignoring case. No match, including a null location, gives a default pair
		/// with a null key, which is replaced by US and LiveAPI.
		/// </summary>
		public static KeyValuePair<string, string> GetServer(string location)
		{
			var result = ServerList.FirstOrDefault(x => x.Key.Equals(location, StringComparison.InvariantCultureIgnoreCase));
			if (string.IsNullOrEmpty(result.Key))
			{
				result = new KeyValuePair<string, string>(AppResources.LoginView_Location_US, LiveAPI);
			}
			return result;
		}

		/// <summary>
		/// Live, and any target without a case, gets defaultColor or else white.
		/// </summary>
		public static Color GetServerColor(ApiTarget target, Color? defaultColor = null)
		{
			return target switch
			{
				ApiTarget.Test => Color.PaleVioletRed,
				ApiTarget.PreProd => Color.PaleTurquoise,
				ApiTarget.Local => Color.LightGreen,
				_ => defaultColor ?? Color.White,
			};
		}


		/// <summary>
		/// Closes the session on the server as Completed, then clears the local plan and session
		/// data and records now as the latest training. Me and DualTasksPlayedThisSession must be
		/// non-null.
		/// </summary>
		public static async Task CloseCurrentSession(IBranelinSessionService sessionService)
		{
			await sessionService.CloseBranelinSessionAsync(DataCache.Token, ClosureDisposition.Completed);
			DataCache.Me.RtTrainingLevel = null;
			DataCache.BranelinSessionId = Guid.Empty;
			DataCache.BranelinSessionPlanParts = null;
			DataCache.Me.LatestTraining = DateTimeOffset.Now;
			DataCache.DualTasksPlayedThisSession.Clear();
		}

		public static string CurrentUserCulture
		{
			get
			{
				// Only "New Zealand", matched ignoring case, gives "en-NZ"; every other location
				// gives "en-US".
				if (APILocation.Equals(NewZealand, StringComparison.OrdinalIgnoreCase)) //NEW ZEALAND
				{
					return "en-NZ";
				}
				return "en-US";
			}
		}
	}
}
