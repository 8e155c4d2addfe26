/*
 * Holds app-wide session state in static properties: login and token details, the signed-in user
 * object, training progress indices, game scores, demo mode and pre-registration fields. Several
 * read-only properties work out their values from Me's training level and dates, so they change as
 * soon as Me or CurrentSortIndex is replaced. GetTrainingStateMachine picks between two resolved
 * state machines by a feature flag, and SystemFeatureFlags fetches one server flag for the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.StateMachine;
using RenneDex.Models.BranelinAPI;
using RenneDex.ViewModels;
using Xamarin.Essentials;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Eligibility;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Enums;

namespace RenneDex.Services
{
    public static class DataService
    {
        public static int FailedLoginAttempts { get; set; } = 0;

        public static bool TandCAgreed { get; set; } = false;

        public static bool NewInstallDone { get; set; }

        public static bool UsedPinToLogin { get; set; }

        // User DB
        public static string Token { get; set; }
        public static string RefreshToken { get; set; }
        public static DateTime TokenExpires { get; set; }

        public static string Reference { get; set; }

        public static bool LoggedOut { get; set; } = false;

        public static string ReturningUsername { get; set; }
        public static string ActivateUsername { get; set; }
        public static string Password { get; set; }

        public static MeObject Me { get; set; }

        public static Exercise CheckinExercise { get; set; }
        public static SurveyQuestionModel CheckInSurveyQuestions { get; set; }
        public static SurveyQuestionModel LikertSurveyQuestions { get; set; }
        public static List<SurveyQuestionModel> DynamicCheckinSurveyQuestions { get; set; }

        public static DateTime? ReminderTime { get; set; }

        /// <summary>
        /// True only when Me has an exercise list holding at least one exercise with IsAttempted
        /// false; a null Me, training level or list gives false.
        /// </summary>
        public static bool ExercisesNotDone => Me?.RtTrainingLevel?.Exercises != null && Me.RtTrainingLevel.Exercises.Where(x => x.IsAttempted == false).Any();

        public static bool FirstDayOfTraining
        {
            get
            {
                // With a null Me both lifted comparisons are false, so the result is false. It is
                // true when the count is zero or less, or when it is exactly 1 and the latest
                // training is dated today.
                if (Me?.TrainingDaysCount <= 0 || (Me?.TrainingDaysCount == 1 && Me.LatestTraining?.Date.CompareTo(DateTime.Now.Date) == 0))
                {
                    return true;
                }
                return false;
            }
        }

        // First day onboarding
        public static string FirstDaySelectedDualTask { get; set; }

        public static int CalculateTrainingDay()
        {
            // A null Me falls back to -2, and the date test is then false, so the result is -1. A
            // count of 5 with the latest training today gives 5; a count of 5 with the latest
            // training on an earlier day gives 6.
            var trainingDaysCount = Me?.TrainingDaysCount ?? -2;

            return trainingDaysCount + (Me?.LatestTraining?.Date.CompareTo(DateTime.Now.Date) == 0 ? 0 : 1);
        }

        // Exercise variables
        public static int CurrentSortIndex { get; set; } = 0;
        public static int CurrentExerciseIndex { get; set; } = 0;
        /// <summary>
        /// Matches on CurrentSortIndex, not CurrentExerciseIndex, and returns null when no exercise
        /// has that SortIndex or the list is missing.
        /// </summary>
        public static Exercise CurrentExercise => Me?.RtTrainingLevel?.Exercises != null ? Me.RtTrainingLevel.Exercises.Where(x => x.SortIndex == CurrentSortIndex)?.FirstOrDefault() : null;

        /// <summary>
        /// Sets the attempted flag to false then back to true
        /// this allows me to bind to the CurrentExerciseAttempted 
        /// and force an update to the UI
        /// 
        /// Gross.
        /// </summary>
        public static void SetCurrentExerciseAttempted()
        {
            var ex = DataService.CurrentExercise;
            if (ex != null)
            {
                ex.IsAttempted = false;
                ex.IsAttempted = true;
            }
        }

        public static int CurrentGameScore { get; set; } = 0;
        public static int CurrentGameQuestionsAsked { get; set; } = 0;

        public static int CurrentGameTimeCompleted { get; set; } = 0;

        public static DualTask CurrentDualTask { get; set; }
        public static bool IsSurpriseMe { get; set; }

        // Cloud Data services
        public static bool HaveNewStateMachine { get; set; } = false;

        public static Tuple<TrainingSessionResponseModel, ErrorMessage> CloudResults { get; set; }

        public static TerminationCode TerminationCode { get; set; }

        // Demo Mode
        public static bool HasDemoMode { get; set; }

        public static bool InDemoMode { get; set; }

        public static string AuthCode { get; set; }

        // Pre Reg
        public static string FirstName { get; set; }
        public static string LastName { get; set; }
        public static string DOBText { get; set; }
        public static string ZipCode { get; set; }
        public static bool PerformingInAppReg { get; internal set; }

        public static BaseStateMachine GetTrainingStateMachine()
        {
            // The flag is read on every call, so the machine type returned follows the flag's
            // value at that moment.
            if (FeatureFlagsStore.IsNewCategoryExperience())
            {
                return AutoFacResolver.Resolve<CategoryStateMachine>();
            }
            else
            {
                return AutoFacResolver.Resolve<TrainingStateMachine>();
            }
        }

        public static EventHandler BlurbPopupOnOKEvent { get; set; }

        public static bool EducationShown { get; set; }

        /// <summary>
        /// Getter-only, so callers fill and clear this one shared list instead of replacing it.
        /// </summary>
        public static List<EligibilityCompany> EligibleCompanies { get; } = new List<EligibilityCompany>();
    }

    public static class SystemFeatureFlags
    {
        public static async Task<bool?> GetInAppRegEnabled()
        {
            var deviceId = AutoFacResolver.Resolve<App>().GetDeviceId;
            var result = await AutoFacResolver.Resolve<BranelinCloudAPI>().GetSystemFeatureFlags(deviceId).ConfigureAwait(true);
            // Returns null when the API gives no dictionary or the key is absent, so callers can
            // tell an unknown setting from an explicit false.
            if(result != null && result.TryGetValue("isInAppRegEnabled", out var isInAppRegEnabled))
            {
                return isInAppRegEnabled;
            }

            return null;
        }
    }
}
