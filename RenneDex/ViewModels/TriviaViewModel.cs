/*
 * Drives one quiz game inside a training exercise by reacting to a trivia state machine. The load
 * handler picks the game kind from the dual task code, fills questions from the repository or
 * generates them, restores saved progress and sets phase timings; the machine then alternates
 * between the question handler and the answer handler. A 250 ms System.Threading.Timer counts down
 * each phase and shrinks the progress bar, and in four-answer games it hides wrong answers one by
 * one before timing out. Button commands, the timer, the stop command, movement tracking and
 * overall expiry all share gameStopped, questionTimer and the score counters. When time runs out
 * or the user stops, results and a resumable game state are posted with the session exercise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CsvHelper;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.CognitiveChallenges;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Controls;
using RenneDex.ViewModels.Training;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class TriviaViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Set by the view before any question is shown; the question handler invokes one of these
        /// with the formatted question text, and an unset one would throw there.
        /// </summary>
        public System.Action<string> Create4QtQuestion;
        public System.Action<string> Create3QtQuestion;

        private readonly BranelinRepository branelinRepository;
        private readonly TriviaStateMachine triviaStateMachine;
        private readonly IDebugService _debugService;

        /// <summary>
        /// Filled from the embedded CSV only for four-answer games; while it stays empty the
        /// fallback timings are used.
        /// </summary>
        private List<DifficultyMatrix> difficultyMatrix = new List<DifficultyMatrix>();

        /// <summary>
        /// These phase lengths are in seconds and are reset for each game by the load handler:
        /// three-answer kinds get 15 s to answer, and four-answer games take matrix values or the 5
        /// / 2.5 / 3.5 / 5 fallbacks.
        /// </summary>
        private double _questionTime = 5.0; // time to display the question, after which playback of the answers will start
        private const double QuestionTickInterval = 0.25; // 250 ms
        private double _answer4Time = 2.5; // 2.5s for 4 answers (4 qts)
        private double _answer3Time = 3.5; // 3.5s for 3 answers remaining
        private double _timeToAnswer = 5.0; // time to answer the question (when this countdown runs down then move on with score 0)

        // Points awarded per correct 4 Qt answer, by answer speed.
        private const int FastPoints = 10;
        private const int MediumPoints = 7;
        private const int SlowPoints = 3;

        private PickerListItem selectedGame;
        private int totalQuestions;
        private int score; // this score is for points, where it is based upon the times and is awarded for answering questions
        private int scoreFast; // this score is the total questions answered with at least 80% of the time to answer left
        private int scoreMedium; // this score is the total questions answered with at least 60% of the time to answer left
        private int scoreSlow; // this score is the total of questions answered with less than 60% of the time left
        /// <summary>
        /// Counts questions shown in this session, answered or not; it is not restored from saved
        /// state.
        /// </summary>
        private int questionsAsked;
        /// <summary>
        /// Index into the first question list; it is restored from saved state and written back
        /// when posting, so a later session resumes at this question.
        /// </summary>
        private int currentQuestion;
        /// <summary>
        /// These two hold the counters and points restored from saved state, so posting can
        /// subtract them and report only this session's results.
        /// </summary>
        private int runningTallyFromBefore;
        private int scoreFromBefore;
        private string dualTaskCode;
        /// <summary>
        /// Set by stop, movement abort and overall expiry; timer ticks, NextAnswers and
        /// NextQuestion do nothing once it is true.
        /// </summary>
        private bool gameStopped;
        /// <summary>
        /// Selects which branch of the timer tick runs for the current phase.
        /// </summary>
        private TimeoutType timeoutType;
        /// <summary>
        /// Only the first key's list is ever used for questions and counts.
        /// </summary>
        private Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>> questionAndAnswers;
        private AccelerometerTracking accelerometerTracking;
        /// <summary>
        /// Holds one answer kind per button slot, indexed 0 to 3 like the button commands;
        /// DetermineAnswers is handed this list for every slot, and the checking and removal code
        /// reads it.
        /// </summary>
        private readonly List<AnswerType> correctAnswerList = new List<AnswerType> { AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong };
        private GameType gameType;

        /// <summary>
        /// Holds the seconds remaining in the current phase, counting down by QuestionTickInterval
        /// on each tick.
        /// </summary>
        private double elapsedTime;
        private System.Threading.Timer questionTimer;
        private readonly object timerLock = new object();
        private double progressStart; // this is the width of the bar when the time starts
        private double progressDelta; // this is the amount the bar is reduced every QuestionTickInterval

        private bool showGamePlay;
        public bool ShowGamePlay { get => showGamePlay; set => Set(ref showGamePlay, value); }

        private ImageSource thumbnail;
        public ImageSource Thumbnail { get => thumbnail; set => Set(ref thumbnail, value); }

        private SVGControl svgControl;
        public SVGControl SvgControl { get => svgControl; set => Set(ref svgControl, value); }

        private bool showPng;
        public bool ShowPng { get => showPng; set => Set(ref showPng, value); }

        private bool showSvg;
        public bool ShowSvg { get => showSvg; set => Set(ref showSvg, value); }

        private double progressWidth;
        public double ProgressWidth { get => progressWidth; set => Set(ref progressWidth, value); }

        private bool isFourQt;
        /// <summary>
        /// Setting this also sets IsThreeQt to the opposite, so clearing both flags needs IsThreeQt
        /// set after it.
        /// </summary>
        public bool IsFourQt
        {
            get => isFourQt;
            set
            {
                Set(ref isFourQt, value);
                IsThreeQt = !value;
            }
        }

        private bool isThreeQt;
        public bool IsThreeQt
        {
            get => isThreeQt;
            set => Set(ref isThreeQt, value);
        }

        private string congratsText;
        public string CongratsText { get => congratsText; set => Set(ref congratsText, value); }

        private string triviaName;
        public string TriviaName { get => triviaName; set => Set(ref triviaName, value); }

        private bool showQuestion;
        public bool ShowQuestion { get => showQuestion; set => Set(ref showQuestion, value); }

        private bool showAnswers;
        public bool ShowAnswers { get => showAnswers; set => Set(ref showAnswers, value); }

        private string button1Text;
        public string Button1Text { get => button1Text; set => Set(ref button1Text, value); }

        private bool button1Visible;
        public bool Button1Visible { get => button1Visible; set => Set(ref button1Visible, value); }

        private int button1Row;
        public int Button1Row { get => button1Row; set => Set(ref button1Row, value); }

        private int button1Column;
        public int Button1Column { get => button1Column; set => Set(ref button1Column, value); }

        private int button1ColSpan = 1;

        public int Button1ColSpan { get => button1ColSpan; set => Set(ref button1ColSpan, value); }

        private Thickness fourQtButton1Margin;
        public Thickness FourQtButton1Margin { get => fourQtButton1Margin; set => Set(ref fourQtButton1Margin, value); }

        private Style button1Style;
        public Style Button1Style { get => button1Style; set => Set(ref button1Style, value); }

        private string button2Text;
        public string Button2Text { get => button2Text; set => Set(ref button2Text, value); }

        private bool button2Visible;
        public bool Button2Visible { get => button2Visible; set => Set(ref button2Visible, value); }

        private int button2Row;
        public int Button2Row { get => button2Row; set => Set(ref button2Row, value); }

        private int button2Column;
        public int Button2Column { get => button2Column; set => Set(ref button2Column, value); }

        private int button2ColSpan = 1;

        public int Button2ColSpan { get => button2ColSpan; set => Set(ref button2ColSpan, value); }

        private Thickness fourQtButton2Margin;
        public Thickness FourQtButton2Margin { get => fourQtButton2Margin; set => Set(ref fourQtButton2Margin, value); }

        private Style button2Style;
        public Style Button2Style { get => button2Style; set => Set(ref button2Style, value); }

        private string button3Text;
        public string Button3Text { get => button3Text; set => Set(ref button3Text, value); }

        private bool button3Visible;
        public bool Button3Visible { get => button3Visible; set => Set(ref button3Visible, value); }

        private int button3Row;
        public int Button3Row { get => button3Row; set => Set(ref button3Row, value); }

        private int button3Column;
        public int Button3Column { get => button3Column; set => Set(ref button3Column, value); }

        private int button3ColSpan = 1;

        public int Button3ColSpan { get => button3ColSpan; set => Set(ref button3ColSpan, value); }

        private Thickness fourQtButton3Margin;
        public Thickness FourQtButton3Margin { get => fourQtButton3Margin; set => Set(ref fourQtButton3Margin, value); }

        private Style button3Style;
        public Style Button3Style { get => button3Style; set => Set(ref button3Style, value); }

        private string button4Text;
        public string Button4Text { get => button4Text; set => Set(ref button4Text, value); }

        private bool button4Visible;
        public bool Button4Visible { get => button4Visible; set => Set(ref button4Visible, value); }

        private int button4Row;
        public int Button4Row { get => button4Row; set => Set(ref button4Row, value); }

        private int button4Column;
        public int Button4Column { get => button4Column; set => Set(ref button4Column, value); }

        private int button4ColSpan = 1;

        public int Button4ColSpan { get => button4ColSpan; set => Set(ref button4ColSpan, value); }

        private Thickness fourQtButton4Margin;
        public Thickness FourQtButton4Margin { get => fourQtButton4Margin; set => Set(ref fourQtButton4Margin, value); }

        private Style button4Style;
        public Style Button4Style { get => button4Style; set => Set(ref button4Style, value); }

        private bool enableNext;
        public bool EnableNext { get => enableNext; set => Set(ref enableNext, value); }

        private bool button1Enabled;
        public bool Button1Enabled { get => button1Enabled; set => Set(ref button1Enabled, value); }

        private bool button2Enabled;
        public bool Button2Enabled { get => button2Enabled; set => Set(ref button2Enabled, value); }

        private bool button3Enabled;
        public bool Button3Enabled { get => button3Enabled; set => Set(ref button3Enabled, value); }

        private bool button4Enabled;
        public bool Button4Enabled { get => button4Enabled; set => Set(ref button4Enabled, value); }

        private bool nextVisible;
        public bool NextVisible { get => nextVisible; set => Set(ref nextVisible, value); }

        /// <summary>
        /// Each getter builds a new command; the index passed to CheckAnswer is the
        /// correctAnswerList slot for that button.
        /// </summary>
        public ICommand Button1Command { get => new AsyncCommand(async () => { await CheckAnswer(0); }); }
        public ICommand Button2Command { get => new AsyncCommand(async () => { await CheckAnswer(1); }); }
        public ICommand Button3Command { get => new AsyncCommand(async () => { await CheckAnswer(2); }); }
        public ICommand Button4Command { get => new AsyncCommand(async () => { await CheckAnswer(3); }); }

        /// <summary>
        /// Scores a tap against correctAnswerList, reveals the correct answer after a wrong one,
        /// then always moves to the next question.
        /// </summary>
        async Task CheckAnswer(int buttonNo)
        {
            // Stop question timer, if any
            lock (timerLock)
            if (questionTimer != null)
            {
                // Stopping the timer first freezes elapsedTime, which UpdateScore reads as the
                // time left.
                questionTimer.Dispose();
                questionTimer = null;
            }

            // Determine if answer is correct
            if (correctAnswerList[buttonNo] == AnswerType.Correct)
            {
                // Four-answer games score points by speed; all other kinds add one per correct
                // answer, so score is points for one kind and a count for the others.
                if (gameType == GameType.FourQt)
                {
                    this.UpdateScore();
                }
                else
                {
                    score++;
                }
                PlayCorrectAnswerSound();
            }
            else
            {
                // The buttons are disabled before the awaited reveal, so they cannot be pressed
                // while it runs.
                DisableAllButtons();
                switch (gameType)
                {
                    case GameType.FourQt:
                        await Reveal4QtAnswer();
                        break;
                    default:
                        await Reveal3QtAnswer();
                        break;
                }
            }
            // Runs after either outcome: it advances the index and returns the machine to the
            // question state.
            NextQuestion();
        }
     

        /// <summary>
        /// Each read builds a new command. gameStopped is set before anything else so ticks and
        /// pending moves return without acting, and the stats are saved before Stop is fired
        /// because posting reads the termination code from them.
        /// </summary>
        public ICommand StopCommand
        {
            get =>
                new AsyncCommand(async () =>
                {
                    gameStopped = true;
                    StopAllTimers();

                    SaveStatsForStopping(TerminationCode.Stopped);

                    _soundService.PlayGameSound(GameSounds.Stop);

                    await triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
                }
                );
        }

        /// <summary>
        /// Only four-answer games use this to go from the question phase to the answers; when no
        /// question timer was started, pressing Next is how that phase ends.
        /// </summary>
        public ICommand NextCommand
        {
            get => new Command(() =>
            {
                switch (gameType)
                {
                    case GameType.FourQt:
                        NextAnswers();
                        break;
                }
            });
        }

        /// <summary>
        /// Subscribes to every state the trivia machine raises and to the base class events;
        /// Dispose removes the same handlers, so any handler added here needs a matching removal
        /// there.
        /// </summary>
        public TriviaViewModel(
            BranelinRepository repository, TriviaStateMachine stateMachine,
            IDataCache dataCache, IDebugService debugService, BranelinCloudAPI branelinCloudApi, IPopupService popupService,
            ISoundService soundService, IEventService eventService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;

            if (repository != null)
            {
                branelinRepository = repository;
            }

            if (stateMachine != null)
            {
                stateMachine.OnLoadState += StateMachine_OnLoadState;
                stateMachine.OnQuestionState += StateMachine_OnQuestionState;
                stateMachine.OnAnswerState += StateMachine_OnAnswerState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                triviaStateMachine = stateMachine;
            }

            StopGame += OnStopGame;
            OverallTimerExpired += TimerExpiredHandler;
        }

        /// <summary>
        /// e carries the selected game; a null argument leaves the game unloaded and the machine
        /// where it is.
        /// </summary>
        private async void StateMachine_OnLoadState(object sender, object e)
        {
            if (e != null)
            {

                selectedGame = (PickerListItem)e;

                LoadThumbnail();

                //Reset all scores / state
                score = 0;
                scoreFast = 0;
                scoreMedium = 0;
                scoreSlow = 0;
                currentQuestion = 0;
                questionsAsked = 0;
                runningTallyFromBefore = 0;
                scoreFromBefore = 0;
                gameStopped = false;

                ShowGamePlay = true;

                // The counters are zeroed before this call because LoadQuestions may overwrite
                // them from saved state; reversing the order would discard the resumed progress.
                await LoadQuestions();

                TotalTimer = new System.Threading.Timer(OnTotalTimerTick, null, 250, 1000);  // trigger at 250ms then every second

                // testing stabilimeter - interrupt the game if it gets flagged
                if (_dataCache.CurrentExercise.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only exercises whose code starts with STAB are tracked; the tracker calls
                    // AbortDueToMovement, and StopAllTimers or Dispose release it.
                    accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);
                    accelerometerTracking.Start();
                }

                // IsFourQt is set by LoadQuestions, so this choice must come after it.
                // Three-answer kinds keep the current question time, but they never wait on it
                // because the question handler sends them straight to the answers.
                if (!IsFourQt)
                {
                    // Handle 3 Qt games (arithmetic, Odd one Out, etc)
                    _timeToAnswer = 15.0;
                }
                else
                {
                    // For 4 Qt games, initialize these values from matrix, if we can
                    bool useFallback = true;
                    var task = _dataCache.CurrentDualTask;
                    if (task != null)
                    {
                        // The CSV is reread on every load. Example: a row with Level 3, QTime 4,
                        // A4Time 2, A3Time 3 and A2Time 6, for a task at challenge level 3, gives
                        // 4 s of question, removals at 2 s and 3 s, and a 6 s answer window.
                        this.InitMatrix();

                        if (this.difficultyMatrix.Count > 0)
                        {
                            // FirstOrDefault on a struct returns a zeroed row when no level
                            // matches, so only a Level above zero marks a real match. QTime is
                            // taken as it is, while answer times at or below zero fall back to the
                            // defaults.
                            var item = this.difficultyMatrix.FirstOrDefault(x => x.Level == task.ChallengeLevel1);
                            if (item.Level > 0) // find match, mark as not fail
                            {
                                this._questionTime = item.QTime;
                                this._answer4Time = item.A4Time > 0 ? item.A4Time : 2.5;
                                this._answer3Time = item.A3Time > 0 ? item.A3Time : 3.5;
                                this._timeToAnswer = item.A2Time > 0 ? item.A2Time : 5;
                                useFallback = false;
                            }
                        }
                    }

                    // Used when there is no current task, no matrix or no matching level.
                    if (useFallback)
                    {
                        this._questionTime = 5;
                        this._answer4Time = 2.5;
                        this._answer3Time = 3.5;
                        this._timeToAnswer = 5;
                    }
                }

                // Calculate progress animation
                this.progressStart = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

                // progressStart is the screen width in device-independent units (pixels divided by
                // density) and is the full bar width each phase starts from; firing NextState
                // enters the question state.
                await triviaStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void StateMachine_OnQuestionState(object sender, EventArgs e)
        {
            // A question is shown only while both questions and overall time remain; otherwise the
            // list restarts or the game ends.
            if (currentQuestion < totalQuestions && CurrentSecondsLeft > 0)
            {
                // Only the first key is used; the break at the end of the body stops the loop
                // after it.
                foreach (DualTasksWithContent key in questionAndAnswers.Keys)
                {
                    string question = questionAndAnswers[key][currentQuestion].Question;
                    // A structure such as "What is {q}?" with the question "the capital of Peru"
                    // gives "What is the capital of Peru?"; without a structure the bare question
                    // is shown.
                    string questionText = !string.IsNullOrEmpty(key.QuestionStructure) ? key.QuestionStructure.Replace("{q}", question) : question;

                    switch (gameType)
                    {
                        case GameType.FourQt:
                            Create4QtQuestion(questionText);
                            break;
                        default:
                            Create3QtQuestion(questionText);
                            break;
                    }

                    string[] answerArray = { "", "", "", "" };
                    Xamarin.Forms.Color[] answerColorArray = { Xamarin.Forms.Color.Black, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.Black };

                    // The correct, wrong and more-wrong answers are always present, and the
                    // most-wrong one is added only when it is not empty, so three-answer items
                    // fill three of the four slots.
                    List<string> answers = new List<string>
                    {
                        questionAndAnswers[key][currentQuestion].AnswerCorrect,
                        questionAndAnswers[key][currentQuestion].AnswerWrong,
                        questionAndAnswers[key][currentQuestion].AnswerMoreWrong
                    };
                    if (!string.IsNullOrEmpty(questionAndAnswers[key][currentQuestion].AnswerMostWrong))
                    {
                        answers.Add(questionAndAnswers[key][currentQuestion].AnswerMostWrong);
                    }
                    // RandomizeAnswers fills the four-slot arrays from this list.
                    RandomizeAnswers(answerArray, answerColorArray, answers);

                    // button 0
                    DetermineAnswers(
                        answerArray[0],
                        0,
                        questionAndAnswers[key][currentQuestion],
                        correctAnswerList,
                        true
                    );

                    // button 1
                    DetermineAnswers(
                        answerArray[1],
                        1,
                        questionAndAnswers[key][currentQuestion],
                        correctAnswerList,
                        true
                    );

                    // button 2
                    DetermineAnswers(
                        answerArray[2],
                        2,
                        questionAndAnswers[key][currentQuestion],
                        correctAnswerList,
                        true
                    );

                    // button 3
                    DetermineAnswers(
                        answerArray[3],
                        3,
                        questionAndAnswers[key][currentQuestion],
                        correctAnswerList,
                        true
                    );

                    Button1Text = answerArray[0];
                    Button2Text = answerArray[1];
                    Button3Text = answerArray[2];
                    Button4Text = answerArray[3];

                    // Only button 1 follows its text; setting the other three visible also undoes
                    // the removals from the previous question.
                    Button1Visible = !string.IsNullOrEmpty(Button1Text);
                    Button2Visible = true;
                    Button3Visible = true;
                    Button4Visible = true;

                    object font = null;

                    // Math uses a math button style, and four- and three-answer trivia use a
                    // Spanish-specific style when the UI culture is Spanish; other kinds such as
                    // odd-one-out use whatever DetermineButtonFont returns. A missing resource
                    // keeps the previous styles.
                    if (gameType == GameType.Math)
                    {
                        Application.Current.Resources.TryGetValue("TriviaMathButton", out font);
                    }
                    else if (gameType == GameType.FourQt || gameType == GameType.ThreeQt)
                    {
                        if (AppResources.Culture.TwoLetterISOLanguageName == "es")
                        {
                            Application.Current.Resources.TryGetValue("TriviaButton_ES", out font);
                        }
                        else
                        {
                            Application.Current.Resources.TryGetValue("TriviaButton", out font);
                        }
                    }
                    else
                    {
                        font = DetermineButtonFont();
                    }
                    if (font != null)
                    {
                        Button1Style = (Style)font;
                        Button2Style = (Style)font;
                        Button3Style = (Style)font;
                        Button4Style = (Style)font;
                    }

                    // layout
                    Button1Row = 0;
                    // Math answers form a two-by-two grid in rows 1 and 2. Other kinds stack in
                    // one column spanning two, in rows 1 to 4, or one row higher when button 1 is
                    // hidden.
                    if (gameType == GameType.Math)
                    {
                        Button1Row = 1;
                        Button2Row = 1;
                        Button3Row = 2;
                        Button4Row = 2;
                        Button1Column = 0;
                        Button2Column = 1;
                        Button3Column = 0;
                        Button4Column = 1;
                        Button1ColSpan = 1;
                        Button2ColSpan = 1;
                        Button3ColSpan = 1;
                        Button4ColSpan = 1;
                        FourQtButton1Margin = new Thickness(10, 10, 10, 10);
                        FourQtButton2Margin = new Thickness(10, 10, 10, 10);
                        FourQtButton3Margin = new Thickness(10, 10, 10, 10);
                        FourQtButton4Margin = new Thickness(10, 10, 10, 10);
                    }
                    else
                    {
                        if (Button1Visible) { Button1Row = 1; }
                        Button2Row = Button1Row + 1;
                        Button3Row = Button2Row + 1;
                        Button4Row = Button3Row + 1;
                        Button1Column = 0;
                        Button2Column = 0;
                        Button3Column = 0;
                        Button4Column = 0;
                        Button1ColSpan = 2;
                        Button2ColSpan = 2;
                        Button3ColSpan = 2;
                        Button4ColSpan = 2;
                        FourQtButton1Margin = new Thickness(10, 2, 10, 2);
                        FourQtButton2Margin = new Thickness(10, 2, 10, 2);
                        FourQtButton3Margin = new Thickness(10, 2, 10, 2);
                        FourQtButton4Margin = new Thickness(10, 2, 10, 2);
                    }

                    // Leaves the key loop after the first key.
                    break;
                }

                ShowQuestion = true;
                // Four-answer games show the question alone first; other kinds show the answers
                // with it.
                ShowAnswers = gameType != GameType.FourQt;
                EnableNext = true;
                // Counted when shown, so a question that times out without an answer still counts
                // as asked.
                questionsAsked++;

                // When time expires then automata will move to answers or next question (if more than one task)
                elapsedTime = _questionTime;
                ProgressWidth = progressStart;
                if (_questionTime > 0)
                {
                    // Example: a 400-unit bar and a 5 s question time give 20 units per 0.25 s
                    // tick, reaching zero after 20 ticks. A zero question time skips this, which
                    // avoids dividing by zero.
                    progressDelta = (progressStart / _questionTime) * QuestionTickInterval;
                }
                timeoutType = gameType == GameType.FourQt ? TimeoutType.FourQtQuestion : TimeoutType.ThreeQtQuestionAndAnswer;
                // Three-answer kinds go straight to the answer state, whose timer covers the
                // question and the answers together.
                if (timeoutType == TimeoutType.ThreeQtQuestionAndAnswer)
                {
                    // show both question and answers at the same time, setup a timer that will take care of the move to next question
                    NextAnswers();
                }
                else if (_questionTime > 0)
                {
                    // if no time, only show answers after moving for FourQT
                    // otherwise, kick off interval timer
                    if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.TriviaGame) {
                        // Timers run only in the trivia game style; in other styles, or with zero
                        // question time, no timer starts here.
                        questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, (int)(QuestionTickInterval * 1000));
                    }
                }
            }
            else if (CurrentSecondsLeft > 0)
            {
                // With time left but the list used up, four-answer games restart at the first
                // question in the same order.
                if (gameType == GameType.FourQt)
                {
                    currentQuestion = 0;

                    // Repeat from beginning
                    await triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.ReEvaluate);
                }
                else if (gameType == GameType.ThreeQt)
                {
                    // Three-answer lists are reshuffled, the dictionary is rebuilt around the
                    // first key, and the new order is saved through the repository before
                    // restarting. Math and odd-one-out take neither branch here.
                    List<CognitiveTriviaItemModel> modelList = null;
                    DualTasksWithContent key = new DualTasksWithContent();
                    foreach (DualTasksWithContent item in questionAndAnswers.Keys)
                    {
                        key = item;
                        modelList = questionAndAnswers[item];
                        Randomize3Qt(ref modelList);
                        break;
                    }
                    if (modelList != null)
                    {
                        questionAndAnswers = new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>()
                        {
                            { key, modelList }
                        };
                        await branelinRepository.UpdateDualTaskCognitive(modelList);
                    }
                    currentQuestion = 0;

                    // Repeat from beginning
                    await triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.ReEvaluate);
                }
            }
            else
            {
                // Out of time: the timers stop, the run counts as a success and Done is fired.
                StopAllTimers();
                CurrentTriviaStats.TerminationCode = TerminationCode.Success;
                await triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
            }
        }

        /// <summary>
        /// For four-answer games this hides the question and starts the answer countdown over
        /// _timeToAnswer. For other kinds it is the only countdown, over the 15 s set at load.
        /// Example: a 400-unit bar over 5 s shrinks by 20 units per tick.
        /// </summary>
        private void StateMachine_OnAnswerState(object sender, EventArgs e)
        {
            ShowQuestion = gameType != GameType.FourQt;
            ShowAnswers = true;
            EnableNext = false;

            EnableAllButtons();

            elapsedTime = _timeToAnswer;
            ProgressWidth = progressStart;
            progressDelta = (progressStart / _timeToAnswer) * QuestionTickInterval;

            timeoutType = gameType == GameType.FourQt ? TimeoutType.FourQtAnswer : TimeoutType.ThreeQtQuestionAndAnswer;
            if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.TriviaGame) {
                questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, (int)(QuestionTickInterval * 1000));
            }
        }

        /// <summary>
        /// Stores this session's score in the data cache, builds a resumable game state for trivia
        /// kinds and posts it with the exercise data before advancing.
        /// </summary>
        private async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            if (gameType == GameType.FourQt)
            {
                // Four-answer counters include restored progress, so the earlier points are
                // subtracted. Example: 2 fast and 1 medium restored give 27 points; one more fast
                // answer makes 37, and 10 is reported.
                _dataCache.CurrentGameScore = CalculateScore() - scoreFromBefore;
                _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            }
            else
            {
                // Other kinds report score, which for them is the count of correct answers.
                _dataCache.CurrentGameScore = score;
                _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            }

            // store the game state for this user for this dual task

            TriviaGameState triviaGameState = null;

            // A new state is appended to the cached user's list on every post; math and
            // odd-one-out save none and post a null state.
            if (gameType == GameType.FourQt || gameType == GameType.ThreeQt)
            {
                if (_dataCache.Me.RtTrainingLevel.TriviaGameStates == null)
                {
                    _dataCache.Me.RtTrainingLevel.TriviaGameStates = new List<TriviaGameState>();
                }

                triviaGameState = new TriviaGameState()
                {
                    IsFirstPlay = true,
                    DateStarted = DateTime.Now,
                };

                _dataCache.Me.RtTrainingLevel.TriviaGameStates.Add(triviaGameState);

                triviaGameState.UserId = Guid.Parse(_dataCache.Me.Id);
                triviaGameState.Code = dualTaskCode;
                triviaGameState.CorrectFast = scoreFast;
                triviaGameState.CorrectMedium = scoreMedium;
                triviaGameState.CorrectSlow = scoreSlow;
                // Saving the index lets the next LoadQuestions resume at this question; the
                // counters add up across sessions because they were restored at load.
                triviaGameState.CurrentQuestionIndex = currentQuestion;
                triviaGameState.DateLastUpdated = DateTime.Now;
                triviaGameState.Is4qtSingleSession = gameType == GameType.FourQt; // we want these to be saved ONLY for 4qt
                triviaGameState.DateCompleted = DateTime.Now;
            }

            // Save the completed trivia session
            BranelinSessionExercise exerciseData = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);
            exerciseData.TriviaGameState = triviaGameState; // will be null if not applicable
            await PostExerciseData(exerciseData);

            // Advances the machine only after the post has completed.
            await triviaStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Reuses the normal posting handler; because that handler is async void, this returns
        /// before the post finishes.
        /// </summary>
        private void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            StateMachine_OnPostResultsState(this, null);
        }

        /// <summary>
        /// Hands control back to the category state machine resolved from the container.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Prefers the exercise's SVG image, drawn into SvgControl in the app's branelin_blue
        /// colour; without one, the PNG thumbnail is looked up by exercise code. The two flags keep
        /// exactly one of the views visible.
        /// </summary>
        private void LoadThumbnail()
        {
            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
            {
                // we need to build the SVG
                this.ShowPng = false;
                this.ShowSvg = true;

                SVGServices.LoadImage(this.SvgControl, _dataCache.CurrentExercise.SvgImage, (Xamarin.Forms.Color)Application.Current.Resources["branelin_blue"]);
            }
            else
            {
                // we need to load the embedded PNG
                this.ShowPng = true;
                this.ShowSvg = false;
                this.Thumbnail = SVGServices.LoadPngThumbnail(_dataCache.CurrentExercise?.ExerciseCode);
            }
        }

        /// <summary>
        /// The base StopGame event runs the same path as the Stop button.
        /// </summary>
        private void OnStopGame(object sender, EventArgs e)
        {
            StopCommand.Execute(null);
        }

        /// <summary>
        /// Moves from the question state to the answer state. It is reached from the question tick
        /// on the main thread, from the Next command and directly for three-answer games, and does
        /// nothing once the game is stopped.
        /// </summary>
        private async void NextAnswers()
        {
            if (!gameStopped)
            {
                // Stop timer
                if (questionTimer != null)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                await triviaStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        /// <summary>
        /// Advances the question index and fires PreviousState to return to the question state,
        /// which reads that index; withSound adds a ping.
        /// </summary>
        private async void NextQuestion(bool withSound = false)
        {
            if (!gameStopped)
            {
                // Stop timer
                if (questionTimer != null)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                currentQuestion++;
                if (withSound)
                {
                    _soundService.PlayGameSound(GameSounds.Ping);
                }

                Button1Text = string.Empty;
                Button2Text = string.Empty;
                Button3Text = string.Empty;
                Button4Text = string.Empty;

                await triviaStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
        }

        private void EnableAllButtons()
        {
            Button1Enabled = true;
            Button2Enabled = true;
            Button3Enabled = true;
            Button4Enabled = true;
        }

        private void DisableAllButtons()
        {
            Button1Enabled = false;
            Button2Enabled = false;
            Button3Enabled = false;
            Button4Enabled = false;
        }

        /// <summary>
        /// Indexes outside 0 to 3 are ignored.
        /// </summary>
        private void RemoveButton(int index)
        {
            switch (index)
            {
                case 0: Button1Visible = false; break;
                case 1: Button2Visible = false; break;
                case 2: Button3Visible = false; break;
                case 3: Button4Visible = false; break;
                default: break;
            }
        }

        /// <summary>
        /// Called on every answer tick; timeElapsed is the time since the answers appeared. A
        /// threshold is hit when a tick lands within 0.1 s of it, so with 0.25 s ticks exactly one
        /// tick matches a threshold on the quarter-second grid. With the defaults, after 10 ticks
        /// (2.5 s) the most-wrong answer goes, after 14 ticks (3.5 s) the more-wrong one, and after
        /// 20 ticks (5 s) time is out. Returns true only on time-out.
        /// </summary>
        private bool RemoveOneWrongAnswer()
        {
            // Runs multiple times, only does something when certain time values reached
            double timeElapsed = (_timeToAnswer - elapsedTime);
            if (timeElapsed > _answer4Time - 0.1 && timeElapsed < _answer4Time + 0.1)
            {
                for (int row = 0; row < 4; row++)
                {
                    if (correctAnswerList[row] == AnswerType.MostWrong)
                    {
                        RemoveButton(row);
                        break;
                    }
                }
            }
            else if (timeElapsed > _answer3Time - 0.1 && timeElapsed < _answer3Time + 0.1)
            {
                for (int row = 0; row < 4; row++)
                {
                    if (correctAnswerList[row] == AnswerType.MoreWrong)
                    {
                        RemoveButton(row);
                        break;
                    }
                }
            }
            else if (timeElapsed > _timeToAnswer - 0.1 && timeElapsed < _timeToAnswer + 0.1)
            {
                // TIME OUT - we need to remove the wrong answer and correct one (disable)
                DisableAllButtons();
                // Hiding the plain wrong answer leaves only the correct one on screen once the
                // other two have gone; the caller then moves on without scoring.
                for (int row = 0; row < 4; row++)
                {
                    if (correctAnswerList[row] == AnswerType.Wrong)
                    {
                        RemoveButton(row);
                        break;
                    }
                }
                PlayWrongAnswerSound();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides every slot except the correct one and awaits the wrong-answer sound; CheckAnswer
        /// waits for this before calling NextQuestion.
        /// </summary>
        private async Task Reveal4QtAnswer()
        {
            if (correctAnswerList[0] != AnswerType.Correct)
            {
                Button1Text = string.Empty;
                Button1Visible = false;
            }
            if (correctAnswerList[1] != AnswerType.Correct)
            {
                Button2Text = string.Empty;
                Button2Visible = false;
            }
            if (correctAnswerList[2] != AnswerType.Correct)
            {
                Button3Text = string.Empty;
                Button3Visible = false;
            }
            if (correctAnswerList[3] != AnswerType.Correct)
            {
                Button4Text = string.Empty;
                Button4Visible = false;
            }
            await PlayWrongAnswerSound();
        }

        /// <summary>
        /// Also disables the buttons and stops the timer, because it is reached from the timer tick
        /// as well as from a wrong tap.
        /// </summary>
        private async Task Reveal3QtAnswer()
        {
            DisableAllButtons();

            // Stop question timer, if any
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // Remove wrong answers
            if (correctAnswerList[0] != AnswerType.Correct)
            {
                Button1Text = string.Empty;
                Button1Visible = false;
            }
            if (correctAnswerList[1] != AnswerType.Correct)
            {
                Button2Text = string.Empty;
                Button2Visible = false;
            }
            if (correctAnswerList[2] != AnswerType.Correct)
            {
                Button3Text = string.Empty;
                Button3Visible = false;
            }
            if (correctAnswerList[3] != AnswerType.Correct)
            {
                Button4Text = string.Empty;
                Button4Visible = false;
            }

            await PlayWrongAnswerSound();
        }

        /// <summary>
        /// Runs on a thread-pool thread every 0.25 s; each branch counts elapsedTime down and
        /// shrinks the bar by progressDelta.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            if (gameStopped)
            {
                return;
            }

            switch (timeoutType)
            {
                case TimeoutType.FourQtQuestion:
                    elapsedTime -= QuestionTickInterval;
                    ProgressWidth -= progressDelta;
                    if (elapsedTime <= 0)
                    {
                        // NextAnswers is posted to the main thread, where it disposes the timer
                        // and fires the state change.
                        Device.BeginInvokeOnMainThread(() => { NextAnswers(); });
                    }
                    break;

                case TimeoutType.FourQtAnswer:
                    elapsedTime -= QuestionTickInterval;
                    ProgressWidth -= progressDelta;
                    // The answer phase disposes the timer on every tick and starts a new one with
                    // a 250 ms delay, so the next tick starts only after this one's removal is
                    // done. If a tap has already disposed the timer, this tick only counts down.
                    lock (timerLock)
                    if (questionTimer != null)
                    {
                        // Stop current timer
                        questionTimer.Dispose();
                        questionTimer = null;

                        // Remove wrong answer
                        bool display4Qtfeedback = RemoveOneWrongAnswer();
                        // Moves on with no points on time-out or when the countdown reaches zero.
                        if (elapsedTime <= 0 || display4Qtfeedback)
                        {
                            NextQuestion(false);
                        }
                        else
                        {
                            if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.TriviaGame) {
                                // Start timer again after element of the list has been removed (slight delay will add to feel)
                                questionTimer = new System.Threading.Timer(OnTimerTick, null, 250, (int)(QuestionTickInterval * 1000));
                            }
                        }
                    }
                    break;

                case TimeoutType.ThreeQtQuestionAndAnswer:
                    elapsedTime -= QuestionTickInterval;
                    ProgressWidth -= progressDelta;
                    if (elapsedTime <= 0)
                    {
                        // On a three-answer time-out the correct answer is shown, and the game
                        // then moves on with no point.
                        await Reveal3QtAnswer();
                        NextQuestion(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Overall exercise time has run out: the game is stopped, counted as a success, and the
        /// machine is sent to Done.
        /// </summary>
        private void TimerExpiredHandler(object sender, EventArgs e)
        {
            gameStopped = true;
            StopAllTimers();

            CurrentTriviaStats.TerminationCode = TerminationCode.Success;
            triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
        }

        /// <summary>
        /// Reads elapsedTime, the answer time still left at the tap. With a 5 s window, 4 s or more
        /// left scores fast (10 points), 3 s or more medium (7), and anything less slow (3);
        /// CalculateScore uses the same weights.
        /// </summary>
        private void UpdateScore()
        {
            if (elapsedTime >= _timeToAnswer * 0.8)
            {
                scoreFast++;
                score += FastPoints;
            }
            else if (elapsedTime >= _timeToAnswer * 0.6)
            {
                scoreMedium++;
                score += MediumPoints;
            }
            else
            {
                scoreSlow++;
                score += SlowPoints;
            }
        }

        /// <summary>
        /// Example: 300 s assigned with 120 s left records 180 s completed. Four-answer correct
        /// counts subtract the restored tally, so 5 restored and 8 now give 3; other kinds use
        /// score, which is their count.
        /// </summary>
        private void SaveStatsForStopping(TerminationCode code)
        {
            // save stats for later
            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            if (gameType == GameType.FourQt)
            {
                CurrentTriviaStats.QuestionsCorrect = scoreFast + scoreMedium + scoreSlow - runningTallyFromBefore;
            }
            else
            {
                CurrentTriviaStats.QuestionsCorrect = score;
            }
            CurrentTriviaStats.TerminationCode = code;
        }

        /// <summary>
        /// Called by the accelerometer tracker; it follows the stop path with its own termination
        /// code and no stop sound.
        /// </summary>
        private async void AbortDueToMovement()
        {
            gameStopped = true;
            StopAllTimers();

            SaveStatsForStopping(TerminationCode.AbortedMovement);

            await triviaStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
        }

        /// <summary>
        /// Each resource is set to null after release, so calling this again from another stop or
        /// expiry path does nothing more.
        /// </summary>
        private void StopAllTimers()
        {
            if (accelerometerTracking != null)
            {
                accelerometerTracking.Stop();
                accelerometerTracking.Dispose();
                accelerometerTracking = null;
            }

            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            if (TotalTimer != null)
            {
                TotalTimer.Dispose();
                TotalTimer = null;
            }
        }

        /// <summary>
        /// Chooses the game kind, loads or generates the questions, sets the overall time and
        /// restores any saved progress for trivia kinds.
        /// </summary>
        private async Task LoadQuestions()
        {
            // Both flags are cleared in this order because setting IsFourQt also sets IsThreeQt to
            // the opposite.
            IsFourQt = false;
            IsThreeQt = false;

            // The overall countdown starts at the exercise's assigned time.
            CurrentSecondsLeft = _dataCache.CurrentExercise.AssignedTime;

            bool generateMath = false;

            // 4QT questions are pulled from the DB
            // Math and Odd One Out are randomly generated.
            dualTaskCode = selectedGame.DualTaskCode;
            // Case-insensitive prefixes choose the kind, for example "4QT_history" gives
            // four-answer and "mathTrivia_3" gives math. A code that matches none leaves gameType
            // as it was and both flags false.
            if (dualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase))
            {
                IsFourQt = true;
                gameType = GameType.FourQt;
            }
            else if (dualTaskCode.StartsWith("math", StringComparison.InvariantCultureIgnoreCase))
            {
                IsThreeQt = true;
                gameType = GameType.Math;
                generateMath = true;
            }
            else if (dualTaskCode.StartsWith("oddManOut", StringComparison.InvariantCultureIgnoreCase))
            {
                IsThreeQt = true;
                gameType = GameType.OddManOut;
                generateMath = true;
            }
            else if (dualTaskCode.StartsWith("3qt", StringComparison.InvariantCultureIgnoreCase))
            {
                IsThreeQt = true;
                gameType = GameType.ThreeQt;
            }

            // The Next button is offered only in four-answer games, the only kind the Next command
            // handles.
            NextVisible = gameType == GameType.FourQt;

            // Math and odd-one-out are generated locally; the other kinds are fetched from the
            // repository.
            if (generateMath)
            {
                if (gameType == GameType.Math)
                {
                    GenerateMath();
                }
                else if (gameType == GameType.OddManOut)
                {
                    GenerateOddManOut();
                }
            }
            else
            {
                //  Initial load of the questions
                questionAndAnswers = await branelinRepository.GetDualTaskInfo(dualTaskCode);
            }

            if (questionAndAnswers != null)
            {
                // Only the first key's list is counted and sorted, matching the question handler.
                foreach (var key in questionAndAnswers.Keys)
                {
                    totalQuestions = questionAndAnswers[key].Count;

                    // Sort questions here
                    questionAndAnswers[key].Sort();

                    break;
                }
            }
            else
            {
                // With no questions, the question handler goes straight to its restart or end
                // branches.
                totalQuestions = 0;
            }

            // Get the game state for this game for this user if it exists
            if (gameType == GameType.FourQt || gameType == GameType.ThreeQt)
            {
                // Takes the most recently completed cached state for this code.
                var gameState = _dataCache
                    .Me
                    .RtTrainingLevel
                    .TriviaGameStates?
                    .Where(x => x.Code == dualTaskCode && x.DateCompleted.HasValue)
                    .OrderBy(x => x.DateCompleted)
                    .LastOrDefault();

                if (gameState != null)
                {
                    if (gameType == GameType.FourQt)
                    {
                        scoreFast = (int?)gameState.CorrectFast ?? 0;
                        scoreMedium = (int?)gameState.CorrectMedium ?? 0;
                        scoreSlow = (int?)gameState.CorrectSlow ?? 0;
                        // score and scoreFromBefore both start at the restored points, so new
                        // points add on top and posting can subtract the old ones. Example: 3
                        // fast, 2 medium and 1 slow restore 30 + 14 + 3 = 47 points and a tally of
                        // 6.
                        scoreFromBefore = score = CalculateScore();
                        runningTallyFromBefore = scoreFast + scoreMedium + scoreSlow;
                    }

                    // A restored index past the end of the list sends the first question state
                    // straight to the restart branch.
                    currentQuestion = (int)gameState.CurrentQuestionIndex;
                }
            }
        }

        /// <summary>
        /// Gives the points for the three counters with the same weights UpdateScore adds, so in
        /// four-answer games it matches score.
        /// </summary>
        private int CalculateScore()
        {
            return (scoreFast * FastPoints) + (scoreMedium * MediumPoints) + (scoreSlow * SlowPoints);
        }

        /// <summary>
        /// The level comes from the code: "mathTrivia_4" gives 4, an unparsable suffix such as
        /// "mathTrivia_x" gives 2, "math_advanced" gives 7, and any other math code keeps 2. A
        /// hundred items are generated, numbered in order and wrapped in a single-key dictionary
        /// shaped like repository results.
        /// </summary>
        private void GenerateMath()
        {
            MathQuizModel quizModel = new MathQuizModel(null);
            List<CognitiveTriviaItemModel> quizItems = new List<CognitiveTriviaItemModel>();

            // parse the dual task code to get the "level"
            int level = 2;

            if (dualTaskCode.StartsWith("mathTrivia_", StringComparison.OrdinalIgnoreCase))
            {
                if (!Int32.TryParse(dualTaskCode.Substring("mathTrivia_".Length), out level))
                {
                    level = 2; // default
                }
            }
            else if (dualTaskCode.Equals("math_advanced", StringComparison.OrdinalIgnoreCase))
            {
                level = 7;
            }

            // Add 100 math problems
            for (int i = 0; i < 100; ++i)
            {
                var item = quizModel.GenerateMathTriviaItem(level);
                item.SortIndex = i;
                quizItems.Add(item);
            }

            var dualTaskWithContent = new DualTasksWithContent
            {
                Type = selectedGame.Type,
                Code = selectedGame.DualTaskCode
            };

            questionAndAnswers = new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>()
            {
                { dualTaskWithContent, quizItems }
            };
        }

        /// <summary>
        /// Builds fifty generated items, numbered in order, under one key made from the selected
        /// game.
        /// </summary>
        private void GenerateOddManOut()
        {
            OddManOutQuizModel quizModel = new OddManOutQuizModel(null);
            List<CognitiveTriviaItemModel> quizItems = new List<CognitiveTriviaItemModel>();

            // Add 50 sets of answers
            for (int i = 0; i < 50; ++i)
            {
                var item = quizModel.GenerateOddManOutTriviaItem();
                item.SortIndex = i;
                quizItems.Add(item);
            }

            var dualTaskWithContent = new DualTasksWithContent
            {
                Type = selectedGame.Type,
                Code = selectedGame.DualTaskCode
            };

            questionAndAnswers = new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>()
            {
                { dualTaskWithContent, quizItems }
            };
        }

        /// <summary>
        /// Draws a SortIndex from 0 to count-1 for each item, then calls the list's Sort. The fixed
        /// seed gives the same index sequence on every call, and indexes can repeat.
        /// </summary>
        internal void Randomize3Qt(ref List<CognitiveTriviaItemModel> listToSort)
        {
            // First - force the sort to a random order, then sort
            Random random = new Random(42);
            var count = listToSort.Count;

            for (int i = 0; i < count; ++i)
            {
                listToSort[i].SortIndex = random.Next(0, count);
            }

            listToSort.Sort();
        }

        /// <summary>
        /// One CSV row per four-answer level. QTime is the question phase, A4Time and A3Time are
        /// the seconds into the answer phase at which the most-wrong and more-wrong answers are
        /// hidden, and A2Time is the whole answer window.
        /// </summary>
        private struct DifficultyMatrix
        {
            public int Level { get; set; }
            public double QTime { get; set; }
            public double A4Time { get; set; }
            public double A3Time { get; set; }
            public double A2Time { get; set; }
        }

        /// <summary>
        /// Math and odd-one-out set the three-answer flag but differ in content, font and layout.
        /// </summary>
        private enum GameType
        {
            FourQt = 0,
            ThreeQt = 1,
            Math = 2,
            OddManOut = 3,
        }

        /// <summary>
        /// Selects the tick branch: the four-answer question countdown, the four-answer answer
        /// countdown with removals, or the single countdown of the other kinds.
        /// </summary>
        private enum TimeoutType
        {
            FourQtQuestion = 0,
            FourQtAnswer = 1,
            ThreeQtQuestionAndAnswer = 2,
        }

        /// <summary>
        /// Reads the embedded CSV with the invariant culture. A missing resource leaves the list as
        /// it was, and a read error is logged with the user id and also leaves the list unchanged.
        /// </summary>
        private void InitMatrix()
        {
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceName = "RenneDex.ViewModels.Training.data.FourQTDifficultyMatrix.csv";
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            // load the CSV
                            CsvReader csv = new CsvReader(reader, CultureInfo.InvariantCulture, false);
                            difficultyMatrix = csv.GetRecords<DifficultyMatrix>().ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _debugService.TrackError(ex, new Dictionary<string, string>() { { "UserID", _dataCache.Me?.Id }, { "Game", "4QT" } });
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(isDisposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="isDisposing">If set to <see langword="true" />, is disposing.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Releases the same resources as StopAllTimers and detaches every handler the
            // constructor attached, so the state machine and the base events no longer reach this
            // instance.
            if (isDisposing)
            {
                // free content
                if (accelerometerTracking != null)
                {
                    accelerometerTracking.Stop();
                    accelerometerTracking.Dispose();
                    accelerometerTracking = null;
                }

                if (questionTimer != null)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                if (TotalTimer != null)
                {
                    TotalTimer.Dispose();
                    TotalTimer = null;
                }

                triviaStateMachine.OnLoadState -= StateMachine_OnLoadState;
                triviaStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
                triviaStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
                triviaStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                triviaStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                triviaStateMachine.OnDoneState -= StateMachine_OnDoneState;
                StopGame -= OnStopGame;
                OverallTimerExpired -= TimerExpiredHandler;
            }
        }

        #endregion IDisposable Support
    }
}
