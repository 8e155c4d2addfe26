// Stand-in for the cloud API's content store: what seed.json beside the server holds, read once at start.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.DataAccess.Models.SteadiPlus;

namespace RenneDex.CloudApi
{
    /// <summary>
    /// Holds the content the server hands out, read in one go from a JSON file by Load through
    /// Newtonsoft. A property the file leaves out keeps its initializer, so lists start empty and
    /// the numeric settings start at 15, 2, 7, 28 and 6, while Sharing and StateMachine stay null.
    /// Blurb copies a stored blurb and fills its text with the arguments through string.Format,
    /// giving null for an unknown key.
    /// </summary>
    public class Seed
    {
        public List<string> ReferralSources { get; set; } = new();
        public int RequestTimeoutSeconds { get; set; } = 15;
        public List<string> Locations { get; set; } = new();
        public string BlackBelowVersion { get; set; }
        public string GreyBelowVersion { get; set; }
        public Dictionary<string, bool> SystemFeatureFlags { get; set; } = new();
        public Dictionary<string, bool> FeatureFlags { get; set; } = new();
        public JArray DailyReminders { get; set; } = new();
        public List<BlurbModel> LoginBlurbs { get; set; } = new();
        public List<string> EthnicityOptions { get; set; } = new();
        public List<SeedCompany> Companies { get; set; } = new();
        public List<SeedMember> Members { get; set; } = new();
        public List<FeatureHighlights> FeatureHighlights { get; set; } = new();
        public JArray SubscriptionGroups { get; set; } = new();
        public JObject Sharing { get; set; }
        public JObject StateMachine { get; set; }
        public int MaxSessionsPerDay { get; set; } = 2;
        public int CheckInPeriodDays { get; set; } = 7;
        public int FollowUpAssessmentDays { get; set; } = 28;
        public List<RtTrainingLevel> BalanceLevels { get; set; } = new();
        public List<RtTrainingLevel> BladderLevels { get; set; } = new();
        public List<JObject> DualTasks { get; set; } = new();
        public List<SurveyQuestionModel> Surveys { get; set; } = new();
        public Dictionary<string, List<string>> Animations { get; set; } = new();
        public Dictionary<string, int> AnimationVersions { get; set; } = new();
        public Dictionary<string, BlurbModel> Blurbs { get; set; } = new();
        public SeedBladder Bladder { get; set; } = new();

        public static Seed Load(string path) => JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));

        /// <summary>A blurb of the seed, its text filled with the arguments.</summary>
        public BlurbModel Blurb(string key, params object[] args)
        {
            if (!Blurbs.TryGetValue(key, out var blurb))
            {
                return null;
            }

            return new BlurbModel
            {
                Subheader = blurb.Subheader,
                Text = string.Format(blurb.Text ?? string.Empty, args),
                NextActionText = blurb.NextActionText,
                PreviousActionText = blurb.PreviousActionText,
                SvgOverride = blurb.SvgOverride
            };
        }
    }

    public class SeedCompany
    {
        public string CompanyName { get; set; }
        public string CompanyDisplayName { get; set; }
        public string Code { get; set; }
        public List<string> ZipCodes { get; set; } = new();
        public List<string> ReferralSources { get; set; } = new();
        /// <summary>Members younger than this are refused, with <see cref="AgeRefusal"/> as the error the app shows.</summary>
        public int? MinimumAge { get; set; }
        public JObject AgeRefusal { get; set; }
    }

    public class SeedMember
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string CompanyName { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>Matched to the plan's list by e-mail only: the date of birth is still to be confirmed.</summary>
        public bool Preliminary { get; set; }
        /// <summary>Set for a member who already made an account (with this password and gender).</summary>
        public string Password { get; set; }
        public int? Gender { get; set; }
        public bool TermsAccepted { get; set; }
    }

    public class SeedBladder
    {
        public BladderAssessmentModel InitialAssessment { get; set; }
        public BladderAssessmentModel FollowUpAssessment { get; set; }
        public List<EducationCourse> Courses { get; set; } = new();
        public List<Lesson> Lessons { get; set; } = new();
        public List<CourseQuizQuestion> QuizQuestions { get; set; } = new();
        public List<ChallengeStep> ChallengeSteps { get; set; } = new();
        public List<Tip> Tips { get; set; } = new();
        public string CourseImage { get; set; }
        public string StepImage { get; set; }
        public int TalkToDoctorScore { get; set; } = 6;
    }
}
