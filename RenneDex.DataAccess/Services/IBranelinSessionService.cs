/*
 * Declares the async calls for a training session, each taking a token. They fetch the session for
 * a version and fetch the day's status. They post exercise, check-in and survey results, post
 * feedback, and close the session with a ClosureDisposition.
 */
using System.Net.Http;
using System.Threading.Tasks;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.Bladder;

namespace RenneDex.DataAccess.Services
{
    public interface IBranelinSessionService
    {
        Task<BranelinSession> GetBranelinSessionAsync(string token, string version);

        Task<BranelinSessionStatus> GetSessionStatus(string token);

        /// <summary>
        /// The exercise, check-in and survey posts share one reply type,
        /// BranelinSessionPartResponse, which carries blurbs and an icon.
        /// </summary>
        Task<BranelinSessionPartResponse> PostExerciseAsync(string token, BranelinSessionExercise sessionExercise);

        Task<BranelinSessionPartResponse> PostCheckInAsync(string token, BranelinSessionCheckIn sessionCheckin);

        Task<BranelinSessionPartResponse> PostSurveyAsync(string token, BranelinSessionSurvey sessionSurvey);

        Task<BranelinSessionFeedbackResponse> PostSessionFeedbackAsync(string token, BranelinSessionFeedback sessionFeedback);

        Task CloseBranelinSessionAsync(string token, ClosureDisposition disposition);
    }
}
