// Stand-in for the cloud API's database: users, tokens, registrations, sessions and progress, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.OnBoarding;

namespace RenneDex.CloudApi
{
    public class ApiStore
    {
        public ApiStore(Seed seed)
        {
            Seed = seed;
            // Members who already made an account on another phone.
            Users.AddRange(seed.Members.Where(m => m.Password != null).Select(m => new UserRecord
            {
                Id = Guid.NewGuid(), Email = m.Email, Password = m.Password, FirstName = m.FirstName, LastName = m.LastName, Gender = m.Gender,
                DateOfBirth = m.DateOfBirth, CompanyName = m.CompanyName, PhoneNumber = m.PhoneNumber, TandCAccepted = m.TermsAccepted, ContactConfirmed = true
            }));
        }

        public Seed Seed { get; }

        /// <summary>The server's clock: the machine's, unless a host points it at another (the phone's, which the host
        /// lets time pass on).</summary>
        public static Func<DateTimeOffset> Clock { get; set; } = () => DateTimeOffset.UtcNow;

        /// <summary>A time the app sent, read on the machine's clock (the host can't move the app's own), on the server's.</summary>
        public static DateTimeOffset FromApp(DateTimeOffset sent) => sent + (Clock() - DateTimeOffset.UtcNow);

        /// <summary>A time on the server's clock as the app's own clock reads it.</summary>
        public static DateTimeOffset ToApp(DateTimeOffset time) => time - (Clock() - DateTimeOffset.UtcNow);

        /// <summary>How long an access token lasts (the client is told in expires_in).</summary>
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(30);

        /// <summary>This server's own address; every location of AnonymousDefaults points here.</summary>
        public string BaseAddress { get; set; }

        public List<UserRecord> Users { get; } = new();

        public Dictionary<string, (Guid User, DateTimeOffset Expires)> AccessTokens { get; } = new();

        public Dictionary<string, Guid> RefreshTokens { get; } = new();

        /// <summary>Eligible people waiting to be activated, by their reference (phone part + PIN).</summary>
        public Dictionary<string, PendingRegistration> Pending { get; } = new();

        /// <summary>One-time sign-in codes (password reset) by code, for existing accounts.</summary>
        public Dictionary<string, Guid> SignInCodes { get; } = new();

        public List<(string DeviceId, string Checkpoint, string Note)> AnonymousCheckpoints { get; } = new();

        public UserRecord FindByEmail(string email) =>
            Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public UserRecord FindById(Guid id) => Users.FirstOrDefault(u => u.Id == id);

        /// <summary>The user whose bearer token the request carries, or null.</summary>
        public UserRecord Authenticate(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return AccessTokens.TryGetValue(header.Substring(7).Trim(), out var token) && Clock() < token.Expires ? FindById(token.User) : null;
        }

        public object IssueToken(UserRecord user)
        {
            var access = NewSecret();
            var refresh = NewSecret();
            AccessTokens[access] = (user.Id, Clock() + TokenLifetime);
            RefreshTokens[refresh] = user.Id;
            return new
            {
                access_token = access,
                token_type = "bearer",
                expires_in = (int)TokenLifetime.TotalSeconds,
                refresh_token = refresh,
                statusCode = 200
            };
        }

        public void Revoke(UserRecord user)
        {
            foreach (var key in AccessTokens.Where(t => t.Value.User == user.Id).Select(t => t.Key).ToList())
            {
                AccessTokens.Remove(key);
            }

            foreach (var key in RefreshTokens.Where(t => t.Value == user.Id).Select(t => t.Key).ToList())
            {
                RefreshTokens.Remove(key);
            }
        }

        /// <summary>A 10-digit reference: 4 digits standing for the phone, 6 for the PIN.</summary>
        public string NewReference()
        {
            string reference;
            do
            {
                reference = RandomNumberGenerator.GetInt32(1_000_000_000, int.MaxValue).ToString("D10");
            }
            while (Pending.ContainsKey(reference) || SignInCodes.ContainsKey(reference));

            return reference;
        }

        private static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    }

    public class PendingRegistration
    {
        public Guid UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string CompanyName { get; set; }
        public string PhoneNumber { get; set; }
        public string Reference { get; set; }
        public string ReferralSource { get; set; }
    }

    public class UserRecord
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public int? Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Ethnicity { get; set; }
        public string CompanyName { get; set; }
        public string ReferralSource { get; set; }
        public string DeviceDetails { get; set; }
        public string AnonymousId { get; set; }
        public bool IsActive { get; set; } = true;
        public bool TandCAccepted { get; set; }
        public bool ContactConfirmed { get; set; }
        public DateTimeOffset CreatedAt { get; set; } = ApiStore.Clock();
        public int UtcOffsetHours { get; set; }

        public JObject Settings { get; set; } = new();
        public JObject Communications { get; set; }
        public JArray SubscriptionGroups { get; set; }
        public List<(string Checkpoint, string Note)> Checkpoints { get; } = new();
        public List<string> ImprovementFeedback { get; } = new();
        public HashSet<string> FavoriteGames { get; } = new(StringComparer.Ordinal);
        public Dictionary<Guid, DateTime> HighlightsViewed { get; } = new();

        public UserTrainingSetupModel TrainingSetup { get; set; }
        public bool TrainingIntroComplete { get; set; }
        public string BalanceLevelCode { get; set; }
        public string BladderLevelCode { get; set; }
        public List<JObject> SteadiAssessments { get; } = new();
        public List<SessionRecord> Sessions { get; } = new();
        public List<BranelinSessionCheckIn> CheckIns { get; } = new();
        public List<BranelinSessionSurvey> Surveys { get; } = new();
        /// <summary>When the user last answered the weekly commitment check-up, by program.</summary>
        public Dictionary<string, DateTimeOffset> CommitmentsAnswered { get; } = new();

        public List<(DateTimeOffset At, UserBladderAssessment Assessment, int Score, bool Initial)> BladderAssessments { get; } = new();
        public Dictionary<Guid, UserEducationCourse> Courses { get; } = new();

        /// <summary>Now, in the user's own time zone (the utcOffset the app last sent).</summary>
        public DateTimeOffset Now => ApiStore.Clock().ToOffset(TimeSpan.FromHours(UtcOffsetHours));

        public int? SettingInt(string name) => Settings.GetValue(name, StringComparison.OrdinalIgnoreCase)?.Type == JTokenType.Integer
            ? Settings.GetValue(name, StringComparison.OrdinalIgnoreCase).Value<int>()
            : null;
    }

    public class SessionRecord
    {
        public string Program { get; set; }
        public BranelinSession Session { get; set; }
        public List<BranelinSessionBrainGameAnswerModel> Answers { get; } = new();
        public List<BranelinSessionFeedback> Feedback { get; } = new();
    }
}
