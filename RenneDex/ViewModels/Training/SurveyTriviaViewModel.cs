/*
 * Runs a timed exercise that first asks a fixed set of check-in survey questions and then asks
 * trivia questions until time runs out. It does this by handling events from a survey-trivia state
 * machine. On load it builds one question list: survey questions from the data cache first, then
 * trivia items fetched for the exercise's dual task. The answer command records each response and
 * advances through that shared list, tracked by _currentQuestionIndex and _checkinQuestionCount.
 * When the timer has expired, or there is no dual task code, it fires the next state, whose
 * handler posts the survey answers and the trivia answers. The view must assign ExerciseTimer and
 * QuestionDisplay before the load and question states fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Views.Training.Common;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    public class SurveyTriviaViewModel : TrainingCognitiveViewModel, IDisposable
    {
        private readonly SurveyTriviaStateMachine _stateMachine;
        private readonly IRepository _repository;
        private readonly IDebugService _debugService;

        private const string CtMotivationScreenName = "motivation";
        private const string CtExpectationScreenName = "expectation";
        private const string CtCommitmentScreenName = "commitment";

        private double _progressWidth;
        public double ProgressWidth
        {
            get => _progressWidth;
            set => Set(ref _progressWidth, value);
        }

        private string _button1Text;
        public string Button1Text
        {
            get => _button1Text;
            set => Set(ref _button1Text, value);
        }

        private bool _button1Enabled;

        public bool Button1Enabled
        {
            get => _button1Enabled;
            set => Set(ref _button1Enabled, value);
        }

        private bool _button1Visible;

        public bool Button1Visible
        {
            get => _button1Visible;
            set => Set(ref _button1Visible, value);
        }

        private string _button2Text;
        public string Button2Text
        {
            get => _button2Text;
            set => Set(ref _button2Text, value);
        }

        private bool _button2Enabled;

        public bool Button2Enabled
        {
            get => _button2Enabled;
            set => Set(ref _button2Enabled, value);
        }

        private bool _button2Visible;

        public bool Button2Visible
        {
            get => _button2Visible;
            set => Set(ref _button2Visible, value);
        }

        private string _button3Text;
        public string Button3Text
        {
            get => _button3Text;
            set => Set(ref _button3Text, value);
        }

        private bool _button3Enabled;

        public bool Button3Enabled
        {
            get => _button3Enabled;
            set => Set(ref _button3Enabled, value);
        }

        private bool _button3Visible;

        public bool Button3Visible
        {
            get => _button3Visible;
            set => Set(ref _button3Visible, value);
        }

        private string _button4Text;
        public string Button4Text
        {
            get => _button4Text;
            set => Set(ref _button4Text, value);
        }

        private bool _button4Enabled;

        public bool Button4Enabled
        {
            get => _button4Enabled;
            set => Set(ref _button4Enabled, value);
        }

        private bool _button4Visible;

        public bool Button4Visible
        {
            get => _button4Visible;
            set => Set(ref _button4Visible, value);
        }

        /// <summary>
        /// Set to true while an answer is being handled, so the answer buttons cannot fire again
        /// during awaited sounds or state transitions.
        /// </summary>
        private bool _isExecuting;
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                Set(ref _isExecuting, value);

                // ChangeCanExecute makes bound buttons query the command's CanExecute again, which
                // returns !IsExecuting, so they disable and re-enable with this flag.
                NotifyPropertyChanged(nameof(AnswerCommand));
                (_answerCommand as Command)?.ChangeCanExecute();
            }
        }

        private ICommand _answerCommand;
        public ICommand AnswerCommand
        {
            get
            {
                if (_answerCommand == null)
                {
                    _answerCommand = MakeAnswerCommand();
                }
                return _answerCommand;
            }
        }

        /// <summary>
        /// The CanExecute lambda ignores the button index and depends only on IsExecuting, so every
        /// answer button is enabled or disabled together.
        /// </summary>
        private ICommand MakeAnswerCommand()
        {
            return new Command<string>(OnAnswer, (idx) => { return !IsExecuting; });
        }

        private ICommand _timerExpiredCommand;
        public ICommand TimerExpiredCommand
        {
            get
            {
                if (_timerExpiredCommand == null)
                {
                    _timerExpiredCommand = MakeTimerExpiredCommand();
                }
                return _timerExpiredCommand;
            }
        }

        private ICommand MakeTimerExpiredCommand()
        {
            return new Command(OnTimerExpired);
        }

        /// <summary>
        /// Set by the view. Load starts it, answer handling stops it, and its expiry reaches this
        /// class only through TimerExpiredCommand.
        /// </summary>
        public InGameExerciseTimerView ExerciseTimer { get; set; }
        Exercise ExerciseToPerform { get; set; }

        /// <summary>
        /// Check-in survey questions occupy indices 0 to _checkinQuestionCount - 1, and trivia
        /// questions follow. In a trivia question, the answer with value 0 is the correct one.
        /// </summary>
        private List<Question> _questions;
        /// <summary>
        /// One entry per answered question, in answer order. Trivia questions can loop, so this
        /// list can grow longer than _questions.
        /// </summary>
        private List<Answers> _responses;

        /// <summary>
        /// Cleared and refilled with a single label for each question that LoadQuestion shows.
        /// </summary>
        public FlexLayout QuestionDisplay { get; set; }
        private Style _questionTextStyle;

        private string _surveyCode;

        private string _dualTaskCode;
        private int _currentQuestionIndex;
        /// <summary>
        /// Number of survey questions at the front of _questions. Indices below it are check-ins,
        /// which are never scored and never shuffled.
        /// </summary>
        private int _checkinQuestionCount;

        /// <summary>
        /// Set by OnTimerExpired and read only in OnAnswer, so the game ends at the next answer
        /// after expiry, not at the moment of expiry.
        /// </summary>
        private bool _timerExpired;

        /// <summary>
        /// Captured from the timer when the game stops, then sent with the exercise post data.
        /// </summary>
        private int _secondsRemaining;

        /// <summary>
        /// This constructor is used by Autofac to resolve use
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="branelinRepository"></param>
        /// <param name="debugService"></param>
        /// <param name="cloudApi"></param>
        /// <param name="dataCache"></param>
        /// <param name="popupService"></param>
        /// <param name="soundService"></param>
        /// <param name="eventService"></param>
        public SurveyTriviaViewModel(SurveyTriviaStateMachine stateMachine, IRepository branelinRepository, IDebugService debugService, BranelinCloudAPI cloudApi, IDataCache dataCache, IPopupService popupService, ISoundService soundService, IEventService eventService)
            : base(cloudApi, dataCache, popupService, soundService, eventService)
        {
            // The answer and timer commands are created here as well, so the lazy getters always
            // return these same instances and ChangeCanExecute reaches the bound command.
            _debugService = debugService;
            _repository = branelinRepository;
            _answerCommand = MakeAnswerCommand();
            _timerExpiredCommand = MakeTimerExpiredCommand();
            _timerExpired = false;

            // With a null state machine no handlers are attached, and _stateMachine stays null,
            // which Dispose checks.
            if (stateMachine != null)
            {
                _stateMachine = stateMachine;

                _stateMachine.OnLoadState += StateMachine_OnLoad;
                _stateMachine.OnQuestionState += StateMachine_OnQuestion;
                _stateMachine.OnPostResultsState += StateMachine_OnPostResults;
                _stateMachine.OnDoneState += StateMachine_OnDoneState;
            }
        }

        #region StateMachine Event handlers

        /// <summary>
        /// Prepares the exercise and the full question list, then fires NextState so the question
        /// state shows the first question.
        /// </summary>
        private async void StateMachine_OnLoad(object sender, PickerListItem selectedDualTask)
        {
            _responses = new List<Answers>();

            // The exercise to run is the one whose SortIndex is one past the cached current index;
            // for example, CurrentSortIndex 2 selects SortIndex 3.
            ExerciseToPerform = _dataCache.Me.RtTrainingLevel.Exercises.FirstOrDefault(e => e.SortIndex == _dataCache.CurrentSortIndex + 1);

            if (ExerciseToPerform == null)
            {
                _debugService.TrackEvent("Failed to load ConcurrentExercise exercise", new Dictionary<string, string>()
                {
                    { "CurrentSortIndex", _dataCache.CurrentSortIndex.ToString() },
                    { "Exercises Count", _dataCache.Me?.RtTrainingLevel?.Exercises?.Count.ToString() }
                });
                // Returns without firing NextState, so the state machine remains in the load
                // state.
                return;
            }

            _surveyCode = _dataCache.OtherSurveyQuestions.SurveyCode;
            // Null when the exercise has no dual tasks. In that case OnAnswer ends the game right
            // after the last check-in question.
            _dualTaskCode = ExerciseToPerform.DualTasks?.FirstOrDefault()?.DualTaskCode;

            _dataCache.CurrentGameScore = 0;

            ExerciseTimer.StartTimer(TimeSpan.FromSeconds(ExerciseToPerform.AssignedTime));
            LoadThumbnail(ExerciseToPerform);

            // Uses the app-wide resource style for question text when one is defined, and
            // otherwise falls back to a plain label style.
            if (Application.Current.Resources.TryGetValue("4QTTriviaText", out var data))
            {
                _questionTextStyle = (Style)data;
            }
            else
            {
                // Default for testing.
                _questionTextStyle = new Style(typeof(DefaultBranelinLabel));
            }

            // Load "all" cognition items for this dual task, then pick the specific next one to present
            var cognitionItems = await _repository.GetDualTaskInfo(_dualTaskCode).ConfigureAwait(true);

            // This is the same list object held by the data cache, so the trivia items added below
            // are appended to that cached list.
            _questions = _dataCache.OtherSurveyQuestions.Questions;
            _checkinQuestionCount = _questions.Count;
            // Only the first entry of the returned collection is used. When it is absent or its
            // Value is null, no trivia questions are added.
            var firstValue = cognitionItems?.FirstOrDefault().Value;
            if (firstValue != null)
            {
                // Each trivia item becomes a four-answer question. Value 0 is the correct answer
                // and values 1 to 3 are wrong, which scoring and IsCorrect rely on.
                _questions.AddRange(firstValue.Select(ci => new Question()
                {
                    Id = ci.Id,
                    Text = ci.Question,
                    Answers = new List<Answers>()
                    {
                        new Answers { text = ci.AnswerCorrect, value = 0 },
                        new Answers { text = ci.AnswerWrong, value = 1 },
                        new Answers { text = ci.AnswerMoreWrong, value = 2 },
                        new Answers { text = ci.AnswerMostWrong, value = 3 },
                    }
                }));
            }

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Requires at least one question. The first question is a check-in whenever any exist, and
        /// it is shown in its stored order.
        /// </summary>
        private void StateMachine_OnQuestion(object sender, EventArgs args)
        {
            // Always show the first question.
            _currentQuestionIndex = 0;
            LoadQuestion(_questions[0], false);
        }

        /// <summary>
        /// Posts the survey and the game results behind an activity popup, then fires NextState
        /// toward the done state.
        /// </summary>
        private async void StateMachine_OnPostResults(object sender, EventArgs args)
        {
            await _popupService.ShowActivityPopup(false, false);

            // The same survey code also gates the goal tracking events raised in LoadQuestion.
            var isGoalSetting = _surveyCode.Equals("MES_005", StringComparison.InvariantCultureIgnoreCase);
            // Always submit the survey data.

            var sessionSurveyModel = new BranelinSessionSurvey
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty,
                ActivityAt = DateTimeOffset.Now,
                IsSkipped = false,
                SurveyCode = _dataCache.CurrentExercise.ExerciseCode,
                SurveyId = _dataCache.OtherSurveyQuestions.Id,
                TerminationCode = TerminationCode.Finished,
                UserId = _dataCache.Me?.GuidId ?? Guid.Empty,
                Answer01 = _responses[0].value,
                Answer02 = _responses[1].value,
                Answer03 = _responses[2].value,
            };

            var response = await _cloudApi.PostSurveyAsync(_dataCache.Token, sessionSurveyModel);
            // Blurbs returned by the survey post are kept in the cache for a later screen, so a
            // null response simply clears them.
            _dataCache.UpcomingBlurbs = response?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;

            if (isGoalSetting)
            {
                _dataCache.UpcomingBlurbCtShowData = new Dictionary<string, object>
                {
                    {"event_name", "app_screen_viewed"},
                    {"name", "goal feedback"}
                };
                _dataCache.UpcomingBlurbCtCloseData = new Dictionary<string, object>
                {
                    {"event_name", "app_link_tapped"},
                    {"screen", "goal feedback"},
                    {"type", "button"},
                    {"purpose", "advance to next screen"},
                    {"label", "continue"}
                };
            }

            NextSessionPart();

            // Track game completion timestamps
            ExerciseToPerform.IsAttempted = false;
            ExerciseToPerform.IsAttempted = true;

            // Responses are capped at the question count, then the check-ins are subtracted.
            // Example: 3 check-ins, 10 trivia, 9 responses gives 9 - 3 = 6. With 20 responses
            // after looping, the cap of 13 gives 10.
            _dataCache.CurrentGameQuestionsAsked = _responses.Count < _questions.Count
                ? _responses.Count
                : _questions.Count;
            _dataCache.CurrentGameQuestionsAsked -= _checkinQuestionCount;

            var triviaData = new BranelinSessionBrainGameAnswerSetModel()
            {
                Answers = new List<BranelinSessionBrainGameAnswerModel>()
            };

            // Walks the trivia part of both lists in step. With 3 check-ins and 6 asked, i runs
            // from 3 to 8.
            for (var i = _checkinQuestionCount; i < _checkinQuestionCount + _dataCache.CurrentGameQuestionsAsked; ++i)
            {
                triviaData.Answers.Add(new BranelinSessionBrainGameAnswerModel()
                {
                    AnsweredAt = DateTimeOffset.Now,
                    IsCorrect = _responses[i].value == 0,
                    QuestionId = _questions[i].Id,
                    QuestionText = _questions[i].Text,
                    SelectedAnswerText = _responses[i].text
                });
            }

            var exerciseData = CreateSessionExercisePostData(_secondsRemaining, _dualTaskCode, CurrentTriviaStats.TerminationCode);

            await _cloudApi.PostExerciseAsync(_dataCache.Token, exerciseData);
            _cloudApi.PostBrainGameAnswersAsync(_dataCache.Token, exerciseData.BranelinSessionPlanPartId, triviaData);

            await _popupService.HideActivityPopup();

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Hands control back to the enclosing category flow by advancing the CategoryStateMachine
        /// resolved from the container.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            await stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }
        #endregion

        /// <summary>
        /// Handles a button tap: it records the answer, scores trivia answers, then shows the next
        /// question or ends the game. IsExecuting blocks further taps until the finally block runs.
        /// </summary>
        private async void OnAnswer(string buttonIndexString)
        {
            IsExecuting = true;

            try
            {
                // The command parameter is the zero-based button index as a string, and Parse
                // throws on a non-numeric value.
                var buttonIndex = Int32.Parse(buttonIndexString);
                var buttonText = string.Empty;
                var question = _questions[_currentQuestionIndex];

                switch (buttonIndex)
                {
                    case 0:
                        buttonText = Button1Text;
                        break;
                    case 1:
                        buttonText = Button2Text;
                        break;
                    case 2:
                        buttonText = Button3Text;
                        break;
                    // Index 3 and any other out-of-range index both read the fourth button.
                    case 3:
                    default:
                        buttonText = Button4Text;
                        break;
                }

                // Single throws unless exactly one answer has the text shown on the button, so
                // answer texts within a question must be distinct.
                var answer = question.Answers.Single(a => a.text.Equals(buttonText, StringComparison.InvariantCulture));
                _responses.Add(answer);

                // Post-increment: answeredIndex is the question just answered, and
                // _currentQuestionIndex already points at the next one.
                var answeredIndex = _currentQuestionIndex++;

                // Check-in answers have no right or wrong, so any choice plays the correct-answer
                // sound.
                if (answeredIndex < _checkinQuestionCount)
                {
                    PlayCorrectAnswerSound();
                }
                else
                {
                    if (answer.value == 0)
                    {
                        _dataCache.CurrentGameScore++;
                        PlayCorrectAnswerSound();
                    }
                    else
                    {
                        // On a wrong trivia answer, the button holding the correct answer stays
                        // visible but disabled while the others hide, and this lasts until the
                        // awaited wrong sound finishes.
                        var correctAnswer = question.Answers.Single(a => a.value == 0);

                        switch (true)
                        {
                            case true when Button1Visible && Button1Text.Equals(correctAnswer.text, StringComparison.InvariantCulture):
                                Button1Enabled = false;
                                Button2Visible = false;
                                Button3Visible = false;
                                Button4Visible = false;
                                break;
                            case true when Button2Visible && Button2Text.Equals(correctAnswer.text, StringComparison.InvariantCulture):
                                Button2Enabled = false;
                                Button1Visible = false;
                                Button3Visible = false;
                                Button4Visible = false;
                                break;
                            case true when Button3Visible && Button3Text.Equals(correctAnswer.text, StringComparison.InvariantCulture):
                                Button3Enabled = false;
                                Button1Visible = false;
                                Button2Visible = false;
                                Button4Visible = false;
                                break;
                            case true when Button4Visible && Button4Text.Equals(correctAnswer.text, StringComparison.InvariantCulture):
                                Button4Enabled = false;
                                Button1Visible = false;
                                Button2Visible = false;
                                Button3Visible = false;
                                break;
                        }

                        await PlayWrongAnswerSound();
                    }
                }

                // see if we got to last question
                if (_currentQuestionIndex < _checkinQuestionCount)
                {
                    LoadQuestion(_questions[_currentQuestionIndex], false);
                }
                else
                {
                    // Example: 3 check-ins and 5 questions in total. After answering index 4 the
                    // index becomes 5, which resets to 3, so trivia repeats from its first item.
                    if (_currentQuestionIndex >= _questions.Count)
                    {
                        // Past the last question, loop back to the first trivia question
                        _currentQuestionIndex = _checkinQuestionCount;
                    }

                    // no more questions, goto next state
                    if (_timerExpired || string.IsNullOrEmpty(_dualTaskCode))
                    {
                        // The remaining seconds are saved before the timer display is zeroed,
                        // because the results post uses the saved value.
                        ExerciseTimer.StopTimer();
                        _secondsRemaining = ExerciseTimer.SecondsRemaining;
                        ExerciseTimer.SecondsRemaining = 0;

                        await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                    }
                    else
                    {
                        // Trivia questions have their answers reshuffled each time they are shown.
                        LoadQuestion(_questions[_currentQuestionIndex], true);
                    }
                }
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Only flags expiry, and the current question can still be answered. The ding plays only
        /// once the trivia phase has begun.
        /// </summary>
        private void OnTimerExpired()
        {
            _timerExpired = true;

            if (_currentQuestionIndex >= _checkinQuestionCount)
            {
                _soundService.PlayGameSound(GameSounds.Ding);
            }
        }

        /// <summary>
        /// Rebuilds the question label and sets button texts, visibility and enabled state from the
        /// question's answer count. It raises a goal tracking event for check-in questions of the
        /// goal-setting survey.
        /// </summary>
        private void LoadQuestion(Question question, bool randomizeOrder)
        {
            QuestionDisplay.Children.Clear();

            var label = new DefaultBranelinLabel
            {
                Text = question.Text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = _questionTextStyle,
            };
            QuestionDisplay.Children.Add(label);

            if (randomizeOrder)
            {
                // The shuffled list replaces Answers on the Question itself, so OnAnswer's text
                // lookup sees the same order as the buttons.
                question.Answers = question.Answers.Shuffle(new Random()).ToList();
            }
                
            // Three answers fill buttons 1 to 3 and four fill all buttons. Any other count fills
            // only the first two, and fewer than two answers throws.
            switch (question.Answers.Count)
            {
                case 3:
                    Button1Text = question.Answers[0].text;
                    Button2Text = question.Answers[1].text;
                    Button3Text = question.Answers[2].text;
                    Button1Visible = Button1Enabled = true;
                    Button2Visible = Button2Enabled = true;
                    Button3Visible = Button3Enabled = true;
                    break;
                case 4:
                    Button1Text = question.Answers[0].text;
                    Button2Text = question.Answers[1].text;
                    Button3Text = question.Answers[2].text;
                    Button4Text = question.Answers[3].text;
                    Button1Visible = Button1Enabled = true;
                    Button2Visible = Button2Enabled = true;
                    Button3Visible = Button3Enabled = true;
                    Button4Visible = Button4Enabled = true;
                    break;

                default:
                    Button1Text = question.Answers[0].text;
                    Button2Text = question.Answers[1].text;
                    Button1Visible = Button1Enabled = true;
                    Button2Visible = Button2Enabled = true;
                    break;
            }

            // Trigger CT event - engage check-ins - all
            if (_surveyCode.Equals("MES_005", StringComparison.InvariantCultureIgnoreCase) && _currentQuestionIndex < _checkinQuestionCount)
            {
                var goalName = GetGoalName(question);
                // Questions whose SortIndex is not 0, 1 or 2 have no goal name, so no event is
                // raised for them.
                if (!string.IsNullOrEmpty(goalName))
                {
                    _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
                    {
                        { "name", $"goal {goalName}" }
                    });
                }
            }
        }

        private void LoadThumbnail(Exercise exercise)
        {
            if (!string.IsNullOrEmpty(exercise.SvgImage))
            {
                ExerciseTimer.ShowSvg(exercise.SvgImage);
            }
            else
            {
                ExerciseTimer.ShowPng(exercise.ExerciseCode);
            }
        }

        #region Tracking helper methods

        /// <summary>
        /// Maps a check-in question's SortIndex of 0, 1 or 2 to a goal screen name, and returns
        /// null for any other index.
        /// </summary>
        private string GetGoalName(Question question)
        {
            string name = null;

            switch (question.SortIndex)
            {
                case 0:
                    name = CtMotivationScreenName;
                    break;
                case 1:
                    name = CtExpectationScreenName;
                    break;
                case 2:
                    name = CtCommitmentScreenName;
                    break;
            }

            return name;
        }

        /// <summary>
        /// Maps an answer value from 0 to 3 to a tracking label for one of the three goal screens,
        /// and returns null for an unknown screen or a value outside that range.
        /// </summary>
        private string MapCtValue(string screenName, int answerValue)
        {
            string ctValue;
            switch (screenName)
            {
                case CtMotivationScreenName:
                    switch (answerValue)
                    {
                        case 0:
                            ctValue = "self";
                            break;
                        case 1:
                            ctValue = "family";
                            break;
                        case 2:
                            ctValue = "friends";
                            break;
                        case 3:
                            ctValue = "care team";
                            break;
                        default:
                            ctValue = null;
                            break;
                    }
                    break;
                case CtExpectationScreenName:
                    switch (answerValue)
                    {
                        case 0:
                            ctValue = "now";
                            break;
                        case 1:
                            ctValue = "1 month";
                            break;
                        case 2:
                            ctValue = "2 month";
                            break;
                        case 3:
                            ctValue = "whenever";
                            break;
                        default:
                            ctValue = null;
                            break;
                    }
                    break;
                case CtCommitmentScreenName:
                    switch (answerValue)
                    {
                        case 0:
                            ctValue = "1 day";
                            break;
                        case 1:
                            ctValue = "2 days";
                            break;
                        case 2:
                            ctValue = "3 days";
                            break;
                        case 3:
                            ctValue = "4+ days";
                            break;
                        default:
                            ctValue = null;
                            break;
                    }
                    break;
                default:
                    ctValue = null;
                    break;
            }

            return ctValue;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches exactly the handlers attached in the constructor, so a disposed instance no
        /// longer reacts to the shared state machine.
        /// </summary>
        public void Dispose()
        {
            if (_stateMachine != null)
            {
                _stateMachine.OnLoadState -= StateMachine_OnLoad;
                _stateMachine.OnQuestionState -= StateMachine_OnQuestion;
                _stateMachine.OnPostResultsState -= StateMachine_OnPostResults;
                _stateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }

        #endregion
    }
}
