/*
 * Runs the color-word game as a set of handlers driven by a state machine. The load state builds
 * 100 generated items, starts the overall timer and, for stability exercises, motion tracking. The
 * question state fills the four buttons from the current item and moves on to the answer state,
 * which enables the buttons and, in Hard style only, starts a half-second countdown. A button
 * press or a timeout scores the reply, advances currentQuestion and goes back to the question
 * state. Running out of items or time fires Done, a stop fires Stop, and the post-results state
 * saves the counts. The gameStopped flag and the questionTimer field are shared by every path and
 * checked before each transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;

using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;

using RenneDex.Strings;

using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.Models.CognitiveChallenges;

using RenneDex.Controls;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.ViewModels.Training;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// Each handler either fires the next state-machine event or ends the game, so one handler's
    /// work always leads into the next.
    /// </summary>
    public class StroopViewModel : TrainingCognitiveViewModel, IDisposable
    {
        readonly StroopStateMachine stroopStateMachine;
        readonly IDebugService _debugService;

        #region Fields
        /// <summary>
        /// Set from the load-state argument; its DualTaskCode chooses the item level and is sent
        /// with the results.
        /// </summary>
        PickerListItem selectedGame;

        /// <summary>
        /// Starts at 0 on load and is only compared with exercises.Count to decide whether another
        /// question may be shown.
        /// </summary>
        int currentExercise;
        /// <summary>
        /// Index into the generated item list; it goes up once per answered or timed-out question
        /// in NextQuestion.
        /// </summary>
        int currentQuestion;
        List<DataAccess.Models.Exercise> exercises;

        string dualTaskCode;
        /// <summary>
        /// Replaced with 15 on every load before progressDelta is worked out from it, so the 5 here
        /// is never used for a game.
        /// </summary>
        int _timeToAnswer = 5;

        /// <summary>
        /// Holds a single key, built in GenerateStroop; readers take the first key and stop.
        /// </summary>
        Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>> questionAndAnswers;

        AccelerometerTracking accelerometerTracking;

        /// <summary>
        /// Four entries, one for each button slot, read by the button commands and Reveal3QtAnswer
        /// at the same index.
        /// </summary>
        readonly List<AnswerType> correctAnswerList;

        /// <summary>
        /// Seconds left on the current question, lowered by QuestionTickInterval on each tick.
        /// </summary>
        double questionTime;
        /// <summary>
        /// Only created in Hard style; disposed and set to null before every move so no stale tick
        /// can act on the next question.
        /// </summary>
        Timer questionTimer;

        /// <summary>
        /// Full progress-bar width in device-independent units; progressDelta is how much of it one
        /// tick removes.
        /// </summary>
        double progressStart;
        double progressDelta;
        /// <summary>
        /// Must match the 500 ms period of questionTimer so questionTime counts real seconds.
        /// </summary>
        const double QuestionTickInterval = 0.5;

        /// <summary>
        /// Count of the first key's item list; once currentQuestion reaches it the game ends.
        /// </summary>
        int totalQuestions;

        int score;
        /// <summary>
        /// Raised when a question is shown, not when it is answered, so a question still on screen
        /// at a stop is counted as asked.
        /// </summary>
        int questionsAsked;

        /// <summary>
        /// Set by every stop path before the timers are torn down; NextQuestion, NextAnswers and
        /// OnTimerTick check it, so no further state event fires after a stop.
        /// </summary>
        bool gameStopped;
        #endregion  Fields

        #region Interface
        public ICommand Button1Command => new AsyncCommand(
            async () =>
            {
                // Stop the countdown first so a tick cannot reveal and advance the same question
                // that this press is already handling.
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                // correctAnswerList[0] belongs to the answer shown on button 1 in the question
                // state.
                if (AnswerType.Correct == correctAnswerList[0])
                {
                    score++;
                    PlayCorrectAnswerSound();
                }
                else
                {
                    DisableAllButtons();
                    // On a wrong answer, wait until only the correct button is left and the
                    // wrong-answer sound has played before moving on.
                    await Reveal3QtAnswer();
                }

                NextQuestion();
            }
        );

        public ICommand Button2Command => new AsyncCommand(
            async () =>
            {
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                if (AnswerType.Correct == correctAnswerList[1])
                {
                    score++;
                    PlayCorrectAnswerSound();
                }
                else
                {
                    DisableAllButtons();
                    await Reveal3QtAnswer();
                }

                NextQuestion();
            }
        );

        public ICommand Button3Command => new AsyncCommand(
            async () =>
            {
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                if (AnswerType.Correct == correctAnswerList[2])
                {
                    score++;
                    PlayCorrectAnswerSound();
                }
                else
                {
                    DisableAllButtons();
                    await Reveal3QtAnswer();
                }

                NextQuestion();
            }
        );

        public ICommand Button4Command => new AsyncCommand(
            async () =>
            {
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                if (AnswerType.Correct == correctAnswerList[3])
                {
                    score++;
                    PlayCorrectAnswerSound();
                }
                else
                {
                    DisableAllButtons();
                    await Reveal3QtAnswer();
                }

                NextQuestion();
            }
        );

        /// <summary>
        /// Builds the final stats by hand because the game ends early, then fires Stop rather than
        /// Done.
        /// </summary>
        public ICommand StopCommand => new AsyncCommand(
            async () =>
            {
                // Set before anything else so that ticks and pending moves that run during the
                // stop do nothing.
                gameStopped = true;

                StopAllTimers();

                CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                // Elapsed seconds are the assigned time minus what is left, e.g. assigned 120 with
                // 45 left gives 75.
                CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
                CurrentTriviaStats.QuestionsAsked = questionsAsked;
                CurrentTriviaStats.QuestionsCorrect = score;
                CurrentTriviaStats.TerminationCode = TerminationCode.Stopped;

                _soundService.PlayGameSound(GameSounds.Stop);

                await stroopStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
            }
        );

		private ImageSource thumbnail;
		public ImageSource Thumbnail
		{
			get => thumbnail;
			set => Set(ref thumbnail, value);
		}

		private SVGControl svgControl;
		public SVGControl SvgControl
		{
			get => svgControl;
			set => Set(ref svgControl, value);
		}

		private bool showPng;
		public bool ShowPng
		{
			get => showPng;
			set => Set(ref showPng, value);
		}

		private bool showSvg;
		public bool ShowSvg
		{
			get => showSvg;
			set => Set(ref showSvg, value);
		}

		private double progressWidth;
        public double ProgressWidth
        {
            get => progressWidth;
            set => Set(ref progressWidth, value);
        }
        private string questionText;
        public string QuestionText
        {
            get => questionText;
            set => Set(ref questionText, value);
        }
        private string questionSubText;
        public string QuestionSubText
        {
            get => questionSubText;
            set => Set(ref questionSubText, value);
        }
        private Color questionColor;
        public Color QuestionColor
        {
            get => questionColor;
            set => Set(ref questionColor, value);
        }
        private string button1Text;
        public string Button1Text
        {
            get => button1Text;
            set => Set(ref button1Text, value);
        }
        private Color button1TextColor;
        public Color Button1TextColor
        {
            get => button1TextColor;
            set => Set(ref button1TextColor, value);
        }
        private bool button1Visible;
        public bool Button1Visible
        {
            get => button1Visible;
            set => Set(ref button1Visible, value);
        }
        private string button2Text;
        public string Button2Text
        {
            get => button2Text;
            set => Set(ref button2Text, value);
        }
        private Color button2TextColor;
        public Color Button2TextColor
        {
            get => button2TextColor;
            set => Set(ref button2TextColor, value);
        }
        private bool button2Visible;
        public bool Button2Visible
        {
            get => button2Visible;
            set => Set(ref button2Visible, value);
        }
        private string button3Text;
        public string Button3Text
        {
            get => button3Text;
            set => Set(ref button3Text, value);
        }
        private Color button3TextColor;
        public Color Button3TextColor
        {
            get => button3TextColor;
            set => Set(ref button3TextColor, value);
        }
        private bool button3Visible;
        public bool Button3Visible
        {
            get => button3Visible;
            set => Set(ref button3Visible, value);
        }
        private string button4Text;
        public string Button4Text
        {
            get => button4Text;
            set => Set(ref button4Text, value);
        }
        private Color button4TextColor;
        public Color Button4TextColor
        {
            get => button4TextColor;
            set => Set(ref button4TextColor, value);
        }
        private bool button4Visible;
        public bool Button4Visible
        {
            get => button4Visible;
            set => Set(ref button4Visible, value);
        }
        private bool button1Enabled;
        public bool Button1Enabled
        {
            get => button1Enabled;
            set => Set(ref button1Enabled, value);
        }
        private bool button2Enabled;
        public bool Button2Enabled
        {
            get => button2Enabled;
            set => Set(ref button2Enabled, value);
        }
        private bool button3Enabled;
        public bool Button3Enabled
        {
            get => button3Enabled;
            set => Set(ref button3Enabled, value);
        }
        private bool button4Enabled;
        public bool Button4Enabled
        {
            get => button4Enabled;
            set => Set(ref button4Enabled, value);
        }
        #endregion  Interface

        #region Constructors
        /// <summary>
        /// The state machine may be null, in which case no handlers are attached and
        /// stroopStateMachine stays null.
        /// </summary>
        public StroopViewModel(StroopStateMachine stateMachine,
                               IDataCache dataCache,
                               IDebugService debugService,
                               BranelinCloudAPI branelinCloudApi,
                               IPopupService popupService,
							   ISoundService soundService,
                               IEventService eventService) : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;

            if (null != stateMachine)
            {
                stateMachine.OnLoadState += StateMachine_OnLoadState;
                stateMachine.OnQuestionState += StateMachine_OnQuestionState;
                stateMachine.OnAnswerState += StateMachine_OnAnswerState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                stroopStateMachine = stateMachine;
            }

            // Stop requests and overall-time expiry from the base class are routed to this class's
            // own stop and done paths.
            StopGame += OnStopGame;
            OverallTimerExpired += TimerExpiredHandler;

            // Starts with every slot marked wrong until the first question updates it.
            correctAnswerList = new List<AnswerType>()
            {
                AnswerType.Wrong,
                AnswerType.Wrong,
                AnswerType.Wrong,
                AnswerType.Wrong,
            };

            QuestionColor = Color.Black;
            Button1TextColor = Color.Black;
            Button2TextColor = Color.Black;
            Button3TextColor = Color.Black;
            Button4TextColor = Color.Black;
        }
        #endregion  Constructors

        #region UI notification handling
        /// <summary>
        /// The argument is the chosen game; a null argument skips all setup, but the handler still
        /// fires NextState.
        /// </summary>
        async void StateMachine_OnLoadState(object sender, object e)
        {
            if (null != e)
            {
                selectedGame = (PickerListItem)e;

                // An exercise with an SVG image shows that image, tinted with the app's
                // branelin_blue resource; otherwise a PNG thumbnail is loaded by exercise code.
                if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
                {
                    ShowPng = false;
                    ShowSvg = true;
                    SVGServices.LoadImage(svgControl, _dataCache.CurrentExercise.SvgImage, (Color)Application.Current.Resources["branelin_blue"]);
                }
                else
                {
                    ShowPng = true;
                    ShowSvg = false;
                    Thumbnail = SVGServices.LoadPngThumbnail(_dataCache.CurrentExercise?.ExerciseCode);
                }

                exercises = _dataCache.Me.RtTrainingLevel.Exercises;
                currentExercise = 0;
                currentQuestion = 0;

                // Must come after selectedGame is set, because the dual-task code read there picks
                // the item level.
                LoadQuestions();

                score = 0;
                questionsAsked = 0;

                gameStopped = false;

                _timeToAnswer = 15;

                // The overall timer first fires after 250 ms and then once a second.
                TotalTimer = new Timer(new TimerCallback(OnTotalTimerTick), null, 250, 1000);

                // Only exercises whose code starts with STAB, in any letter case, track motion;
                // the null-conditional with ?? false treats a missing exercise as not STAB.
                if (_dataCache.CurrentExercise?.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);
                    accelerometerTracking.Start();
                }

                // Worked example: a 1080-pixel-wide screen at density 3 gives progressStart 360,
                // and with 15 seconds progressDelta = 360 / 15 * 0.5 = 12, so 30 ticks empty the
                // bar as questionTime reaches 0.
                progressStart = (double)DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                progressDelta = progressStart / _timeToAnswer * QuestionTickInterval;
            }

            await stroopStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        async void StateMachine_OnQuestionState(object sender, EventArgs e)
        {
            // Shows a question only while an exercise remains, items remain and overall time
            // is left; otherwise the game is complete.
            if (currentExercise < exercises.Count &&
                currentQuestion < totalQuestions &&
                CurrentSecondsLeft > 0)
            {
                // Only the first key is used, because the loop body ends with break.
                foreach (var item in questionAndAnswers.Keys)
                {
                    // Clear the old texts and colors before the new item is read, so nothing from
                    // the previous question stays on screen.
                    Button1Text = "";
                    Button2Text = "";
                    Button3Text = "";
                    Button4Text = "";
                    Button1TextColor = Color.Black;
                    Button2TextColor = Color.Black;
                    Button3TextColor = Color.Black;
                    Button4TextColor = Color.Black;

                    // The question string is split on commas: the first part is the shown word and
                    // an optional second part is a hex color, e.g. "RED,#0000FF" shows RED in
                    // blue.
                    List<string> triviaTermsAndColor = questionAndAnswers[item][currentQuestion].Question.Split(',').ToList();
                    CognitiveTriviaItemModel.GameType stroopGameType = questionAndAnswers[item][currentQuestion].StroopGameType;

                    switch (stroopGameType)
                    {
                        case CognitiveTriviaItemModel.GameType.ColorToTextEasy:
                            QuestionText = AppResources.Stroop_ColorToTextEasy;
                            break;

                        case CognitiveTriviaItemModel.GameType.ColorToTextMedium:
                            QuestionText = AppResources.Stroop_ColorToTextMedium;
                            break;

                        case CognitiveTriviaItemModel.GameType.ColorToTextHard:
                            QuestionText = AppResources.Stroop_ColorToTextHard;
                            break;

                        case CognitiveTriviaItemModel.GameType.ColorToColor:
                            QuestionText = AppResources.Stroop_ColorToColor;
                            break;

                        case CognitiveTriviaItemModel.GameType.TextToColor:
                            QuestionText = AppResources.Stroop_TextToColor;
                            break;

                        case CognitiveTriviaItemModel.GameType.TextToText:
                            QuestionText = AppResources.Stroop_TextToText;
                            break;
                    }

                    QuestionSubText = triviaTermsAndColor[0];

                    // With no color part, QuestionColor keeps whatever value it had before.
                    if (triviaTermsAndColor.Count > 1)
                    {
                        QuestionColor = Color.FromHex(triviaTermsAndColor[1]);
                    }

                    // Four empty, black slots, so any slot the answers do not fill shows blank
                    // text in black.
                    string[] sortedAnswers = new string[] { "", "", "", "" };
                    Color[] sortedTextColors = new Color[] { Color.Black, Color.Black, Color.Black, Color.Black };

                    // Three answers are always offered, and a fourth only when AnswerMostWrong is
                    // not empty.
                    List<string> answers = new List<string>()
                        { questionAndAnswers[item][currentQuestion].AnswerCorrect,
                          questionAndAnswers[item][currentQuestion].AnswerWrong,
                          questionAndAnswers[item][currentQuestion].AnswerMoreWrong };

                    if (!string.IsNullOrEmpty(questionAndAnswers[item][currentQuestion].AnswerMostWrong))
                    {
                        answers.Add(questionAndAnswers[item][currentQuestion].AnswerMostWrong);
                    }

                    RandomizeAnswers(sortedAnswers, sortedTextColors, answers);

                    // Each slot's answer text and index is passed with correctAnswerList, which
                    // the button commands later read at the same index.
                    DetermineAnswers(sortedAnswers[0], 0, questionAndAnswers[item][currentQuestion], correctAnswerList, true);
                    DetermineAnswers(sortedAnswers[1], 1, questionAndAnswers[item][currentQuestion], correctAnswerList, true);
                    DetermineAnswers(sortedAnswers[2], 2, questionAndAnswers[item][currentQuestion], correctAnswerList, true);
                    DetermineAnswers(sortedAnswers[3], 3, questionAndAnswers[item][currentQuestion], correctAnswerList, true);

                    Button1Text = sortedAnswers[0];
                    Button2Text = sortedAnswers[1];
                    Button3Text = sortedAnswers[2];
                    Button4Text = sortedAnswers[3];
                    Button1TextColor = sortedTextColors[0];
                    Button2TextColor = sortedTextColors[1];
                    Button3TextColor = sortedTextColors[2];
                    Button4TextColor = sortedTextColors[3];
                    // Only button 1's visibility depends on its text; buttons 2 to 4 are always
                    // shown again here after Reveal3QtAnswer may have hidden them.
                    Button1Visible = !string.IsNullOrEmpty(Button1Text);
                    Button2Visible = true;
                    Button3Visible = true;
                    Button4Visible = true;

                    break;
                }

                questionsAsked++;

                // Reset the countdown and the full bar before moving to the answer state.
                questionTime = _timeToAnswer;
                ProgressWidth = progressStart;
                // Fires NextState into the answer state unless the game has already stopped.
                NextAnswers();
            }
            else
            {
                // Reached when items, exercises or overall time run out, so the game ends as
                // Completed.
                StopAllTimers();

                CurrentTriviaStats.TerminationCode = TerminationCode.Completed;
                await stroopStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
            }
        }

        void StateMachine_OnAnswerState(object sender, EventArgs e)
        {
            // Buttons are enabled here, not in the question state, and are disabled again by
            // Reveal3QtAnswer after a wrong answer or a timeout.
            EnableAllButtons();

            questionTime = _timeToAnswer;
            ProgressWidth = progressStart;

            // Only Hard style has a per-question limit; in other styles a question waits until it
            // is answered or the game stops.
            if (TrainingSetupGameStyle.Hard == _dataCache.UserTrainingSetupModel.GameStyle)
            {
                // Due time 0 makes the first tick run at once, taking half a second off straight
                // away.
                questionTimer = new Timer(OnTimerTick, null, 0, 500);
            }
        }

        async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            // The counts are stored in the data cache before posting, so whatever runs after the
            // next state can read them.
            _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            _dataCache.CurrentGameScore = score;

            // Posts the seconds still left, the game's dual-task code and the termination code set
            // by whichever path ended the game.
            var exerciseData = CreateSessionExercisePostData(CurrentSecondsLeft,
                                                             selectedGame.DualTaskCode,
                                                             CurrentTriviaStats.TerminationCode);

            await PostExerciseData(exerciseData);

            await stroopStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // The exit variant does the same saving and then fires the same NextState event.
            StateMachine_OnPostResultsState(this, null);
        }

        async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // Control moves on by firing NextState on the CategoryStateMachine resolved from the
            // container.
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        void OnStopGame(object sender, EventArgs e)
        {
            // Stop requests from the base class run the same steps as pressing Stop.
            StopCommand.Execute(null);
        }

        /// <summary>
        /// Moves from the question state to the answer state, disposing any leftover countdown
        /// first.
        /// </summary>
        async void NextAnswers()
        {
            if (!gameStopped)
            {
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                await stroopStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        /// <summary>
        /// Advances to the next item and fires PreviousState, which returns to the question state
        /// to show it.
        /// </summary>
        async void NextQuestion(bool withSound = false)
        {
            if (!gameStopped)
            {
                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                currentQuestion++;

                if (withSound)
                {
                    _soundService.PlayGameSound(GameSounds.Ping);
                }

                await stroopStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
        }

        void EnableAllButtons()
        {
            Button1Enabled = true;
            Button2Enabled = true;
            Button3Enabled = true;
            Button4Enabled = true;
        }

        void DisableAllButtons()
        {
            Button1Enabled = false;
            Button2Enabled = false;
            Button3Enabled = false;
            Button4Enabled = false;
        }

        /// <summary>
        /// Disables all buttons and hides every one whose slot is not correct, leaving only the
        /// right answer in view while the wrong-answer sound plays.
        /// </summary>
        private async Task Reveal3QtAnswer()
        {
            DisableAllButtons();

            if (null != questionTimer)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            if (AnswerType.Correct != correctAnswerList[0])
            {
                Button1Visible = false;
            }

            if (AnswerType.Correct != correctAnswerList[1])
            {
                Button2Visible = false;
            }

            if (AnswerType.Correct != correctAnswerList[2])
            {
                Button3Visible = false;
            }

            if (AnswerType.Correct != correctAnswerList[3])
            {
                Button4Visible = false;
            }

            await PlayWrongAnswerSound();
        }
        #endregion  UI notification handling

        #region Timer
        /// <summary>
        /// Runs on a timer thread every 500 ms; a tick that arrives after a stop does nothing.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            if (gameStopped)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (gameStopped || null == questionTimer) return;

                questionTime -= QuestionTickInterval;
                ProgressWidth -= progressDelta;

                // Timeout is treated like a wrong answer: reveal the correct button, then go to the
                // next question.
                if (questionTime <= 0)
                {
                    await Reveal3QtAnswer();
                    NextQuestion();
                }
            });
        }

        /// <summary>
        /// Overall time ran out, so the game ends as Completed rather than Stopped.
        /// </summary>
        void TimerExpiredHandler(object sender, EventArgs e)
        {
            gameStopped = true;

            StopAllTimers();

            CurrentTriviaStats.TerminationCode = TerminationCode.Completed;
            stroopStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
        }
        #endregion  Timer

        /// <summary>
        /// Called by the motion tracker; it records the same stats as a stop but with ExerciseOver
        /// and without the stop sound.
        /// </summary>
        async void AbortDueToMovement()
        {
            gameStopped = true;

            StopAllTimers();

            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            CurrentTriviaStats.QuestionsCorrect = score;
            CurrentTriviaStats.TerminationCode = TerminationCode.ExerciseOver;

            await stroopStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
        }

        /// <summary>
        /// Each resource is disposed and set to null, so a second call, for example a stop followed
        /// by timer expiry, finds nothing left to release.
        /// </summary>
        void StopAllTimers()
        {
            if (null != accelerometerTracking)
            {
                accelerometerTracking.Stop();
                accelerometerTracking.Dispose();
                accelerometerTracking = null;
            }

            if (null != questionTimer)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            if (null != TotalTimer)
            {
                TotalTimer.Dispose();
                TotalTimer = null;
            }
        }

        #region Stroop Generation
        void LoadQuestions()
        {
            // The overall countdown starts from the exercise's assigned time on every load.
            CurrentSecondsLeft = _dataCache.CurrentExercise.AssignedTime;

            // Must be set before GenerateStroop, which switches on this code.
            dualTaskCode = selectedGame.DualTaskCode;

            GenerateStroop();

            if (null != questionAndAnswers)
            {
                foreach (var item in questionAndAnswers.Keys)
                {
                    totalQuestions = questionAndAnswers[item].Count;
                    break;
                }
            }
            else
            {
                // With no items the count is 0, so the first question state goes straight to Done.
                totalQuestions = 0;
            }
        }

        /// <summary>
        /// Always builds 100 items at the level that matches the dual-task code; an unknown code
        /// leaves the list empty, which ends the game at once.
        /// </summary>
        void GenerateStroop()
        {
            var sqm = new StroopQuizModel(null);
            var triviaList = new List<CognitiveTriviaItemModel>();

            for (int i = 0; i < 100; i++)
            {
                switch (dualTaskCode)
                {
                    case "stroop":
                        triviaList.Add(sqm.GenerateStroopTriviaItem(StroopQuizModel.StroopLevel.Level1));
                        break;

                    case "stroop_2":
                        triviaList.Add(sqm.GenerateStroopTriviaItem(StroopQuizModel.StroopLevel.Level2));
                        break;

                    case "stroop_3":
                        triviaList.Add(sqm.GenerateStroopTriviaItem(StroopQuizModel.StroopLevel.Level3));
                        break;
                }
            }

            var dualTask = new DualTasksWithContent()
            {
                Type = selectedGame.Type,
                Code = selectedGame.DualTaskCode
            };

            // The single entry is keyed by a new DualTasksWithContent made from the selected
            // game's type and code.
            questionAndAnswers = new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>
            {
                { dualTask, triviaList }
            };
        }
        #endregion  Stroop Generation

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the same timers and tracker as StopAllTimers and also removes every handler, so
        /// state-machine and base-class events no longer reach this instance.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (null != accelerometerTracking)
                {
                    accelerometerTracking.Stop();
                    accelerometerTracking.Dispose();
                    accelerometerTracking = null;
                }

                if (null != questionTimer)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                if (null != TotalTimer)
                {
                    TotalTimer.Dispose();
                    TotalTimer = null;
                }

                if (null != stroopStateMachine)
                {
                    stroopStateMachine.OnLoadState -= StateMachine_OnLoadState;
                    stroopStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
                    stroopStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
                    stroopStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                    stroopStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                    stroopStateMachine.OnDoneState -= StateMachine_OnDoneState;
                }

                StopGame -= OnStopGame;
                OverallTimerExpired -= TimerExpiredHandler;
            }
        }
        #endregion  IDisposable
    }
}
