/*
 * Runs a course quiz as a sequence of question steps and collects per-question results. InitAsync
 * fetches the current bladder course's questions with the cached token and orders them by
 * SortIndex. It wraps each question in a QuizQuestionViewModel wired to this class's callbacks,
 * marks the last one, and then shows the first step. If no questions come back, it fires
 * PreviousState on the coursework state machine instead. Each graded answer is stored in
 * QuizResults by step index, and finishing the last step fires NextState with those results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
	public class QuizViewModel : ViewModel
	{
		private readonly BranelinCloudAPI _api;
		private readonly IDataCache _dataCache;
		private readonly IPopupService _popupService;
		private BaseStepViewModel _currentStepViewModel;
		private int _currentQuizStepIndex;
		private int _progressCount;
		private int _progressTotal;
		private Guid _educationCourseId;
		private bool _isCurrentStepTheLastStep;
		private UserEducationQuiz _quizResults = new UserEducationQuiz();

		/// <summary>
		/// Fires on every assignment of CurrentStepViewModel, including when the same step is
		/// assigned again.
		/// </summary>
		public Action CurrentStepChanged;
		public Func<Task> InitCompleteAsync;

		public BaseStepViewModel CurrentStepViewModel
		{
			get => _currentStepViewModel;
			private set
			{
				Set(ref _currentStepViewModel, value);
				CurrentStepChanged?.Invoke();
			}
		}

		public int CurrentQuizStepIndex
		{
			get => _currentQuizStepIndex;
			private set
			{
				// Out-of-range values are ignored, so stepping back from the first step or past
				// the last leaves the current step unchanged; while StepViewModels is null the
				// lifted comparison is false and nothing is set.
				if (value >= 0 && value < StepViewModels?.Count)
				{
					_currentQuizStepIndex = value;
					CurrentStepViewModel = StepViewModels[_currentQuizStepIndex];
					// ProgressCount is 1-based: index 2 of five steps shows as 3 of 5.
					ProgressCount = CurrentQuizStepIndex + 1;
					IsCurrentStepTheLastStep = _currentQuizStepIndex == (StepViewModels.Count - 1);
				}
			}
		}

		private bool IsCurrentStepTheLastStep
		{
			get => _isCurrentStepTheLastStep;
			set => Set(ref _isCurrentStepTheLastStep, value);
		}

		public int ProgressCount
		{
			get => _progressCount;
			set => Set(ref _progressCount, value);
		}

		public int ProgressTotal
		{
			get => _progressTotal;
			set => Set(ref _progressTotal, value);
		}

		public IReadOnlyList<BaseStepViewModel> StepViewModels { get; private set; }

		public UserEducationQuiz QuizResults
		{
			get { return _quizResults; }
			set { Set(ref _quizResults, value); }
		}


		public QuizViewModel(
			BranelinCloudAPI api,
			IDataCache dataCache,
			IPopupService popupService)
		{
			_api = api;
			_dataCache = dataCache;
			_popupService = popupService;
		}

		public async Task InitAsync()
		{
			await _popupService.ShowActivityPopup(false, false);
			_educationCourseId = _dataCache.CurrentBladderCourseId;
			var lessonStepsForEducationCourse = await _api.GetAllCourseQuizQuestions(
				_dataCache.Token, _educationCourseId);
			// With no questions there is nothing to show, so the activity popup is hidden and the
			// state machine is sent back one state.
			if (lessonStepsForEducationCourse == null || lessonStepsForEducationCourse.Count == 0)
			{
				var stateMachine = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();

				await _popupService.HideActivityPopup();

				await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
				return;
			}

			lessonStepsForEducationCourse = lessonStepsForEducationCourse
				.OrderBy(cqq => cqq.SortIndex)
				.ToList();
			var stepViewModels = new List<BaseStepViewModel>();

			for (var index = 0; index < lessonStepsForEducationCourse.Count; index++)
			{
				var quiz = lessonStepsForEducationCourse[index];

				var quizQuestionViewModel = new QuizQuestionViewModel(_popupService)
				{
					QuizQuestion = quiz,
					StepCompleted = OnStepCompletedAsync,
					QuestionAnswered = OnAnswerSubmitted
				};

				stepViewModels.Add(quizQuestionViewModel);
			}

			var lastStep = stepViewModels.LastOrDefault();
			if (lastStep != null)
			{
				lastStep.IsLastStep = true;
			}

			StepViewModels = stepViewModels.AsReadOnly();

			ProgressTotal = StepViewModels.Count;

			// InitCompleteAsync runs after the steps and ProgressTotal exist but before the first
			// step is selected.
			if (InitCompleteAsync != null)
			{
				await InitCompleteAsync();
			}

			CurrentQuizStepIndex = 0;
			await _popupService.HideActivityPopup();
		}

		private void OnAnswerSubmitted(bool answerCorrect)
		{
			// Only step indexes 0 through 9 have result fields; an answer to an eleventh or later
			// question is not recorded.
			if (CurrentQuizStepIndex == 0)
			{
				QuizResults.Question01Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 1)
			{
				QuizResults.Question02Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 2)
			{
				QuizResults.Question03Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 3)
			{
				QuizResults.Question04Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 4)
			{
				QuizResults.Question05Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 5)
			{
				QuizResults.Question06Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 6)
			{
				QuizResults.Question07Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 7)
			{
				QuizResults.Question08Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 8)
			{
				QuizResults.Question09Correct = answerCorrect;
			}

			if (CurrentQuizStepIndex == 9)
			{
				QuizResults.Question10Correct = answerCorrect;
			}
				
		}

		private async Task OnStepCompletedAsync(string extraTitle, string extraData)
		{
			// The index setter recomputes IsCurrentStepTheLastStep, so the last step completes the
			// quiz instead of advancing.
			if (IsCurrentStepTheLastStep)
			{
				await CompleteQuizAsync();
			}
			else
			{
				CurrentQuizStepIndex++;
			}
		}

		private async Task CompleteQuizAsync()
		{
			await _popupService.ShowActivityPopup(false, false);
			//don't need to advance to step screen, let state machine handle it
			var stateMachine = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
			await _popupService.HideActivityPopup();
			// QuizResults travels as the transition argument, so whatever handles NextState
			// receives the answers.
			await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, QuizResults);
		}
		public override void OnBackClicked(object sender, EventArgs e)
		{
			CurrentQuizStepIndex--;
		}
	}
}
