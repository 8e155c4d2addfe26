/*
 * Drives the fall-risk check-in screen from the events of a STEADIPlusStateMachine. The intro
 * event picks the survey mode and shows the welcome, and each question event fills in the question
 * text and answer buttons. The post-results event sends the collected answers to the cloud
 * service, and the done event hands control back to the category state machine. Answer buttons
 * store a value through SaveResults, then call PositiveAnswer or NegativeAnswer, which move the
 * question counters and fire the next event. The counters, the survey mode, the answer dictionary
 * and the button values are shared across these handlers, so the intro handler must run before any
 * question is answered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Models.SteadiPlus;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class STEADIPlusViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Survey mode, chosen again on each intro. None means there is nothing to ask.
        /// ThreeQuestion walks the single survey in CheckInSurveyQuestions with fixed yes and no
        /// buttons. FollowUp walks every survey in DynamicCheckinSurveyQuestions, with answer
        /// buttons built from the data.
        /// </summary>
        private enum CheckinType
        {
            None,
            ThreeQuestion,
            FollowUp
        }

        private int nextButtonColumnSpan = 2;
        private readonly STEADIPlusStateMachine steadiPlusStateMachine;
        private readonly IDebugService _debugService;
        /// <summary>
        /// Answers keyed as Answer01, Answer02 and so on. It stays null until the intro handler
        /// creates it empty, and the post-results handler sends it.
        /// </summary>
        private Dictionary<string, int> surveyAnswerSet;
        /// <summary>
        /// Index into the Questions of the survey now held in CheckInSurveyQuestions; reset to 0
        /// whenever a follow-up moves on to its next survey.
        /// </summary>
        public int CurrentQuestion { get; set; }
        /// <summary>
        /// Index into DynamicCheckinSurveyQuestions for the follow-up survey being shown; only
        /// moves forward, and is reset on each intro.
        /// </summary>
        private int CurrentDynamicQuestion { get; set; }
        /// <summary>
        /// Direction flag passed to SlideAsync; every answer sets it to true before the next
        /// question slides in.
        /// </summary>
        public bool RightToLeft { get; set; } = false;
        private CheckinType checkinType = CheckinType.None;
        /// <summary>
        /// Set by the Not Today command and read when posting, where it marks the survey as
        /// skipped.
        /// </summary>
        private bool userSkippedCheckin = false;
        /// <summary>
        /// Answer values of the current follow-up question in button order, so index 0 belongs to
        /// Button1. Rebuilt for each question and read by the follow-up branch of every button
        /// command, where only a value of 1 counts as a positive answer.
        /// </summary>
        private List<int> buttonType;
        #region Bindings

        private SVGControl svgControl;
        public SVGControl SVGControl
        {
            get => svgControl;
            set => Set(ref svgControl, value);
        }
        private bool _showWelcomeIntro;
        public bool ShowWelcomeIntro
        {
            get => _showWelcomeIntro;
            set => Set(ref _showWelcomeIntro, value);
        }
        private string introText;
        public string IntroText
        {
            get => introText;
            set => Set(ref introText, value);
        }
        private string notTodayButtonText;
        public string NotTodayButtonText
        {
            get => notTodayButtonText;
            set => Set(ref notTodayButtonText, value);
        }
        private string nextButtonText;
        public string NextButtonText
        {
            get => nextButtonText;
            set => Set(ref nextButtonText, value);
        }
        private int nextButtonColumn;
        public int NextButtonColumn
        {
            get => nextButtonColumn;
            set => Set(ref nextButtonColumn, value);
        }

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

        private string questionText;
        public string QuestionText
        {
            get => questionText;
            set => Set(ref questionText, value);
        }
        private string explanationText;
        public string ExplanationText
        {
            get => explanationText;
            set => Set(ref explanationText, value);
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
        private bool hasExplanation;
        public bool HasExplanation
        {
            get => hasExplanation;
            set => Set(ref hasExplanation, value);
        }

        public string ExplanationTitle => AppResources.STEADI_ExplanationTitle;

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

        #endregion

        /// <summary>
        /// Subscribes the four state handlers only when a machine is given; Dispose removes the
        /// same handlers.
        /// </summary>
        public STEADIPlusViewModel(STEADIPlusStateMachine stateMachine, IDataCache dataCache, IDebugService debugService, IEventService eventService,
                                   BranelinCloudAPI branelinCloudApi, IPopupService popupService, ISoundService soundService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;
            if (stateMachine != null)
            {
                stateMachine.OnIntroState += StateMachine_OnIntroState;
                stateMachine.OnSTEADIPlus += StateMachine_OnSTEADIPlus;
                stateMachine.OnPostResults += StateMachine_OnPostResults;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                steadiPlusStateMachine = stateMachine;
            }
        }

        #region Command Functions for Binding
        private bool executing = false;
        /// <summary>
        /// CanExecute reads the executing flag, which PerformNotToday holds true while it fires the
        /// Skip event.
        /// </summary>
        private Command notTodayCommand;
        public ICommand NotTodayCommand => notTodayCommand ?? (notTodayCommand = new Command(PerformNotToday, () => !executing));
        public ICommand NextCommand => new AsyncCommand(ExecuteNextCommandAsync);
        
        /// <summary>
        /// Only advances the sub-machine; what the screen shows next depends on the state the
        /// machine is in.
        /// </summary>
        private async Task ExecuteNextCommandAsync()
        {
            await steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
        

        /// <summary>
        /// In three-question mode the first button is Yes: it stores 1 and counts as positive. In
        /// follow-up mode it stores the value of the first answer and treats only a value of 1 as
        /// positive. SaveResults must run before the answer handler because it keys the answer by
        /// CurrentQuestion, which the handler then increments.
        /// </summary>
        public ICommand Button1Command => new Command(() =>
        {
            if (checkinType != CheckinType.FollowUp)
            {
                SaveResults(1);
                PositiveAnswer();
            }
            else
            {
                SaveResults(buttonType[0]);
                if (buttonType[0] == 1)
                {
                    PositiveAnswer();
                }
                else
                {
                    NegativeAnswer();
                }
            }
        });
        /// <summary>
        /// In three-question mode the second button is No, storing 0 and counting as negative; in
        /// follow-up mode it behaves like the first button but reads buttonType[1].
        /// </summary>
        public ICommand Button2Command => new Command(() =>
        {
            if (checkinType != CheckinType.FollowUp)
            {
                SaveResults(0);
                NegativeAnswer();
            }
            else
            {
                SaveResults(buttonType[1]);
                if (buttonType[1] == 1)
                {
                    PositiveAnswer();
                }
                else
                {
                    NegativeAnswer();
                }
            }
        });
        /// <summary>
        /// Buttons three to five are only used for follow-up questions, so outside that mode they
        /// do nothing. Each reads its own slot of buttonType, which holds a value only when the
        /// question has that many answers.
        /// </summary>
        public ICommand Button3Command => new Command(() =>
        {
            if (checkinType == CheckinType.FollowUp)
            {
                SaveResults(buttonType[2]);
                if (buttonType[2] == 1)
                {
                    PositiveAnswer();
                }
                else
                {
                    NegativeAnswer();
                }
            }
        });
        public ICommand Button4Command => new Command(() =>
        {
            if (checkinType == CheckinType.FollowUp)
            {
                SaveResults(buttonType[3]);
                if (buttonType[3] == 1)
                {
                    PositiveAnswer();
                }
                else
                {
                    NegativeAnswer();
                }
            }
        });
        public ICommand Button5Command => new Command(() =>
        {
            if (checkinType == CheckinType.FollowUp)
            {
                SaveResults(buttonType[4]);
                if (buttonType[4] == 1)
                {
                    PositiveAnswer();
                }
                else
                {
                    NegativeAnswer();
                }
            }
        });



        /// <summary>
        /// Moves past the answered question. When the current survey has no more questions, a
        /// follow-up with surveys left resets CurrentQuestion and asks the first question of the
        /// next survey; any other case fires NextState to leave the questions. Example: a follow-up
        /// with two surveys, the first with three questions. Answering the third gives
        /// CurrentQuestion 3, which reaches the count of 3, so CurrentDynamicQuestion becomes 1.
        /// That is still below QuestionCount of 2, so the second survey starts at question 0.
        /// </summary>
        private void PositiveAnswer()
        {
            CurrentQuestion++;
            RightToLeft = true;
            if (CurrentQuestion >= _dataCache.CheckInSurveyQuestions.Questions.Count)
            {
                CurrentDynamicQuestion++;
                // In follow-up mode QuestionCount holds the number of surveys, as set when a
                // question is shown, so this compares survey positions rather than question
                // positions.
                if (checkinType == CheckinType.FollowUp && CurrentDynamicQuestion < QuestionCount)
                {
                    CurrentQuestion = 0;
                    steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion);
                }
                else
                {
                    steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
            }
            else
            {
                steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion);
            }
        }
        /// <summary>
        /// Same flow as PositiveAnswer, with one extra rule for follow-ups: a negative answer
        /// inside the survey coded MES_F_001_1 ends that survey early. Its remaining questions are
        /// skipped and the flow goes on to the next survey or to NextState.
        /// </summary>
        private void NegativeAnswer()
        {
            CurrentQuestion++;
            RightToLeft = true;
            if (CurrentQuestion >= _dataCache.CheckInSurveyQuestions.Questions.Count)  //no more leg-up questions, check if we're done with dynamic followups
            {
                CurrentDynamicQuestion++;
                if (checkinType == CheckinType.FollowUp && CurrentDynamicQuestion < QuestionCount)
                {
                    CurrentQuestion = 0;
                    steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion);
                }
                else
                {
                    steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
            }
            else
            {
                //some followup surveys don't have the trip flag question, so check that too.
                if (checkinType == CheckinType.FollowUp && _dataCache.DynamicCheckinSurveyQuestions[CurrentDynamicQuestion].SurveyCode == "MES_F_001_1")
                {
                    // The check above read the survey that was just answered, before this index
                    // moves; moving it here drops the rest of that survey's questions.
                    CurrentDynamicQuestion++;
                    if (CurrentDynamicQuestion < QuestionCount)
                    {
                        CurrentQuestion = 0;
                        steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion);
                    }
                    else
                    {
                        steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                    }
                }
                else
                {
                    steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.NextQuestion);
                }
            }
        }
        /// <summary>
        /// Not Today Command
        /// </summary>
        private async void PerformNotToday()
        {
            // Blocks the Not Today command from running again while the Skip event is being fired.
            executing = true;
            notTodayCommand?.ChangeCanExecute();
            // Set before firing Skip so that the post-results handler, when the machine reaches
            // it, reports the survey as skipped.
            userSkippedCheckin = true;
            await steadiPlusStateMachine.SubMachineStates.Fire(STEADIPlusStateMachine.STEADIPlusStateEvent.Skip);
            executing = false;
            notTodayCommand?.ChangeCanExecute();
        }

        #endregion

        #region Methods of state machine

        #region State Machine Methods

        private async void StateMachine_OnIntroState(object sender, EventArgs e)
        {
            // The mode is reset on every entry, so it comes only from the survey data present at
            // this moment.
            checkinType = CheckinType.None;
            var showWelcome = false;

            //load button styles.
            Application.Current.Resources.TryGetValue("PrimaryButton", out var style);

            // Intro layout: Not Today is shown, and Next uses the PrimaryButton style from the
            // application resources, placed at column 2 with a span of 2.
            NotTodayButtonText = AppResources.Checkin_NotToday;
            ShowNotTodayButton = true;
            NextButtonStyle = (Style)style;
            NextButtonColumn = 2;
            NextButtonColumnSpan = 2;
            NextButtonText = AppResources.Checkin_Ok;

            // A follow-up list takes precedence over the single survey when both are loaded.
            if (_dataCache.DynamicCheckinSurveyQuestions != null)
            {
                checkinType = CheckinType.FollowUp;
            }
            else if (_dataCache.CheckInSurveyQuestions != null)
            {
                checkinType = CheckinType.ThreeQuestion; //default type of check-in
            }

            if (checkinType == CheckinType.ThreeQuestion || checkinType == CheckinType.FollowUp)// has 3-question checkin to show
            {
                // A fresh answer set and zeroed counters on each entry keep answers from an
                // earlier pass out of this one.
                surveyAnswerSet = new Dictionary<string, int>();
                CurrentQuestion = 0;
                CurrentDynamicQuestion = 0;
                if (showWelcome)
                {
                    ShowWelcomeIntro = false;
                    await steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                }
                else
                {
                    // Shows the welcome with its sound and graphic. The intro text template has
                    // its [RET] markers turned into blank lines, and its format placeholder is
                    // filled with the follow-up or the three-question wording.
                    ShowWelcomeIntro = true;
                    _soundService.PlaySound("BranelinMoment.mp3");
                    SVGServices.LoadImageFromFile(svgControl, "RenneDex.Graphics.TrendLine2020.svg", (Color)Application.Current.Resources["branelin_blue"]);
                    var introFmt = AppResources.Checkin_IntroText.Replace("[RET]", "\r\n\r\n");
                    if (checkinType == CheckinType.FollowUp)
                        IntroText = String.Format(CultureInfo.CurrentCulture, introFmt, AppResources.STEADIPlus_FollowupQs);
                    else
                        IntroText = String.Format(CultureInfo.CurrentCulture, introFmt, AppResources.STEADIPlus_3QS);
                    NextButtonText = AppResources.Checkin_NextButton;
                }

            }
            else //if there's no checkin, exit state machine
            {
                // With no survey data at all, the check-in is bypassed by advancing the outer
                // Branelin state machine rather than this sub-machine.
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void StateMachine_OnSTEADIPlus(object sender, EventArgs e)
        {
            // In follow-up mode the progress values count surveys, not questions. The current
            // dynamic survey is copied into CheckInSurveyQuestions so the answer handlers,
            // SaveResults and the post-results handler all read the survey being shown. For
            // example, with three follow-up surveys and the second one showing, QuestionIndex is 1
            // and QuestionCount is 3.
            if (checkinType == CheckinType.FollowUp)
            {
                QuestionIndex = CurrentDynamicQuestion;
                QuestionCount = _dataCache.DynamicCheckinSurveyQuestions.Count;
                _dataCache.CheckInSurveyQuestions = _dataCache.DynamicCheckinSurveyQuestions[CurrentDynamicQuestion];
            }
            else
            {
                QuestionIndex = CurrentQuestion;
                QuestionCount = _dataCache.CheckInSurveyQuestions.Questions.Count;
            }
            // The first slide runs before the question text and buttons change and the second runs
            // after, so the new content is set between the two.
            if (SlideAsync != null)
            {
                await SlideAsync(true, RightToLeft).ConfigureAwait(true);
            }
            // Text and explanation come from CheckInSurveyQuestions at CurrentQuestion; a null or
            // empty explanation hides the explanation area and leaves ExplanationText as it was.
            QuestionText = _dataCache.CheckInSurveyQuestions.Questions[CurrentQuestion].Text;
            if (string.IsNullOrEmpty(_dataCache.CheckInSurveyQuestions.Questions[CurrentQuestion].Explanation))
            {
                HasExplanation = false;
            }
            else
            {
                HasExplanation = true;
                ExplanationText = _dataCache.CheckInSurveyQuestions.Questions[CurrentQuestion].Explanation;
            }
            // The optional labels are cleared first so a question with fewer answers doesn't keep
            // labels from the previous one; the visibility flags below depend on these labels
            // being non-empty.
            Button3 = String.Empty;
            Button4 = String.Empty;
            Button5 = String.Empty;
            if (checkinType == CheckinType.FollowUp)
            {
                // Each answer adds its value to buttonType and its text to the button at the same
                // position. Answers past the fifth still add a value but get no button.
                int i = 0;
                buttonType = new List<int>();
                foreach (var answer in _dataCache.CheckInSurveyQuestions.Questions[CurrentQuestion].Answers)
                {
                    buttonType.Add(answer.value);
                    switch (i)      //i = "number" button - 0=button1, 1=button2, 2=button3, 3=button4, 4=button5 - we're assuming there are never going to be more than 5 buttons on these questions
                    {
                        case 0:
                            Button1 = answer.text;
                            break;
                        case 1:
                            Button2 = answer.text;
                            break;
                        case 2:
                            Button3 = answer.text;
                            break;
                        case 3:
                            Button4 = answer.text;
                            break;
                        case 4:
                            Button5 = answer.text;
                            break;
                    }
                    i++;
                }
            }
            else     //backup - we're always using the dynamic method now, but we'll keep this as backup
            {
                // These fixed yes and no labels match the 1 and 0 values that the first two button
                // commands store in this mode.
                Button1 = AppResources.STEADI_YES;
                Button2 = AppResources.STEADI_NO;
            }
            Button3Visible = !String.IsNullOrEmpty(Button3);
            Button4Visible = !String.IsNullOrEmpty(Button4);
            Button5Visible = !String.IsNullOrEmpty(Button5);
            if (SlideAsync != null)
            {
                await SlideAsync(false, RightToLeft).ConfigureAwait(true);
            }

        }

        private async void StateMachine_OnPostResults(object sender, EventArgs e)
        {
            // In follow-up mode CheckInSurveyQuestions holds the last survey shown, so its id and
            // code are posted; the first dynamic survey is used only when no single survey is set.
            var questions = _dataCache.CheckInSurveyQuestions ?? _dataCache.DynamicCheckinSurveyQuestions?.FirstOrDefault();
            // Without survey data nothing is posted; the event is logged with the user id, and the
            // flow still moves on.
            if (questions == null)
            {
                _debugService.TrackEvent("STEADIPlusViewModel tried to post with no question data.", new Dictionary<string, string> { { "UserID", _dataCache.Me?.Id } });
                await steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                return;
            }
            var surveyCode = questions.SurveyCode;
            // Follow-up codes lose their last underscore part, so MES_F_001_2 is sent as
            // MES_F_001.
            if (surveyCode.Contains("MES_F"))
            {
                surveyCode = surveyCode.Substring(0, surveyCode.LastIndexOf('_'));  //strip the _1 suffix because the pool request doesn't like it
            }
            await _popupService.ShowActivityPopup();
            // A skip is recorded both in IsSkipped and as the Skipped termination code; a missing
            // session part or user falls back to Guid.Empty.
            BranelinSessionSurvey thisSurvey = new BranelinSessionSurvey()
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty,
                ActivityAt = DateTimeOffset.Now,
                IsSkipped = userSkippedCheckin,
                SurveyCode = surveyCode,
                SurveyId = questions.Id,
                TerminationCode = userSkippedCheckin ? TerminationCode.Skipped : TerminationCode.Normal,
                UserId = _dataCache.Me == null ? Guid.Empty : _dataCache.Me.GuidId,

            };
            BranelinSessionPartResponse response;
            // A failure to load the answers is only logged, and the survey is still posted.
            try
            {
                thisSurvey.LoadAnswers(surveyAnswerSet);
            }
            catch (InvalidOperationException ex)
            {
                _debugService.TrackError(ex);
            }
            response = await _cloudApi.PostSurveyAsync(_dataCache.Token, thisSurvey);

            // The session moves on to its next part whether or not the post returned a response; a
            // null response leaves the upcoming blurbs and icon null.
            NextSessionPart();
            //setThis before HideActivityPopup, or it will fire the presentation.
            _dataCache.UpcomingBlurbs = response?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;
            await _popupService.HideActivityPopup();
            await steadiPlusStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Leaves this sub-flow by advancing the category state machine.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            await AutoFacResolver
                .Resolve<CategoryStateMachine>()
                .SubMachineStates
                .Fire(NTAStateEnums.StateEvent.NextState)
                .ConfigureAwait(true);
        }
        #endregion

        /// <summary>
        /// Saves the checkin results
        /// </summary>
        /// <param name="answer"></param>
        private void SaveResults(int answer)
        {
            // The key is chosen from the survey code and the index of the question being answered,
            // which is why the button commands call this before CurrentQuestion is incremented.
            var surveyAnswerKey = string.Empty;
            if (checkinType == CheckinType.FollowUp)
            {
                // Follow-up keys place each survey's answers in one shared Answer01 to Answer10
                // range. The MES_F_001_1 questions fill Answer01 to Answer03. MES_F_001_2 always
                // writes Answer04 and MES_F_001_3 always writes Answer05, whatever their question
                // index. Any other survey maps indexes 0 to 9 onto Answer01 to Answer10.
                switch (_dataCache.CheckInSurveyQuestions.SurveyCode)
                {
                    case "MES_F_001_1":
                        switch (CurrentQuestion)
                        {
                            case 0:
                                surveyAnswerKey = "Answer01";
                                break;
                            case 1:
                                surveyAnswerKey = "Answer02";
                                break;
                            case 2:
                                surveyAnswerKey = "Answer03";
                                break;
                        }
                        break;
                    case "MES_F_001_2":
                        surveyAnswerKey = "Answer04";
                        break;
                    case "MES_F_001_3":
                        surveyAnswerKey = "Answer05";
                        break;
                    default:
                        switch (CurrentQuestion)
                        {
                            case 0:
                                surveyAnswerKey = "Answer01";
                                break;
                            case 1:
                                surveyAnswerKey = "Answer02";
                                break;
                            case 2:
                                surveyAnswerKey = "Answer03";
                                break;
                            case 3:
                                surveyAnswerKey = "Answer04";
                                break;
                            case 4:
                                surveyAnswerKey = "Answer05";
                                break;
                            case 5:
                                surveyAnswerKey = "Answer06";
                                break;
                            case 6:
                                surveyAnswerKey = "Answer07";
                                break;
                            case 7:
                                surveyAnswerKey = "Answer08";
                                break;
                            case 8:
                                surveyAnswerKey = "Answer09";
                                break;
                            case 9:
                                surveyAnswerKey = "Answer10";
                                break;
                        }
                        break;
                }
            }
            else
            {
                // Three-question keys are the 1-based index padded to two digits, so question
                // index 0 gives Answer01 and index 9 gives Answer10.
                surveyAnswerKey = string.Format(CultureInfo.InvariantCulture, "Answer{0:D2}", CurrentQuestion + 1);
            }

            // The indexer overwrites an existing key, so a repeated key keeps only the latest
            // answer.
            surveyAnswerSet[surveyAnswerKey] = answer;
        }
        #endregion

        #region Dispose Work
        //Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribing stops the state machine's events from calling into this instance, and
            // stops the machine's event lists from keeping it reachable.
            if (disposing && steadiPlusStateMachine != null)
            {
                // free managed resources
                steadiPlusStateMachine.OnIntroState -= StateMachine_OnIntroState;
                steadiPlusStateMachine.OnSTEADIPlus -= StateMachine_OnSTEADIPlus;
                steadiPlusStateMachine.OnPostResults -= StateMachine_OnPostResults;
                steadiPlusStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
        #endregion
    }
}
