// Stand-in for the cloud API: balance training set-up, plans, home summary, commitments, check-ins, STEADI.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.OnBoarding;
using static RenneDex.CloudApi.Http;

namespace RenneDex.CloudApi
{
    public partial class ApiRoutes
    {
        private const string BalanceProgram = "Balance";
        private const string BladderProgram = "Bladder";
        private static readonly Guid BalanceProgramId = new("9D43F6A1-4A3B-4AAB-B4F2-58E74EEF2E3A");
        private static readonly Guid BladderProgramId = new("A2CA82BF-68AD-422F-80B6-9D6B9BB5E691");

        private static IEnumerable<SessionRecord> SessionsOf(UserRecord user, string program) =>
            user.Sessions.Where(s => s.Program == program);

        private List<RtTrainingLevel> LevelsOf(string program) => program == BladderProgram ? Seed.BladderLevels : Seed.BalanceLevels;

        /// <summary>The user's level: set by a confirmed change, else by the training set-up, else the first.</summary>
        private string LevelCodeOf(UserRecord user, string program)
        {
            if (program == BladderProgram)
            {
                // The first level is the onboarding one, left once a session has been done.
                var done = SessionsOf(user, program).Any(s => s.Session.Exercises.Count > 0);
                return user.BladderLevelCode ?? Seed.BladderLevels[Math.Min(done ? 1 : 0, Seed.BladderLevels.Count - 1)].TrainingLevelCode;
            }

            if (user.BalanceLevelCode != null)
            {
                return user.BalanceLevelCode;
            }

            var start = user.TrainingSetup?.MobilityLevel switch
            {
                TrainingSetupMobilityLevel.Light or TrainingSetupMobilityLevel.Moderate => 1,
                TrainingSetupMobilityLevel.Vigorous => 2,
                _ => 0
            };
            return Seed.BalanceLevels[Math.Min(start, Seed.BalanceLevels.Count - 1)].TrainingLevelCode;
        }

        private SessionRecord OpenSessionToday(UserRecord user, string program) =>
            SessionsOf(user, program).LastOrDefault(s => s.Session.ClosureDisposition == null && s.Session.CreatedAt.Date == user.Now.Date);

        /// <summary>
        /// The plan the user trains on: an open session's own plan, else the level's exercises, check-ins
        /// and surveys only when due, each game filled in with what the user has posted.
        /// </summary>
        private RtTrainingLevel TrainingPlan(UserRecord user, string program, SessionRecord session)
        {
            session ??= OpenSessionToday(user, program);
            var code = session?.Session.TrainingLevelCode ?? LevelCodeOf(user, program);
            var level = Clone(LevelsOf(program).First(l => l.TrainingLevelCode == code));
            level.Exercises = level.Exercises.Where(e => session?.Session.PlanParts.Any(p => p.ActivityCode == e.ExerciseCode) ?? IsDue(user, e.ExerciseCode))
                                   .OrderBy(e => e.SortIndex).ToList();
            // The app walks a plan by sort index from 0 (its current exercise is the one whose index it counts to).
            for (var i = 0; i < level.Exercises.Count; i++)
            {
                level.Exercises[i].SortIndex = i;
            }

            foreach (var exercise in level.Exercises)
            {
                exercise.DualTasks = (exercise.DualTasks ?? new List<DualTask>()).Select(d => DualTaskFor(user, d.DualTaskCode)).Where(d => d != null).ToList();
                var part = session?.Session.PlanParts.FirstOrDefault(p => p.ActivityCode == exercise.ExerciseCode);
                exercise.IsAttempted = part == null ? null : Attempted(user, session, part);
            }

            level.DualTasks = level.Exercises.SelectMany(e => e.DualTasks).GroupBy(d => d.DualTaskCode).Select(g => g.First()).ToList();
            // Completing this plan unlocks the next of its locked games.
            level.HasDualTaskUnlock = level.DualTasks.Any(d => UnlocksAfter(d.DualTaskCode) == SessionsCompleted(user) + 1);
            level.TriviaGameStates = user.Sessions.SelectMany(s => s.Session.Exercises)
                                         .Where(e => e.TriviaGameState != null)
                                         .GroupBy(e => e.TriviaGameState.Code ?? e.CognitiveCode)
                                         .Select(g => g.OrderBy(e => e.ActivityAt).Last().TriviaGameState)
                                         .ToList();
            return level;
        }

        private static bool Attempted(UserRecord user, SessionRecord session, BranelinSessionPlanPart part) =>
            session.Session.Exercises.Any(e => e.BranelinSessionPlanPartId == part.Id)
            || user.CheckIns.Any(c => c.BranelinSessionPlanPartId == part.Id)
            || user.Surveys.Any(s => s.BranelinSessionPlanPartId == part.Id);

        /// <summary>Check-ins (ME_*) come back each period; surveys (MES*) by their offset and period.</summary>
        private bool IsDue(UserRecord user, string exerciseCode)
        {
            var now = user.Now;
            if (exerciseCode.StartsWith("ME_", StringComparison.OrdinalIgnoreCase))
            {
                return !user.CheckIns.Any(c => c.CheckInCode == exerciseCode && (now - c.ActivityAt).TotalDays < Seed.CheckInPeriodDays);
            }

            if (exerciseCode.StartsWith("MES", StringComparison.OrdinalIgnoreCase))
            {
                var codes = SurveyCodes(exerciseCode);
                var surveys = Seed.Surveys.Where(s => codes.Contains(s.SurveyCode) && s.IsEnabled).ToList();
                return surveys.Any(s => (now - user.CreatedAt).TotalDays >= s.InitialOffsetDays
                                        && !user.Surveys.Any(p => p.SurveyCode == s.SurveyCode && (now - p.ActivityAt).TotalDays < Math.Max(1, s.PeriodDays)));
            }

            return true;
        }

        /// <summary>"MESx|a,b" stands for the surveys MESx_a and MESx_b; a plain code for itself.</summary>
        private static List<string> SurveyCodes(string exerciseCode)
        {
            var parts = exerciseCode.Split('|');
            return parts.Length < 2 ? new List<string> { exerciseCode } : parts[1].Split(',').Select(p => $"{parts[0]}_{p.Trim()}").ToList();
        }

        private DualTask DualTaskFor(UserRecord user, string code)
        {
            var content = Seed.DualTasks.FirstOrDefault(d => (string)d["code"] == code);
            if (content == null)
            {
                return null;
            }

            var played = user.Sessions.SelectMany(s => s.Session.Exercises).Where(e => e.CognitiveCode == code).OrderBy(e => e.ActivityAt).ToList();
            var last = played.LastOrDefault();
            long start = (long?)content["minDifficulty"] ?? 1;
            var level1 = (long?)last?.ChallengeLevel1 ?? start;
            return new DualTask
            {
                Name = (string)content["name"],
                DualTaskCode = code,
                Type = (string)content["type"],
                Category = (string)content["category"],
                ChallengeLevel1 = level1,
                ChallengeLevel2 = (long?)last?.ChallengeLevel2 ?? start,
                ChallengeLevel3 = (long?)last?.ChallengeLevel3 ?? start,
                ChallengeLevelText = $"{level1}",
                Favorite = user.FavoriteGames.Contains(code),
                Promoted = false,
                Enabled = ((bool?)content["isEnabledAtHome"] ?? true) && UnlocksAfter(code) <= SessionsCompleted(user),
                HighScore = played.Count == 0 ? null : played.Max(e => e.GameScore ?? 0),
                LifetimeScore = played.Count == 0 ? null : played.Sum(e => e.GameScore ?? 0),
                New = played.Count == 0
            };
        }

        /// <summary>Under the game scarcity experiment, a game may stay locked until this many sessions were completed.</summary>
        private int UnlocksAfter(string code) =>
            Seed.FeatureFlags.GetValueOrDefault("Experiment.GameScarcity.2023Q4")
                ? (int?)Seed.DualTasks.FirstOrDefault(d => (string)d["code"] == code)?["unlockAfterSessions"] ?? 0
                : 0;

        /// <summary>Sessions closed as complete, or closed in any other way with every part of their plan attempted.</summary>
        private static int SessionsCompleted(UserRecord user) =>
            SessionsOf(user, BalanceProgram).Count(s => s.Session.ClosureDisposition == ClosureDisposition.TrainingComplete
                                                        || s.Session.ClosureDisposition != null && s.Session.PlanParts.All(p => Attempted(user, s, p)));

        private static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        /// <summary>Calendar and blurbs from the program's sessions; the commitment from the settings.</summary>
        private HomeSummary HomeSummary(UserRecord user, string program)
        {
            var current = LevelCodeOf(user, program);
            var history = new Dictionary<DateTime, string>();
            foreach (var day in SessionsOf(user, program).Where(s => s.Session.Exercises.Count > 0).GroupBy(s => s.Session.CreatedAt.Date))
            {
                history[day.Key] = day.All(s => s.Session.TrainingLevelCode != current) ? "NotCurrentLevel"
                    : day.Any(s => s.Session.ClosureDisposition == ClosureDisposition.TrainingComplete) ? "Success"
                    : "Participated";
            }

            var week = DaysThisWeek(user, program);
            var blurb = history.Count == 0 ? Seed.Blurb("home_first") : Seed.Blurb("home_week", week, history.Count);
            return new HomeSummary
            {
                ObsoleteBlurbs = blurb == null ? new List<string>() : new List<string> { blurb.Text },
                Blurbs = blurb == null ? new List<BlurbModel>() : new List<BlurbModel> { blurb },
                UsageHistory = history,
                Commitment = user.SettingInt(program == BladderProgram ? "BladderTrainingCommitment" : "BalanceTrainingCommitment")
            };
        }

        private static DateTime WeekStart(DateTime day) => day.AddDays(-(((int)day.DayOfWeek + 6) % 7));

        private int DaysThisWeek(UserRecord user, string program) => DaysInWeek(user, program, WeekStart(user.Now.Date));

        private static int DaysInWeek(UserRecord user, string program, DateTime start) =>
            SessionsOf(user, program).Where(s => s.Session.Exercises.Count > 0 && s.Session.CreatedAt.Date >= start && s.Session.CreatedAt.Date < start.AddDays(7))
                                     .Select(s => s.Session.CreatedAt.Date).Distinct().Count();

        private int? CommitmentOf(UserRecord user, string program) =>
            user.SettingInt(program == BladderProgram ? "BladderTrainingCommitment" : "BalanceTrainingCommitment");

        /// <summary>Weeks in a row, back from last week, in which the user trained as many days as committed.</summary>
        private int CommitmentTally(UserRecord user, string program)
        {
            var commitment = CommitmentOf(user, program) ?? 0;
            if (commitment <= 0)
            {
                return 0;
            }

            var tally = 0;
            var start = WeekStart(user.Now.Date);
            if (DaysInWeek(user, program, start) >= commitment)
            {
                tally++;
            }

            for (start = start.AddDays(-7); DaysInWeek(user, program, start) >= commitment; start = start.AddDays(-7))
            {
                tally++;
            }

            return tally;
        }

        /// <summary>Last week's training days against the commitment; nothing to judge (NoTransaction) before a
        /// commitment is made or before the program's first full week.</summary>
        private CommitmentStatus CommitmentStatusOf(UserRecord user, string program)
        {
            var started = SessionsOf(user, program).Where(s => s.Session.Exercises.Count > 0).Select(s => (DateTime?)s.Session.CreatedAt.Date).Min();
            if (CommitmentOf(user, program) is not { } commitment || started == null || WeekStart(started.Value) >= WeekStart(user.Now.Date))
            {
                return CommitmentStatus.NoTransaction;
            }

            var days = DaysInWeek(user, program, WeekStart(user.Now.Date).AddDays(-7));
            return days > commitment ? CommitmentStatus.OverAchieving : days == commitment ? CommitmentStatus.Good : CommitmentStatus.UnderAchieving;
        }

        /// <summary>
        /// The weekly check-up on the commitment: due once a week after a whole week of training with a commitment;
        /// it proposes a change when last week fell short of it or went past it. Nothing to propose reads
        /// NoTransaction to the balance home and Good to the bladder home (each skips the check-up on its own value).
        /// </summary>
        private CommitmentStatus CommitmentCheckUp(UserRecord user, string program)
        {
            var lastWeek = WeekStart(user.Now.Date).AddDays(-7);
            var started = SessionsOf(user, program).Where(s => s.Session.Exercises.Count > 0).Select(s => (DateTime?)s.Session.CreatedAt.Date).Min();
            var due = CommitmentOf(user, program) > 0 && started <= lastWeek
                      && !(user.CommitmentsAnswered.TryGetValue(program, out var answered) && answered.Date >= lastWeek.AddDays(7));
            var status = due ? CommitmentStatusOf(user, program) : CommitmentStatus.Good;
            return status == CommitmentStatus.Good && program != BladderProgram ? CommitmentStatus.NoTransaction : status;
        }

        private LaunchInfoModel LaunchInfo(UserRecord user, string program, LaunchInfoModel model)
        {
            var sessions = SessionsOf(user, program).Where(s => s.Session.Exercises.Count > 0).ToList();
            model.CurrentCommitmentDays = CommitmentOf(user, program);
            model.CommitmentStatus = model.CurrentCommitmentDays == null ? null : CommitmentStatusOf(user, program);
            model.OnboardingComplete = sessions.Any(s => s.Session.ClosureDisposition != null);
            model.IsStarted = sessions.Count > 0;
            model.ProgramStartDate = sessions.Count == 0 ? null : sessions.Min(s => s.Session.CreatedAt.Date);
            model.IsFeatured = Seed.FeatureFlags.GetValueOrDefault("Program." + program, program == BalanceProgram);
            model.LockedCount = 0;
            return model;
        }

        /// <summary>Reference sit-to-stand reps (30 s chair stand) by age; the target a check-in aims at.</summary>
        private static int SitToStandTarget(UserRecord user)
        {
            var age = user.DateOfBirth == null ? 70 : (int)((user.Now.Date - user.DateOfBirth.Value).TotalDays / 365.25);
            return age < 65 ? 12 : age < 75 ? 11 : age < 85 ? 10 : 8;
        }

        private void MapTraining(WebApplication app)
        {
            Me(app, "GET", "Me/Training/{programId}/Summary", (context, user) =>
            {
                var program = (string)context.Request.RouteValues["programId"];
                return Json(HomeSummary(user, (Guid.TryParse(program, out var id) && id == BladderProgramId)
                                              || string.Equals(program, BladderProgram, StringComparison.OrdinalIgnoreCase)
                                                  ? BladderProgram
                                                  : BalanceProgram));
            });

            Me(app, "GET", "Balance/Me/LaunchInfo", (context, user) => Json(LaunchInfo(user, BalanceProgram, new LaunchInfoModel())));

            Me(app, "GET", "Me/TrainingIntro/State", (context, user) => Json(new
            {
                introComplete = user.TrainingIntroComplete,
                personalizeComplete = user.TrainingSetup != null,
                notificationTimeSet = ((JArray)SettingsOf(user)["Reminders"]).Count > 0 || user.Settings["ReminderTime"] != null,
                healthQuestionsComplete = user.SteadiAssessments.Count > 0
            }));

            Me(app, "POST", "Me/TrainingIntro/Complete", (context, user) =>
            {
                user.TrainingIntroComplete = true;
                return Results.Ok();
            });

            // The first exercise of the user's level with a game of the category asked for.
            Me(app, "GET", "Me/TrainingIntro", (context, user) =>
            {
                var category = Query(context, "GameCategory");
                var plan = TrainingPlan(user, BalanceProgram, null);
                var exercise = plan.Exercises.FirstOrDefault(e => e.DualTasks.Any(d => string.Equals(d.Category, category, StringComparison.OrdinalIgnoreCase)))
                               ?? plan.Exercises.FirstOrDefault(e => e.DualTasks.Count > 0);
                return exercise == null ? Results.NotFound() : Json(exercise);
            });

            Me(app, "GET", "Me/TrainingSetup", (context, user) => Json(user.TrainingSetup ?? new UserTrainingSetupModel()));
            Me(app, "PUT", "Me/TrainingSetup", async (context, user) =>
            {
                var setup = await Body<UserTrainingSetupModel>(context) ?? new UserTrainingSetupModel();
                var old = user.TrainingSetup ?? new UserTrainingSetupModel();
                user.TrainingSetup = new UserTrainingSetupModel
                {
                    ChairStandup = setup.ChairStandup ?? old.ChairStandup,
                    MobilityLevel = setup.MobilityLevel ?? old.MobilityLevel,
                    GameStyle = setup.GameStyle ?? old.GameStyle,
                    ReadingMilliseconds = setup.ReadingMilliseconds ?? old.ReadingMilliseconds
                };
                var level = LevelsOf(BalanceProgram).First(l => l.TrainingLevelCode == LevelCodeOf(user, BalanceProgram));
                var response = Clone(user.TrainingSetup);
                var blurb = Seed.Blurb("setup_level", level.DisplayName);
                return Json(new UserTrainingSetupResponseModel
                {
                    ChairStandup = response.ChairStandup,
                    MobilityLevel = response.MobilityLevel,
                    GameStyle = response.GameStyle,
                    ReadingMilliseconds = response.ReadingMilliseconds,
                    Blurbs = blurb == null ? new List<BlurbModel>() : new List<BlurbModel> { blurb }
                });
            });

            Me(app, "GET", "DualTasks/ContentDetailsForAtHome", (context, user) =>
            {
                var since = DateTimeOffset.TryParse(Query(context, "updatedSince"), out var s) ? s : DateTimeOffset.MinValue;
                var include3qt = !string.Equals(Query(context, "include3qt"), "false", StringComparison.OrdinalIgnoreCase);
                var active = Seed.DualTasks.Where(d => (bool?)d["isEnabled"] != false && (include3qt || !((string)d["code"]).StartsWith("3qt"))).ToList();
                return Json(new
                {
                    timeStamp = ApiStore.Clock(),
                    activeDualTasks = active.Select(d => (string)d["code"]),
                    dualTasksWithContent = active.Where(d => (DateTimeOffset?)d["dateLastUpdated"] > since)
                });
            });

            Me(app, "GET", "MicroEvalSurveys", (context, user) =>
            {
                var code = Query(context, "surveyCode");
                var include = !string.Equals(Query(context, "includeQuestions"), "false", StringComparison.OrdinalIgnoreCase);
                var codes = code == null ? null : SurveyCodes(code);
                return Json(Seed.Surveys.Where(s => codes == null || codes.Contains(s.SurveyCode) || s.SurveyCode == code).Select(s =>
                {
                    var copy = Clone(s);
                    copy.Questions = include ? copy.Questions : null;
                    return copy;
                }));
            });

            Me(app, "GET", "Me/MicroEvalProgress", (context, user) =>
            {
                var code = Query(context, "evaluationCode");
                var results = user.CheckIns.Where(c => (code == null || c.CheckInCode == code) && !c.IsSkipped && c.ActualReps != null)
                                  .OrderBy(c => c.ActivityAt).ToList();
                var target = SitToStandTarget(user);
                var latest = results.LastOrDefault()?.ActualReps;
                return Json(new
                {
                    evalResults = results.Select(c => new
                    {
                        testTime = c.ActivityAt.DateTime,
                        evalCode = c.CheckInCode,
                        result = c.ActualReps ?? 0,
                        actualReps = c.ActualReps,
                        actualDurationSecs = c.ActualDuration
                    }),
                    message = latest == null ? null : Seed.Blurb(latest >= target ? "checkin_on_target" : "checkin_below_target", latest, target)?.Text,
                    targetSitToStandReps = target,
                    estimatedPercentile = latest == null ? (int?)null : Math.Clamp(50 + (latest.Value - target) * 8, 1, 99),
                    estimatedFallRisk = latest == null ? null : latest >= target ? "Lower" : "Higher",
                    firstResult = (double?)results.FirstOrDefault()?.ActualReps,
                    maxResult = (double?)results.Max(c => c.ActualReps),
                    targetZoneMinimum = target,
                    targetZoneMaximum = target + 5
                });
            });

            Me(app, "GET", "ExerciseMedia/{code}.svg", (context, user) =>
            {
                var code = (string)context.Request.RouteValues["code"];
                return Seed.Animations.TryGetValue(code, out var frames) ? Text(JsonConvert.SerializeObject(frames), "image/svg+xml") : Results.NotFound();
            });

            // Route chosen here for the client's RequestAnimationUpdatesAsync (no route in the code): the app
            // posts the animations it holds (Id, SvgVersion) and gets back those the server has newer or it lacks.
            Me(app, "POST", "ExerciseMedia/Updates", async (context, user) =>
            {
                var held = (await Body<JArray>(context) ?? new JArray()).OfType<JObject>()
                    .ToDictionary(a => (string)(a.GetValue("Id", StringComparison.OrdinalIgnoreCase) ?? ""),
                                  a => (int?)a.GetValue("SvgVersion", StringComparison.OrdinalIgnoreCase) ?? 0);
                return Json(Seed.Animations.Where(a => !held.TryGetValue(a.Key, out var version) || version < Seed.AnimationVersions.GetValueOrDefault(a.Key, 1))
                                .Select(a => new
                                {
                                    Id = a.Key,
                                    AlternateId = (string)null,
                                    Animation = JsonConvert.SerializeObject(a.Value),
                                    SvgVersion = Seed.AnimationVersions.GetValueOrDefault(a.Key, 1)
                                }));
            });

            Me(app, "GET", "Me/Commitments/Tally", (context, user) => Json(CommitmentTally(user, Query(context, "programName") ?? BalanceProgram)));
            Me(app, "GET", "Me/Commitments/Status", (context, user) => Json((int)CommitmentCheckUp(user, Query(context, "programName") ?? BalanceProgram)));
            Me(app, "PUT", "Me/Commitments", (context, user) =>
            {
                var program = Query(context, "programName") ?? BalanceProgram;
                if (!int.TryParse(Query(context, "commitment"), out var days) || days < 0 || days > 7)
                {
                    return Results.BadRequest();
                }

                user.Settings[program == BladderProgram ? "BladderTrainingCommitment" : "BalanceTrainingCommitment"] = days;
                user.CommitmentsAnswered[program] = user.Now;
                return Results.Ok();
            });

            // STEADI "Stay Independent": each yes counts; 4 or more is a higher fall risk.
            Me(app, "POST", "SteadiAssessments", async (context, user) =>
            {
                var answers = await Body<JObject>(context) ?? new JObject();
                var score = answers.Properties().Count(p => p.Name.StartsWith("Response", StringComparison.OrdinalIgnoreCase)
                                                            && p.Value.Type == JTokenType.Boolean && (bool)p.Value);
                answers["Score"] = score;
                user.SteadiAssessments.Add(answers);
                var blurb = Seed.Blurb(score >= 4 ? "steadi_higher_risk" : "steadi_lower_risk", score);
                return Json(new SteadiAssessmentResponseModel { Blurbs = blurb == null ? new List<BlurbModel>() : new List<BlurbModel> { blurb } });
            });
        }
    }
}
