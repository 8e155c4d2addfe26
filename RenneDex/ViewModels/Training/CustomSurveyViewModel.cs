/*
 * Runs a survey screen from a state machine. The constructor subscribes to four state events, and
 * each handler either fills the bound properties or posts data, then fires the next event. The
 * intro handler resets the answer dictionary and the question index. The survey handler shows the
 * question at CurrentQuestionIndex with up to five answer buttons, and each button command stores
 * its value and then moves to the next question or ends the survey. Not Today fires Skip instead.
 * The post handler sends the answers and the skip flag to the cloud API, keeps the returned blurbs
 * and fires NextState, and the done handler hands control to the category state machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    public class CustomSurveyViewModel : TrainingCognitiveViewModel, IDisposable
    {
        #region -------------- Private Fields -------------------------

        /// <summary>
        /// Set only when the constructor receives a non-null state machine; every handler, command
        /// and Dispose reaches the sub-machine through this field.
        /// </summary>
        readonly CustomSurveyStateMachine _customSurveyStateMachine;
        private readonly IDebugService _debugService;
        /// <summary>
        /// Maps keys such as "Answer01" to the chosen answer value. It is created in the intro
        /// handler only when survey questions exist, and it is filled by SaveResults and read when
        /// the results are posted.
        /// </summary>
        private Dictionary<string, int> _surveyAnswerSet;
        /// <summary>
        /// Set by NotTodayCommand and sent as IsSkipped in the posted survey; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _userSkipped;

        #endregion

        #region -------------- Public Properties ----------------------

        /// <summary>
        /// Zero-based position in the question list. It picks the question to show and also builds
        /// the answer key, so it has to be reset to 0 at the intro.
        /// </summary>
        public int CurrentQuestionIndex { get; set; }
        /// <summary>
        /// Slide direction passed to SlideAsync; Answer sets it to true before each move.
        /// </summary>
        public bool RightToLeft { get; set; }

        #endregion

        #region -------------- Model Properties -----------------------

        private SVGControl svgControl;
        
        public SVGControl SVGControl
        {
            get => svgControl;
            set => Set(ref svgControl, value);
        }

        /// <summary>
        /// Holds the answer values in the same order as Button1 to Button5, so the value at index n
        /// belongs to button n+1. It is rebuilt for every question.
        /// </summary>
        private readonly List<int> _buttonValues = new List<int>();
        
        private string introText;
        public string IntroText
        {
            get => introText;
            set => Set(ref introText, value);
        }

        private string questionText;
        public string QuestionText
        {
            get => questionText;
            set => Set(ref questionText, value);
        }

        private int questionCount;
        public int QuestionCount
        {
            get => questionCount;
            set => Set(ref questionCount, value);
        }

        private int questionIndex;
        public int QuestionIndex
        {
            get => questionIndex;
            set => Set(ref questionIndex, value);
        }

        private string notTodayButtonText;
        public string NotTodayButtonText
        {
            get => notTodayButtonText;
            set => Set(ref notTodayButtonText, value);
        }

        private int nextButtonColumn;
        public int NextButtonColumn
        {
            get => nextButtonColumn;
            set => Set(ref nextButtonColumn, value);
        }

        /// <summary>
        /// Starts at 2, the same span the intro handler sets.
        /// </summary>
        private int nextButtonColumnSpan = 2;
        public int NextButtonColumnSpan
        {
            get => nextButtonColumnSpan;
            set => Set(ref nextButtonColumnSpan, value);
        }

        private Style nextButtonStyle;
        public Style NextButtonStyle
        {
            get => nextButtonStyle;
            set => Set(ref nextButtonStyle, value);
        }

        private bool showNotTodayButton;
        public bool ShowNotTodayButton
        {
            get => showNotTodayButton;
            set => Set(ref showNotTodayButton, value);
        }

        private string nextButtonText;
        public string NextButtonText
        {
            get => nextButtonText;
            set => Set(ref nextButtonText, value);
        }

        public string ExplanationTitle => AppResources.STEADI_ExplanationTitle;

        private string explanationText;
        public string ExplanationText
        {
            get => explanationText;
            set => Set(ref explanationText, value);
        }

        private bool hasExplanation;
        public bool HasExplanation
        {
            get => hasExplanation;
            set => Set(ref hasExplanation, value);
        }

        private string button1;
        public string Button1
        {
            get => button1;
            set => Set(ref button1, value);
        }

        private string button2;
        public string Button2
        {
            get => button2;
            set => Set(ref button2, value);
        }

        private string button3;
        public string Button3
        {
            get => button3;
            set => Set(ref button3, value);
        }

        private string button4;
        public string Button4
        {
            get => button4;
            set => Set(ref button4, value);
        }

        private string button5;
        public string Button5
        {
            get => button5;
            set => Set(ref button5, value);
        }

        private bool button1Visible;
        public bool Button1Visible
        {
            get => button1Visible;
            set => Set(ref button1Visible, value);
        }

        private bool button2Visible;
        public bool Button2Visible
        {
            get => button2Visible;
            set => Set(ref button2Visible, value);
        }

        private bool button3Visible;
        public bool Button3Visible
        {
            get => button3Visible;
            set => Set(ref button3Visible, value);
        }

        private bool button4Visible;
        public bool Button4Visible
        {
            get => button4Visible;
            set => Set(ref button4Visible, value);
        }

        private bool button5Visible;
        public bool Button5Visible
        {
            get => button5Visible;
            set => Set(ref button5Visible, value);
        }

        private double buttonFontSize;
        public double ButtonFontSize
        {
            get => buttonFontSize;
            set => Set(ref buttonFontSize, value);
        }

        #endregion

        #region -------------- Commands -------------------------------

        /// <summary>
        /// Serves as the can-execute guard of NotTodayCommand and stays true while the Skip event
        /// is fired.
        /// </summary>
        bool executing = false;

        private Command _notTodayCommand;

        /// <summary>
        /// Marks the survey as skipped before firing Skip, so the later post reports IsSkipped =
        /// true even though no answers were saved.
        /// </summary>
        public ICommand NotTodayCommand => _notTodayCommand ??= new Command(async () =>
        {
            executing = true;
            _notTodayCommand.ChangeCanExecute();

            _userSkipped = true;
            await _customSurveyStateMachine.SubMachineStates.Fire(CustomSurveyStateMachine.CustomSurveyStateEvent.Skip);

            executing = false;
            _notTodayCommand.ChangeCanExecute();
        }, () => !executing);

        /// <summary>
        /// Fires NextState on the sub-machine; on the intro screen this is the OK button.
        /// </summary>
        public ICommand NextCommand => new AsyncCommand(async () => await _customSurveyStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState));

        /// <summary>
        /// SaveResults has to run before Answer, because Answer increments CurrentQuestionIndex and
        /// the answer key is built from the index as it stands. Index 0 saves under "Answer01", and
        /// the next question is shown only afterwards.
        /// </summary>
        public ICommand Button1Command => new Command(() =>
        {
            SaveResults(_buttonValues[0]);
            Answer();
        });

        public ICommand Button2Command => new Command(() =>
        {
            SaveResults(_buttonValues[1]);
            Answer();
        });

        public ICommand Button3Command => new Command(() =>
        {
            SaveResults(_buttonValues[2]);
            Answer();
        });

        public ICommand Button4Command => new Command(() =>
        {
            SaveResults(_buttonValues[3]);
            Answer();
        });

        /// <summary>
        /// Needs a fifth entry in _buttonValues. That entry exists only when the current question
        /// has at least five answers, which is also the only case in which Button5 has text and is
        /// visible.
        /// </summary>
        public ICommand Button5Command => new Command(() =>
        {
            SaveResults(_buttonValues[4]);
            Answer();
        });

        #endregion

        #region -------------- Constructor ----------------------------

        public CustomSurveyViewModel(CustomSurveyStateMachine stateMachine, IDataCache dataCache, IDebugService debugService, IEventService eventService, BranelinCloudAPI branelinCloudApi,
            IPopupService popupService, ISoundService soundService) : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;
            
            if (stateMachine is not null)
            {
                stateMachine.OnIntroState += StateMachine_OnIntroState;
                stateMachine.OnSurveyState += StateMachine_OnSurveyState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResults;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                _customSurveyStateMachine = stateMachine;
            }
        }
        #endregion

        #region -------------- Functions ------------------------------

        /// <summary>
        /// Moves past the current question. With 3 questions, answering the third raises the index
        /// to 3, which is at least the count, so NextState ends the survey. After the first and
        /// second answers the index is 1 or 2, and NextQuestion is fired instead.
        /// </summary>
        private void Answer()
        {
            CurrentQuestionIndex++;
            RightToLeft = true;

            if (CurrentQuestionIndex >= _dataCache.OtherSurveyQuestions.Questions.Count)
            {
                _customSurveyStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            else
            {
                _customSurveyStateMachine.SubMachineStates.Fire(CustomSurveyStateMachine.CustomSurveyStateEvent.NextQuestion);
            }
        }

        private void SaveResults(int answer)
        {
            // The index is formatted with two digits, so index 0 gives "Answer01" and index 9
            // gives "Answer10". Answering the same question again overwrites its value instead of
            // adding a new key.
            _surveyAnswerSet[$"Answer{CurrentQuestionIndex + 1:D2}"] = answer;
        }

        #endregion

        #region -------------- Events ---------------------------------
        /// <summary>
        /// Prepares the intro screen with the Not Today button and a primary-styled OK button. If
        /// there are no survey questions, it moves the outer Branelin state machine on at once and
        /// skips the survey.
        /// </summary>
        private async void StateMachine_OnIntroState(object sender, EventArgs e)
        {
            (Application.Current).Resources.TryGetValue("PrimaryButton", out object primaryButton);

            NotTodayButtonText = AppResources.Checkin_NotToday;
            ShowNotTodayButton = true;
            NextButtonStyle = (Style)primaryButton;
            NextButtonColumn = 2;
            NextButtonColumnSpan = 2;
            NextButtonText = AppResources.Checkin_Ok;

            // Only with questions loaded is the answer dictionary created, so later SaveResults
            // and post calls depend on this branch having run.
            if (_dataCache.OtherSurveyQuestions is not null)
            {
                _surveyAnswerSet = new Dictionary<string, int>();
                _soundService.PlaySound("BranelinMoment.mp3");
                SVGServices.LoadImageFromFile(svgControl, "RenneDex.Graphics.TrendLine2020.svg", (Color)Application.Current.Resources["branelin_blue"]);

                // Each "[RET]" becomes two line breaks, which leaves a blank line between
                // paragraphs. The Likert intro string is then passed to string.Format as the
                // single format argument.
                string introText = AppResources.Checkin_IntroText.Replace("[RET]", "\r\n\r\n");
                IntroText = string.Format(CultureInfo.CurrentCulture, introText, AppResources.Likert_Intro);
                CurrentQuestionIndex = 0;
                _surveyAnswerSet.Clear();
            }
            else
            {
                // The Branelin state machine is resolved from the container at the time of the call
                // instead of being injected, and NextState moves that outer machine past this
                // survey.
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        /// <summary>
        /// Shows the question at CurrentQuestionIndex. The content is swapped between two
        /// SlideAsync calls, first with true and then with false, each using the current
        /// RightToLeft.
        /// </summary>
        private async void StateMachine_OnSurveyState(object sender, EventArgs e)
        {
            // QuestionIndex stays zero-based here, just like CurrentQuestionIndex.
            QuestionIndex = CurrentQuestionIndex;

            List<Question> questions = _dataCache.OtherSurveyQuestions?.Questions;

            if (questions == null)
            {
                // With no question list, the survey is closed straight away through NextState.
                await _customSurveyStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                return;
            }

            QuestionCount = _dataCache.OtherSurveyQuestions.Questions.Count;
            
            if (SlideAsync is not null)
            {
                await SlideAsync(true, RightToLeft);
            }

            Question question = questions[CurrentQuestionIndex];
            
            QuestionText = question.Text;

            if (string.IsNullOrEmpty(question.Explanation))
            {
                HasExplanation = false;
            }
            else
            {
                HasExplanation = true;
                ExplanationText = question.Explanation;
            }

            // All five labels are cleared first so that text from a question with more answers
            // does not stay on screen. For example, after a five-answer question, a three-answer
            // question leaves Button4 and Button5 empty and therefore hidden.
            Button1 = string.Empty;
            Button2 = string.Empty;
            Button3 = string.Empty;
            Button4 = string.Empty;
            Button5 = string.Empty;
            _buttonValues.Clear();
            
            // Every answer adds its value, but only the first five get a button label. Answers
            // after the fifth are never shown and cannot be chosen.
            for (int index = 0; index < question.Answers.Count; index++)
            {
                Answers buttonAnswer = question.Answers[index];
                _buttonValues.Add(buttonAnswer.value);

                switch (index)
                {
                    case 0:
                        Button1 = buttonAnswer.text;
                        break;
                    case 1:
                        Button2 = buttonAnswer.text;
                        break;
                    case 2:
                        Button3 = buttonAnswer.text;
                        break;
                    case 3:
                        Button4 = buttonAnswer.text;
                        break;
                    case 4:
                        Button5 = buttonAnswer.text;
                        break;
                }
            }

            object fontSizeSetter = DetermineButtonFont().Setters.FirstOrDefault(x => x.Property.PropertyName == Label.FontSizeProperty.PropertyName)?.Value;
            // Falls back to 60 when the style chosen by DetermineButtonFont has no FontSize
            // setter.
            ButtonFontSize = fontSizeSetter is not null ? (double)fontSizeSetter : 60;
            // Visibility comes from the label text, so an answer with empty text keeps its button
            // hidden even though its value sits in _buttonValues.
            Button1Visible = !string.IsNullOrEmpty(Button1);
            Button2Visible = !string.IsNullOrEmpty(Button2);
            Button3Visible = !string.IsNullOrEmpty(Button3);
            Button4Visible = !string.IsNullOrEmpty(Button4);
            Button5Visible = !string.IsNullOrEmpty(Button5);

            if (SlideAsync is not null)
            {
                await SlideAsync(false, RightToLeft);
            }
        }

        /// <summary>
        /// Posts the survey result while the activity popup is shown, then hides the popup and
        /// fires NextState.
        /// </summary>
        private async void StateMachine_OnPostResults(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup();

            // A missing plan part or user is sent as Guid.Empty, and IsSkipped reflects whether
            // Not Today was used.
            BranelinSessionSurvey postResults = new BranelinSessionSurvey
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty,
                ActivityAt = DateTimeOffset.Now,
                IsSkipped = _userSkipped,
                SurveyCode = _dataCache.CurrentExercise.ExerciseCode,
                SurveyId = _dataCache.OtherSurveyQuestions.Id,
                TerminationCode = CurrentTriviaStats.TerminationCode,
                UserId = _dataCache.Me?.GuidId ?? Guid.Empty
            };

            try
            {
                // An InvalidOperationException from LoadAnswers is only logged, and the survey is
                // still posted with whatever answers it holds.
                postResults.LoadAnswers(_surveyAnswerSet);
            }
            catch (InvalidOperationException exception)
            {
                _debugService.TrackError(exception);
            }

            BranelinSessionPartResponse response = await _cloudApi.PostSurveyAsync(_dataCache.Token, postResults);

            // Called after the post returns and before the blurbs are stored.
            NextSessionPart();

            // With a null response, both blurb values in the cache are set to null.
            _dataCache.UpcomingBlurbs = response?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;

            await _popupService.HideActivityPopup();

            await _customSurveyStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Once this survey is finished, control passes back to the category state machine.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        #region -------------- IDisposable ----------------------------

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the four handlers added in the constructor so the state machine no longer calls
        /// into this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _customSurveyStateMachine.OnIntroState -= StateMachine_OnIntroState;
                _customSurveyStateMachine.OnSurveyState -= StateMachine_OnSurveyState;
                _customSurveyStateMachine.OnPostResultsState -= StateMachine_OnPostResults;
                _customSurveyStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }

        #endregion

        #endregion
    }
}
