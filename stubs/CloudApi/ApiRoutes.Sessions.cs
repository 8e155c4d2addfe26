// Stand-in for the cloud API: training sessions (balance and bladder), what is posted in them, feedback and
// the level changes decided from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using static RenneDex.CloudApi.Http;

namespace RenneDex.CloudApi
{
    public partial class ApiRoutes
    {
        /// <summary>The code the app posts its rating question under.</summary>
        private const string NpsSurveyCode = "MES_NPS_01";

        /// <summary>Today's open session of the program, else a new one on the plan due now; past the day's limit of
        /// balance sessions, today's last, closed.</summary>
        private SessionRecord CurrentSession(UserRecord user, string program)
        {
            var open = OpenSessionToday(user, program);
            if (open != null && (open.Session.TrainingLevelCode == LevelCodeOf(user, program) || open.Answers.Count > 0
                                 || open.Feedback.Count > 0 || open.Session.PlanParts.Any(p => Attempted(user, open, p))))
            {
                return open;
            }

            // Nothing posted to it yet: it follows the user's level, set since it opened (by the training set-up).
            user.Sessions.Remove(open);

            var today = SessionsToday(user, program);
            if (program == BalanceProgram && today.Count >= Seed.MaxSessionsPerDay)
            {
                return today.Last();
            }

            // A session left open on an earlier day is closed as incomplete.
            foreach (var stale in SessionsOf(user, program).Where(s => s.Session.ClosureDisposition == null))
            {
                stale.Session.ClosureDisposition = ClosureDisposition.Incomplete;
            }

            var id = Guid.NewGuid();
            var plan = TrainingPlan(user, program, null);
            var first = !SessionsOf(user, program).Any(s => s.Session.Exercises.Count > 0);
            var record = new SessionRecord
            {
                Program = program,
                Session = new BranelinSession
                {
                    SessionId = id,
                    UserId = user.Id,
                    CreatedAt = user.Now,
                    TrainingLevelCode = plan.TrainingLevelCode,
                    Exercises = new List<BranelinSessionExercise>(),
                    PlanParts = plan.Exercises.Select((e, i) => new BranelinSessionPlanPart
                    {
                        Id = Guid.NewGuid(),
                        BranelinSessionId = id,
                        ActivityCode = e.ExerciseCode,
                        SortIndex = (int)e.SortIndex
                    }).ToList(),
                    PreTrainingBlurbs = new[] { Seed.Blurb(first ? "session_first" : "session_start", plan.DisplayName) }.Where(b => b != null).ToList()
                }
            };
            user.Sessions.Add(record);
            return record;
        }

        /// <summary>Today's sessions of the program that an exercise was posted to, in order.</summary>
        private static List<SessionRecord> SessionsToday(UserRecord user, string program) =>
            SessionsOf(user, program).Where(s => s.Session.CreatedAt.Date == user.Now.Date && s.Session.Exercises.Count > 0).ToList();

        private BranelinSession SessionView(UserRecord user, SessionRecord record)
        {
            var session = Clone(record.Session);
            // A closed one (today's last, past the limit) shows the plan of the user's current level.
            session.TrainingPlan = TrainingPlan(user, record.Program, record.Session.ClosureDisposition == null ? record : null);
            return session;
        }

        /// <summary>The session a post belongs to: by its id, else by its plan part (bladder posts carry only that).</summary>
        private (SessionRecord Record, IResult Error) SessionFor(UserRecord user, Guid? sessionId, Guid? planPartId = null)
        {
            var record = user.Sessions.FirstOrDefault(s => s.Session.SessionId == sessionId)
                         ?? user.Sessions.FirstOrDefault(s => planPartId != Guid.Empty && s.Session.PlanParts.Any(p => p.Id == planPartId));
            if (record == null)
            {
                return (null, Results.NotFound());
            }

            // A closed session takes no more posts (the app signs in again on 409).
            return record.Session.ClosureDisposition != null ? (record, Results.Conflict()) : (record, null);
        }

        private static BranelinSessionPartResponse PartResponse(params BlurbModel[] blurbs) =>
            new() { Blurbs = blurbs.Where(b => b != null).ToList() };

        private BlurbModel SessionDoneBlurb(UserRecord user, SessionRecord record) =>
            record.Session.PlanParts.All(p => Attempted(user, record, p)) ? Seed.Blurb("session_parts_done") : null;

        private void MapSessions(WebApplication app)
        {
            Me(app, "POST", "Me/BranelinSessions/Current", (context, user) => Json(SessionView(user, CurrentSession(user, BalanceProgram))));
            Me(app, "POST", "Me/BranelinSessions/Bladder/Current", (context, user) => Json(SessionView(user, CurrentSession(user, BladderProgram))));

            Me(app, "GET", "Me/BranelinSessions/Status", (context, user) =>
            {
                var today = SessionsToday(user, BalanceProgram).Count;
                var blurb = today >= Seed.MaxSessionsPerDay ? Seed.Blurb("status_done_today", today) : null;
                return Json(new BranelinSessionStatus
                {
                    SessionsPerformedToday = today,
                    MaxSessionsAllowedToday = Seed.MaxSessionsPerDay,
                    BlurbModels = blurb == null ? new List<BlurbModel>() : new List<BlurbModel> { blurb },
                    // the second session needs no explaining once the member has trained twice in a day
                    SkipLearnMore = SessionsOf(user, BalanceProgram).Where(s => s.Session.Exercises.Count > 0)
                                                                    .GroupBy(s => s.Session.CreatedAt.Date).Any(d => d.Count() > 1)
                });
            });

            Func<HttpContext, UserRecord, Task<IResult>> postExercise = async (context, user) =>
            {
                var exercise = await Body<BranelinSessionExercise>(context);
                var (record, error) = SessionFor(user, exercise?.BranelinSessionId, exercise?.BranelinSessionPlanPartId);
                if (error != null)
                {
                    return error;
                }

                exercise.BranelinSessionId = record.Session.SessionId;
                exercise.ActivityAt = ApiStore.FromApp(exercise.ActivityAt);

                var best = user.Sessions.SelectMany(s => s.Session.Exercises).Where(e => e.CognitiveCode != null && e.CognitiveCode == exercise.CognitiveCode)
                               .Select(e => e.GameScore ?? 0).DefaultIfEmpty(-1).Max();
                record.Session.Exercises.Add(exercise);
                var highScore = best >= 0 && exercise.GameScore > best && exercise.TerminationCode == TerminationCode.Done
                    ? Seed.Blurb("new_high_score", exercise.GameScore)
                    : null;
                return Json(PartResponse(highScore, SessionDoneBlurb(user, record)));
            };
            Me(app, "POST", "Me/BranelinSessions/Exercise", postExercise);
            Me(app, "POST", "Me/BranelinSessions/Bladder/Exercise", postExercise);

            Me(app, "POST", "Me/BranelinSessions/PlanParts/{planPartId:guid}/BrainGameAnswers", async (context, user) =>
            {
                var partId = Guid.Parse((string)context.Request.RouteValues["planPartId"]);
                var record = user.Sessions.FirstOrDefault(s => s.Session.PlanParts.Any(p => p.Id == partId));
                if (record == null)
                {
                    return Results.NotFound();
                }

                if (record.Session.ClosureDisposition != null)
                {
                    return Results.Conflict();
                }

                var answers = (await Body<BranelinSessionBrainGameAnswerSetModel>(context))?.Answers ?? new List<BranelinSessionBrainGameAnswerModel>();
                record.Answers.AddRange(answers);
                return Json(PartResponse(Seed.Blurb("answers_correct", answers.Count(a => a.IsCorrect), answers.Count)));
            });

            Me(app, "POST", "Me/BranelinSessions/CheckIn", async (context, user) =>
            {
                var checkIn = await Body<BranelinSessionCheckIn>(context);
                var (record, error) = SessionFor(user, checkIn?.BranelinSessionId, checkIn?.BranelinSessionPlanPartId);
                if (error != null)
                {
                    return error;
                }

                var previous = user.CheckIns.LastOrDefault(c => c.CheckInCode == checkIn.CheckInCode && !c.IsSkipped && c.ActualReps != null);
                checkIn.ActivityAt = ApiStore.FromApp(checkIn.ActivityAt);
                user.CheckIns.Add(checkIn);
                var blurb = checkIn.IsSkipped || checkIn.ActualReps == null ? null
                    : previous == null ? Seed.Blurb("checkin_first", checkIn.ActualReps)
                    : Seed.Blurb(checkIn.ActualReps > previous.ActualReps ? "checkin_better" : "checkin_kept", checkIn.ActualReps, previous.ActualReps);
                return Json(PartResponse(blurb, SessionDoneBlurb(user, record)));
            });

            // A survey outside the plan (the app-rating question) may come with no session or a closed one.
            Me(app, "POST", "Me/BranelinSessions/Survey", async (context, user) =>
            {
                var survey = await Body<BranelinSessionSurvey>(context);
                if (survey == null)
                {
                    return Results.BadRequest();
                }

                SessionRecord record = null;
                if (survey.BranelinSessionPlanPartId is { } part && part != Guid.Empty)
                {
                    IResult error;
                    (record, error) = SessionFor(user, survey.BranelinSessionId, part);
                    if (error != null)
                    {
                        return error;
                    }
                }

                survey.UserId = user.Id;
                survey.ActivityAt = ApiStore.FromApp(survey.ActivityAt);
                user.Surveys.Add(survey);
                return Json(PartResponse(survey.IsSkipped ? null : Seed.Blurb("survey_thanks"), record == null ? null : SessionDoneBlurb(user, record)));
            });

            Func<HttpContext, UserRecord, Task<IResult>> postFeedback = async (context, user) =>
            {
                var feedback = await Body<BranelinSessionFeedback>(context);
                var (record, error) = SessionFor(user, feedback?.BranelinSessionId);
                if (error != null)
                {
                    return error;
                }

                record.Feedback.Add(feedback);
                var blurbs = new List<BlurbModel>
                {
                    Seed.Blurb("feedback_thanks"),
                    feedback.PainFeedback?.PainLevel >= PainLevel.Moderate ? Seed.Blurb("feedback_pain") : null,
                    feedback.IsFallsFree == false ? Seed.Blurb("feedback_fall") : null
                };
                // Asks for a rating once, after the third session with feedback.
                var withFeedback = user.Sessions.Count(s => s.Feedback.Count > 0);
                return Json(new BranelinSessionFeedbackResponse
                {
                    BlurbModels = blurbs.Where(b => b != null).ToList(),
                    IsPostFeedBackNPSRequestEnabled = record.Program == BalanceProgram && withFeedback == 3 && !user.Surveys.Any(s => s.SurveyCode == NpsSurveyCode)
                });
            };
            Me(app, "POST", "Me/BranelinSessions/SessionFeedback", postFeedback);
            Me(app, "POST", "Me/BranelinSessions/Bladder/SessionFeedback", postFeedback);

            Func<string, Func<HttpContext, UserRecord, IResult>> close = program => (context, user) =>
            {
                var record = SessionsOf(user, program).LastOrDefault(s => s.Session.ClosureDisposition == null);
                if (record == null)
                {
                    return Results.NotFound();
                }

                record.Session.ClosureDisposition = Enum.TryParse<ClosureDisposition>(Query(context, "closureDisposition"), true, out var disposition)
                    ? disposition
                    : record.Session.PlanParts.All(p => Attempted(user, record, p)) ? ClosureDisposition.TrainingComplete : ClosureDisposition.StoppedEarly;
                return Results.Ok();
            };
            Me(app, "POST", "Me/BranelinSessions/Close", close(BalanceProgram));
            Me(app, "POST", "Me/BranelinSessions/Bladder/Close", close(BladderProgram));

            // Too easy after a session with every part done: one level up; too hard: one level down.
            Me(app, "GET", "SessionFeedback/PromptLevelChange", (context, user) =>
            {
                var difficulty = Http.QueryInt(context, "physicalDifficulty", (int)UserDifficulty.JustRight);
                var levels = Seed.BalanceLevels;
                var index = levels.FindIndex(l => l.TrainingLevelCode == LevelCodeOf(user, BalanceProgram));
                var last = SessionsOf(user, BalanceProgram).LastOrDefault(s => s.Session.Exercises.Count > 0);
                var allDone = last != null && last.Session.PlanParts.All(p => Attempted(user, last, p))
                              && last.Session.Exercises.All(e => !e.IsSkipped && e.TerminationCode == TerminationCode.Done);
                var next = difficulty == (int)UserDifficulty.TooEasy && allDone && index + 1 < levels.Count ? levels[index + 1]
                    : difficulty == (int)UserDifficulty.TooHard && index > 0 ? levels[index - 1]
                    : null;
                var up = next != null && levels.IndexOf(next) > index;
                return Json(new
                {
                    PromptLevelChange = next != null,
                    NextLevelCode = next?.TrainingLevelCode,
                    PromptBlurb = next == null ? null : Seed.Blurb(up ? "level_up_prompt" : "level_down_prompt", next.DisplayName),
                    ConfirmBlurb = next == null ? null : Seed.Blurb("level_confirm", next.DisplayName),
                    CancelBlurb = next == null ? null : Seed.Blurb("level_cancel", levels[index].DisplayName),
                    NoPromptBlurb = next == null ? Seed.Blurb("level_kept", levels[index].DisplayName) : null
                });
            });

            Me(app, "PUT", "SessionFeedback/ConfirmLevelChange", (context, user) =>
            {
                var code = Query(context, "trainingLevelCode");
                if (Seed.BalanceLevels.All(l => l.TrainingLevelCode != code))
                {
                    return Results.BadRequest();
                }

                user.BalanceLevelCode = code;
                return Results.Ok();
            });
        }
    }
}
