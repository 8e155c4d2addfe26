// Stand-in for the cloud API: start-up, sign-in, eligibility and registration, account and feature flags.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.FeatureHighlight;
using static RenneDex.CloudApi.Http;

namespace RenneDex.CloudApi
{
    public partial class ApiRoutes
    {
        private readonly ApiStore _store;

        public ApiRoutes(ApiStore store)
        {
            _store = store;
        }

        private Seed Seed => _store.Seed;

        public void Map(WebApplication app)
        {
            MapSystem(app);
            MapSignIn(app);
            MapEligibility(app);
            MapAccount(app);
            MapTraining(app);
            MapSessions(app);
            MapBladder(app);
        }

        /// <summary>A route that needs a signed-in user: 401 without a valid bearer token.</summary>
        private void Me(WebApplication app, string method, string pattern, Func<HttpContext, UserRecord, Task<IResult>> handler)
        {
            app.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                var user = _store.Authenticate(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var offset = Query(context, "utcOffset") ?? Query(context, "offsetHoursFromGmt");
                if (int.TryParse(offset, out var hours))
                {
                    user.UtcOffsetHours = hours;
                }

                return await handler(context, user);
            });
        }

        private void Me(WebApplication app, string method, string pattern, Func<HttpContext, UserRecord, IResult> handler) =>
            Me(app, method, pattern, (context, user) => Task.FromResult(handler(context, user)));

        private void MapSystem(WebApplication app)
        {
            app.MapGet("Ping", () => Results.Ok());

            // The text holds "black" (must update), "grey" (may update) or "white".
            app.MapGet("AppCompatibilityEntries/{model}/Version/{version}", (string model, string version) =>
                Text(IsBelow(version, Seed.BlackBelowVersion) ? "black" : IsBelow(version, Seed.GreyBelowVersion) ? "grey" : "white"));

            app.MapGet("System/AnonymousDefaults", () => Json(new
            {
                referralSources = Seed.ReferralSources,
                apiToCountryMappings = Seed.Locations.ToDictionary(l => l, l => _store.BaseAddress),
                requestTimeoutSeconds = Seed.RequestTimeoutSeconds
            }));

            app.MapGet("Company/AnonymousSettings", (HttpContext context) =>
            {
                var company = FindCompany(Query(context, "companyName"));
                return Json(new
                {
                    referralSources = company?.ReferralSources.Count > 0 ? company.ReferralSources : Seed.ReferralSources,
                    companyName = company?.CompanyName
                });
            });

            app.MapGet("System/FeatureFlags/{anonymousId}", () => Json(Seed.SystemFeatureFlags));
            app.MapGet("System/DailyReminders", () => Json(Seed.DailyReminders));
            app.MapGet("Education/LoginBlurbs", () => Json(Seed.LoginBlurbs));
        }

        private static bool IsBelow(string version, string limit) =>
            Version.TryParse(version, out var v) && Version.TryParse(limit, out var l) && v < l;

        private void MapSignIn(WebApplication app)
        {
            app.MapPost("token", async (HttpContext context) =>
            {
                // The client's shared request may still carry "Content-Type: application/json" from an earlier
                // call over its form body, so the body is read as a form whatever its content type says.
                using var reader = new System.IO.StreamReader(context.Request.Body);
                var fields = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(await reader.ReadToEndAsync());
                string Form(string name) => fields.TryGetValue(name, out var value) ? value.ToString() : null;
                UserRecord user = null;
                if (Form("grant_type") == "password")
                {
                    user = _store.FindByEmail(Form("username"));
                    if (user?.Password == null || user.Password != Form("password"))
                    {
                        user = null;
                    }
                }
                else if (Form("grant_type") == "refresh_token" && _store.RefreshTokens.Remove(Form("refresh_token") ?? "", out var id))
                {
                    user = _store.FindById(id);
                }

                return user == null
                    ? Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect.", statusCode = 400 }, 400)
                    : Json(_store.IssueToken(user));
            });

            // The reference an eligibility answer gave (activation), or a code sent for a password reset.
            app.MapGet("User/token", (HttpContext context) =>
            {
                var code = Query(context, "phone") + Query(context, "pin");
                if (_store.Pending.Remove(code, out var pending))
                {
                    return Json(_store.IssueToken(Activate(pending)));
                }

                if (_store.SignInCodes.Remove(code, out var id) && _store.FindById(id) is { } user)
                {
                    return Json(_store.IssueToken(user));
                }

                return Results.NotFound();
            });

            app.MapGet("Auth/Status", (HttpContext context) => _store.Authenticate(context) == null ? Results.Unauthorized() : Results.Ok());

            // No mail here: the code that the mail would carry is written to the server's console.
            app.MapGet("Auth/PasswordResetRequest", (HttpContext context) =>
            {
                var user = _store.FindByEmail(Query(context, "email"));
                if (user != null)
                {
                    var code = _store.NewReference();
                    _store.SignInCodes[code] = user.Id;
                    Console.WriteLine($"[CloudApi] password reset code for {user.Email}: {code}");
                }

                return Results.Ok();
            });
        }

        private UserRecord Activate(PendingRegistration pending)
        {
            var user = _store.FindById(pending.UserId);
            if (user == null)
            {
                user = new UserRecord
                {
                    Id = pending.UserId,
                    Email = pending.Email,
                    FirstName = pending.FirstName,
                    LastName = pending.LastName,
                    DateOfBirth = pending.DateOfBirth,
                    CompanyName = pending.CompanyName,
                    PhoneNumber = pending.PhoneNumber,
                    ReferralSource = pending.ReferralSource
                };
                _store.Users.Add(user);
            }

            return user;
        }

        private SeedCompany FindCompany(string nameOrCode) =>
            string.IsNullOrWhiteSpace(nameOrCode)
                ? null
                : Seed.Companies.FirstOrDefault(c => string.Equals(c.CompanyName, nameOrCode.Trim(), StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(c.Code, nameOrCode.Trim(), StringComparison.OrdinalIgnoreCase));

        private void MapEligibility(WebApplication app)
        {
            app.MapPut("EligibilityFlow/EligibilityCheck", (HttpContext context) =>
                Query(context, "dateOfBirth") == null ? LookupEmail(Query(context, "email")) : LookupVerified(context));

            app.MapPost("EligibilityFlow/Lookup", async (HttpContext context) =>
            {
                var body = await Body<JObject>(context) ?? new JObject();
                var email = (string)body["email"];
                var source = (string)body["referralSource"];
                if (_store.FindByEmail(email) is { } user)
                {
                    user.ReferralSource = source;
                    return Json(Eligible(user.Id, user.CompanyName, null, UserEligibilityMatch.Confirmed, source != null));
                }

                if (_store.Pending.Values.FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase)) is { } pending)
                {
                    pending.ReferralSource = source;
                    return Json(Eligible(pending.UserId, pending.CompanyName, pending.Reference, UserEligibilityMatch.Confirmed, source != null));
                }

                return Json(new { userId = (Guid?)null, isEligible = false }, 404);
            });

            app.MapGet("EligibilityFlow/User/{userId:guid}/EthnicityOptions", () => Json(Seed.EthnicityOptions));

            app.MapPut("EligibilityFlow/User/{userId:guid}/SignUp", async (HttpContext context, Guid userId) =>
            {
                var user = _store.FindById(userId);
                if (user == null)
                {
                    return Results.NotFound();
                }

                user.Communications = await Body<JObject>(context);
                return Results.Ok();
            });

            app.MapPost("EligibilityFlow/User/{userId:guid}/Checkpoint", async (HttpContext context, Guid userId) =>
            {
                var body = await Body<JObject>(context) ?? new JObject();
                var user = _store.FindById(userId);
                if (user == null && _store.Pending.Values.All(p => p.UserId != userId))
                {
                    return Results.NotFound();
                }

                user?.Checkpoints.Add(((string)body["checkpoint"], (string)body["note"]));
                return Results.Ok();
            });

            // Route chosen here for the client's PostInAppAnonymousCheckpointAsync (no route in the code):
            // the anonymous twin of User/{userId}/Checkpoint, keyed by the device id.
            app.MapPost("EligibilityFlow/Anonymous/{deviceId}/Checkpoint", async (HttpContext context, string deviceId) =>
            {
                var body = await Body<JObject>(context) ?? new JObject();
                _store.AnonymousCheckpoints.Add((deviceId, (string)body["checkpoint"], (string)body["note"]));
                return Results.Ok();
            });
        }

        private enum UserEligibilityMatch
        {
            Normal = 0,
            Preliminary = 1,
            Confirmed = 2,
            None = 4
        }

        private object Eligible(Guid? userId, string companyName, string reference, UserEligibilityMatch match, bool hasReferralSource = false,
                                IEnumerable<SeedCompany> companies = null)
        {
            var company = FindCompany(companyName);
            return new
            {
                isEligible = userId != null || companies != null,
                companyName = company?.CompanyName,
                companyDisplayName = company?.CompanyDisplayName,
                userId,
                eligibleCompanyModels = (companies ?? (company == null ? Array.Empty<SeedCompany>() : new[] { company }))
                    .Select(c => new { companyName = c.CompanyName, companyDisplayName = c.CompanyDisplayName }),
                hasReferralSource,
                reference,
                matchType = (int)match
            };
        }

        /// <summary>E-mail step of sign-in: an account (Normal), a pre-registered member (Confirmed), or 404.</summary>
        private IResult LookupEmail(string email)
        {
            if (_store.FindByEmail(email) is { } user)
            {
                return Json(Eligible(user.Id, user.CompanyName, null, UserEligibilityMatch.Normal, user.ReferralSource != null));
            }

            var member = Seed.Members.FirstOrDefault(m => string.Equals(m.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (member?.Preliminary == true)
            {
                return Json(Eligible(null, member.CompanyName, null, UserEligibilityMatch.Preliminary));
            }

            if (member != null)
            {
                var pending = PendingFor(member.Email, member.FirstName, member.LastName, member.DateOfBirth, member.CompanyName, member.PhoneNumber);
                return Json(Eligible(pending.UserId, pending.CompanyName, pending.Reference, UserEligibilityMatch.Confirmed));
            }

            return Json(new { isEligible = false, matchType = 100 }, 404);
        }

        /// <summary>
        /// Long form: a pre-registered member or a company (by name or code) confirms; a company serving
        /// the zip code is offered; else every company is offered for the user to pick (company code).
        /// </summary>
        private IResult LookupVerified(HttpContext context)
        {
            var email = Query(context, "email");
            var firstName = Query(context, "firstName");
            var lastName = Query(context, "lastName");
            DateTime? dob = DateTime.TryParse(Query(context, "dateOfBirth"), out var parsed) ? parsed.Date : null;

            var member = Seed.Members.FirstOrDefault(m =>
                string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase)
                || (string.Equals(m.FirstName, firstName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(m.LastName, lastName, StringComparison.OrdinalIgnoreCase) && m.DateOfBirth.Date == dob));
            if (member != null && member.DateOfBirth.Date == dob && _store.FindByEmail(member.Email) == null)
            {
                var pending = PendingFor(email ?? member.Email, firstName ?? member.FirstName, lastName ?? member.LastName, dob, member.CompanyName,
                                         member.PhoneNumber);
                return Json(Eligible(pending.UserId, pending.CompanyName, pending.Reference, UserEligibilityMatch.Confirmed));
            }

            if (_store.FindByEmail(email) != null)
            {
                return Json(new { userId = (Guid?)null, isEligible = false, message = "An account exists for this e-mail." }, 403);
            }

            var company = FindCompany(Query(context, "companyName")) ?? FindCompany(Query(context, "confirmationCode"));
            var zip = Query(context, "zipCode");
            var byZip = Seed.Companies.Where(c => zip != null && c.ZipCodes.Contains(zip)).ToList();
            var serving = company ?? (byZip.Count == 1 ? byZip[0] : null);
            if (serving?.MinimumAge > AgeOn(dob, ApiStore.Clock().Date))
            {
                return Json(new { userId = (Guid?)null, isEligible = false, matchType = (int)UserEligibilityMatch.None, error = serving.AgeRefusal }, 403);
            }

            if (company != null)
            {
                var pending = PendingFor(email, firstName, lastName, dob, company.CompanyName, null);
                return Json(Eligible(pending.UserId, company.CompanyName, pending.Reference, UserEligibilityMatch.Confirmed));
            }

            if (byZip.Count == 1)
            {
                return Json(Eligible(null, byZip[0].CompanyName, null, UserEligibilityMatch.None, companies: byZip));
            }

            // Companies that enrol by zip code are offered to pick from; the others are reached by name.
            var offered = byZip.Count > 1 ? byZip : Seed.Companies.Where(c => c.ZipCodes.Count > 0).ToList();
            return offered.Count > 0
                ? Json(Eligible(null, null, null, UserEligibilityMatch.Preliminary, companies: offered))
                : Json(new { userId = (Guid?)null, isEligible = false }, 404);
        }

        private static int AgeOn(DateTime? dob, DateTime day) =>
            dob == null ? 0 : day.Year - dob.Value.Year - (day < dob.Value.AddYears(day.Year - dob.Value.Year) ? 1 : 0);

        private PendingRegistration PendingFor(string email, string firstName, string lastName, DateTime? dob, string companyName, string phone)
        {
            var pending = _store.Pending.Values.FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
            if (pending == null)
            {
                pending = new PendingRegistration { UserId = Guid.NewGuid(), Reference = _store.NewReference() };
                _store.Pending[pending.Reference] = pending;
            }

            pending.Email = email;
            pending.FirstName = firstName;
            pending.LastName = lastName;
            pending.DateOfBirth = dob;
            pending.CompanyName = companyName;
            pending.PhoneNumber = phone;
            return pending;
        }

        private void MapAccount(WebApplication app)
        {
            Me(app, "GET", "Me", (context, user) => Json(MeObject(user)));

            // Partial update: the account query (password, e-mail, phone) and whichever fields the body holds.
            Me(app, "POST", "Me", async (context, user) =>
            {
                var password = Query(context, "updateUserAccountRequest.password");
                if (password != null)
                {
                    if (password != Query(context, "updateUserAccountRequest.confirmPassword"))
                    {
                        return Json(new { message = "The passwords do not match.", HttpStatusCode = 400 }, 400);
                    }
                }

                var email = Query(context, "updateUserAccountRequest.email");
                if (email != null && !string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase))
                {
                    if (_store.FindByEmail(email) != null)
                    {
                        return Json(new { message = "That e-mail belongs to another account.", HttpStatusCode = 409 }, 409);
                    }

                    user.Email = email.Trim();
                }

                user.Password = password ?? user.Password;
                user.PhoneNumber = Query(context, "updateUserAccountRequest.phoneNumber") ?? user.PhoneNumber;

                var body = await Body<JObject>(context) ?? new JObject();
                string Field(string name) => body.GetValue(name, StringComparison.OrdinalIgnoreCase)?.Type is JTokenType.Null or null
                    ? null
                    : body.GetValue(name, StringComparison.OrdinalIgnoreCase).ToString();
                user.FirstName = Field("firstName") ?? user.FirstName;
                user.LastName = Field("lastName") ?? user.LastName;
                user.Ethnicity = Field("ethnicity") ?? user.Ethnicity;
                user.DeviceDetails = Field("deviceDetails") ?? user.DeviceDetails;
                user.Gender = int.TryParse(Field("gender"), out var gender) ? gender : user.Gender;
                user.DateOfBirth = DateTime.TryParse(Field("dateOfBirth"), out var dob) ? dob.Date : user.DateOfBirth;
                user.IsActive = bool.TryParse(Field("isActive"), out var active) ? active : user.IsActive;
                if (user.FirstName != null && user.LastName != null && user.DateOfBirth != null && user.Email != null)
                {
                    user.ContactConfirmed = true;
                }

                return Results.Ok();
            });

            Me(app, "DELETE", "Me", (context, user) =>
            {
                _store.Revoke(user);
                _store.Users.Remove(user);
                foreach (var code in _store.SignInCodes.Where(c => c.Value == user.Id).Select(c => c.Key).ToList())
                {
                    _store.SignInCodes.Remove(code);
                }

                return Results.Ok();
            });

            Me(app, "GET", "Me/Stats", (context, user) =>
                Json(new { BalanceSessions = user.Sessions.Count(s => s.Program == BalanceProgram && s.Session.Exercises.Count > 0) }));

            Me(app, "GET", "Me/Settings", (context, user) => Json(SettingsOf(user)));
            Me(app, "PUT", "Me/Settings", async (context, user) =>
            {
                var changes = await Body<JObject>(context) ?? new JObject();
                user.Settings.Merge(changes, new JsonMergeSettings
                {
                    MergeNullValueHandling = MergeNullValueHandling.Ignore,
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    PropertyNameComparison = StringComparison.OrdinalIgnoreCase
                });
                return Results.Ok();
            });

            Me(app, "GET", "Me/SubscriptionGroups", (context, user) => Json(user.SubscriptionGroups ?? Seed.SubscriptionGroups));
            // The groups sent replace those of the same id; the others stay as they were.
            Me(app, "PUT", "Me/SubscriptionGroups", async (context, user) =>
            {
                var sent = (await Body<JArray>(context) ?? new JArray()).OfType<JObject>().ToList();
                string Id(JToken group) => ((string)((JObject)group).GetValue("Id", StringComparison.OrdinalIgnoreCase))?.ToLowerInvariant();
                var held = (user.SubscriptionGroups ?? Seed.SubscriptionGroups).ToList();
                user.SubscriptionGroups = new JArray(held.Select(g => sent.FirstOrDefault(s => Id(s) == Id(g)) ?? g).Concat(sent.Where(s => held.All(g => Id(g) != Id(s)))));
                return Results.Ok();
            });

            Me(app, "PUT", "Me/AnonymousUserCent", (context, user) =>
            {
                user.AnonymousId = Query(context, "anonymousId");
                return Results.Ok();
            });

            Me(app, "POST", "TermsAndConditions/AcceptLatest", (context, user) =>
            {
                user.TandCAccepted = true;
                return Json(new TrainingSessionResponseModel());
            });

            Me(app, "POST", "Me/Feedback/Improvement", async (context, user) =>
            {
                var body = await Body<JObject>(context);
                user.ImprovementFeedback.Add((string)body?["feedback"]);
                return Results.Ok();
            });

            Me(app, "PUT", "Me/GamePreferences/{code}", async (context, user) =>
            {
                var body = await Body<JObject>(context);
                var code = (string)context.Request.RouteValues["code"];
                if (string.Equals((string)body?["isFavorite"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    user.FavoriteGames.Add(code);
                }
                else
                {
                    user.FavoriteGames.Remove(code);
                }

                return Results.Ok();
            });

            Me(app, "GET", "Me/Sharing/App", (context, user) => Json(Seed.Sharing));
            Me(app, "GET", "Me/FeatureFlags", (context, user) => Json(Seed.FeatureFlags));
            // Until the user has trained once, the intro (how it works, then a practice round) follows the balance assessment.
            Me(app, "GET", "Me/TrainingStateMachine", (context, user) =>
            {
                var machine = Clone(Seed.StateMachine);
                if (!user.TrainingIntroComplete && !SessionsOf(user, BalanceProgram).Any(s => s.Session.Exercises.Count > 0))
                {
                    machine["States"].First(s => (string)s["ThisState"] == "BalanceAssessment")["Transitions"]["NextState"] = "IntroToBranelin";
                }

                return Json(machine);
            });

            Me(app, "GET", "Me/FeatureHighlights/New", (context, user) =>
            {
                var appVersion = Query(context, "appVersion");
                return Json(Seed.FeatureHighlights.Where(h => h.IsEnabled && !user.HighlightsViewed.ContainsKey(h.Id)
                                                               && !IsBelow(appVersion, h.MinimumAppVersion)
                                                               && (h.FeatureFlagKey == null || Seed.FeatureFlags.GetValueOrDefault(h.FeatureFlagKey))));
            });

            Me(app, "PUT", "Me/FeatureHighlights/Viewed", async (context, user) =>
            {
                foreach (var id in await Body<List<Guid>>(context) ?? new List<Guid>())
                {
                    user.HighlightsViewed[id] = user.Now.Date;
                }

                return Results.Ok();
            });

            Me(app, "GET", "Me/FeatureHighlights/History", (context, user) => Json(new FeatureHighlightHistory
            {
                FeatureHighlights = user.HighlightsViewed.GroupBy(v => v.Value).OrderByDescending(g => g.Key).Select(g => new FeatureHighlightHistoryItem
                {
                    ViewDate = g.Key,
                    FeatureHeaders = g.Select(v => Seed.FeatureHighlights.FirstOrDefault(h => h.Id == v.Key)?.Headline).Where(h => h != null).ToList()
                }).ToList()
            }));

            Me(app, "GET", "Me/FeatureHighlights/History/{date}", (context, user) =>
            {
                var date = DateTime.TryParse((string)context.Request.RouteValues["date"], out var d) ? d.Date : DateTime.MinValue;
                return Json(Seed.FeatureHighlights.Where(h => user.HighlightsViewed.TryGetValue(h.Id, out var seen) && seen == date));
            });
        }

        private JObject SettingsOf(UserRecord user)
        {
            var settings = new JObject
            {
                ["TimeZone"] = null,
                ["ReminderTime"] = null,
                ["AppVersion"] = null,
                ["CountdownTime"] = 7,
                ["ReminderEnabled"] = false,
                ["CultureCode"] = "en",
                ["Reminders"] = new JArray(),
                ["BalanceTrainingCommitment"] = null,
                ["BladderTrainingCommitment"] = null,
                ["BladderAnatomicalPreference"] = 0
            };
            settings.Merge(user.Settings, new JsonMergeSettings
            {
                MergeNullValueHandling = MergeNullValueHandling.Ignore,
                MergeArrayHandling = MergeArrayHandling.Replace,
                PropertyNameComparison = StringComparison.OrdinalIgnoreCase
            });
            return settings;
        }

        private MeObject MeObject(UserRecord user)
        {
            var balance = SessionsOf(user, BalanceProgram).Where(s => s.Session.Exercises.Count > 0).ToList();
            return new MeObject
            {
                Id = user.Id.ToString(),
                FirstName = user.FirstName,
                LastName = user.LastName,
                Gender = user.Gender,
                DateOfBirth = user.DateOfBirth,
                Account = new Account { Username = user.Email, Email = user.Email, Phone = user.PhoneNumber },
                HomeSummary = HomeSummary(user, BalanceProgram),
                RtTrainingLevel = TrainingPlan(user, BalanceProgram, null),
                IsLatestTandCAccepted = user.TandCAccepted,
                NeedsSteadiAssessment = user.SteadiAssessments.Count == 0,
                IsContactConfirmed = user.ContactConfirmed,
                // today's training-day number (days trained before today, and today), 0 before any training
                TrainingDaysCount = balance.Select(s => s.Session.CreatedAt.Date).Distinct().Count(d => d < user.Now.Date) + (balance.Count > 0 ? 1 : 0),
                LatestTraining = balance.SelectMany(s => s.Session.Exercises).Select(e => (DateTimeOffset?)ApiStore.ToApp(e.ActivityAt)).Max(),
                DeviceDetails = user.DeviceDetails,
                DailyReminderTime = null,
                Ethnicity = user.Ethnicity
            };
        }
    }
}
