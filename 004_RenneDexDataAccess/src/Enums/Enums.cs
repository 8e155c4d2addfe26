using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenneDex.DataAccess.Enums
{
    public enum ClosureDisposition
    {
        TrainingComplete,
        StoppedEarly,
        Incomplete,
        ManuallyClosed,
    }

    public enum FeedbackMode
    {
        PostTraining,
        Interim
    }

    public enum TerminationCode
    {
        Done,
        UserAbort,
        Movement,
        Skip,
    }

    public enum UserDifficulty
    {
        TooEasy = 0,
        JustRight = 5,
        TooHard = 10,
    }

    public enum CommitmentStatus
    {
        UnderAchieving,
        Good,
        OverAchieving,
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
    }

    public enum BranelinProgram
    {
        None = 0,
        Balance = 1,
        Bladder = 2,
    }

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

        // Special case
        InfoBlock = 1000,
        WarningBlock = 1001,
        AnnouncementBlock = 1002,
    }

    public enum StepMode
    {
        Standard,
        Custom,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GenderApplicability
    {
        All = 0,
        Female = 1,
        Male = 2,
        GenderDiverse = 3
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum BladderLaunchScreen
    {
        InitialAssessment = 0,
        FollowUpAssessment = 1,
        HomeEducation = 2
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SurveyQuestionType
    {
        Boolean,
        MultipleChoice,
        MultipleSelect
    }

    public enum TrainingSetupMobilityLevel
    {
        None,
        Low,
        Light,
        Moderate,
        Vigorous
    }

    public enum TrainingSetupChairStandup
    {
        None,
        PushToStand,
        HelpToStand,
        AbleToStand
    }

    public enum TrainingSetupGameStyle
    {
        None,
        OwnPace,
        Compete
    }
}
