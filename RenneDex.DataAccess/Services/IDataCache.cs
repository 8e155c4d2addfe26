/*
 * Declares the shared app state that the app reads and writes between steps. It covers login
 * tokens and credentials, the signed-in user, onboarding and training progress, and the current
 * exercise and game scores. It also holds the session id and its plan parts, cached content, and
 * the bladder and balance tab choices. Get-only members cannot be assigned by callers; the rest
 * are plain settable values. Two nested enums name the tab selections.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Eligibility;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.OnBoarding;
using RenneDex.DataAccess.Models.SteadiPlus;
using System.Security.Cryptography;
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Services
{
    public interface IDataCache
    {
        void ClearPII();
        int FailedLoginAttempts { get; set; }
        bool TandCAgreed { get; set; }


        bool NewInstallDone { get; set; }
        bool UsedPinToLogin { get; set; }
        string Token { get; set; }
        string RefreshToken { get; set; }
        DateTime TokenExpires { get; set; }

        string Reference { get; set; }
        bool LoggedOut { get; set; }
        string ReturningUsername { get; set; }
        string ActivateUsername { get; set; }
        string RegisteringUsername { get; set; }
        string Password { get; set; }
        MeObject Me { get; set; }
        Exercise CheckinExercise { get; set; }
        SurveyQuestionModel CheckInSurveyQuestions { get; set; }
        SurveyQuestionModel LikertSurveyQuestions { get; set; }
        SurveyQuestionModel OtherSurveyQuestions { get; set; }

        List<SurveyQuestionModel> DynamicCheckinSurveyQuestions { get; set; }
        DateTime? ReminderTime { get; set; }
        /// <summary>
        /// These five have no setter, so their values come from the implementation, not from
        /// assignment.
        /// </summary>
        bool ExercisesNotDone { get; }
        bool FirstDayOfTraining { get; }
        bool TrainedToday { get; }
        bool TrainingStarted { get; }
        bool OnBoardingComplete { get; }
        

        bool OnBoardingFeedbackComplete { get; set; }
        int CalculateTrainingDay();
        int CurrentSortIndex { get; set; }
        int CurrentExerciseIndex { get; set; }
        /// <summary>
        /// Read-only, like CurrentExercisePlanPart and TotalExercisePlanCount, so callers cannot
        /// assign it.
        /// </summary>
        Exercise CurrentExercise { get; }
        void SetCurrentExerciseAttempted();
        int CurrentGameScore { get; set; }
        int CurrentGameQuestionsAsked { get; set; }
        int CurrentGameTimeCompleted { get; set; }
        DualTask CurrentDualTask { get; set; }
        string CurrentGameCategory { get; set; }
        bool IsSurpriseMe { get; set; }

        bool HaveNewStateMachine { get; set; }

        /// <summary>
        /// Pairs a session response with an ErrorMessage in one Tuple, read through Item1 and
        /// Item2.
        /// </summary>
        Tuple<TrainingSessionResponseModel, ErrorMessage> CloudResults { get; set; }

        List<BlurbModel> UpcomingBlurbs { get; set; }
        string UpcomingBlurbDefaultIcon { get; set; }
        Dictionary<string, object> UpcomingBlurbCtShowData { get; set; }
        Dictionary<string, object> UpcomingBlurbCtCloseData { get; set; }
        TerminationCode TerminationCode { get; set; }
        bool HasDemoMode { get; set; }
        bool InOptionalMode { get; set; }
        string AuthCode { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        DateTime? UserDateOfBirth { get; set; }
        string ZipCode { get; set; }
        /// <summary>
        /// Get-only list: callers can add or remove companies but cannot replace the list itself.
        /// </summary>
        List<EligibilityCompany> EligibleCompanies { get; }

        bool PerformingInAppReg { get; set; }
        /// <summary>
        /// A settable EventHandler, not an event. Assigning it replaces any earlier handler, and
        /// any holder of the cache can invoke or clear it.
        /// </summary>
        EventHandler BlurbPopupOnOKEvent { get; set; }

        bool EducationShown { get; set; }

        /// <summary>
        /// A Guid, so no session can only be marked by a value such as Guid.Empty, its default.
        /// </summary>
        Guid BranelinSessionId { get; set; }

        List<BranelinSessionPlanPart> BranelinSessionPlanParts { get; set; }

        BranelinSessionPlanPart CurrentExercisePlanPart { get; }

        int TrainingSessionNumber { get; set; }

        int TotalExercisePlanCount { get; }

        List<DualTask> DualTasksPlayedThisSession { get; }

        UserTrainingSetupModel UserTrainingSetupModel { get; set; }

        bool PasswordReset { get; set; }
        bool IntroVideoViewed { get; set; }

        bool SkipCategoryView { get; set; }

        bool NpsRequest { get; set; }

        BranelinProgram CurrentProgram { get; set; }

        Guid CurrentBladderCourseId { get; set; }

        Guid CurrentBladderLessonId { get; set; }

        EducationCourseContainer CurrentEducationCourse { get; set; }

        EducationCourse NextEducationCourse { get; set; }

        string TrainingLevel { get; set; }

        /// <summary>
        /// Each entry pairs an id with a dual task code, read as item.id and item.dualTaskCode.
        /// </summary>
        List<(Guid id, string dualTaskCode)> DualTaskListToDelete { get; set; }

        bool LanguageRefresh { get; set; }

        bool BladderFirstTimeInstructionsComplete { get; set; }

        /// <summary>
        /// Holds launch screens in first-in, first-out order. Dequeue on an empty queue throws
        /// InvalidOperationException; Count or TryDequeue avoid that.
        /// </summary>
        Queue<BladderLaunchScreen> BladderLaunchScreens { get; set; }

        bool BladderOnboardingComplete { get; set; }

        BladderTabSelection BladderTabSelected { get; set; }

        BalanceTabSelection BalanceTabSelected { get; set; }

        UserBladderLaunchInfoModel BladderLaunchInfo { get; set; }

        /// <summary>
        /// Nested in the interface, so it is named IDataCache.BladderTabSelection. Undefined and
        /// None are 0, Education is 1 and Training is 2.
        /// </summary>
        public enum BladderTabSelection
        {
            Undefined,
            EducationTab,
            TrainingTab,
            None = Undefined,
            Education = EducationTab,
            Training = TrainingTab,
        }

        /// <summary>
        /// Here Training is 1 and Progress is 2, while in BladderTabSelection Training is 2, so
        /// casting between the two enums changes meaning.
        /// </summary>
        public enum BalanceTabSelection
        {
            Undefined,
            TrainingTab,
            ProgressTab,
            Training = TrainingTab,
            Progress = ProgressTab,
        }

        
    }
}
