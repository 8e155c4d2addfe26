/*
 * Runs a short post-session questionnaire and posts the answers. The state machine raises one
 * event per step, and a handler here either skips the step by firing NextState or fills the
 * question text, button labels, visibility and answer slots. A button tap records the slot's
 * answer for the active question into the shared SessionFeedbackData.SessionFeedback, then
 * advances the machine. The post-results step turns those answers into a session feedback model
 * and sends it to the cloud API. It caches the returned blurbs for the blurb step and closes the
 * session on the done step if all exercises are finished. Init must run first, because it resets
 * the shared feedback and sets the question count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using Autofac;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RenneDex.StateMachine.PDEFStateMachine;
using BranelinPainLevel = RenneDex.Models.BranelinAPI.PainLevel;
using SessionFeedbackModel = RenneDex.DataAccess.Models.BranelinSession.BranelinSessionFeedback;
using RenneDex.Controls;

namespace RenneDex.ViewModels
{
    // Inside the namespace, so that it is found before the namespace RenneDex.Strings.
    using Strings = RenneDex.Strings.AppResources;

    /// <summary>
    /// One instance drives one feedback run. The view must assign QuestionScrollView before any
    /// state event arrives, because every question handler that is not skipping scrolls and
    /// refreshes it.
    /// </summary>
    public class PDEFViewModel : ViewModel, IDisposable
    {
        public BranelinScrollView QuestionScrollView;

        private readonly PDEFStateMachine _pdefStateMachine;
        private readonly IDebugService _debugService;
        private readonly Services.BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        /// <summary>
        /// True only after a pain answer above zero has fired the BodyPicker event. The button
        /// commands check it so they do not also fire NextState. Each question handler except the
        /// two fall follow-ups clears it again.
        /// </summary>
        private bool _isInSubStateMachine;
        /// <summary>
        /// Each question handler stores its own marker here: physical and pain 0, falls 2, clarify
        /// 3, medical 4. When a handler sees the marker of the question after it, the user has come
        /// back, and the slide runs left to right instead.
        /// </summary>
        private int _previousQuestion;
        private PDEFType _pdefType;
        /// <summary>
        /// Counts the numbered questions for this run: 1 for breathing, 2 on a first training day
        /// or second session, otherwise 3. The fall follow-up questions are not counted.
        /// </summary>
        private int _maxQuestions;

        /// <summary>
        /// IsExplanationVisible is derived from this value and has no setter of its own, so the
        /// change notification for it is raised here.
        /// </summary>
        private CurrentState ActiveState
        {
            get => _activeState;
            set
            {
                _activeState = value;
                NotifyPropertyChanged(nameof(IsExplanationVisible));
            }
        }

        /// <summary>
        /// Each button records whatever answer its slot holds for the current question, so the same
        /// button means different things on different questions. It fires NextState with the
        /// session type only if FillInData did not start the body picker flow.
        /// </summary>
        public ICommand Button1Command =>
            new AsyncCommand(async () =>
            {
                await FillInData(_button1Answer);

                if (!_isInSubStateMachine)
                    await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
            });

        public ICommand Button2Command =>
            new AsyncCommand(async () =>
            {
                // The Easy answer is assigned to button 2 only by the physical question. This
                // event is therefore tracked only when the user rates the exercises too easy.
                if (_button2Answer == ButtonAnswer.Easy)
                    _eventService.TrackEvent("app_link_tapped",
                        new Dictionary<string, object> {
                            { "screen", "PDEFView" },
                            { "type", "button" },
                            { "purpose", "Today's exercises were too easy." },
                            { "label", "Too easy" },
                        });

                await FillInData(_button2Answer);

                if (!_isInSubStateMachine)
                    await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
            });

        public ICommand Button3Command =>
            new AsyncCommand(async () =>
            {
                if (_button3Answer == ButtonAnswer.Hard)
                    _eventService.TrackEvent("app_link_tapped",
                        new Dictionary<string, object> {
                            { "screen", "PDEFView" },
                            { "type", "button" },
                            { "purpose", "Today's exercises were too hard." },
                            { "label", "Too hard" },
                        });

                await FillInData(_button3Answer);

                if (!_isInSubStateMachine)
                    await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
            });

        public ICommand Button4Command =>
            new AsyncCommand(async () =>
            {
                if (_button4Answer == ButtonAnswer.JustRight)
                    _eventService.TrackEvent("app_link_tapped",
                        new Dictionary<string, object> {
                            { "screen", "PDEFView" },
                            { "type", "button" },
                            { "purpose", "Today's exercises were just right." },
                            { "label", "Just right" },
                        });

                await FillInData(_button4Answer);

                if (!_isInSubStateMachine)
                    await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
            });

        public int QuestionCount
        {
            get => _questionCount;

            set => Set(ref _questionCount, value);
        }

        /// <summary>
        /// Index of the visible question. Handlers set it to 0 for physical, 1 for pain, 2 for
        /// falls, 3 and 4 for the fall follow-ups, each minus the gap between _maxQuestions and
        /// QuestionCount.
        /// </summary>
        public int Position
        {
            get => _position;

            set => Set(ref _position, value);
        }

        public string Question
        {
            get => _question;

            set => Set(ref _question, value);
        }

        public int QuestionMaxLines
        {
            get => _questionMaxLines;

            set => Set(ref _questionMaxLines, value);
        }

        public bool IsWhyAskVisible
        {
            get => _isWhyAskVisible;
            set => Set(ref _isWhyAskVisible, value);
        }

        public bool IsExplanationVisible => ActiveState == CurrentState.FallsFree;

        public string Button1Text
        {
            get => _button1Text;

            set => Set(ref _button1Text, value);
        }

        public bool Button1Visible
        {
            get => _button1Visible;

            set => Set(ref _button1Visible, value);
        }

        public string Button2Text
        {
            get => _button2Text;

            set => Set(ref _button2Text, value);
        }

        public bool Button2Visible
        {
            get => _button2Visible;

            set => Set(ref _button2Visible, value);
        }

        public string Button3Text
        {
            get => _button3Text;

            set => Set(ref _button3Text, value);
        }

        public bool Button3Visible
        {
            get => _button3Visible;

            set => Set(ref _button3Visible, value);
        }

        public string Button4Text
        {
            get => _button4Text;

            set => Set(ref _button4Text, value);
        }

        public bool Button4Visible
        {
            get => _button4Visible;

            set => Set(ref _button4Visible, value);
        }

        /// <summary>
        /// The style stays in place between questions. Every handler that needs the primary look
        /// must set it again after the falls question has switched it to the secondary style.
        /// </summary>
        public Style Button4Style
        {
            get => _button4Style;

            set => Set(ref _button4Style, value);
        }

        private CurrentState _activeState;

        /// <summary>
        /// These hold what each button means for the active question. They are rewritten by every
        /// question handler and read by the matching command.
        /// </summary>
        private ButtonAnswer _button1Answer;
        private ButtonAnswer _button2Answer;
        private ButtonAnswer _button3Answer;
        private ButtonAnswer _button4Answer;

        private int _questionCount;
        private int _position;
        private string _question;
        private bool _isWhyAskVisible;
        private string _button1Text;
        private bool _button1Visible;
        private string _button2Text;
        private bool _button2Visible;
        private string _button3Text;
        private bool _button3Visible;
        private string _button4Text;
        private bool _button4Visible;
        private Style _button4Style;

        /// <summary>
        /// Sent to SlideAsync as the slide direction for both the outgoing and the incoming
        /// question. True is the normal forward direction.
        /// </summary>
        private bool _rightToLeft = true;
        /// <summary>
        /// Pain, physical and falls questions use 5 lines. Clarify and medical raise it to 10 and
        /// 12 for their longer text.
        /// </summary>
        private int _questionMaxLines = 5;

        public PDEFViewModel(
            PDEFStateMachine stateMachine, Services.BranelinCloudAPI branelinCloudApi, IDebugService debugService,
            IPopupService popupService, IDataCache dataCache, IEventService eventService)
        {
            // With a null machine nothing is subscribed and _pdefStateMachine stays unset, so no
            // state events ever reach this view model.
            if (stateMachine != null)
            {
                stateMachine.OnPhysicalState += StateMachine_OnPhysicalTooEasy;
                stateMachine.OnPainState += StateMachine_OnPDEFStateP;
                stateMachine.OnFallsFreeState += StateMachine_OnPDEFStateF;
                stateMachine.OnClarifyFallState += StateMachine_OnPDEFClarifyFall;
                stateMachine.OnFallMedicalState += StateMachine_OnPDEFFallMedical;
                stateMachine.OnPostResults += StateMachine_OnPostResults;
                stateMachine.OnPostBlurbState += StateMachine_OnPostBlurb;
                stateMachine.OnDoneState += StateMachine_OnDone;

                _pdefStateMachine = stateMachine;
            }
            _debugService = debugService;
            _cloudApi = branelinCloudApi;
            _popupService = popupService;
            _dataCache = dataCache;
            _eventService = eventService;
        }

        /// <summary>
        /// Prepares a fresh run for the given session type. It must run before the machine raises
        /// its first question event, because the handlers read _pdefType and _maxQuestions.
        /// </summary>
        public void Init(PDEFType pdefType)
        {
            _pdefType = pdefType;

            // Breathing sessions skip the physical and falls questions, which leaves only pain. A
            // first day or second session skips falls, which leaves physical and pain. Otherwise
            // all three are asked.
            if (pdefType == PDEFType.Breathing)
            {
                _maxQuestions = 1;
                QuestionCount = 1;
            }
            else if (_dataCache.FirstDayOfTraining || _dataCache.TrainingSessionNumber == SessionNumber.Second)
            {
                _maxQuestions = 2;
                QuestionCount = _maxQuestions;
            }
            else
            {
                _maxQuestions = 3;
                QuestionCount = _maxQuestions;
            }

            Position = 0;
            _isInSubStateMachine = false;
            // Replaces the shared feedback object, so answers from an earlier run cannot leak into
            // this post.
            SessionFeedbackData.SessionFeedback = new Models.BranelinAPI.SessionFeedback();

            // The pain question expects the primary style on button 4, so it is set here as well
            // as in the pain handler.
            if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryButton", out var style))
            {
                Button4Style = (Style)style;
            }
        }

        /// <summary>
        /// Acts only during the fall medical question, the only one that sets IsWhyAskVisible. Taps
        /// at any other time do nothing.
        /// </summary>
        public async Task OnWhyWeAskTapped()
        {
            if (ActiveState == CurrentState.FallMedical)
            {
                await _popupService.DisplayMessage(
                    Strings.PDEF_WhyItMatters, Strings.Why_SeeDoctorAfterFall, Strings.Why_Ok,
                    null
                );
            }
        }

        #region State Machine
        /// <summary>
        /// First question: how hard the exercises felt. It offers three answers on buttons 2 to 4
        /// and hides button 1.
        /// </summary>
        private async void StateMachine_OnPhysicalTooEasy(object sender, EventArgs e)
        {
            // Breathing sessions have no physical question, so the machine is moved on to pain at
            // once and no fields change.
            if(_pdefType == PDEFType.Breathing)
            {
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
                return;
            }

            // Resets position, the back-navigation marker and the sub flow flag, so a rerun of
            // this step starts clean.
            Position = 0;
            _previousQuestion = 0;
            ActiveState = CurrentState.Physical;
            _isInSubStateMachine = false;
            Question = Strings.PDEF_PhysicalQuestion;
            QuestionScrollView.ScrollView.ScrollToAsync(0, 0,false);
            QuestionMaxLines = 5;

            Button1Visible = false;
            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = true;
            IsWhyAskVisible = false;

            Button2Text = Strings.EHPDEF_TooEasy;
            _button2Answer = ButtonAnswer.Easy;

            Button3Text = Strings.EHPDEF_TooHard;
            _button3Answer = ButtonAnswer.Hard;

            Button4Text = Strings.EHPDEF_JustRight;
            _button4Answer = ButtonAnswer.JustRight;

            QuestionScrollView.ForceUpdate(0);
        }

        /// <summary>
        /// Pain question. It always runs and offers four levels, with Severe on button 1 and None
        /// on button 4.
        /// </summary>
        private async void StateMachine_OnPDEFStateP(object sender, EventArgs e)
        {
            _rightToLeft = true;
            // A marker of 2 means the falls question was shown last, so the user is going back.
            // With a marker of 0 (coming from physical), the slide stays right to left.
            if (_previousQuestion == 2)
            {
                _rightToLeft = false;
            }

            // The old content slides out first, then the text and buttons change, then it slides
            // back in. This keeps the swap out of view.
            await SlideAsync.Invoke(true,_rightToLeft);

            // Reset Question Counter
            _previousQuestion = 0;

            // With QuestionCount equal to _maxQuestions, as Init sets it, the offset is zero and
            // pain shows at Position 1.
            Position = _pdefType == PDEFType.Breathing ? 0 : 1-(_maxQuestions - _questionCount);
            ActiveState = CurrentState.Pain;
            _isInSubStateMachine = false;
            Question = Strings.PDEF_PainQuestion;
            QuestionScrollView.ScrollView.ScrollToAsync(0, 0,false);
            QuestionMaxLines = 5;

            Button1Visible = true;
            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = true;
            IsWhyAskVisible = false;

            Button1Text = Strings.PDEF_SevereButton;
            _button1Answer = ButtonAnswer.Severe;

            Button2Text = Strings.PDEF_ModerateButton;
            _button2Answer = ButtonAnswer.Moderate;

            Button3Text = Strings.PDEF_MildButton;
            _button3Answer = ButtonAnswer.Mild;

            Button4Text = Strings.PDEF_NoneButton;
            _button4Answer = ButtonAnswer.None;

            if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryButton", out var style))
            {
                Button4Style = (Style)style;
            }

            await SlideAsync.Invoke(false, _rightToLeft);
            QuestionScrollView.ForceUpdate(0);
        }

        /// <summary>
        /// Falls question about the time since the last training. It runs only on regular sessions
        /// of later days, and only when a latest training date is known.
        /// </summary>
        private async void StateMachine_OnPDEFStateF(object sender, EventArgs e)
        {
            // Skip for breathing only sessions,
            // or if the user's first session, or if they are on their second session
            if (_dataCache.FirstDayOfTraining || _pdefType == PDEFType.Breathing ||
                _dataCache.TrainingSessionNumber == SessionNumber.Second)
            {
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
                return;
            }

            _rightToLeft = true;
            if (_previousQuestion == 3)
            {
                _rightToLeft = false;
            }

            await SlideAsync.Invoke(true, _rightToLeft);

            // Reset Question Counter
            _previousQuestion = 2;

            // Example: with 3 questions and QuestionCount 3, this gives Position 2, the last
            // numbered question.
            Position = 2 - (_maxQuestions - _questionCount);
            ActiveState = CurrentState.FallsFree;
            _isInSubStateMachine = false;
            // Without a latest training date the question text cannot be built. The step is
            // skipped after the slide-out animation has already run.
            var latestTraining = _dataCache.Me?.LatestTraining;
            if (!latestTraining.HasValue)
            {
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
                return;

            }
            var date = latestTraining.Value.Date;
            // The localized template gets the weekday, the month name in the current culture and
            // the day of the month.
            Question = string.Format(CultureInfo.CurrentCulture,Strings.PDEF_FallsQuestion, CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(date.DayOfWeek), CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month), date.Day);
            QuestionScrollView.ScrollView.ScrollToAsync(0, 0, false);
            QuestionMaxLines = 5;

            Button1Visible = true;
            Button2Visible = false;
            Button3Visible = false;
            Button4Visible = true;
            IsWhyAskVisible = false;

            Button1Text = Strings.PDEF_FallsNoButton;
            _button1Answer = ButtonAnswer.No;

            Button4Text = Strings.PDEF_FallsYesButton;
            _button4Answer = ButtonAnswer.Yes;

            // The Yes answer on button 4 gets the secondary style here. Later questions set the
            // primary style back themselves.
            if (Xamarin.Forms.Application.Current.Resources.TryGetValue("SecondaryButton", out var style))
            {
                Button4Style = (Style)style;
            }

            await SlideAsync.Invoke(false, _rightToLeft);
            QuestionScrollView.ForceUpdate(0);
        }

        /// <summary>
        /// Asked only after the user reported a fall, when the falls clarity feature flag is on. It
        /// lets the user say whether they were injured or did not fall after all.
        /// </summary>
        private async void StateMachine_OnPDEFClarifyFall(object sender, EventArgs e)
        {
            // A null IsFallsFree counts as falls-free, so this step is skipped when the falls
            // question was skipped or never answered.
            if (SessionFeedbackData.SessionFeedback.IsFallsFree.GetValueOrDefault(true)
                || !FeatureFlagsStore.IsFallsClarityEnabled)
            {
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
                return;
            }

            _rightToLeft = true;
            if (_previousQuestion == 4)
            {
                _rightToLeft = false;
            }

            await SlideAsync.Invoke(true, _rightToLeft);

            // Reset Question Counter
            _previousQuestion = 3;

            // Example: with 3 questions this is Position 3, beyond the counted questions.
            Position = 3 - (_maxQuestions - _questionCount);
            ActiveState = CurrentState.ClarifyFall;
            Question = Strings.PDEF_ClarifyFall;
            QuestionScrollView.ScrollView.ScrollToAsync(0, 0, false);
            QuestionMaxLines = 10;

            Button1Visible = true;
            Button2Visible = true;
            Button3Visible = false;
            Button4Visible = true;
            IsWhyAskVisible = false;

            Button1Text = Strings.PDEF_ClarifyFall_Injured;
            _button1Answer = ButtonAnswer.Injured;

            Button2Text = Strings.PDEF_ClarifyFall_NotInjured;
            _button2Answer = ButtonAnswer.NotInjured;

            Button4Text = Strings.PDEF_ClarifyFall_DidNotFall;
            _button4Answer = ButtonAnswer.No;

            if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryButton", out var style))
            {
                Button4Style = (Style)style;
            }

            await SlideAsync.Invoke(false, _rightToLeft);

            QuestionScrollView.ForceUpdate(0);
        }

        /// <summary>
        /// Asks whether medical help was needed after the fall. It uses the same skip rule as the
        /// clarify step, so answering "did not fall" there skips this step too.
        /// </summary>
        private async void StateMachine_OnPDEFFallMedical(object sender, EventArgs e)
        {
            // ClarifyFall's No answer sets IsFallsFree back to true, so this check skips the
            // medical question after it.
            if (SessionFeedbackData.SessionFeedback.IsFallsFree.GetValueOrDefault(true)
                || !FeatureFlagsStore.IsFallsClarityEnabled)
            {
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _pdefType);
                return;
            }

            _rightToLeft = true;
            if (_previousQuestion == 5)
            {
                _rightToLeft = false;
            }

            await SlideAsync.Invoke(true, _rightToLeft);

            // Reset Question Counter
            _previousQuestion = 4;

            Position = 4 - (_maxQuestions - _questionCount);
            ActiveState = CurrentState.FallMedical;
            Question = Strings.PDEF_FallMedical;
            QuestionScrollView.ScrollView.ScrollToAsync(0, 0, false);
            QuestionMaxLines = 12;

            Button1Visible = true;
            Button2Visible = false;
            Button3Visible = false;
            Button4Visible = true;
            // Only this question shows the "why we ask" link, which OnWhyWeAskTapped handles.
            IsWhyAskVisible = true;

            Button1Text = Strings.PDEF_FallMedical_Yes;
            _button1Answer = ButtonAnswer.Yes;

            Button4Text = Strings.PDEF_FallMedical_No;
            _button4Answer = ButtonAnswer.No;

            // Button4Style is not set here, so this question keeps the primary style the clarify
            // step applied.
            await SlideAsync.Invoke(false, _rightToLeft);

            QuestionScrollView.ForceUpdate(0);
        }

        /// <summary>
        /// Builds and posts the feedback, stores the reply for the blurb step and then advances. An
        /// activity popup is shown for the whole call.
        /// </summary>
        private async void StateMachine_OnPostResults(object sender, EventArgs e)
        {
            try
            {
                // When no user is cached, UserId keeps whatever value the fresh SessionFeedback
                // had.
                if (_dataCache.Me != null)
                {
                    SessionFeedbackData.SessionFeedback.UserId = Guid.Parse(_dataCache.Me.Id);
                }

                SessionFeedbackData.SessionFeedback.FeedbackTime = DateTime.Now;
                SessionFeedbackData.SessionFeedback.SoftwareVersion = ReflectionStuff.SoftwareVersion();

                await _popupService.ShowActivityPopup(false, false);

                // Fall answers are copied as they stand, so null fields mean the question was
                // skipped or answered falls-free.
                var sessionFeedback = new SessionFeedbackModel
                {
                    BranelinSessionId = _dataCache.BranelinSessionId,
                    FeedbackAt = DateTimeOffset.Now,
                    FeedbackMode = DataAccess.Enums.FeedbackMode.Daily,
                    IsFallsFree = SessionFeedbackData.SessionFeedback.IsFallsFree,
                    ClarifyFallInjury = SessionFeedbackData.SessionFeedback.ClarifyFallInjury,
                    ClarifyFallMedicalHelp = SessionFeedbackData.SessionFeedback.ClarifyFallMedicalHelp,
                };

                // The pain level is always sent, even as None. The body-area details below are
                // copied only when a pain level above zero was chosen.
                sessionFeedback.PainFeedback = new()
                {
                    PainLevel = SessionFeedbackData.SessionFeedback.PainFeedback.BranelinSessionPainLevel()
                };
                // Example: Mild decodes to 1, so the body-area fields from the picker are copied.
                // None decodes to 0, and only the level is sent.
                if (SessionFeedbackData.SessionFeedback.PainLevel > 0)
                {
                    sessionFeedback.PainFeedback.Id = SessionFeedbackData.SessionFeedback.PainFeedback.Id;
                    sessionFeedback.PainFeedback.UserId = _dataCache.Me?.GuidId ?? default(Guid);

                    sessionFeedback.PainFeedback.PainBack = SessionFeedbackData.SessionFeedback.PainFeedback.PainBack;
                    sessionFeedback.PainFeedback.PainBackUpper = SessionFeedbackData.SessionFeedback.PainFeedback.PainBackUpper;
                    sessionFeedback.PainFeedback.PainBackLower = SessionFeedbackData.SessionFeedback.PainFeedback.PainBackLower;

                    sessionFeedback.PainFeedback.PainHip = SessionFeedbackData.SessionFeedback.PainFeedback.PainHip;
                    sessionFeedback.PainFeedback.PainHipLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainHipLeft;
                    sessionFeedback.PainFeedback.PainHipRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainHipRight;

                    sessionFeedback.PainFeedback.PainLeg = SessionFeedbackData.SessionFeedback.PainFeedback.PainLeg;
                    sessionFeedback.PainFeedback.PainLegUpper = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegUpper;
                    sessionFeedback.PainFeedback.PainLegUpperLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegUpperLeft;
                    sessionFeedback.PainFeedback.PainLegUpperRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegUpperRight;
                    sessionFeedback.PainFeedback.PainLegLower = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegLower;
                    sessionFeedback.PainFeedback.PainLegLowerLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegLowerLeft;
                    sessionFeedback.PainFeedback.PainLegLowerRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainLegLowerRight;

                    sessionFeedback.PainFeedback.PainKnee = SessionFeedbackData.SessionFeedback.PainFeedback.PainKnee;
                    sessionFeedback.PainFeedback.PainKneeLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainKneeLeft;
                    sessionFeedback.PainFeedback.PainKneeRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainKneeRight;

                    sessionFeedback.PainFeedback.PainAnkle = SessionFeedbackData.SessionFeedback.PainFeedback.PainAnkle;
                    sessionFeedback.PainFeedback.PainAnkleLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainAnkleLeft;
                    sessionFeedback.PainFeedback.PainAnkleRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainAnkleRight;

                    sessionFeedback.PainFeedback.PainFoot = SessionFeedbackData.SessionFeedback.PainFeedback.PainFoot;
                    sessionFeedback.PainFeedback.PainFootLeft = SessionFeedbackData.SessionFeedback.PainFeedback.PainFootLeft;
                    sessionFeedback.PainFeedback.PainFootRight = SessionFeedbackData.SessionFeedback.PainFeedback.PainFootRight;

                    sessionFeedback.PainFeedback.PainOther = SessionFeedbackData.SessionFeedback.PainFeedback.PainOther;
                }

                // Physical and cognitive ratings are sent only when that question was answered, as
                // the decoded long cast to UserDifficulty. Example: JustRight is sent as 5.
                if (SessionFeedbackData.SessionFeedback.PhysicalSubjective.HasValue)
                {
                    sessionFeedback.PhysicalSubjective = (UserDifficulty)SessionFeedbackData.SessionFeedback.PhysicalSubjective!.Value;
                }

                if (SessionFeedbackData.SessionFeedback.CognitiveSubjective.HasValue)
                {
                    sessionFeedback.CognitiveSubjective = (UserDifficulty)SessionFeedbackData.SessionFeedback.CognitiveSubjective!.Value;
                }

                var response = await _cloudApi.PostSessionFeedbackAsync(_dataCache.Token, sessionFeedback);

                // A null response clears the cached blurbs and icon and turns the NPS request off,
                // so the blurb step shows nothing.
                _dataCache.UpcomingBlurbs = response?.BlurbModels;
                _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;

                _dataCache.NpsRequest = response?.IsPostFeedBackNPSRequestEnabled ?? false;

                // Fired with no session type, unlike the question handlers.
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            catch (NullReferenceException nullExp)
            {
                // A NullReferenceException during building or posting is logged with the user id
                // and stack traces. The flow still advances, so the user is not stuck on this
                // step.
                _debugService?.TrackError(nullExp, new()
                {
                    {"USERID", _dataCache.Me?.Id},
                    {"Stack trace", nullExp.StackTrace},
                    {"InnerException Stack", nullExp.InnerException?.StackTrace}
                });
                await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            finally
            {
                // Runs on success and on the caught failure, so the activity popup always closes.
                await _popupService.HideActivityPopup();
            }
        }

        /// <summary>
        /// Shows the blurbs the post returned and waits until the user has finished them. On a
        /// first training day with exactly one session so far today, it branches to the balance
        /// commitment step instead of NextState.
        /// </summary>
        private async Task StateMachine_OnPostBlurb(object sender, object keepBlurbs)
        {
            if (_dataCache.UpcomingBlurbs != null && _dataCache.UpcomingBlurbs.Any())
            {
                // The list is copied so that clearing the cached list below does not empty the
                // list handed to the popup.
                var blurbs = new List<BlurbModel>(_dataCache.UpcomingBlurbs);

                blurbs.ForEach(ub =>
                {
                    // Blurbs without their own next-action text get the default label before
                    // display.
                    if (string.IsNullOrWhiteSpace(ub.NextActionText))
                        ub.NextActionText = Strings.Blurb_DefaultNext;
                });

                // Replaced on each run so the await below waits for this popup's completion and
                // not an earlier one.
                blurbsComplete = new();

                // The show and close data are passed only when they have entries, otherwise null.
                await _popupService.ShowPopupBlurb(blurbs, _dataCache.UpcomingBlurbDefaultIcon, null,
                    NTAStateEnums.StateEvent.NextState, 0, BlurbsComplete, TextAlignment.Center, onShowEventData: _dataCache.UpcomingBlurbCtShowData?.Count > 0 ? _dataCache.UpcomingBlurbCtShowData : null, onCloseEventData: _dataCache.UpcomingBlurbCtCloseData?.Count>0?_dataCache.UpcomingBlurbCtCloseData:null);

                // The cache is cleared only when keepBlurbs is the boolean false. A true value or
                // any non-boolean value keeps the blurbs cached.
                if (keepBlurbs is bool keepBlurbsBool && !keepBlurbsBool)
                {
                    _dataCache.UpcomingBlurbs.Clear();
                }

                await blurbsComplete.Task;
            }

            // add commitment based on how many sessions today
            if (_dataCache.FirstDayOfTraining)
            {
                // The session service is resolved from the container here rather than injected,
                // and used only on a first training day.
                var branelinSessionService = AutoFacResolver.Resolve<IBranelinSessionService>();

                var sessionStatus = await branelinSessionService.GetSessionStatus(_dataCache.Token);
                // Example: after the first session of the day, SessionsPerformedToday is 1 and the
                // commitment step follows. After a second session, NextState is fired instead.
                if (sessionStatus.SessionsPerformedToday == 1)
                {
                    await _pdefStateMachine.SubMachineStates.Fire(PDEFStateEvent.BalanceCommitment);
                    return;
                }
            }

            await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Last step. It closes the cloud session once every exercise of the training level has
        /// been done, then advances the machine.
        /// </summary>
        private async void StateMachine_OnDone(object sender, EventArgs e)
        {
            var currentExerciseIndex = _dataCache.CurrentExerciseIndex;
            // Count is nullable here. If the user, training level or exercise list is missing, the
            // comparison is false and the session stays open. Example: 6 exercises and index 6
            // closes it.
            if (currentExerciseIndex >= _dataCache.Me?.RtTrainingLevel?.Exercises?.Count)
            {
                await HttpServiceUtils.CloseCurrentSession(_cloudApi);
            }

            await _pdefStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
        #endregion

        /// <summary>
        /// Writes the tapped answer into the field for the active question in the shared feedback
        /// object. For pain above zero it also starts the body picker sub flow.
        /// </summary>
        private async Task FillInData(ButtonAnswer buttonAnswer)
        {
            switch (ActiveState)
            {
                case CurrentState.Physical:
                    // Physical rating: Easy is stored as 0, JustRight as 5 and Hard as 10.
                    long physicalAnswer = DecodeAnswer(buttonAnswer);

                    SessionFeedbackData.SessionFeedback.PhysicalSubjective = physicalAnswer;
                    break;
                case CurrentState.Cognitive:
                    SessionFeedbackData.SessionFeedback.CognitiveSubjective = DecodeAnswer(buttonAnswer);
                    break;
                case CurrentState.Pain:
                    long painAnswer = DecodeAnswer(buttonAnswer);

                    SessionFeedbackData.SessionFeedback.PainLevel = painAnswer;
                    // Both the numeric level and the new pain feedback object are replaced, which
                    // drops any body areas picked earlier in this run.
                    SessionFeedbackData.SessionFeedback.PainFeedback = new(){ PainLevel = DecodeAnswerNew(buttonAnswer) };

                    // Setting the flag before firing BodyPicker stops the tapped button's command
                    // from also firing NextState.
                    if (painAnswer > 0)
                    {
                        _isInSubStateMachine = true;
                        await _pdefStateMachine.SubMachineStates.Fire(PDEFStateEvent.BodyPicker);
                    }
                    break;
                case CurrentState.FallsFree:
                    // Any answer except Yes means falls-free.
                    var fallsFree = buttonAnswer != ButtonAnswer.Yes;
                    // When the clarity flag is off, a Yes must be confirmed in a dialog, and
                    // declining it counts as falls-free. When the flag is on, Yes is kept and the
                    // clarify step follows.
                    if (buttonAnswer == ButtonAnswer.Yes && !FeatureFlagsStore.IsFallsClarityEnabled)
                    {
                        var result = await _popupService.DisplayMessage(
                        Strings.PDEF_FallsFreeConfirm_Title,
                        Strings.PDEF_FallsFreeConfirm_Msg,
                        Strings.PDEF_FallsFreeConfirm_Yes,
                        Strings.PDEF_FallsFreeConfirm_No,
                        false);
                        fallsFree = !result;
                    }

                    SessionFeedbackData.SessionFeedback.IsFallsFree = fallsFree;
                    // A falls-free answer clears both follow-up answers, so stale values from an
                    // earlier Yes are not posted.
                    if (fallsFree)
                    {
                        SessionFeedbackData.SessionFeedback.ClarifyFallInjury = null;
                        SessionFeedbackData.SessionFeedback.ClarifyFallMedicalHelp = null;
                    }

                    break;
                case CurrentState.ClarifyFall:
                    // Injured and NotInjured set only the injury answer. The medical question is
                    // asked next.
                    if (buttonAnswer == ButtonAnswer.Injured)
                        SessionFeedbackData.SessionFeedback.ClarifyFallInjury = true;
                    else if (buttonAnswer == ButtonAnswer.NotInjured)
                        SessionFeedbackData.SessionFeedback.ClarifyFallInjury = false;
                    else if (buttonAnswer == ButtonAnswer.No)
                    {
                        // "Did not fall" undoes the earlier fall report, so it is posted as
                        // falls-free with no follow-up data.
                        SessionFeedbackData.SessionFeedback.ClarifyFallInjury = null;
                        SessionFeedbackData.SessionFeedback.ClarifyFallMedicalHelp = null;
                        SessionFeedbackData.SessionFeedback.IsFallsFree = true;
                    }
                    break;
                case CurrentState.FallMedical:
                    if (buttonAnswer == ButtonAnswer.Yes)
                        SessionFeedbackData.SessionFeedback.ClarifyFallMedicalHelp = true;
                    else if (buttonAnswer == ButtonAnswer.No)
                        SessionFeedbackData.SessionFeedback.ClarifyFallMedicalHelp = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps buttons to the numbers stored for pain (0 to 3) and for difficulty (0, 5, 10). Any
        /// other answer, such as Yes or No, gives 999.
        /// </summary>
        private long DecodeAnswer(ButtonAnswer buttonAnswer)
        {
            return buttonAnswer switch
            {
                ButtonAnswer.None => 0,
                ButtonAnswer.Mild => 1,
                ButtonAnswer.Moderate => 2,
                ButtonAnswer.Severe => 3,
                ButtonAnswer.Easy => 0,
                ButtonAnswer.JustRight => 5,
                ButtonAnswer.Hard => 10,
                _ => 999
            };
        }

        /// <summary>
        /// Maps only the four pain answers. Every other answer falls back to None.
        /// </summary>
        private BranelinPainLevel DecodeAnswerNew(ButtonAnswer buttonAnswer)
        {
            return buttonAnswer switch
            {
                ButtonAnswer.None => BranelinPainLevel.None,
                ButtonAnswer.Mild => BranelinPainLevel.Mild,
                ButtonAnswer.Moderate => BranelinPainLevel.Moderate,
                ButtonAnswer.Severe => BranelinPainLevel.Severe,
                _ => BranelinPainLevel.None
            };
        }

        #region IDisposable
        /// <summary>
        /// Standard dispose pattern. There is no finalizer logic, so suppressing finalization only
        /// skips the runtime's finalizer queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes all eight handlers so the state machine no longer calls into or holds a
        /// reference to this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _pdefStateMachine != null)
            {
                _pdefStateMachine.OnPhysicalState -= StateMachine_OnPhysicalTooEasy;
                _pdefStateMachine.OnPainState -= StateMachine_OnPDEFStateP;
                _pdefStateMachine.OnFallsFreeState -= StateMachine_OnPDEFStateF;
                _pdefStateMachine.OnClarifyFallState -= StateMachine_OnPDEFClarifyFall;
                _pdefStateMachine.OnFallMedicalState -= StateMachine_OnPDEFFallMedical;
                _pdefStateMachine.OnPostResults -= StateMachine_OnPostResults;
                _pdefStateMachine.OnPostBlurbState -= StateMachine_OnPostBlurb;
                _pdefStateMachine.OnDoneState -= StateMachine_OnDone;
            }
        }
        #endregion

        // Utilities
        private enum CurrentState
        {
            /// <summary>
            /// The question currently shown, set by each question handler and used by FillInData to
            /// decide which field the answer goes to.
            /// </summary>
            Physical,
            Cognitive,
            Pain,
            FallsFree,
            ClarifyFall,
            FallMedical,
        }

        // Utilities
        private enum ButtonAnswer
        {
            /// <summary>
            /// The answer a button stands for. Its meaning depends on the active question, and No
            /// is used both for "did not fall" and for "no medical help". DecodeAnswer maps these
            /// values by name, not by their order.
            /// </summary>
            Severe,
            Moderate,
            Mild,
            None,
            Yes,
            No,
            Easy,
            Hard,
            JustRight,
            Injured,
            NotInjured,
        }
    }
}
