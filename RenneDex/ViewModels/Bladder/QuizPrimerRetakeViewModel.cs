/*
 * Shows the score of the user's latest saved quiz for the current bladder course before a retake.
 * InitAsync fetches that quiz and counts its correct answers. Try Again fires NextState and Done
 * fires PreviousState on the course work state machine.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Bladder
{
    public class QuizPrimerRetakeViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _api;
        private string _bodyText;
        private int _correctCount;
        private int _totalCount;

        public string BodyText { get => _bodyText; set => Set(ref _bodyText, value); }
        public int CorrectCount { get => _correctCount; set => Set(ref _correctCount, value); }
        public int TotalCount { get => _totalCount; set => Set(ref _totalCount, value); }

        /// <summary>
        /// The state machine is resolved when the command executes rather than injected, and the
        /// command has no can-execute check.
        /// </summary>
        public ICommand TryAgainCommand { get; } =
            new AsyncCommand(async () =>
            {
                await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.NextState);
            });

        public ICommand DoneCommand { get; } =
            new AsyncCommand(async () =>
            {
                await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.PreviousState);
            });

        public QuizPrimerRetakeViewModel(IDataCache dataCache, BranelinCloudAPI api)
        {
            _dataCache = dataCache;
            _api = api;
        }

        public async Task InitAsync()
        {
            UserEducationQuiz latestQuiz = await _api.GetLatestQuiz(_dataCache.Token, _dataCache.CurrentBladderCourseId);
            // With no saved quiz the screen keeps its defaults: zero counts and no body text.
            if (latestQuiz == null) return;

            TotalCount = 10;
            CorrectCount = CountCorrectAnswers(latestQuiz);

            BodyText = CorrectCount == TotalCount
                ? AppResources.Bladder_Quiz_Body_100
                : AppResources.Bladder_Quiz_Body_Miss;
        }

        private int CountCorrectAnswers(UserEducationQuiz latestQuiz)
        {
            int correctAnswerCount = 0;
            // A null quiz or a null answer counts as incorrect; for example 7 true, 2 false and 1
            // null give 7, which selects the miss text.
            if (latestQuiz?.Question01Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question02Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question03Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question04Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question05Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question06Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question07Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question08Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question09Correct ?? false) correctAnswerCount++;
            if (latestQuiz?.Question10Correct ?? false) correctAnswerCount++;
            return correctAnswerCount;
        }
    }
}
