/*
 * Holds the data a training session exchanges with the service. This covers a session with its
 * ordered plan parts, and the exercise, check-in and survey results posted against a session id
 * and a plan part id. It also covers feedback with an optional pain report, and the blurb lists
 * that come back. Only BranelinSession and the part response map JSON keys explicitly; the rest go
 * by their property names. Validate keeps the pain report's body-area flags consistent, and
 * LoadAnswers fills the survey's ten answer slots from a keyed collection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Models.BranelinSession
{
    public class BranelinSession
    {
        /// <summary>
        /// The session's id travels under the JSON key "id", not "sessionId".
        /// </summary>
        [JsonProperty("id")]
        public Guid SessionId { get; set; }

        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        [JsonProperty("createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("trainingLevelCode")] 
        public string TrainingLevelCode { get; set; }
        
        [JsonProperty("trainingPlan")]
        public RtTrainingLevel TrainingPlan { get; set; }

        [JsonProperty("exercises")]
        public List<BranelinSessionExercise> Exercises { get; set; }

        [JsonProperty("planParts")]
        public List<BranelinSessionPlanPart> PlanParts { get; set; }

        /// <summary>
        /// A missing or null key leaves this null rather than TrainingComplete, which is 0.
        /// </summary>
        [JsonProperty("closureDisposition")]
        public ClosureDisposition? ClosureDisposition { get; set; }

        [JsonProperty("preTrainingBlurbs")]
        public List<BlurbModel> PreTrainingBlurbs { get; set; }

    }

    public class BranelinSessionBrainGameAnswerModel
    {
        public DateTimeOffset AnsweredAt { get; set; }
        public Guid QuestionId { get; set; }
        public string QuestionText { get; set; }
        public string SelectedAnswerText { get; set; }
        public bool IsCorrect { get; set; }
    }

    public class BranelinSessionBrainGameAnswerSetModel
    {
        public IList<BranelinSessionBrainGameAnswerModel> Answers { get; set; }
    }

    /// <summary>
    /// Links a check-in result to its session and to one plan part by id. ActualDuration and
    /// ActualReps stay null unless a value is given.
    /// </summary>
    public class BranelinSessionCheckIn
    {
        public Guid BranelinSessionId { get; set; }
        public Guid BranelinSessionPlanPartId { get; set; }
        public DateTimeOffset ActivityAt { get; set; }
        public string CheckInCode { get; set; }
        public bool IsSkipped { get; set; }
        public int? ActualDuration { get; set; }
        public int? ActualReps { get; set; }
        /// <summary>
        /// Defaults to 0, which is Done (alias None), so a check-in built without setting it
        /// reports Done.
        /// </summary>
        public TerminationCode TerminationCode { get; set; }
    }

    /// <summary>
    /// Records one exercise result against a session and a plan part. Every number field is
    /// nullable, so an unset value stays null rather than 0, and TerminationCode defaults to Done.
    /// </summary>
    public class BranelinSessionExercise
    {
        public Guid BranelinSessionId { get; set; }
        public Guid BranelinSessionPlanPartId { get; set; }
        public DateTimeOffset ActivityAt { get; set; }
        public bool IsSkipped { get; set; }
        public int? ActualDuration { get; set; }
        public string CognitiveCode { get; set; }
        public int? QuestionsAsked { get; set; }
        public int? GameScore { get; set; }
        public TerminationCode TerminationCode { get; set; }

        public bool? IsPickForMeSelected { get; set; }
        public int? ChallengeLevel1 { get; set; }
        public int? ChallengeLevel2 { get; set; }
        public int? ChallengeLevel3 { get; set; }
        public string ExerciseCode { get; set; }
        public TriviaGameState TriviaGameState { get; set; }
    }

    /// <summary>
    /// Records the FeedbackMode together with nullable answers, so any answer not given stays null.
    /// The pain report can travel as PainFeedback, with PainFeedbackId as its id.
    /// </summary>
    public class BranelinSessionFeedback
    {
        public Guid BranelinSessionId { get; set; }
        public DateTimeOffset FeedbackAt { get; set; }
        public FeedbackMode FeedbackMode { get; set; }

        public bool? IsFallsFree { get; set; }
        public UserDifficulty? PhysicalSubjective { get; set; }
        public UserDifficulty? CognitiveSubjective { get; set; }
        public bool? ClarifyFallInjury { get; set; }
        public bool? ClarifyFallMedicalHelp { get; set; }
        public Guid? PainFeedbackId { get; set; }
        public BranelinSessionPainFeedback PainFeedback { get; set; }
    }

    /// <summary>
    /// Levels rise from 0 to 3, so comparisons such as level &gt;= PainLevel.Moderate follow their
    /// order. None is the default.
    /// </summary>
    public enum PainLevel
    {
        None = 0,
        Mild = 1,
        Moderate = 2,
        Severe = 3,
    }

    /// <summary>
    /// The body-area flags form a tree that Validate enforces. Back has Upper and Lower. Hip, Ankle
    /// and Foot each have Left and Right. Leg has Upper, Lower and Knee, and each of those has Left
    /// and Right. PainOther stands alone.
    /// </summary>
    public class BranelinSessionPainFeedback
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public PainLevel PainLevel { get; set; }
        /// <summary>
        /// Set to the local time, with its offset, when the object is built; a value read from JSON
        /// replaces it.
        /// </summary>
        public DateTimeOffset FeedbackAt { get; set; } = DateTimeOffset.Now;
        public bool PainBack { get; set; }
        public bool PainBackUpper { get; set; }
        public bool PainBackLower { get; set; }
        public bool PainHip { get; set; }
        public bool PainHipLeft { get; set; }
        public bool PainHipRight { get; set; }
        public bool PainLeg { get; set; }
        public bool PainLegUpper { get; set; }
        public bool PainLegUpperLeft { get; set; }
        public bool PainLegUpperRight { get; set; }
        public bool PainLegLower { get; set; }
        public bool PainLegLowerLeft { get; set; }
        public bool PainLegLowerRight { get; set; }
        public bool PainKnee { get; set; }
        public bool PainKneeLeft { get; set; }
        public bool PainKneeRight { get; set; }
        public bool PainAnkle { get; set; }
        public bool PainAnkleLeft { get; set; }
        public bool PainAnkleRight { get; set; }
        public bool PainFoot { get; set; }
        public bool PainFootLeft { get; set; }
        public bool PainFootRight { get; set; }
        public bool PainOther { get; set; }

        /// <summary>
        /// Clears each child flag whose parent is false, and never sets a parent from its children.
        /// The Leg check runs before the Upper, Lower and Knee checks, so clearing PainLeg
        /// cascades. Example: PainLeg false, with PainKnee and PainKneeLeft true, clears PainKnee
        /// and then PainKneeLeft. A true child under a false parent is dropped, not promoted.
        /// PainLevel and PainOther are untouched.
        /// </summary>
        public void Validate()
        {
            if (!PainBack)
            {
                PainBackUpper = false;
                PainBackLower = false;
            }
            if (!PainHip)
            {
                PainHipLeft = false;
                PainHipRight = false;
            }
            if (!PainLeg)
            {
                PainLegUpper = false;
                PainLegLower = false;
                PainKnee = false;
            }
            if (!PainLegUpper)
            {
                PainLegUpperLeft = false;
                PainLegUpperRight = false;
            }
            if (!PainLegLower)
            {
                PainLegLowerLeft = false;
                PainLegLowerRight = false;
            }
            if (!PainKnee)
            {
                PainKneeLeft = false;
                PainKneeRight = false;
            }
            if (!PainAnkle)
            {
                PainAnkleLeft = false;
                PainAnkleRight = false;
            }
            if (!PainFoot)
            {
                PainFootLeft = false;
                PainFootRight = false;
            }
        }

        /// <summary>
        /// Copies the 23 body-area flags from other over this object's flags, but leaves Id,
        /// UserId, PainLevel and FeedbackAt as they are. It does not call Validate, and a null
        /// other throws NullReferenceException. Any new flag needs its own line here.
        /// </summary>
        public void PropertiesFrom(BranelinSessionPainFeedback other)
        {
            PainBack = other.PainBack;
            PainBackUpper = other.PainBackUpper;
            PainBackLower = other.PainBackLower;
            PainHip = other.PainHip;
            PainHipLeft = other.PainHipLeft;
            PainHipRight = other.PainHipRight;
            PainLeg = other.PainLeg;
            PainLegUpper = other.PainLegUpper;
            PainLegUpperLeft = other.PainLegUpperLeft;
            PainLegUpperRight = other.PainLegUpperRight;
            PainLegLower = other.PainLegLower;
            PainLegLowerLeft = other.PainLegLowerLeft;
            PainLegLowerRight = other.PainLegLowerRight;
            PainKnee = other.PainKnee;
            PainKneeLeft = other.PainKneeLeft;
            PainKneeRight = other.PainKneeRight;
            PainAnkle = other.PainAnkle;
            PainAnkleLeft = other.PainAnkleLeft;
            PainAnkleRight = other.PainAnkleRight;
            PainFoot = other.PainFoot;
            PainFootLeft = other.PainFootLeft;
            PainFootRight = other.PainFootRight;
            PainOther = other.PainOther;
        }
    }



    public class BranelinSessionFeedbackResponse
    {
        public List<BlurbModel> BlurbModels { get; set; }

        public string BlurbIcon { get; set; }

        public bool IsPostFeedBackNPSRequestEnabled { get; set; }
    }

    /// <summary>
    /// The reply to posting an exercise, check-in or survey, read from the keys "blurbs" and
    /// "blurbIcon".
    /// </summary>
    public class BranelinSessionPartResponse
    {
        [JsonProperty("blurbs")] 
        public List<BlurbModel> Blurbs { get; set; }

        [JsonProperty("blurbIcon")]
        public string BlurbIcon { get; set; }
    }

    /// <summary>
    /// SortIndex orders the parts of one session, and BranelinSessionId ties each part to that
    /// session.
    /// </summary>
    public class BranelinSessionPlanPart
    {
        public Guid Id { get; set; }
        public Guid BranelinSessionId { get; set; }
        public string ActivityCode { get; set; }
        public int SortIndex { get; set; }
    }

    public class BranelinSessionStatus
    {
        public IReadOnlyList<BlurbModel> BlurbModels { get; set; }
        public string BlurbIcon { get; set; }
        public int SessionsPerformedToday { get; set; }
        public int MaxSessionsAllowedToday { get; set; }
        public bool SkipLearnMore { get; set; }
    }

    /// <summary>
    /// Both session ids are nullable, so a survey can be recorded without a session. The ten
    /// answers are integer slots that LoadAnswers fills.
    /// </summary>
    public class BranelinSessionSurvey
    {
        public Guid? BranelinSessionId { get; set; }
        public Guid? BranelinSessionPlanPartId { get; set; }
        public Guid UserId { get; set; }
        public DateTimeOffset ActivityAt { get; set; }
        public Guid SurveyId { get; set; }
        public string SurveyCode { get; set; }
        public bool IsSkipped { get; set; }
        public TerminationCode TerminationCode { get; set; }

        public int? Answer01 { get; set; }
        public int? Answer02 { get; set; }
        public int? Answer03 { get; set; }
        public int? Answer04 { get; set; }
        public int? Answer05 { get; set; }
        public int? Answer06 { get; set; }
        public int? Answer07 { get; set; }
        public int? Answer08 { get; set; }
        public int? Answer09 { get; set; }
        public int? Answer10 { get; set; }

        /// <summary>
        /// Sets the slot whose property name equals each key, comparing case-sensitively; slots
        /// with no key keep their values. Example: { "Answer03": 4 } sets only Answer03 to 4. A key
        /// such as "Answer3" or "answer03" throws, and any slots already set in the loop stay set.
        /// A null collection throws before any slot changes.
        /// </summary>
        public void LoadAnswers(Dictionary<string, int> collection)
        {
            foreach (var c in collection)
            {
                switch (c.Key)
                {
                    case nameof(Answer01): Answer01 = c.Value; break;
                    case nameof(Answer02): Answer02 = c.Value; break;
                    case nameof(Answer03): Answer03 = c.Value; break;
                    case nameof(Answer04): Answer04 = c.Value; break;
                    case nameof(Answer05): Answer05 = c.Value; break;
                    case nameof(Answer06): Answer06 = c.Value; break;
                    case nameof(Answer07): Answer07 = c.Value; break;
                    case nameof(Answer08): Answer08 = c.Value; break;
                    case nameof(Answer09): Answer09 = c.Value; break;
                    case nameof(Answer10): Answer10 = c.Value; break;
                    default: throw new InvalidOperationException($@"Survey answer key {c.Key} is unknown");
                }
            }
        }
    }
}
