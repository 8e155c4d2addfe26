/*
 * Shows the score of a just-finished ten-question bladder course quiz and lets the user finish or
 * retake it. Init counts the questions marked correct. Done and Try Again both stamp the quiz as
 * completed and save it through the API. They then fire NextState or the Quiz event on the course
 * work state machine.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Bladder
{
    public class QuizCompleteViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _api;
        private readonly BladderCourseWorkStateMachine _stateMachine;

        private bool _isExecuting;
        private string _bodyText;
        private int _correctCount;
        private int _totalCount;
        private UserEducationQuiz _quiz;

        public QuizCompleteViewModel(IDataCache dataCache, BranelinCloudAPI api,
            BladderCourseWorkStateMachine stateMachine)
        {
            _dataCache = dataCache;
            _api = api;
            _stateMachine = stateMachine;

            // Both commands share one IsExecuting flag, so while either is saving neither can run.
            TryAgainCommand = new AsyncCommand(ExecuteTryAgainCommandAsync, _ => !IsExecuting);
            DoneCommand = new AsyncCommand(ExecuteDoneCommandAsync, _ => !IsExecuting);
        }

        public ICommand TryAgainCommand { get; }
        public ICommand DoneCommand { get; }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                Set(ref _isExecuting, value);
                (TryAgainCommand as AsyncCommand)?.ChangeCanExecute();
                (DoneCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public string BodyText { get => _bodyText; set => Set(ref _bodyText, value); }
        public int CorrectCount { get => _correctCount; set => Set(ref _correctCount, value); }
        public int TotalCount { get => _totalCount; set => Set(ref _totalCount, value); }

        public async Task Init(UserEducationQuiz quiz)
        {
            _quiz = quiz;

            // Without a quiz the state machine returns to its initial state and no score is set.
            if (_quiz == null)
            {
                await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.InitialState);
                return;
            }

            int correct = 0;
            // Only an explicit true counts; false or null counts as a miss.
            if (_quiz.Question01Correct == true) correct++;
            if (_quiz.Question02Correct == true) correct++;
            if (_quiz.Question03Correct == true) correct++;
            if (_quiz.Question04Correct == true) correct++;
            if (_quiz.Question05Correct == true) correct++;
            if (_quiz.Question06Correct == true) correct++;
            if (_quiz.Question07Correct == true) correct++;
            if (_quiz.Question08Correct == true) correct++;
            if (_quiz.Question09Correct == true) correct++;
            if (_quiz.Question10Correct == true) correct++;

            // The total is fixed at ten, so the full-score text appears only when all ten
            // questions are true.
            TotalCount = 10;
            CorrectCount = correct;

            BodyText = CorrectCount == TotalCount
                ? AppResources.Bladder_Quiz_Body_100
                : AppResources.Bladder_Quiz_Body_Miss;
        }

        private async Task ExecuteDoneCommandAsync()
        {
            await SaveQuiz(NTAStateEnums.StateEvent.NextState);
        }

        private async Task ExecuteTryAgainCommandAsync()
        {
            await SaveQuiz(BladderCourseWorkStateMachine.BladderCourseWorkEvent.Quiz);
        }

        /// <summary>
        /// Takes an IComparable so it can fire both the shared NextState event and the course work
        /// Quiz event.
        /// </summary>
        private async Task SaveQuiz(IComparable nextState)
        {
            IsExecuting = true;
            try
            {
                // The completion time is set on the quiz object before saving, and the save
                // happens whether the user moves on or retries.
                _quiz.CompletedAt = DateTimeOffset.Now;
                await _api.SaveCourseQuiz(_dataCache.Token, _dataCache.CurrentBladderCourseId, _quiz);

                await _stateMachine.SubMachineStates.Fire(nextState);
            }
            finally
            {
                // Cleared in finally so a failed save or transition re-enables both buttons.
                IsExecuting = false;
            }
        }
    }
}
