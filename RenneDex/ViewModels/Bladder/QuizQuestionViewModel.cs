/*
 * Presents one multiple-choice quiz question as radio buttons and grades the choice in two passes
 * of a single Continue command. InitializeAsync turns each non-empty answer slot of QuizQuestion
 * into a RadioButton and adds it to both Answers and AnswerStack, so AnswerStack must be assigned
 * first. CheckedCommand keeps one button checked and stores it as SelectedAnswer, which enables
 * Continue. The first Continue grades the choice, shows markdown feedback as HTML and locks the
 * buttons, and the second hands off through StepCompleted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Markdig;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RadioButton = RenneDex.Controls.RadioButton;

namespace RenneDex.ViewModels.Bladder
{
	public class QuizQuestionViewModel : BaseStepViewModel
	{
		private readonly IPopupService _popupService;
		private bool _radioButtonsEnabled = true;
		private bool _isAnswerSubmitted;
		private bool _answerCorrect;
		private bool _answerIncorrect;
		private string _responseText;
		private bool _isExecuting;
		private CourseQuizQuestion _quizQuestion = new CourseQuizQuestion();
		private List<RadioButton> _answers = new List<RadioButton>();
		private RadioButton _selectedAnswer;
		private Style _labelStyle;

		public Action<bool> QuestionAnswered;

		public bool RadioButtonsEnabled
		{
			get => _radioButtonsEnabled;
			set => Set(ref _radioButtonsEnabled, value);
		}

		public bool IsAnswerSubmitted
		{
			get => _isAnswerSubmitted;
			set => Set(ref _isAnswerSubmitted, value);
		}

		public bool AnswerCorrect
		{
			get => _answerCorrect;
			set => Set(ref _answerCorrect, value);
		}

		public bool AnswerIncorrect
		{
			get => _answerIncorrect;
			set => Set(ref _answerIncorrect, value);
		}

		public Func<Task> AnswerSubmitted { get; set; }

		public ICommand ContinueCommand { get; private set; }

		public CourseQuizQuestion QuizQuestion
		{
			get => _quizQuestion;
			set => Set(ref _quizQuestion, value);
		}

		public string ResponseText
		{
			get => _responseText;
			set => Set(ref _responseText, value);
		}

		public List<RadioButton> Answers
		{
			get => _answers;
			set => Set(ref _answers, value);
		}

		public RadioButton SelectedAnswer
		{
			get => _selectedAnswer;
			set => Set(ref _selectedAnswer, value);
		}

		private bool IsExecuting
		{
			get => _isExecuting;
			set
			{
				Set(ref _isExecuting, value);
				(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public StackLayout AnswerStack { get; set; }

		public QuizQuestionViewModel(IPopupService popupService)
		{
			_popupService = popupService;
			// Continue stays disabled until an answer is picked and while a pass runs;
			// CheckedCommand and the IsExecuting setter both re-query this condition after
			// changing its inputs.
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync,
				() =>
				{
					return !IsExecuting && SelectedAnswer != null;
				});
		}

		public async Task InitializeAsync()
		{
			//always reset the Lists on the initialize
			Answers.Clear();
			AnswerStack.Children?.Clear();

			// If the resource key is missing, _labelStyle keeps whatever it already held, which is
			// null on the first call.
			Application.Current.Resources.TryGetValue("RegistrationRadioButtonText", out var orthostaticRadioButtonTextStyle);
			if (orthostaticRadioButtonTextStyle != null)
			{
				_labelStyle = (Style)orthostaticRadioButtonTextStyle;
			}

			await _popupService.ShowActivityPopup(false, false);

			// Each button's order is its fixed slot number, not its place on screen: if Answer01
			// is empty, Answer02 is shown first but still carries 2, so grading against the
			// 1-based correct index stays aligned.
			AddAnswerIfExists(QuizQuestion.Answer01, 1);
			AddAnswerIfExists(QuizQuestion.Answer02, 2);
			AddAnswerIfExists(QuizQuestion.Answer03, 3);
			AddAnswerIfExists(QuizQuestion.Answer04, 4);
			AddAnswerIfExists(QuizQuestion.Answer05, 5);
			AddAnswerIfExists(QuizQuestion.Answer06, 6);
			AddAnswerIfExists(QuizQuestion.Answer07, 7);
		}

		private async Task ExecuteContinueCommandAsync()
		{
			IsExecuting = true;

			if (!IsAnswerSubmitted)
			{
				IsAnswerSubmitted = true;
				// Example: with CorrectAnswer1BasedIndex 3, picking the button built from Answer03
				// (MetaInt 3) sets AnswerCorrect; any other slot sets AnswerIncorrect and shows
				// the IncorrectSelected text.
				if (SelectedAnswer.MetaInt == QuizQuestion.CorrectAnswer1BasedIndex)
				{
					AnswerCorrect = true;
					AnswerIncorrect = false;
					ResponseText = Markdown.ToHtml(QuizQuestion.CorrectSelected, BranelinUtils.MarkdownPipelineInstance);
				}
				else
				{
					AnswerCorrect = false;
					AnswerIncorrect = true;
					ResponseText = Markdown.ToHtml(QuizQuestion.IncorrectSelected, BranelinUtils.MarkdownPipelineInstance);
				}

				RadioButtonsEnabled = false;

				if (AnswerSubmitted != null)
				{
					await AnswerSubmitted();
					IsExecuting = false;
				}

				QuestionAnswered?.Invoke(AnswerCorrect);
			}
			else
			{
				// Once the answer has been submitted, every later press lands here; the owning
				// quiz decides whether to advance or finish.
				await StepCompleted(null, null);
				IsExecuting = false;
			}
		}

		private void AddAnswerIfExists(string displayName, int order)
		{
			// Null or empty slots are skipped, so a question shows between zero and seven choices.
			if (string.IsNullOrEmpty(displayName))
			{
				return;
			}

			var rb = new RadioButton()
			{
				AutomationId = displayName,
				Title = displayName,
				MetaInt = order,
				BorderImageSource = "Branelin9RadioBorder",
				CheckmarkImageSource = "Branelin9RadioChecked",
				BackgroundColor = Color.Transparent,
				CheckedChangedCommand = new Command<RadioButton>(CheckedCommand),
				LabelStyle = _labelStyle,
				MaxLines = 3
			};

			Answers.Add(rb);
			AnswerStack.Children.Add(rb);
		}

		/// <summary>
		/// A null button clears the selection. Otherwise every checked button whose Title differs
		/// from the clicked one is unchecked and reset, and the one with a matching Title is
		/// highlighted and stored. Because matching is by Title, two answers with identical text
		/// would both count as the clicked one.
		/// </summary>
		public void CheckedCommand(RadioButton btn)
		{
			if (btn == null)
			{
				SelectedAnswer = null;
				return;
			}

			foreach (var input in Answers)
			{
				if (input.IsChecked)
				{
					if (input.Title != btn.Title) //unselect previous selection
					{
						input.BackgroundColor = Color.Transparent;
						input.IsChecked = false;
					}
					else //select new choice
					{
						input.BackgroundColor = Color.FromRgb(248, 235, 240);
						SelectedAnswer = input;
					}
				}
			}
			(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
		}
	}
}
