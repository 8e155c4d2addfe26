/*
 * Reads and writes the user's education-course data for the Bladder program: current course,
 * course image, lessons, quiz questions, quiz and check-in saves, course close, tips, the home
 * training summary and the bladder assessment. Each method returns early when the token is null or
 * empty. It then builds a URL under ApiServerUrl and sends one Flurl request inside
 * PollyConfig.NoInternetOrUnauthorizedPolicy, with a Context holding _debugService and _dataCache.
 * Errors are logged with the user id and swallowed, so reads return null and writes return
 * normally. The training summary is cached per program in _cache. PutCommitmentUpdateAsync evicts
 * that entry, and an initial assessment save evicts the user-settings entry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Caching.Memory;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.Strings;
using RenneDex.Services.Polly;
using Polly;
using Polly.Wrap;

namespace RenneDex.Services
{
	public partial class BranelinCloudAPI : IBranelinSessionService, IFeatureFlagService
	{
		/// <summary>
		/// Works only when _dataCache.CurrentProgram is Bladder; any other program returns null
		/// without a request. The current course is obtained with a POST and read back as JSON.
		/// </summary>
		public async Task<UserEducationCourse> GetCurrentUserEducationCourseAsync(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			string currentBladderCourseUrl;

			if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
			{
				// The course id comes from _dataCache.CurrentBladderCourseId. The slashes in the
				// interpolated string stay as path separators, giving
				// .../Bladder/Me/EducationCourses/{id}/Current.
				currentBladderCourseUrl = new Url(ApiServerUrl).AppendPathSegment($"Bladder/Me/EducationCourses/{_dataCache.CurrentBladderCourseId}/Current", false);
			}
			else
			{
				return null;
			}

			try
			{
				// Whole hours only, so an offset of +05:30 is sent as utcOffset=5.
				var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
				var descriptions = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(currentBladderCourseUrl) { Settings = _request.Settings };
						// PostAsync sends no body. The course and offset are carried by the path
						// and the query.
						return await request.WithHeader("Content-Type", "application/json")
												.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.SetQueryParam("utcOffset", timeZoneOffset)
												.WithOAuthBearerToken(token)
												.PostAsync()
												.ReceiveJson<UserEducationCourse>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });


				return descriptions;

			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch(Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			// Reached only after a logged failure.
			return null;
		}

		/// <summary>
		/// Returns the course image as raw SVG markup text, or null when the token is missing, the
		/// program is not Bladder, or the call fails.
		/// </summary>
		public async Task<string> GetEducationImage(string token, Guid courseId)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}
			string bladderEducationImageUrl;

			if (_dataCache.CurrentProgram == BranelinProgram.Bladder)
			{
				bladderEducationImageUrl = new Url(ApiServerUrl)
					.AppendPathSegment($"Bladder/Content/EducationCourses/{courseId}/image.svg");
			}
			else
			{
				return null;
			}

			try
			{
				var svgcode = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(bladderEducationImageUrl) { Settings = _request.Settings };
						// Asks for image/svg+xml, and GetStringAsync returns the body as a string
						// without parsing it.
						return await request.WithHeader("Accept", "image/svg+xml")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.GetStringAsync();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return svgcode;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			return null;
		}

		/// <summary>
		/// Unlike the two methods above, this one does not check the current program. The first
		/// segment is the BladderProgramCode constant.
		/// </summary>
		public async Task<IReadOnlyList<UserLesson>> GetAllCourseLessonsAsync(string token, Guid courseId)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			// AppendPathSegments adds each value as its own segment, giving
			// {BladderProgramCode}/Content/EducationCourses/{courseId}/Lessons.
			var lessonnsForSelectedCourseUrl = new Url(ApiServerUrl)
				.AppendPathSegments(BladderProgramCode, "Content", "EducationCourses", $"{courseId}", "Lessons");

			try
			{
				var lesssons = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(lessonnsForSelectedCourseUrl) { Settings = _request.Settings };
						return await request.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.GetJsonAsync<IReadOnlyList<UserLesson>>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return lesssons;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			return null;
		}

		/// <summary>
		/// The path is hard-coded to Bladder/Content/EducationCourses/{courseId}/QuizQuestions, and
		/// the current program is not checked.
		/// </summary>
		public async Task<IReadOnlyList<CourseQuizQuestion>> GetAllCourseQuizQuestions(string token, Guid courseId)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			string quizzQuestionsForSelectedCourseUrl;

			quizzQuestionsForSelectedCourseUrl = new Url(ApiServerUrl)
				.AppendPathSegment($"Bladder/Content/EducationCourses/{courseId}/QuizQuestions");


			try
			{
				var quizzQuestions = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(quizzQuestionsForSelectedCourseUrl) { Settings = _request.Settings };
						return await request.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.GetJsonAsync<IReadOnlyList<CourseQuizQuestion>>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return quizzQuestions;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			return null;
		}

		/// <summary>
		/// Sends userQuiz as a JSON PUT. Failures are only logged, so the caller gets no signal
		/// that the quiz was not saved.
		/// </summary>
		public async Task SaveCourseQuiz(string token, Guid courseId, UserEducationQuiz userQuiz)
		{
			if (string.IsNullOrEmpty(token))
			{
				return;
			}

			var courseQuizUrl = new Url(ApiServerUrl).AppendPathSegment($"Bladder/Me/EducationCourses/{courseId}/Quiz", false);

			try
			{
				await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async _ =>
					{
						var request = new FlurlRequest(courseQuizUrl) { Settings = _request.Settings };
						await request.WithHeader("Accept", "application/json")
										.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
										.WithOAuthBearerToken(token)
										.PutJsonAsync(userQuiz);
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}

		}

		/// <summary>
		/// Same pattern as SaveCourseQuiz, with userCheckIn sent to the CheckIn endpoint for the
		/// course.
		/// </summary>
		public async Task SaveCourseCheckInState(string token, Guid courseId, UserEducationCheckIn userCheckIn)
		{
			if (string.IsNullOrEmpty(token))
			{
				return;
			}

			var courseCheckInUrl = new Url(ApiServerUrl).AppendPathSegment($"Bladder/Me/EducationCourses/{courseId}/CheckIn", false);

			try
			{
				await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async _ =>
					{
						var request = new FlurlRequest(courseCheckInUrl) { Settings = _request.Settings };
						await request.WithHeader("Accept", "application/json")
										.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
										.WithOAuthBearerToken(token)
										.PutJsonAsync(userCheckIn);
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch(Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
		}

		/// <summary>
		/// Closes the course with a bodyless POST that carries the local whole-hour utcOffset.
		/// </summary>
		public async Task CloseCourse(string token, Guid courseId)
		{
			if (string.IsNullOrEmpty(token))
			{
				return;
			}

			var closeCourseUrl = new Url(ApiServerUrl).AppendPathSegment($"Bladder/Me/EducationCourses/{courseId}/Close", false);
			// The offset is computed once, before the policy runs, so every execution of the
			// delegate sends the same value.
			var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

			try
			{
				await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async _ =>
					{
						var request = new FlurlRequest(closeCourseUrl) { Settings = _request.Settings };
						await request.WithHeader("Accept", "application/json")
										.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
										.SetQueryParam("utcOffset", timeZoneOffset)
										.WithOAuthBearerToken(token)
										.PostAsync();
	
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
		}

		/// <summary>
		/// Fetches every tip under {BladderProgramCode}/Content/Tips, or returns null on a missing
		/// token or failure.
		/// </summary>
		public async Task<IReadOnlyList<BladderTipModel>> GetAllBladderTipsAsync(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			var allBladderTipsUrl = new Url(ApiServerUrl)
				.AppendPathSegments(BladderProgramCode, "Content", "Tips");

			try
			{
				var bladderTips = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(allBladderTipsUrl) { Settings = _request.Settings };
						return await request.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.GetJsonAsync<IReadOnlyList<BladderTipModel>>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return bladderTips;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}

			return null;
		}

		/// <summary>
		/// Returns the home summary for the current program. A cached copy is served first;
		/// otherwise the summary is fetched and cached for _cacheDuration.
		/// </summary>
		public async Task<HomeSummary> GetProgramTrainingSummary(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			// The cache key is HomeSummaryCacheKey followed by the program id. This is the same
			// key PutCommitmentUpdateAsync removes after a commitment change.
			var programKey = CurrentProgramId();
			var getHomeSummaryCacheKey = $"{HomeSummaryCacheKey}{programKey}";
			// The pattern is {} matches only a non-null value, so a cache miss falls through to
			// the request.
			if (_cache.Get<HomeSummary>(getHomeSummaryCacheKey) is {} cachedHomeSummary)
			{
				return cachedHomeSummary;
			}
			var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
			// The program id is placed in the path as /Me/Training/{programKey}/Summary, and false
			// keeps the slashes as separators.
			var getHomeSummaryUrl = new Url(ApiServerUrl)
				.AppendPathSegment($"/Me/Training/{programKey}/Summary", false);

			try
			{
				var homeSummary = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(getHomeSummaryUrl) { Settings = _request.Settings };
						var result = await request.WithHeader("Content-Type", "application/json")
												.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.SetQueryParam("utcOffset", timeZoneOffset)
												.WithOAuthBearerToken(token)
												.GetJsonAsync<HomeSummary>();
						// The summary is cached only after a successful fetch, so a failed call
						// leaves no entry and the next call tries again.
						_cache.Set(getHomeSummaryCacheKey, result, _cacheDuration);

						return result;
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return homeSummary;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			return null;
		}

		/// <summary>
		/// Posts the assessment with the local whole-hour utcOffset and returns the server's
		/// response, or null on a missing token or failure.
		/// </summary>
		public async Task<UserBladderAssessmentResponse> SaveUserBladderAssessment(string token, UserBladderAssessment userBladderAssessment, bool isInitialAssessment)
		{
			// For an initial assessment the user-settings cache is evicted before the token check,
			// so the eviction happens even when no request is sent.
			if (isInitialAssessment)
				_cache.Remove(UserSettingsCacheKey);

			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			var saveUserBladderAssessmentUrl = new Url(ApiServerUrl).AppendPathSegment("Bladder/Me/Assessment", false);

			try
			{
				var timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;

				var userAssessmentResponse = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(saveUserBladderAssessmentUrl) { Settings = _request.Settings };
						// userBladderAssessment is the JSON body of the POST, and the reply is
						// deserialized into UserBladderAssessmentResponse.
						return await request.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.SetQueryParam("utcOffset", timeZoneOffset)
												.PostJsonAsync(userBladderAssessment)
												.ReceiveJson<UserBladderAssessmentResponse>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return userAssessmentResponse;
			}
			catch (FlurlHttpException httpException)
			{
				// This log adds the exception message under "Error" and uses the key "UserId",
				// where the other methods in this file use "USERID".
				var parameters = new Dictionary<string, string> { { "HttpService", $"POST SaveUserBladderAssessment" },
															{ "Error", httpException.Message },
															{ "UserId" , _dataCache.Me?.Id }};
				_debugService.TrackError(httpException,
					parameters);
			}
			catch (Exception exception)
			{
				var parameters = new Dictionary<string, string> { { "HttpService", $"POST SaveUserBladderAssessment" },
															{ "Error", exception.Message },
															{ "UserId" , _dataCache.Me?.Id }};
				_debugService.TrackError(exception,
					parameters);
			}
			return null;
		}

		/// <summary>
		/// Fetches one lesson by path:
		/// {BladderProgramCode}/Content/EducationCourses/{educationCourseId}/Lessons/{lessonId}.
		/// </summary>
		public async Task<Lesson> GetLesson(string token, Guid educationCourseId, Guid lessonId)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}

			// The Guid values are passed as objects, and Flurl turns each into its string form as
			// a separate segment.
			var lessonUrl = new Url(ApiServerUrl)
				.AppendPathSegments(BladderProgramCode, "Content", "EducationCourses", educationCourseId, "Lessons", lessonId);

			try
			{
				var lesson = await PollyConfig.NoInternetOrUnauthorizedPolicy.ExecuteAsync(
					async context =>
					{
						var request = new FlurlRequest(lessonUrl) { Settings = _request.Settings };
						return await request.WithHeader("Content-Type", "application/json")
												.WithHeader("Accept", "application/json")
												.WithHeader("Accept-Language", AppResources.Culture?.TwoLetterISOLanguageName ?? "en-US")
												.WithOAuthBearerToken(token)
												.GetJsonAsync<Lesson>();
					}, new Context { { "EventService", _debugService }, { "DataCache", _dataCache } });

				return lesson;
			}
			catch (FlurlHttpException httpException)
			{
				_debugService.TrackError(httpException,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			catch (Exception exception)
			{
				_debugService.TrackError(exception,
					new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
			}
			// Returned after a logged failure, so null covers both a missing token and an error.
			return null;
		}
	}
}
