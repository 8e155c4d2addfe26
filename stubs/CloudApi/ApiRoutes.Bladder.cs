// Stand-in for the cloud API: the bladder program (assessments, education courses, lessons, quizzes,
// challenges and check-ins, tips), with each user's progress.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using static RenneDex.CloudApi.Http;

namespace RenneDex.CloudApi
{
    public partial class ApiRoutes
    {
        private SeedBladder Bladder => Seed.Bladder;

        private static Guid RouteGuid(HttpContext context, string name) => Guid.TryParse((string)context.Request.RouteValues[name], out var id) ? id : Guid.Empty;

        private bool AppliesTo(UserRecord user, GenderApplicability applicability) =>
            applicability == GenderApplicability.All || (int)applicability == (SettingsOf(user)["BladderAnatomicalPreference"]?.ToObject<int?>() ?? 0);

        private List<Lesson> LessonsOf(UserRecord user, Guid courseId) =>
            Bladder.Lessons.Where(l => l.EducationCourseId == courseId && AppliesTo(user, l.GenderApplicability)).OrderBy(l => l.SortIndex).ToList();

        private UserEducationCourse UserCourse(UserRecord user, Guid courseId, bool create)
        {
            if (!user.Courses.TryGetValue(courseId, out var course) && create)
            {
                course = new UserEducationCourse
                {
                    Id = Guid.NewGuid(),
                    EducationCourseId = courseId,
                    StartedAt = user.Now,
                    Lessons = new List<UserEducationLesson>(),
                    Quizzes = new List<UserEducationQuiz>()
                };
                user.Courses[courseId] = course;
            }

            return course;
        }

        /// <summary>The user's course as the app reads it: the challenge check-in's times on the app's clock.</summary>
        private static UserEducationCourse ForApp(UserEducationCourse course)
        {
            var copy = Clone(course);
            if (copy.CheckIn != null)
            {
                copy.CheckIn.StartedAt = ApiStore.ToApp(copy.CheckIn.StartedAt);
                copy.CheckIn.StoppedAt = copy.CheckIn.StoppedAt is { } stopped ? ApiStore.ToApp(stopped) : null;
            }

            return copy;
        }

        /// <summary>Done parts (lessons, a quiz, the challenge check-in) over all parts of the course.</summary>
        private EducationCourse CourseFor(UserRecord user, EducationCourse seed)
        {
            var course = Clone(seed);
            var mine = UserCourse(user, seed.Id, false);
            var lessons = LessonsOf(user, seed.Id);
            var done = lessons.Count(l => mine?.Lessons.Any(u => u.LessonId == l.Id) == true)
                       + (mine?.Quizzes.Count > 0 ? 1 : 0)
                       + (mine?.CheckIn?.StoppedAt != null || mine?.CheckIn?.IsSkipped == true ? 1 : 0);
            course.PercentComplete = mine?.CompletedAt != null ? 100 : done * 100 / (lessons.Count + 2);
            return course;
        }

        /// <summary>Each answer counts its place among the question's answers (the first means no symptom).</summary>
        private static int AssessmentScore(BladderAssessmentModel model, UserBladderAssessment answers)
        {
            var responses = Responses(answers);
            var score = 0;
            for (var i = 0; i < responses.Length && i < (model?.BladderAssessmentQuestions?.Count ?? 0); i++)
            {
                var question = model.BladderAssessmentQuestions[i];
                if (question.Code?.EndsWith("AnatomicalPreference", StringComparison.Ordinal) == true)
                {
                    continue;
                }

                foreach (var code in (responses[i] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var index = question.BladderAssessmentAnswers.ToList().FindIndex(a => a.Code == code);
                    score += Math.Max(0, index);
                }
            }

            return score;
        }

        private static string[] Responses(UserBladderAssessment answers) => new[]
        {
            answers.Response01, answers.Response02, answers.Response03, answers.Response04, answers.Response05, answers.Response06,
            answers.Response07, answers.Response08, answers.Response09, answers.Response10, answers.Response11, answers.Response12
        };

        private void MapBladder(WebApplication app)
        {
            Me(app, "GET", "Bladder/Me/LaunchInfo", (context, user) =>
            {
                var last = user.BladderAssessments.LastOrDefault();
                var screens = new List<BladderLaunchScreen>();
                if (last.Assessment == null)
                {
                    screens.Add(BladderLaunchScreen.InitialAssessment);
                }
                else
                {
                    if ((user.Now - last.At).TotalDays >= Seed.FollowUpAssessmentDays)
                    {
                        screens.Add(BladderLaunchScreen.FollowUpAssessment);
                    }

                    screens.Add(BladderLaunchScreen.HomeEducation);
                }

                var info = (UserBladderLaunchInfoModel)LaunchInfo(user, BladderProgram, new UserBladderLaunchInfoModel { LaunchScreens = screens });
                info.IsStarted = last.Assessment != null;
                info.ProgramStartDate = user.BladderAssessments.Count == 0 ? null : ApiStore.ToApp(user.BladderAssessments[0].At).Date;
                // Courses open one at a time: every course not yet started, but the next, is locked.
                info.LockedCount = Math.Max(0, Bladder.Courses.Count(c => !user.Courses.ContainsKey(c.Id)) - 1);
                return Json(info);
            });

            Me(app, "GET", "Bladder/Content/Assessment/Initial", (context, user) => Json(Bladder.InitialAssessment));
            Me(app, "GET", "Bladder/Content/Assessment/FollowUp", (context, user) => Json(Bladder.FollowUpAssessment ?? Bladder.InitialAssessment));

            Me(app, "POST", "Bladder/Me/Assessment", async (context, user) =>
            {
                var answers = await Body<UserBladderAssessment>(context);
                if (answers == null)
                {
                    return Results.BadRequest();
                }

                var initial = user.BladderAssessments.Count == 0;
                var model = initial ? Bladder.InitialAssessment : Bladder.FollowUpAssessment ?? Bladder.InitialAssessment;
                var score = AssessmentScore(model, answers);
                int? previous = initial ? null : user.BladderAssessments.Last().Score;
                user.BladderAssessments.Add((user.Now, answers, score, initial));
                // The anatomy answer (Initial.Female, Initial.Male) is the member's anatomical preference from now on.
                var anatomy = model.BladderAssessmentQuestions.ToList().FindIndex(q => q.Code?.EndsWith("AnatomicalPreference", StringComparison.Ordinal) == true);
                if (anatomy >= 0 && Enum.TryParse<GenderApplicability>(Responses(answers).ElementAtOrDefault(anatomy)?.Split('.').Last(), out var preference))
                {
                    user.Settings["BladderAnatomicalPreference"] = (int)preference;
                }
                return Json(new UserBladderAssessmentResponse { Assessment = answers, AssessmentScore = score, PreviousAssessmentScore = previous });
            });

            Me(app, "GET", "Bladder/Me/EducationCourses/Summary", (context, user) =>
            {
                var open = Bladder.Courses.Where(c => UserCourse(user, c.Id, false)?.CompletedAt == null).ToList();
                var current = open.FirstOrDefault(c => user.Courses.ContainsKey(c.Id)) ?? open.FirstOrDefault();
                var next = open.FirstOrDefault(c => c != current);
                var score = user.BladderAssessments.Count == 0 ? 0 : user.BladderAssessments.Last().Score;
                return Json(new EducationSummary
                {
                    CurrentCourse = current == null ? null : CourseFor(user, current),
                    NextCourse = next == null ? null : CourseFor(user, next),
                    Tip = Bladder.Tips.Count == 0 ? null : Bladder.Tips.OrderBy(t => t.SortIndex).ElementAt(user.Now.DayOfYear % Bladder.Tips.Count),
                    Resources = new[] { score >= Bladder.TalkToDoctorScore ? BladderResourceKind.TalkToDoctorFeatured : BladderResourceKind.TalkToDoctor }
                });
            });

            Me(app, "POST", "Bladder/Me/EducationCourses/{courseId}/Current", (context, user) =>
            {
                var courseId = RouteGuid(context, "courseId");
                return Bladder.Courses.Any(c => c.Id == courseId) ? Json(ForApp(UserCourse(user, courseId, true))) : Results.NotFound();
            });

            Me(app, "GET", "Bladder/Me/EducationCourses/Complete", (context, user) =>
                Json(Bladder.Courses.Where(c => UserCourse(user, c.Id, false)?.CompletedAt != null).Select(c => CourseFor(user, c))));

            Me(app, "GET", "Bladder/Me/EducationCourses/{courseId}/LatestQuiz", (context, user) =>
                Json(UserCourse(user, RouteGuid(context, "courseId"), false)?.Quizzes.LastOrDefault()));

            Me(app, "PUT", "Bladder/Me/EducationCourses/{courseId}/Quiz", async (context, user) =>
            {
                var course = UserCourse(user, RouteGuid(context, "courseId"), false);
                var quiz = await Body<UserEducationQuiz>(context);
                if (course == null || quiz == null)
                {
                    return Results.NotFound();
                }

                quiz.UserEducationCourseId = course.Id;
                ((List<UserEducationQuiz>)course.Quizzes).Add(quiz);
                return Results.Ok();
            });

            Me(app, "PUT", "Bladder/Me/EducationCourses/{courseId}/CheckIn", async (context, user) =>
            {
                var course = UserCourse(user, RouteGuid(context, "courseId"), false);
                var checkIn = await Body<UserEducationCheckIn>(context);
                if (course == null || checkIn == null)
                {
                    return Results.NotFound();
                }

                checkIn.UserEducationCourseId = course.Id;
                checkIn.StartedAt = ApiStore.FromApp(checkIn.StartedAt);
                checkIn.StoppedAt = checkIn.StoppedAt is { } stopped ? ApiStore.FromApp(stopped) : null;
                course.CheckIn = checkIn;
                return Results.Ok();
            });

            Me(app, "POST", "Bladder/Me/EducationCourses/{courseId}/Close", (context, user) =>
            {
                var course = UserCourse(user, RouteGuid(context, "courseId"), false);
                if (course == null)
                {
                    return Results.NotFound();
                }

                course.CompletedAt = user.Now;
                return Results.Ok();
            });

            Me(app, "PUT", "Bladder/Me/EducationCourses/{courseId}/Lessons/{lessonId}", async (context, user) =>
            {
                var course = UserCourse(user, RouteGuid(context, "courseId"), true);
                var lessonId = RouteGuid(context, "lessonId");
                var lesson = await Body<UserEducationLesson>(context) ?? new UserEducationLesson();
                if (Bladder.Lessons.All(l => l.Id != lessonId))
                {
                    return Results.NotFound();
                }

                var lessons = (List<UserEducationLesson>)course.Lessons;
                lessons.RemoveAll(l => l.LessonId == lessonId);
                lessons.Add(new UserEducationLesson
                {
                    Id = lesson.Id == Guid.Empty ? Guid.NewGuid() : lesson.Id,
                    UserEducationCourseId = course.Id,
                    LessonId = lessonId,
                    CompletedAt = lesson.CompletedAt == default ? user.Now : lesson.CompletedAt
                });
                return Results.Ok();
            });

            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/image.svg", (context, user) => Text(Bladder.CourseImage, "image/svg+xml"));
            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/Lessons/{lessonId}/Steps/{stepId}/image.svg",
               (context, user) => Text(Bladder.StepImage, "image/svg+xml"));

            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/Lessons", (context, user) =>
            {
                var courseId = RouteGuid(context, "courseId");
                var mine = UserCourse(user, courseId, false);
                var lessons = LessonsOf(user, courseId);
                var active = lessons.FirstOrDefault(l => mine?.Lessons.Any(u => u.LessonId == l.Id) != true);
                return Json(lessons.Select(l =>
                {
                    var lesson = Clone(l);
                    return new UserLesson
                    {
                        Id = lesson.Id,
                        EducationCourseId = lesson.EducationCourseId,
                        Code = lesson.Code,
                        SortIndex = lesson.SortIndex,
                        GenderApplicability = lesson.GenderApplicability,
                        Title = lesson.Title,
                        LessonSteps = lesson.LessonSteps,
                        IsComplete = mine?.Lessons.Any(u => u.LessonId == l.Id) == true,
                        IsActive = l == active
                    };
                }));
            });

            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/Lessons/{lessonId}", (context, user) =>
            {
                var lesson = Bladder.Lessons.FirstOrDefault(l => l.Id == RouteGuid(context, "lessonId"));
                return lesson == null ? Results.NotFound() : Json(lesson);
            });

            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/QuizQuestions", (context, user) =>
                Json(Bladder.QuizQuestions.Where(q => q.EducationCourseId == RouteGuid(context, "courseId")).OrderBy(q => q.SortIndex)));

            Me(app, "GET", "Bladder/Content/EducationCourses/{courseId}/ChallengeSteps", (context, user) =>
                Json(Bladder.ChallengeSteps.Where(s => s.EducationCourseId == RouteGuid(context, "courseId") && AppliesTo(user, s.GenderApplicability))
                            .OrderBy(s => s.SortIndex)));

            Me(app, "GET", "Bladder/Content/Tips", (context, user) =>
                Json(Bladder.Tips.OrderBy(t => t.SortIndex).Select(t => new BladderTipModel { Id = t.Id, Code = t.Code, SortIndex = t.SortIndex, Title = t.Title, BriefText = t.BriefText })));
        }
    }
}
