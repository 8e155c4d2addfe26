/*
 * Runs a branching yes/no questionnaire in which each question links to the next one for a yes
 * answer and for a no answer, and ends when the chosen link is null. Each answered question is
 * pushed onto a history stack. Back navigation pops that stack, and the progress bar is rebuilt
 * from it. On the last answer, the answers are mapped into a Steadi record, posted through the
 * cloud API along with the chair-standup and mobility choices, and a session is fetched into the
 * data cache before the state machine is fired. The Executing flag disables the commands while a
 * step is in progress, and two choice questions drive MultiAnswerCommand through their
 * RecordedAnswerSet callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.OnBoarding;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;

namespace RenneDex.ViewModels
{
	public class BalanceAssessmentViewModel : ViewModel
	{
		/// <summary>
		/// Counts _question1 through _question12, the questions built without the extra flag.
		/// _question2B and _question13 are flagged extra and are added to the total only once they
		/// appear in the history.
		/// </summary>
		private const int NumBaseQuestions = 12;

		/// <summary>
		/// Holds the answered questions in the order they were answered, with the most recent on
		/// top. Its count drives both the progress value and whether back navigation is offered.
		/// </summary>
		private readonly Stack<BalanceAssessmentQuestion> _questionHistory = new Stack<BalanceAssessmentQuestion>();

		private readonly IPopupService _popupService;
		private readonly IDataCache _dataCache;

		private BalanceAssessmentQuestion _currentQuestion;
		private double _assessmentProgress;

		/// <summary>
		/// Called when a question is set that may change whether or not the user can navigate backward
		/// </summary>
		public Action<bool> UpdateBackVisibility;

		/// <summary>
		/// Called when the view model's view phase is updated
		/// </summary>
		public Action<ViewPhase> CurrentViewPhaseChanged;

		/// <summary>
		/// Called when the the current question is updated
		/// </summary>
		public Action CurrentQuestionChanged;

		private ViewPhase _currentViewPhase;

		public ViewPhase CurrentViewPhase
		{
			get => _currentViewPhase;
			set
			{
				// The callback fires on every assignment, whatever Set reports, so assigning the
				// same phase again still notifies listeners.
				Set(ref _currentViewPhase, value);
				CurrentViewPhaseChanged?.Invoke(value);
			}
		}

		public BalanceAssessmentQuestion CurrentQuestion
		{
			get => _currentQuestion;
			private set
			{
				Set(ref _currentQuestion, value);
				CurrentQuestionChanged?.Invoke();
			}
		}

		public double AssessmentProgress
		{
			get => _assessmentProgress;
			private set => Set(ref _assessmentProgress, value);
		}

		private bool _executing;

		/// <summary>
		/// Each change refreshes ContinueCommand and AnswerCommand so that their canExecute checks
		/// on !Executing are evaluated again. The commands must therefore exist before this is
		/// first assigned, which is why the constructor builds them before InitializeQuestions.
		/// </summary>
		private bool Executing
		{
			get => _executing;
			set
			{
				Set(ref _executing, value);
				((Command) ContinueCommand).ChangeCanExecute();
				((AsyncCommand<bool>) AnswerCommand).ChangeCanExecute();
			}
		}

		public System.Windows.Input.ICommand ContinueCommand { get; set; }
		public System.Windows.Input.ICommand AnswerCommand { get; set; }
		public System.Windows.Input.ICommand MultiAnswerCommand { get; set; }

		#region Question Definitions
		/// <summary>
		/// The field numbers follow the order in which questions are asked, not the numbering of
		/// the resource keys. MapResultsFromQuestions restores the response order.
		/// </summary>
		private readonly BalanceAssessmentQuestion _question1 = new BalanceAssessmentQuestion(AppResources.STEADI_Q6);
		private readonly BalanceAssessmentQuestion _question2 = new BalanceAssessmentQuestion(AppResources.STEADI_Q3);
		private readonly BalanceAssessmentQuestion _question2B = new BalanceAssessmentQuestion(AppResources.STEADI_Q3b, true);
		private readonly BalanceAssessmentQuestion _question3 = new BalanceAssessmentQuestion(AppResources.STEADI_Q7);
		private readonly BalanceAssessmentQuestion _question4 = new BalanceAssessmentQuestion(AppResources.STEADI_Q9);
		private readonly BalanceAssessmentQuestion _question5 = new BalanceAssessmentQuestion(AppResources.STEADI_Q8);
		private readonly BalanceAssessmentQuestion _question6 = new BalanceAssessmentQuestion(AppResources.STEADI_Q12);
		private readonly BalanceAssessmentQuestion _question7 = new BalanceAssessmentQuestion(AppResources.STEADI_Q11);
		private readonly BalanceAssessmentQuestion _question8 = new BalanceAssessmentQuestion(AppResources.STEADI_Q10);
		private readonly BalanceAssessmentQuestion _question9 = new BalanceAssessmentQuestion(AppResources.STEADI_Q2);
		private readonly BalanceAssessmentQuestion _question10 = new BalanceAssessmentQuestion(AppResources.STEADI_Q4);
		private readonly BalanceAssessmentQuestion _question11 = new BalanceAssessmentQuestion(AppResources.STEADI_Q5);
		// multi-option question 1
		private readonly BalanceAssessmentQuestion _question12 = new BalanceAssessmentQuestion(AppResources.STEADI_Q13, false, true)
		{
			MultiAnswers = new[]
			{
				new BalanceAssessmentAnswer(AppResources.STEADI_Q13_A1,
					null, TrainingSetupMobilityLevel.None, TrainingSetupChairStandup.Seven),
				new BalanceAssessmentAnswer(AppResources.STEADI_Q13_A2,
					null, TrainingSetupMobilityLevel.None, TrainingSetupChairStandup.Four),
				new BalanceAssessmentAnswer(AppResources.STEADI_Q13_A3,
					null, TrainingSetupMobilityLevel.None, TrainingSetupChairStandup.UnableToComplete),
			}
		};
		// multi-option question 2
		private readonly BalanceAssessmentQuestion _question13 = new BalanceAssessmentQuestion(AppResources.OnBoarding_Mobility_Title, true, true, AppResources.BalanceAssessment_MobilityInfoCaption)
		{
			MultiAnswers = new[]
			{
				new BalanceAssessmentAnswer(AppResources.OnBoarding_Mobility_Low,
					AppResources.OnBoarding_Mobility_Low_Expanded, TrainingSetupMobilityLevel.Low),
				new BalanceAssessmentAnswer(AppResources.OnBoarding_Mobility_Light,
					AppResources.OnBoarding_Mobility_Light_Expanded, TrainingSetupMobilityLevel.Mid),
				new BalanceAssessmentAnswer(AppResources.OnBoarding_Mobility_Moderate,
					AppResources.OnBoarding_Mobility_Moderate_Expanded, TrainingSetupMobilityLevel.High),
				new BalanceAssessmentAnswer(AppResources.OnBoarding_Mobility_Vigorous,
					AppResources.OnBoarding_Mobility_Vigorous_Expanded, TrainingSetupMobilityLevel.Active),
			}
		};
		#endregion
		
		public BalanceAssessmentViewModel(IPopupService popupService, IDataCache dataCache)
		{
			_popupService = popupService;
			_dataCache = dataCache;

			AnswerCommand = new AsyncCommand<bool>(ExecuteAnswerCommandAsync, _ => !Executing);
			// This command is enabled only after a choice question has RecordedAnswer == true,
			// which AnswerBecameSelected sets as soon as any option is picked.
			MultiAnswerCommand = new AsyncCommand<bool>(ExecuteAnswerCommandAsync, _ => CurrentQuestion.RecordedAnswer == true && !Executing);
			ContinueCommand = new Command(ExecuteContinueCommand, () => !Executing);

			InitializeQuestions();
		}

		/// <summary>
		/// Only moves from Intro to Assessment; in any other phase the command does nothing.
		/// </summary>
		private void ExecuteContinueCommand()
		{
			if (CurrentViewPhase == ViewPhase.Intro)
			{
				CurrentViewPhase = ViewPhase.Assessment;
			}
		}

		/// <summary>
		/// Builds the question chain as q1, q2, then q2B only after a yes on q2, then q3 through
		/// q12, and finally q13. _question13 has no links set, so any answer to it ends the
		/// assessment.
		/// </summary>
		private void InitializeQuestions()
		{
			_question1.NextQuestionOnAnswerNo = _question1.NextQuestionOnAnswerYes = _question2;
			_question2.NextQuestionOnAnswerNo = _question3;
			_question2.NextQuestionOnAnswerYes = _question2B;
			_question2B.NextQuestionOnAnswerNo = _question2B.NextQuestionOnAnswerYes = _question3;
			_question3.NextQuestionOnAnswerNo = _question3.NextQuestionOnAnswerYes = _question4;
			_question4.NextQuestionOnAnswerNo = _question4.NextQuestionOnAnswerYes = _question5;
			_question5.NextQuestionOnAnswerNo = _question5.NextQuestionOnAnswerYes = _question6;
			_question6.NextQuestionOnAnswerNo = _question6.NextQuestionOnAnswerYes = _question7;
			_question7.NextQuestionOnAnswerNo = _question7.NextQuestionOnAnswerYes = _question8;
			_question8.NextQuestionOnAnswerNo = _question8.NextQuestionOnAnswerYes = _question9;
			_question9.NextQuestionOnAnswerNo = _question9.NextQuestionOnAnswerYes = _question10;
			_question10.NextQuestionOnAnswerNo = _question10.NextQuestionOnAnswerYes = _question11;
			_question11.NextQuestionOnAnswerNo = _question11.NextQuestionOnAnswerYes = _question12;
			// A no answer on q12 ends the assessment without showing q13.
			// ExecuteAnswerCommandAsync forces that no when the first option of q12 is selected.
			_question12.NextQuestionOnAnswerNo = null;
			_question12.NextQuestionOnAnswerYes = _question13;
			// Selecting an option changes RecordedAnswer. This callback lets the multi-answer
			// button re-check whether it can execute.
			_question12.RecordedAnswerSet = () => { (MultiAnswerCommand as AsyncCommand<bool>)?.ChangeCanExecute(); };
			_question13.RecordedAnswerSet = () => { (MultiAnswerCommand as AsyncCommand<bool>)?.ChangeCanExecute(); };

			// The starting value 1/12 matches what UpdateAssessmentProgress gives for an empty
			// history: (0 + 1) / 12. It is written to the field directly, so no property change is
			// raised during construction.
			CurrentQuestion = _question1;

			// 0.08333... is chosen for progress so that this never actually hits zero
			_assessmentProgress = 0.08333333333333333;
		}

		private async Task ExecuteAnswerCommandAsync(bool answerIsYes)
		{
			Executing = true;
			if (CurrentQuestion == _question12)
			{
				// If the selected q12 option carries TrainingSetupChairStandup.Seven, the answer
				// becomes false, so q12's null no-link finishes the assessment. Any other
				// selection stays yes and leads to _question13.
				if (_question12.MultiAnswers?.FirstOrDefault(c => c.IsSelected)?.TrainingSetupChairStandup == TrainingSetupChairStandup.Seven)
				{
					answerIsYes = false;
				}
			}

			CurrentQuestion.RecordedAnswer = answerIsYes;
			// The question is pushed before progress is recomputed, so the stack count already
			// includes the question just answered.
			_questionHistory.Push(CurrentQuestion);

			UpdateAssessmentProgress();

			// If answerIsYes is true, then:
			//		If _currentQuestion.NextQuestionOnAnswerYes is null, then finish assessment
			// Else (answer is no):
			//		If _currentQuestion.NextQuestionOnAnswerNo is null, then finish assessment
			if (answerIsYes && CurrentQuestion.NextQuestionOnAnswerYes == null)
			{
				// On this finishing path, and on the one below, Executing is not reset here. The
				// commands stay disabled while the results are submitted and the state machine
				// advances.
				await SubmitResultsAsync();
				await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);
			}
			else if (!answerIsYes && CurrentQuestion.NextQuestionOnAnswerNo == null)
			{
				await SubmitResultsAsync();
				await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);
			}
			else
			{
				// Only this path clears Executing, which re-enables the answer buttons for the
				// next question.
				CurrentQuestion = answerIsYes ? CurrentQuestion.NextQuestionOnAnswerYes : CurrentQuestion.NextQuestionOnAnswerNo;
				UpdateBackVisibility?.Invoke(true);

				Executing = false;
			}
		}

		private void UpdateAssessmentProgress()
		{
			var numNonBaseQuestions = _questionHistory.Sum(q => q.IsExtraQuestion ? 1 : 0);
			var numKnownTotalQuestions = NumBaseQuestions + numNonBaseQuestions;

			// Progress is (answered + 1) / (12 + extra questions answered). For example, after q1,
			// q2 (yes) and q2B it is (3 + 1) / 13 ≈ 0.31. After q13 without q2B it would be 14 /
			// 13, and Math.Min caps that at 1.
			AssessmentProgress = Math.Min((_questionHistory.Count + 1) / (double)numKnownTotalQuestions, 1);
		}
		
		private async Task SubmitResultsAsync()
		{
			Executing = true;

			// The activity popup stays up through all three cloud calls. It is hidden on both the
			// re-login path and the normal path.
			await _popupService.ShowActivityPopup();

			var results = MapResultsFromQuestions();
			// Guid.Parse throws a FormatException if the cached user id is not a valid GUID.
			results.UserId = Guid.Parse(_dataCache.Me.Id);
			results.TestTime = DateTime.Now;
			results.AssessmentVersion = "1.0";

			var cloudApi = AutoFacResolver.Resolve<BranelinCloudAPI>();
			var response = await cloudApi.PostSTEADIAsync(results, _dataCache.Token);
			// The banner flag is cleared only when the second item of the post response is null.
			// Any other value leaves NeedsSteadiAssessment unchanged.
			if (response.Item2 == null)
			{
				// this is needed to suppress the CurrentSTEADI banner
				_dataCache.Me.NeedsSteadiAssessment = false;
			}

			// Sends the selected option of each choice question. When no option is selected,
			// FirstOrDefault returns null and the field is sent as null, for example the mobility
			// level when q13 was skipped.
			var updateResponse = await cloudApi.PutUserTrainingSetupAsync(_dataCache.Token, new UserTrainingSetupModel
			{
				ChairStandup = _question12.MultiAnswers.FirstOrDefault(a => a.IsSelected)?.TrainingSetupChairStandup,
				MobilityLevel = _question13.MultiAnswers.FirstOrDefault(a => a.IsSelected)?.TrainingSetupMobilityLevel
			});

			// Blurbs from the training setup update replace those of the STEADI response only when
			// the list is non-empty.
			if (updateResponse?.Blurbs != null && updateResponse.Blurbs.Count > 0)
			{
				response.Item1.Blurbs = updateResponse.Blurbs;
			}

			var session = await cloudApi.GetBranelinSessionAsync(_dataCache.Token, ReflectionStuff.SoftwareVersion());
			// The session is accepted only if it has a training plan and no closure disposition.
			// In that case the exercise and sort indices are reset to 0 and the plan, session id,
			// plan parts and pre-training blurbs are cached for the next state.
			if (session != null && session.TrainingPlan != null && !session.ClosureDisposition.HasValue)
			{
				_dataCache.CurrentExerciseIndex = 0;
				_dataCache.CurrentSortIndex = 0;
				_dataCache.Me.RtTrainingLevel = session.TrainingPlan;
				_dataCache.BranelinSessionId = session.SessionId;
				_dataCache.BranelinSessionPlanParts = session.PlanParts;
				_dataCache.UpcomingBlurbs = session.PreTrainingBlurbs;
			}
			else
			{
				// Without a usable session, the flow fires ReLogin and returns early, so
				// ProcessCloudResult and the analytics properties are skipped.
				await _popupService.HideActivityPopup();
				await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin);
				Executing = false;
				return;
			}
			
			await _popupService.HideActivityPopup();

			var viewScreenProperties = new Dictionary<string, object>
			{
				{ "event_name", "app_screen_viewed" },
				{ "name", "steadi assignment" }
			};
			var buttonTapProperties = new Dictionary<string, object>
			{
				{ "event_name", "app_link_tapped" },
				{ "screen", "steadi assignment" },
				{ "type", "button" },
				{ "purpose", "advance to next screen" },
				{ "label", "continue" },
			};

			// Called only after a usable session has been cached, with the possibly merged blurbs
			// in response.Item1 and the analytics properties built above.
			await ProcessCloudResult(_popupService, response, null, viewScreenProperties, buttonTapProperties);
		}

		/// <summary>
		/// Questions the user never reached keep a null RecordedAnswer, so for example Response03B
		/// stays null unless q2 was answered yes. Response01 is true for the first or second q12
		/// option, while Response01B is true only for the first.
		/// </summary>
		private Steadi MapResultsFromQuestions() => new Steadi()
		{
			Response01 = _question12?.MultiAnswers?[0].IsSelected == true || _question12?.MultiAnswers?[1].IsSelected == true,
			Response01B = _question12?.MultiAnswers?[0].IsSelected == true,
			Response02 = _question9.RecordedAnswer,
			Response03 = _question2.RecordedAnswer,
			Response03B = _question2B.RecordedAnswer,
			Response04 = _question10.RecordedAnswer,
			Response05 = _question11.RecordedAnswer,
			Response06 = _question1.RecordedAnswer,
			Response07 = _question3.RecordedAnswer,
			Response08 = _question5.RecordedAnswer,
			Response09 = _question4.RecordedAnswer,
			Response10 = _question8.RecordedAnswer,
			Response11 = _question7.RecordedAnswer,
			Response12 = _question6.RecordedAnswer
		};

		public override void OnBackClicked(object sender, EventArgs e)
		{
			if (_questionHistory.Count > 0)
			{
				// Choice questions keep their RecordedAnswer and selected option, so returning to
				// them still shows the earlier choice and keeps the multi-answer button enabled.
				if (!CurrentQuestion.HasMultiAnswers)
				{
					CurrentQuestion.RecordedAnswer = null;
				}
				// The popped question becomes current with its old answer still recorded, until
				// the user answers it again. Going back again clears that answer.
				CurrentQuestion = _questionHistory.Pop();
				UpdateAssessmentProgress();
			}

			// Checked after the pop, so stepping back to q1 hides the back control in the same
			// click.
			if (_questionHistory.Count == 0)
			{
				UpdateBackVisibility?.Invoke(false);
			}
		}

		public enum ViewPhase
		{
			Intro,
			Assessment,
		}

		/// <summary>
		/// A node in the question chain. It holds the yes and no links, the recorded answer, and
		/// for choice questions a list of options that act as a single-selection group.
		/// </summary>
		public class BalanceAssessmentQuestion : BaseNotifyPropertyChanged
		{
			private bool? _recordedAnswer;
			private IReadOnlyList<BalanceAssessmentAnswer> _multiAnswers;

			public Action RecordedAnswerSet;

			public BalanceAssessmentQuestion(string questionText, bool isExtraQuestion = false, bool hasMultiAnswers = false, string infoCaptionText = null)
			{
				QuestionText = questionText;
				IsExtraQuestion = isExtraQuestion;
				HasMultiAnswers = hasMultiAnswers;
				InfoCaptionText = infoCaptionText;
			}

			public string QuestionText { get; }

			public BalanceAssessmentQuestion NextQuestionOnAnswerNo { get; set; }
			public BalanceAssessmentQuestion NextQuestionOnAnswerYes { get; set; }

			/// <summary>
			/// Every assignment invokes RecordedAnswerSet, including assigning null when going back
			/// and setting true on each option pick.
			/// </summary>
			public bool? RecordedAnswer
			{
				get => _recordedAnswer;
				set
				{
					SetField(ref _recordedAnswer, value);
					RecordedAnswerSet?.Invoke();
				}
			}

			public bool IsExtraQuestion { get; }

			public bool HasMultiAnswers { get; }

			public string InfoCaptionText { get; }

			/// <summary>
			/// The list must be non-null, because the setter walks it to attach
			/// AnswerBecameSelected to every option, replacing any earlier callback.
			/// </summary>
			public IReadOnlyList<BalanceAssessmentAnswer> MultiAnswers
			{
				get => _multiAnswers;
				set
				{
					SetField(ref _multiAnswers, value);
					foreach (var answer in _multiAnswers)
					{
						answer.BecameSelected = AnswerBecameSelected;
					}
				}
			}

			/// <summary>
			/// RecordedAnswer is set to true first, then every other option is deselected.
			/// Deselecting sets IsSelected to false, which never fires BecameSelected, so this does
			/// not re-enter itself.
			/// </summary>
			private void AnswerBecameSelected(BalanceAssessmentAnswer selectedAnswer)
			{
				RecordedAnswer = true;
				// iterate through all of the answers, setting all to unselected
				// except for the answer that has just become selected
				foreach (var answer in MultiAnswers)
				{
					if (answer != selectedAnswer)
					{
						answer.IsSelected = false;
					}
				}
			}
		} // class BalanceAssessmentQuestion

		// class BalanceAssessmentAnswer
		public class BalanceAssessmentAnswer : BaseNotifyPropertyChanged
		{
			private bool _isSelected;

			public Action<BalanceAssessmentAnswer> BecameSelected;

			public BalanceAssessmentAnswer(string answerText, string subCaptionText = null,
				TrainingSetupMobilityLevel trainingSetupMobilityLevel = TrainingSetupMobilityLevel.None,
				TrainingSetupChairStandup trainingSetupChairStandup = TrainingSetupChairStandup.Unknown)
			{
				AnswerText = answerText;
				SubCaptionText = subCaptionText;
				TrainingSetupMobilityLevel = trainingSetupMobilityLevel;
				TrainingSetupChairStandup = trainingSetupChairStandup;
			}

			/// <summary>
			/// Only a change to true notifies the owning question. Setting an already-selected
			/// option again, or clearing one, raises no callback.
			/// </summary>
			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					if (SetField(ref _isSelected, value))
					{
						if (value)
						{
							BecameSelected?.Invoke(this);
						}
					}
				}
			}

			public string AnswerText { get; }

			public string SubCaptionText { get; }

			public TrainingSetupChairStandup TrainingSetupChairStandup { get; }

			/// <summary>
			/// Defaults to None for options that do not set a mobility level, such as the q12
			/// options. Chair standup defaults to Unknown in the same way.
			/// </summary>
			public TrainingSetupMobilityLevel TrainingSetupMobilityLevel { get; }
		} // class BalanceAssessmentAnswer
	}
}
