/*
 * Holds in-memory session state shared across screens: auth tokens and user details, the signed-in
 * user's profile (Me) and training plan, the current exercise, game and dual-task progress, survey
 * and blurb data, and bladder and balance program selections. Most members are plain get/set
 * values. Derived properties such as CurrentExercise, ExercisesNotDone and CurrentExercisePlanPart
 * are recomputed on each read from Me and the other stored values, so they change as soon as Me or
 * CurrentSortIndex is replaced. Setting LoggedOut to true calls the cloud API's Logout, and
 * ClearPII wipes the personal strings.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.OnBoarding;
using RenneDex.DataAccess.Models.Eligibility;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using RenneDex.Services;

namespace RenneDex.Services
{
    public class DataCache : IDataCache
    {
        /// <summary>
        /// Resets the tokens, usernames, password, names and zip code to empty strings rather than
        /// null. RegisteringUsername, AuthCode, UserDateOfBirth and Me keep their values.
        /// </summary>
        public void ClearPII()
        {
            Token = string.Empty;
            RefreshToken = string.Empty;
            ReturningUsername = string.Empty;
            ActivateUsername = string.Empty;
            Password = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            ZipCode = string.Empty;
        }

        public int FailedLoginAttempts { get; set; }

        public bool TandCAgreed { get; set; }

        public bool NewInstallDone { get; set; }

        public bool UsedPinToLogin { get; set; }

        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public DateTime TokenExpires { get; set; }

        public string Reference { get; set; }

        private bool _loggedOut;

        public bool LoggedOut
        {
            get => _loggedOut;
            // Setting true first calls Logout on the resolved cloud API and clears TandCAgreed,
            // then stores the flag, so if Logout throws, _loggedOut keeps its old value. Setting
            // false only stores the flag.
            set
            {
                if (value)
                {
                    AutoFacResolver.Resolve<BranelinCloudAPI>().Logout();
                    TandCAgreed = false;
                }   
                _loggedOut = value;
            }
        }

        public string ReturningUsername { get; set; }

        public string ActivateUsername { get; set; }

        public string RegisteringUsername { get; set; }

        public string Password { get; set; }

        public MeObject Me { get; set; }

        public Exercise CheckinExercise { get; set; }

        public SurveyQuestionModel CheckInSurveyQuestions { get; set; }

        public SurveyQuestionModel LikertSurveyQuestions { get; set; }

        public SurveyQuestionModel OtherSurveyQuestions { get; set; }

        public List<SurveyQuestionModel> DynamicCheckinSurveyQuestions { get; set; }

        public DateTime? ReminderTime { get; set; }

        /// <summary>
        /// The comparison with true turns a null anywhere in the chain into false, so a missing
        /// profile or plan reads as nothing left to do.
        /// </summary>
        public bool ExercisesNotDone => Me?.RtTrainingLevel?.Exercises?.Any(x => x.IsAttempted == false) == true;

        /// <summary>
        /// With no profile CalculateTrainingDay returns 1, so this is true; a stored count of 0 or
        /// 1 also gives true.
        /// </summary>
        public bool FirstDayOfTraining => CalculateTrainingDay() <= 1;

        /// <summary>
        /// Only the date part is compared with today's local date. A missing profile or latest
        /// training gives null, which is not 0, so the result is false.
        /// </summary>
        public bool TrainedToday => Me?.LatestTraining?.Date.CompareTo(DateTime.Now.Date) == 0;

        public bool TrainingStarted => Me?.RtTrainingLevel?.Exercises?.Any(x => x.IsAttempted == true) == true;

        public bool OnBoardingComplete => Me != null && Me.LatestTraining != null;

        public bool OnBoardingFeedbackComplete { get; set; }

        public int CalculateTrainingDay()
        {
            return Me?.TrainingDaysCount ?? 1;
        }

        public int CurrentSortIndex { get; set; }

        public int CurrentExerciseIndex { get; set; }

        public Exercise CurrentExercise
        {
            get
            {
                if (Me?.RtTrainingLevel?.Exercises != null)
                {
                    // Selects by SortIndex matching CurrentSortIndex, not by list position;
                    // CurrentExerciseIndex plays no part here. With duplicate sort indexes the
                    // first in list order wins, and no match gives null.
                    return Me.RtTrainingLevel.Exercises.FirstOrDefault(x => x.SortIndex == CurrentSortIndex);
                }
                else
                {
                    return null;
                }
            }
        }

        public void SetCurrentExerciseAttempted()
        {
            var ce = CurrentExercise;

            if (ce != null)
            {
                // Writing false before true means the property is assigned a different value even
                // when the exercise was already attempted.
                ce.IsAttempted = false;
                ce.IsAttempted = true;
            }
        }

        public int CurrentGameScore { get; set; }

        public int CurrentGameQuestionsAsked { get; set; }

        public int CurrentGameTimeCompleted { get; set; }

        public DualTask CurrentDualTask { get; set; }

        public string CurrentGameCategory { get; set; }

        public bool IsSurpriseMe { get; set; }

        public bool HaveNewStateMachine { get; set; }

        public Tuple<TrainingSessionResponseModel, ErrorMessage> CloudResults { get; set; }

        public List<BlurbModel> UpcomingBlurbs { get; set; }

        public string UpcomingBlurbDefaultIcon { get; set; }

        public Dictionary<string, object> UpcomingBlurbCtShowData { get; set; }
        
        public Dictionary<string, object> UpcomingBlurbCtCloseData { get; set; }

        public TerminationCode TerminationCode { get; set; }

        public bool HasDemoMode { get; set; }

        public bool InOptionalMode { get; set; }

        public string AuthCode { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime? UserDateOfBirth { get; set; }

        public string ZipCode { get; set; }

        public bool PerformingInAppReg { get; set; }

        public EventHandler BlurbPopupOnOKEvent { get; set; }

        public bool EducationShown { get; set; }

        public Guid BranelinSessionId { get; set; }

        public List<BranelinSessionPlanPart> BranelinSessionPlanParts { get; set; }

        /// <summary>
        /// Pairs the current exercise with the plan part whose ActivityCode equals its
        /// ExerciseCode, skipping null parts. With no current exercise it matches a part whose
        /// ActivityCode is null, if there is one.
        /// </summary>
        public BranelinSessionPlanPart CurrentExercisePlanPart =>
            BranelinSessionPlanParts?.FirstOrDefault(pp => pp?.ActivityCode == CurrentExercise?.ExerciseCode);

        /// <summary>
        /// Get-only and created once, so callers add to and clear this list instead of replacing
        /// it; the same holds for DualTasksPlayedThisSession.
        /// </summary>
        public List<EligibilityCompany> EligibleCompanies { get; } = new();

        public int TrainingSessionNumber { get; set; }

        /// <summary>
        /// Counts every exercise in the plan, attempted or not, and gives 0 when Me, the level or
        /// its list is null.
        /// </summary>
        public int TotalExercisePlanCount => Me?.RtTrainingLevel?.Exercises?.Count ?? 0;

        public UserTrainingSetupModel UserTrainingSetupModel { get; set; }

        public bool PasswordReset { get; set; }

        public bool IntroVideoViewed { get; set; }

        public bool SkipCategoryView { get; set; }

        public bool NpsRequest { get; set; }

        public BranelinProgram CurrentProgram { get; set; }

        public EducationCourse NextEducationCourse { get; set; }

        public string TrainingLevel { get; set; }

        public List<DualTask> DualTasksPlayedThisSession { get; } = new();

        public List<(Guid id, string dualTaskCode)> DualTaskListToDelete { get; set; }

        public bool LanguageRefresh { get; set; }

        public bool BladderFirstTimeInstructionsComplete { get; set; }

        public Queue<BladderLaunchScreen> BladderLaunchScreens { get; set; }

        public bool BladderOnboardingComplete { get; set; }

        public Guid CurrentBladderCourseId { get; set; }

        public Guid CurrentBladderLessonId { get; set; }

        public EducationCourseContainer CurrentEducationCourse { get; set; }

        public IDataCache.BladderTabSelection BladderTabSelected { get; set; }

        public IDataCache.BalanceTabSelection BalanceTabSelected { get; set; }
        
        public UserBladderLaunchInfoModel BladderLaunchInfo { get; set; }
    }
}
