/*
 * Builds a HomeScreenViewModel from a data cache and a session service that answers only
 * GetSessionStatus. It then checks the status the view model derives from four inputs: today's
 * performed and allowed sessions, the skip-learn-more flag, and whether the plan's single exercise
 * was attempted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xunit;
using static RenneDex.ViewModels.HomeScreenViewModel;

namespace RenneDex.Tests.Training
{
    // From the second training day the home's button follows today's sessions: train, resume, learn more or the
    // second session, or done for today.
    public class HomeSessionStatusTest
    {
        /// <summary>
        /// Columns are performed, allowed, skip flag, started and expected. With none performed,
        /// the attempted exercise alone separates no training from first in progress. With one of
        /// two performed, an attempted exercise means the second session is under way. Otherwise
        /// the skip flag chooses between the two completed statuses, and two of two is all
        /// completed.
        /// </summary>
        [Theory]
        [InlineData(0, 2, false, false, SessionStatus.NoTraining)]
        [InlineData(0, 2, false, true, SessionStatus.FirstTrainingInProgress)]
        [InlineData(1, 2, false, false, SessionStatus.FirstTrainingCompleted)]
        [InlineData(1, 2, true, false, SessionStatus.FirstTrainingCompletedSkipLearnMore)]
        [InlineData(1, 2, false, true, SessionStatus.SecondTrainingInProgress)]
        [InlineData(2, 2, false, false, SessionStatus.AllTrainingCompleted)]
        public async Task TodaysSessionsDecideTheStatus(int performed, int allowed, bool skipLearnMore, bool started, SessionStatus expected)
        {
            // The row's started value sits on the one exercise of the training level held by the
            // cached Me.
            var plan = new RtTrainingLevel { Exercises = new List<Exercise> { new Exercise { ExerciseCode = "BAL_001", IsAttempted = started } } };
            var cache = new DataCache { Me = new MeObject { RtTrainingLevel = plan } };
            var sessions = new TodaysSessions(new BranelinSessionStatus
            {
                SessionsPerformedToday = performed, MaxSessionsAllowedToday = allowed, SkipLearnMore = skipLearnMore, BlurbModels = new List<BlurbModel>()
            });
            // The other services are passed as null, so any use of them on the status path fails
            // the row.
            var home = new HomeScreenViewModel(null, null, cache, null, sessions, null, null);

            // GetCurrentSessionStatus returns a tuple, and only its status member is compared.
            Assert.Equal(expected, (await home.GetCurrentSessionStatus()).status);
        }

        // The server's answer for today's sessions; the home asks nothing else of it here.
        private class TodaysSessions : IBranelinSessionService
        {
            private readonly BranelinSessionStatus status;

            public TodaysSessions(BranelinSessionStatus status) => this.status = status;

            /// <summary>
            /// Returns the same status for any token as an already completed task, so the view
            /// model's await finishes at once.
            /// </summary>
            public Task<BranelinSessionStatus> GetSessionStatus(string token) => Task.FromResult(status);
            /// <summary>
            /// These members throw, so a call to any of them from the status path fails the row
            /// with NotSupportedException.
            /// </summary>
            public Task<BranelinSession> GetBranelinSessionAsync(string token, string version) => throw new NotSupportedException();
            public Task<BranelinSessionPartResponse> PostExerciseAsync(string token, BranelinSessionExercise sessionExercise) => throw new NotSupportedException();
            public Task<BranelinSessionPartResponse> PostCheckInAsync(string token, BranelinSessionCheckIn sessionCheckin) => throw new NotSupportedException();
            public Task<BranelinSessionPartResponse> PostSurveyAsync(string token, BranelinSessionSurvey sessionSurvey) => throw new NotSupportedException();
            public Task<BranelinSessionFeedbackResponse> PostSessionFeedbackAsync(string token, BranelinSessionFeedback sessionFeedback) => throw new NotSupportedException();
            public Task CloseBranelinSessionAsync(string token, ClosureDisposition disposition) => throw new NotSupportedException();
        }
    }
}
