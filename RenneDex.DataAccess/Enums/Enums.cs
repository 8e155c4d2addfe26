/*
 * Defines the enum types that the data-access models and services share for session outcomes,
 * feedback, bladder content, text styles and training setup. Most of them add alias members that
 * reuse an earlier member's value. Several spellings therefore parse to one value and compare
 * equal, and a switch may list each value only once. When an aliased value is turned back into
 * text, by ToString or StringEnumConverter, only one of its names comes out, and which one is not
 * guaranteed. The converter attribute makes Json.NET write member names instead of numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenneDex.DataAccess.Enums
{
    /// <summary>
    /// TrainingComplete is 0 and StoppedEarly is 1, and Completed and Quit are other names for
    /// them. Because 0 is a real outcome, BranelinSession holds this as a nullable value, and only
    /// null can stand for no disposition there.
    /// </summary>
    public enum ClosureDisposition
    {
        TrainingComplete,
        StoppedEarly,
        Incomplete,
        ManuallyClosed,
        Completed = TrainingComplete,
        Quit = StoppedEarly,
    }

    public enum FeedbackMode
    {
        PostTraining,
        Interim,
        PhysicalSubjectiveRateOfDifficulty,
        Daily,
    }

    /// <summary>
    /// Done is 0 and None shares that value. A TerminationCode that is never set, as on a freshly
    /// built exercise or check-in, therefore reads as Done, and a test for None is also true for a
    /// finished exercise.
    /// </summary>
    public enum TerminationCode
    {
        Done,
        UserAbort,
        Movement,
        Skip,
        // An exercise that did not run to its end.
        Error,
        ExerciseFailed,
        GameResult,

        // The names the games and check-ins give each way of ending (None: not set, the default).
        None = Done,
        /// <summary>
        /// Every alias below maps to Done, UserAbort, Movement or Skip. A switch needs one case per
        /// underlying value, so listing case Timeout beside case Done will not compile, because
        /// both are 0.
        /// </summary>
        Completed = Done,
        Complete = Done,
        GameCompleted = Done,
        UserCompleted = Done,
        Success = Done,
        ExitSuccess = Done,
        Normal = Done,
        Finished = Done,
        ExerciseOver = Done,
        TimeLimit = Done,
        Timeout = Done,
        TimerReachedZero = Done,
        QuestionsExhausted = Done,
        Aborted = UserAbort,
        Stop = UserAbort,
        Stopped = UserAbort,
        GameStopped = UserAbort,
        StopTapped = UserAbort,
        ExitUserStopped = UserAbort,
        EndedByUser = UserAbort,
        UserExit = UserAbort,
        Quit = UserAbort,
        ManualTermination = UserAbort,
        MotionDetected = Movement,
        AbortedMotionDetected = Movement,
        AbortedMovement = Movement,
        EarlyCompleteByMovement = Movement,
        Skipped = Skip,
        SkippedCheckin = Skip,
    }

    /// <summary>
    /// Ratings sit at 0, 5 and 10 with gaps between them. A cast such as (UserDifficulty)3 is still
    /// a valid value but has no name. Easy shares 0 and Hard shares 10.
    /// </summary>
    public enum UserDifficulty
    {
        TooEasy = 0,
        JustRight = 5,
        TooHard = 10,
        Easy = TooEasy,
        Hard = TooHard,
    }

    public enum CommitmentStatus
    {
        UnderAchieving,
        Good,
        OverAchieving,
        NoTransaction,
        Unknown,
        Under = UnderAchieving,
        Commited = Good,
        Over = OverAchieving,
    }

    public enum CheckInResponse
    {
        Better,
        Same,
        Worse,
        Forgot,
    }

    public enum BladderResourceKind
    {
        TalkToDoctor = 1,
        TalkToDoctorFeatured = 2,
        PhysicianLetter = TalkToDoctor,
        DrKhannDiary = TalkToDoctorFeatured,
    }

    /// <summary>
    /// None, NO_Program and Unknown all share 0, so an unset program reads as None. PT is 1 like
    /// Balance, and UI is 2 like Bladder.
    /// </summary>
    public enum BranelinProgram
    {
        None = 0,
        Balance = 1,
        Bladder = 2,
        OAB = 3,
        MBT = 4,
        Trainer = 5,
        BedwettingTraining = 6,
        PelvicDynamicExcursionFirm = 7,
        NO_Program = None,
        Unknown = None,
        PT = Balance,
        UI = Bladder,
    }

    /// <summary>
    /// Values are grouped by range: 0-3 plain text, 11-14 headings, the 20s bullet lists, the 30s
    /// numbered lists, the 100s bold forms, the 200s screen styles and the 1000s blocks. A bold
    /// form sits 100 above its plain form, for example Heading2 at 12 and Heading2Bold at 112.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ParagraphStyle
    {
        // Standard paragraph styles
        Body = 0,
        Headline = 1,
        Footnote = 2,
        BodyCentered = 3,

        Heading1 = 11,
        Heading2 = 12,
        Heading3 = 13,
        Heading4 = 14,

        BulletList = 20,
        BulletListIndent1 = 21,

        NumberedList = 30,
        NumberedListIndent1 = 31,

        // Bold paragraph styles
        BodyBold = 100,
        HeadlineBold = 101,
        FootnoteBold = 102,
        BodyBoldCentered = 103,

        Heading1Bold = 111,
        Heading2Bold = 112,
        Heading3Bold = 113,
        Heading4Bold = 114,

        Heading1BoldCentered = 115,
        Heading2BoldCentered = 116,
        Heading3BoldCentered = 117,
        Heading4BoldCentered = 118,

        BulletListBold = 120,
        BulletListIndent1Bold = 121,

        NumberedListBold = 130,
        NumberedListIndent1Bold = 131,

        BigBoldUnderlined = 140,

        // The names the screens give the same styles
        BodyText = Body,
        HeadlineText = Headline,
        FootnoteText = Footnote,
        BodyCenteredText = BodyCentered,
        BodyTextBold = BodyBold,
        HeadlineTextBold = HeadlineBold,
        FootnoteTextBold = FootnoteBold,
        BodyCenteredTextBold = BodyBoldCentered,
        BigBold_Underlined = BigBoldUnderlined,

        // Screen-specific styles
        Normal = 200,
        Large = 201,
        LargeBlack = 202,
        LargestBold = 203,
        DefaultBold = 204,
        SubHeader = 205,
        RegularLightGray = 206,
        Tip = 207,
        Caption = 208,
        BodyLarge = 209,
        BodyHighlight = 210,
        BodyHighlightDark = 211,
        B_LessonDefault = 212,
        H_CourseWorkResource = 213,
        H_CourseWorkResourceSubhead = 214,
        B_CourseWorkResource = 215,
        HydrationCourseCompletedHeading = 216,
        CustomSize = 217,
        /// <summary>
        /// The @ only lets the keyword base serve as a name. The member's name is base, and that is
        /// the string the converter writes and reads.
        /// </summary>
        @base = 218,

        // Special case
        InfoBlock = 1000,
        WarningBlock = 1001,
        AnnouncementBlock = 1002,
    }

    public enum StepMode
    {
        Standard,
        Custom,
        Static = Standard,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GenderApplicability
    {
        All = 0,
        Female = 1,
        Male = 2,
        GenderDiverse = 3,
        Any = All,
        Common = All,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum BladderLaunchScreen
    {
        InitialAssessment = 0,
        FollowUpAssessment = 1,
        HomeEducation = 2,
        FollowupAssessment = FollowUpAssessment,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SurveyQuestionType
    {
        Boolean,
        MultipleChoice,
        MultipleSelect,
        RadioQuestion = Boolean,
    }

    /// <summary>
    /// Low (1) and Light (2) are separate levels. Mid is 2, High is 3 like Moderate, and Active is
    /// 4 like Vigorous, so High is not the top level.
    /// </summary>
    public enum TrainingSetupMobilityLevel
    {
        None,
        Low,
        Light,
        Moderate,
        Vigorous,
        Mid = Light,
        High = Moderate,
        Active = Vigorous,
    }

    /// <summary>
    /// Four and Seven are names for 1 and 3, not the numbers four and seven. Unknown shares 0 with
    /// None, and UnableToComplete shares 2 with HelpToStand.
    /// </summary>
    public enum TrainingSetupChairStandup
    {
        None,
        PushToStand,
        HelpToStand,
        AbleToStand,
        Unknown = None,
        UnableToComplete = HelpToStand,
        Four = PushToStand,
        Seven = AbleToStand,
    }

    public enum TrainingSetupGameStyle
    {
        None,
        OwnPace,
        Compete,
        Medium,
        Custom,
        Testing,
        Quiz,
        TriviaGame,
        Digit4,
        FourQuadrant,
        FixedSpeedReactionTime,
        TD,
        Easy = OwnPace,
        Challenging = Compete,
        Hard = Compete,
    }
}
