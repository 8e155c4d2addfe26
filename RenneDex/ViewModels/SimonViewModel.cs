/*
 * Runs a four-button sequence-memory game that SimonStateMachine drives: each state event calls a
 * handler here, and each handler fires the next event back. Load sets the difficulty and a
 * starting pattern. Question then appends one random button and replays the sequence on a timer
 * thread. Answer hands input to the player, and CheckAnswer either grows the sequence and adapts
 * the flash interval or resets it to the starting length. Three stop paths share the gameStopped
 * flag, the timers and the motion tracker: the stop command, the overall time expiry and the
 * motion abort. In optional (tutorial) mode there is no countdown, scores display empty, and
 * demoSteps paces the popups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using RenneDex.AppTracking;
using RenneDex.Controls;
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
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Timer = System.Threading.Timer;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class SimonViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Tutorial progress. Load sets Step1; the first question shows the Step1 popup and moves
        /// to Step2; a completed round moves Step2 to Step3; the next question shows the Step3
        /// popup and moves to Step4; the next completed round sees Step4 and ends the tutorial. So
        /// the tutorial ends after two correct rounds in a row.
        /// </summary>
        private enum DemoSteps
        {
            Step1 = 0,
            Step2 = 1,
            Step3 = 2,
            Step4 = 3,
            MaxSteps = Step4
        }

        private readonly SimonStateMachine simonStateMachine;
        private readonly BranelinRepository branelinRepository;
        private readonly IDebugService _debugService;

        private PickerListItem selectedGame;
        private readonly SimonQuizModel _simonQuiz;
        private List<int> correctPattern;
        /// <summary>
        /// Names of the three shape sets whose SVGs fill the four buttons; shapeIndex picks one and
        /// wraps back to zero in PlaceSimon.
        /// </summary>
        private readonly string[] shapes = new string[3];
        private Timer patternTimer;
        /// <summary>
        /// Position in correctPattern of the player's next expected press; reset to zero at the
        /// start of each answer state.
        /// </summary>
        private int userPatternIndex;
        private readonly Random random;
        /// <summary>
        /// The starting length and speed are kept so that a wrong answer can put the game back to
        /// the difficulty it was loaded with.
        /// </summary>
        private int initialPatternLength;
        private int patternLength;
        /// <summary>
        /// Milliseconds the replay sleeps between flashes; CheckAnswer adapts it after each
        /// completed round and keeps it at or above 250.
        /// </summary>
        private double patternSpeed;
        private double initialPatternSpeed;
        /// <summary>
        /// The last speed change applied, after damping by CalculateSpeed; zeroed on load and after
        /// a wrong answer.
        /// </summary>
        private double delta;
        /// <summary>
        /// Damping constant for CalculateSpeed: the larger it is, the closer each speed change
        /// stays to the full measured gap.
        /// </summary>
        private long challengeLevelConstant;
        /// <summary>
        /// Measures the player's time for the current round; it is paused on every press and
        /// resumed after a correct partial press.
        /// </summary>
        private Stopwatch stopWatch;
        private int shapeIndex;
        private AccelerometerTracking accelerometerTracking;

        /// <summary>
        /// One row of the embedded difficulty CSV. CsvHelper maps columns to these properties by
        /// header name, so renaming a property breaks loading.
        /// </summary>
        private struct DifficultyMatrix
        {
            public int Level { get; set; }
            public int Speed { get; set; }
            public int PatternLength { get; set; }
            public int ColorCount { get; set; }
        }

        /// <summary>
        /// Empty until InitMatrix reads the CSV; if reading fails or the resource is missing, it
        /// stays as it was.
        /// </summary>
        private List<DifficultyMatrix> difficultyMatrix = new List<DifficultyMatrix>();

        /// <summary>
        /// The stopwatch is paused before checking, so the time spent handling the press is not
        /// counted as player response time. Each button passes its zero-based index, which must
        /// match the values GenerateNext and GenerateSimonPattern produce for a count of 4.
        /// </summary>
        public ICommand Button1Command => new Command(() =>
        {
            stopWatch.Stop();
            CheckAnswer(0);
        });
        public ICommand Button2Command => new Command(() =>
        {
            stopWatch.Stop();
            CheckAnswer(1);
        });
        public ICommand Button3Command => new Command(() =>
        {
            stopWatch.Stop();
            CheckAnswer(2);
        });
        public ICommand Button4Command => new Command(() =>
        {
            stopWatch.Stop();
            CheckAnswer(3);
        });
        /// <summary>
        /// Setting gameStopped first makes a replay that is already running on the timer thread
        /// exit at its next element. In tutorial mode only the category machine is stepped back and
        /// no stats are recorded.
        /// </summary>
        public ICommand StopCommand => new AsyncCommand(async () =>
        {
            gameStopped = true;
            StopAllTimers();

            if (_dataCache.InOptionalMode)
            {
                // Restore Main(n-1, n-2, 0) State
                await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.PreviousState);
            }
            else
            {
                // TimeCompleted is assigned minus seconds left; for example, 60 assigned with 45
                // left records 15.
                CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                CurrentTriviaStats.TimeCompleted =
                    (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
                CurrentTriviaStats.QuestionsAsked = questionsAsked;
                CurrentTriviaStats.QuestionsCorrect = score;
                CurrentTriviaStats.TerminationCode = TerminationCode.Aborted;
                _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted;
                _soundService.PlayGameSound(GameSounds.Stop);

                await simonStateMachine.SubMachineStates.Fire(
                    TriviaStateMachine.TriviaStateEvent.Stop);
            }
        });

        public ImageSource Thumbnail
        {
            get => thumbnail;
            set => Set(ref thumbnail, value);
        }

        public SVGControl SvgControl
        {
            get => svgControl;
            set => Set(ref svgControl, value);
        }

        public bool ShowPng
        {
            get => showPng;
            set => Set(ref showPng, value);
        }

        public bool ShowSvg
        {
            get => showSvg;
            set => Set(ref showSvg, value);
        }

        public string QuestionText
        {
            get => questionText;
            set => Set(ref questionText, value);
        }

        public SVGControl Simon1
        {
            get => simon1;
            set => Set(ref simon1, value);
        }

        public int Simon1Row
        {
            get => simon1row;
            set => Set(ref simon1row, value);
        }

        public int Simon1Col
        {
            get => simon1col;
            set => Set(ref simon1col, value);
        }

        public bool Simon1Enabled
        {
            get => simon1Enabled;
            set => Set(ref simon1Enabled, value);
        }

        public SVGControl Simon2
        {
            get => simon2;
            set => Set(ref simon2, value);
        }

        public int Simon2Row
        {
            get => simon2row;
            set => Set(ref simon2row, value);
        }

        public int Simon2Col
        {
            get => simon2col;
            set => Set(ref simon2col, value);
        }

        public bool Simon2Enabled
        {
            get => simon2Enabled;
            set => Set(ref simon2Enabled, value);
        }

        public SVGControl Simon3
        {
            get => simon3;
            set => Set(ref simon3, value);
        }

        public int Simon3Row
        {
            get => simon3row;
            set => Set(ref simon3row, value);
        }

        public int Simon3Col
        {
            get => simon3col;
            set => Set(ref simon3col, value);
        }

        public bool Simon3Enabled
        {
            get => simon3Enabled;
            set => Set(ref simon3Enabled, value);
        }

        public SVGControl Simon4
        {
            get => simon4;
            set => Set(ref simon4, value);
        }

        public int Simon4Row
        {
            get => simon4row;
            set => Set(ref simon4row, value);
        }

        public int Simon4Col
        {
            get => simon4col;
            set => Set(ref simon4col, value);
        }

        public bool Simon4Enabled
        {
            get => simon4Enabled;
            set => Set(ref simon4Enabled, value);
        }

        public Color Frame1Color
        {
            get => frame1Color;
            set => Set(ref frame1Color, value);
        }

        public Color Frame2Color
        {
            get => frame2Color;
            set => Set(ref frame2Color, value);
        }

        public Color Frame3Color
        {
            get => frame3Color;
            set => Set(ref frame3Color, value);
        }

        public Color Frame4Color
        {
            get => frame4Color;
            set => Set(ref frame4Color, value);
        }

        private int score;
        /// <summary>
        /// Shows the length of the last fully repeated sequence, not a count of rounds; it is empty
        /// in tutorial mode.
        /// </summary>
        public string Score =>
            _dataCache.InOptionalMode
                ? ""
                : string.Format(CultureInfo.CurrentCulture, AppResources.Simon_CurrentScore, score);

        private int questionsAsked;
        /// <summary>
        /// Best sequence length reached since load. It survives wrong answers and is the value
        /// reported as the game score in post results.
        /// </summary>
        private int highScoreToday;
        /// <summary>
        /// All-time best, loaded from the saved game record for the dual task code and saved again
        /// in post results.
        /// </summary>
        private long highScore;
        public string HighScore =>
            _dataCache.InOptionalMode
                ? ""
                : string.Format(CultureInfo.CurrentCulture, AppResources.Simon_HighScore, highScore);
        /// <summary>
        /// Checked between flashes in OnPlayPattern and before it fires the next state, so a stop
        /// during replay ends it without advancing the machine.
        /// </summary>
        private bool gameStopped;
        private DemoSteps demoSteps;

        private ImageSource thumbnail;
        private SVGControl svgControl;
        private bool showPng;
        private bool showSvg;
        private string questionText;
        private SVGControl simon1;
        private int simon1row;
        private int simon1col;
        private bool simon1Enabled;
        private SVGControl simon2;
        private int simon2row;
        private int simon2col;
        private bool simon2Enabled;
        private SVGControl simon3;
        private int simon3row;
        private int simon3col;
        private bool simon3Enabled;
        private SVGControl simon4;
        private int simon4row;
        private int simon4col;
        private bool simon4Enabled;
        private Color frame1Color;
        private Color frame2Color;
        private Color frame3Color;
        private Color frame4Color;

        /// <summary>
        /// Subscribes to the state machine and base-class events; Dispose removes the same
        /// handlers. The random generator is shared by every pattern generated in this instance.
        /// </summary>
        public SimonViewModel(SimonStateMachine stateMachine, BranelinRepository repository, IDataCache dataCache, IDebugService debugService, BranelinCloudAPI branelinCloudApi, IPopupService popupService,
            ISoundService soundService, IEventService eventService) : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;
            if (stateMachine != null)
            {
                stateMachine.OnLoadState += StateMachine_OnLoadState;
                stateMachine.OnQuestionState += StateMachine_OnQuestionState;
                stateMachine.OnAnswerState += StateMachine_OnAnswerState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                simonStateMachine = stateMachine;
            }

            if (repository != null)
            {
                branelinRepository = repository;
            }

            StopGame += OnStopGame;
            OverallTimerExpired += TimerExpiredHandler;

            _simonQuiz = new SimonQuizModel();
            shapes[0] = "basic";
            shapes[1] = "animal";
            shapes[2] = "olympics";

            random = new Random();
        }

        /// <summary>
        /// Sets up a new game from the selected game item and the current exercise, then fires
        /// NextState to go on to the first question.
        /// </summary>
        async void StateMachine_OnLoadState(object sender, object e)
        {
            // With no selected game there is nothing to set up, so the machine is simply advanced.
            if (e == null)
            {
                await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                return;
            }

            selectedGame = (PickerListItem)e;
            // Shows the exercise's SVG if it has one, otherwise a PNG thumbnail looked up by
            // exercise code; the ShowPng and ShowSvg flags are kept opposite.
            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
            {
                ShowPng = false;
                ShowSvg = true;
                SVGServices.LoadImage(svgControl, _dataCache.CurrentExercise.SvgImage,
                    (Color)Application.Current.Resources["branelin_blue"]);
            }
            else
            {
                ShowPng = true;
                ShowSvg = false;
                Thumbnail = SVGServices.LoadPngThumbnail(_dataCache.CurrentExercise?.ExerciseCode);
            }

            // Falls back to 30 seconds when the exercise or its assigned time is missing.
            CurrentSecondsLeft = _dataCache.CurrentExercise?.AssignedTime ?? 30;

            var isMatrixAvailable = true;
            var task = _dataCache.CurrentDualTask;
            if (task != null)
            {
                InitMatrix();

                if (difficultyMatrix.Count > 0)
                {
                    // The rows are structs, so when no row matches, FirstOrDefault returns a
                    // default row with Level 0; the Level > 0 test detects that case.
                    var entry = difficultyMatrix.FirstOrDefault(x => x.Level == task.ChallengeLevel1);
                    if (entry.Level > 0)
                    {
                        initialPatternLength = patternLength = entry.PatternLength > 0 ? entry.PatternLength : 2;
                        // Each speed step shortens the interval by 50 ms from 1500. For example,
                        // Speed 10 gives 1000 ms, and Speed 26 gives 200, which the next check
                        // raises to 250. A length of zero or less falls back to 2.
                        initialPatternSpeed = patternSpeed = entry.Speed > 0 ? (1500 - (50 * entry.Speed)) : 1500;
                        if (patternSpeed < 250)
                        {
                            initialPatternSpeed = patternSpeed = 250;
                        }
                        // ChallengeLevel2 supplies the damping constant when positive; otherwise
                        // 15000 is used.
                        challengeLevelConstant = task.ChallengeLevel2 > 0 ? task.ChallengeLevel2.Value : 15000;
                    }
                    else
                    {
                        // When we do not get a matching level, fall back to the level-6 entry of the matrix
                        entry = difficultyMatrix.FirstOrDefault(x => x.Level == 6);
                        // A default row has Level 0, so this test is true only when a level-6 row
                        // exists.
                        if (entry.Level == 6)
                        {
                            // In case level 6 does not exist in matrix, leave it at seeded values here
                            initialPatternLength = patternLength = entry.PatternLength > 0 ? entry.PatternLength : 2;
                            initialPatternSpeed = patternSpeed = entry.Speed > 0 ? (1500 - (50 * entry.Speed)) : 1500;
                            if (patternSpeed < 250)
                            {
                                initialPatternSpeed = patternSpeed = 250;
                            }
                            challengeLevelConstant = task.ChallengeLevel2 > 0 ? task.ChallengeLevel2.Value : 15000;
                        }
                    }

                    // The flag name is inverted: once a matrix row was applied, the defaults below
                    // are skipped; when neither lookup matched, they still apply.
                    isMatrixAvailable = entry.Level == 0;
                }
            }

            // Defaults apply when there is no dual task or the matrix could not be read: a length
            // of 2, 1500 ms and a constant of 15000.
            if (isMatrixAvailable)
            {
                initialPatternLength = patternLength = 2;
                initialPatternSpeed = patternSpeed = 1500;
                challengeLevelConstant = 15000;
            }

            delta = 0;
            score = 0;
            questionsAsked = 0;
            gameStopped = false;
            correctPattern = new List<int>();

            // Only patternLength - 1 elements are seeded, because every question state appends one
            // more. With length 2, one element is seeded and the first replay shows two.
            if (patternLength > 1)
            {
                correctPattern = _simonQuiz.GenerateSimonPattern(4, patternLength - 1, random);
            }

            // The save is keyed by the dual task code; with no record, highScore keeps its current
            // value.
            var gameSave = await branelinRepository.GetGameSaveDataAsync(task?.DualTaskCode);
            if (gameSave != null)
            {
                highScore = gameSave.HighScore;
                NotifyPropertyChanged(nameof(HighScore));
            }

            // Tutorial mode starts no countdown timer and sets 99 seconds, so the time-left check
            // in the question state passes.
            if (_dataCache.InOptionalMode)
            {
                CurrentSecondsLeft = 99;
            }
            else
            {
                TotalTimer = new Timer(OnTotalTimerTick, null, 250, 1000);
            }

            // Only exercises whose code starts with STAB (case-insensitive) track motion. Detected
            // movement calls AbortDueToMovement, which ends the game.
            if (_dataCache.CurrentExercise?.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);
                accelerometerTracking.Start();
            }

            // The tutorial always restarts at Step1 on load, including after the Restart fired at
            // the end of a tutorial.
            demoSteps = DemoSteps.Step1;
            await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Starts a round while time remains: it draws the buttons, locks input, grows the pattern
        /// by one and schedules the replay. Once time has run out, it ends the game with a
        /// time-limit code.
        /// </summary>
        async void StateMachine_OnQuestionState(object sender, EventArgs e)
        {
            if (CurrentSecondsLeft > 0)
            {
                PlaceSimon();

                QuestionText = AppResources.Simon_NymblsTurn;
                DisableAllButtons();

                // Appending here means the pattern grows by one each round, because CheckAnswer
                // keeps correctPattern after a success and rebuilds only the shorter seed after a
                // miss.
                correctPattern.Add(_simonQuiz.GenerateNext(4, random));
                questionsAsked++;

                if (_dataCache.InOptionalMode)
                {
                    var msg = "";
                    // Only Step1 and Step3 have a popup here; demoSteps advances only when one was
                    // shown, so Step2 and Step4 are left for CheckAnswer to handle.
                    switch (demoSteps)
                    {
                        case DemoSteps.Step1:
                            msg = AppResources.Tutorial_Simon_Step1;
                            break;
                        case DemoSteps.Step3:
                            msg = AppResources.Tutorial_Simon_Step3;
                            break;
                    }

                    if (!string.IsNullOrEmpty(msg))
                    {
                        await _popupService.DisplayMessage(AppResources.Tutorial_Simon_Title, msg,
                            AppResources.Tutorial_Simon_Ok, "");
                        demoSteps++;
                    }
                }

                // One-shot timer with no period: the replay starts one second later on a
                // thread-pool thread, and OnPlayPattern disposes the timer itself.
                patternTimer = new Timer(OnPlayPattern, null, 1000, -1);
            }
            else
            {
                // Stops the motion tracker, the pattern timer, the countdown and the stopwatch
                // before reporting Done, so none of them fires afterwards.
                StopAllTimers();
                CurrentTriviaStats.TerminationCode = TerminationCode.TimeLimit;
                await simonStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
            }
        }

        /// <summary>
        /// Hands the turn to the player once the replay has finished. In tutorial mode the Step2
        /// popup is shown on every turn, and the buttons stay locked until it is closed.
        /// </summary>
        async void StateMachine_OnAnswerState(object sender, EventArgs e)
        {
            if (_dataCache.InOptionalMode)
            {
                await _popupService.DisplayMessage(AppResources.Tutorial_Simon_Title, AppResources.Tutorial_Simon_Step2,
                    AppResources.Tutorial_Simon_Ok, "");
            }

            QuestionText = AppResources.Simon_YourTurn;
            userPatternIndex = 0;
            EnableAllButtons();

            if (stopWatch == null)
            {
                stopWatch = new Stopwatch();
            }

            // Restart zeroes the elapsed time, so the round's timing starts when the buttons are
            // enabled.
            stopWatch.Restart();
        }

        /// <summary>
        /// Reports the result: the best length reached today as the score, the questions asked and
        /// the seconds used. It then posts the exercise, advances the machine, and only after both
        /// are awaited saves the all-time high score.
        /// </summary>
        async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            _dataCache.CurrentGameScore = highScoreToday;
            _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            _dataCache.CurrentGameTimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            BranelinSessionExercise exerciseObj = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);
            await PostExerciseData(exerciseObj);
            await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            await branelinRepository.SaveGameDataAsync(new GameSaves()
            {
                Game = selectedGame.DualTaskCode,
                HighScore = highScore
            });
        }

        /// <summary>
        /// Exiting posts the same results as the normal path.
        /// </summary>
        void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            StateMachine_OnPostResultsState(this, null);
        }

        async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates
                .Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Reads the difficulty table from a CSV embedded in this assembly. Any exception is
        /// reported and swallowed, leaving the matrix as it was, so the load state falls back to
        /// its defaults.
        /// </summary>
        private void InitMatrix()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                var resourceName = "RenneDex.ViewModels.Training.data.SimonDifficultyMatrix.csv";
                var stream = assembly.GetManifestResourceStream(resourceName);
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                    {
                        using (var csvReader = new CsvReader(reader, CultureInfo.InvariantCulture,
                            leaveOpen: false))
                        {
                            // Disposing the reader also disposes the underlying stream, because
                            // leaveOpen is false.
                            difficultyMatrix = csvReader.GetRecords<DifficultyMatrix>().ToList();
                        }
                    }
                }
            }
            catch (Exception ex) // track the error and continue
            {
                // Only the user id and game name go with the error, so loading goes on without a
                // matrix.
                _debugService.TrackError(ex,
                    new Dictionary<string, string>
                    {
                        { "UserID", _dataCache.Me?.Id },
                        { "Game", "Simon" }
                    });
            }
        }

        private void OnStopGame(object sender, EventArgs e)
        {
            StopCommand.Execute(null);
        }

        private void EnableAllButtons()
        {
            Simon1Enabled = true;
            Simon2Enabled = true;
            Simon3Enabled = true;
            Simon4Enabled = true;
        }

        private void DisableAllButtons()
        {
            Simon1Enabled = false;
            Simon2Enabled = false;
            Simon3Enabled = false;
            Simon4Enabled = false;
        }

        /// <summary>
        /// Returns d - d³/(2(d²+c)), which equals d(d²+2c)/(2(d²+c)). With c &gt; 0 the result has
        /// the sign of d and lies between d/2 and d: a small gap passes almost unchanged, and a
        /// large one is cut to about half. Example: d = 500 and c = 15000 give 500 -
        /// 125,000,000/530,000 ≈ 264.15.
        /// </summary>
        internal double CalculateSpeed(double currentDelta, long constant)
        {
            return currentDelta - (Math.Pow(currentDelta, 3) / (2 * (Math.Pow(currentDelta, 2) + constant)));
        }

        /// <summary>
        /// Handles one button press. A press that matches the next expected element either finishes
        /// the round or resumes timing. Any other press, including one past the end of the pattern,
        /// resets the game to its starting difficulty and a new shape set.
        /// </summary>
        async void CheckAnswer(int button)
        {
            // The index advances only when it is in range, whether or not the button matches.
            // Short-circuiting keeps an out-of-range index from being read.
            if (userPatternIndex < correctPattern.Count && correctPattern[userPatternIndex++] == button)
            {
                PlayButtonSound(button);

                if (userPatternIndex >= correctPattern.Count)
                {
                    // The score is the length just repeated; correctPattern has patternLength
                    // elements here because it was seeded with one fewer and one was appended.
                    score = patternLength;
                    if (score > highScoreToday)
                    {
                        highScoreToday = score;
                    }

                    if (score > highScore)
                    {
                        highScore = score;
                    }

                    NotifyPropertyChanged(nameof(Score));
                    NotifyPropertyChanged(nameof(HighScore));

                    var effectiveRate = stopWatch.Elapsed.TotalMilliseconds / patternLength; // Divide by number of elements in correct pattern

                    // Example: a 1500 ms interval with 2000 ms taken for 2 elements gives a rate
                    // of 1000 and a gap of 500, which damps to about 264.15, so the next interval
                    // is about 1235.85 ms. A player slower than the interval gives a negative gap,
                    // which lengthens the interval.
                    delta = patternSpeed - effectiveRate;
                    delta = CalculateSpeed(delta, challengeLevelConstant);
                    patternSpeed = patternSpeed - delta;
                    if (patternSpeed <= 250)
                    {
                        patternSpeed = 250;
                    }

                    // This must stay in step with correctPattern, which gains its extra element in
                    // the next question state.
                    patternLength++;
                    if (_dataCache.InOptionalMode)
                    {
                        // Reaching Step4 here means both tutorial rounds were completed. The
                        // category machine is stepped back, and the Simon machine is restarted,
                        // which sends it back through the load state.
                        if (demoSteps >= DemoSteps.Step4)
                        {
                            await _popupService.DisplayMessage(AppResources.Tutorial_Simon_Title,
                                AppResources.Tutorial_Simon_Step4, AppResources.Tutorial_Simon_Ok, "");
                            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates
                                .Fire(NTAStateEnums.StateEvent.PreviousState);
                            StopAllTimers();
                            await simonStateMachine.SubMachineStates.Fire(TriviaStateMachine
                                .TriviaStateEvent.Restart);
                        }
                        else
                        {
                            demoSteps++;
                            await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                        }
                    }
                    else
                    {
                        await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
                    }
                }
                else
                {
                    // Resumes rather than restarts, so the elapsed time covers every press of the
                    // round.
                    stopWatch.Start();
                }
            }
            else
            {
                // The buttons are locked at once, so presses made during the wrong-answer sound
                // cannot reach the rebuilt pattern.
                DisableAllButtons();
                await PlayWrongAnswerSound();
                delta = 0;
                score = 0;
                NotifyPropertyChanged(nameof(Score));
                // Each miss moves to the next of the three shape sets, which PlaceSimon wraps back
                // to the first.
                shapeIndex++;
                correctPattern.Clear();
                // Length and speed return to their loaded values, while highScore and
                // highScoreToday are kept.
                patternLength = initialPatternLength;
                patternSpeed = initialPatternSpeed;
                if (patternLength > 1)
                {
                    correctPattern = _simonQuiz.GenerateSimonPattern(4, patternLength - 1, random);
                }

                if (_dataCache.InOptionalMode)
                {
                    await _popupService.DisplayMessage(AppResources.Tutorial_Simon_Title,
                        AppResources.Tutorial_Simon_TryAgain, AppResources.Tutorial_Simon_Ok, "");
                    demoSteps = DemoSteps.Step1;
                }

                await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
        }

        /// <summary>
        /// Highlights one button frame for 200 ms and then sets it back to white. Callers do not
        /// await it, so the flash overlaps the replay's sleep; indexes outside 0–3 do nothing.
        /// </summary>
        async void FlashButton(int button)
        {
            switch (button)
            {
                case 0:
                    Frame1Color = (Color)Application.Current.Resources["branelin_blue"];
                    await Task.Delay(200);
                    Frame1Color = Color.White;
                    break;
                case 1:
                    Frame2Color = (Color)Application.Current.Resources["branelin_blue"];
                    await Task.Delay(200);
                    Frame2Color = Color.White;
                    break;
                case 2:
                    Frame3Color = (Color)Application.Current.Resources["branelin_blue"];
                    await Task.Delay(200);
                    Frame3Color = Color.White;
                    break;
                case 3:
                    Frame4Color = (Color)Application.Current.Resources["branelin_blue"];
                    await Task.Delay(200);
                    Frame4Color = Color.White;
                    break;
            }
        }

        /// <summary>
        /// Runs on the pattern timer's thread and replays the whole sequence. It blocks that thread
        /// for the pauses between flashes, then fires NextState to start the answer state.
        /// </summary>
        private async void OnPlayPattern(object state)
        {
            // The timer was one-shot, so it is disposed at once; StopAllTimers may have disposed
            // it already.
            patternTimer.Dispose();

            for (int i = 0; i < correctPattern.Count; i++)
            {
                if (gameStopped)
                {
                    return;
                }

                var value = correctPattern[i];
                // FlashButton is not awaited, so its flash runs while the sound plays and the loop
                // sleeps.
                FlashButton(value);
                PlayButtonSound(value);

                // No pause follows the last element outside the tutorial, so input opens right
                // after it. In the tutorial every element gets a pause. Example: 3 elements at
                // 1000 ms block for 2000 ms normally and 3000 ms in the tutorial.
                if (_dataCache.InOptionalMode || i < correctPattern.Count - 1)
                {
                    Thread.Sleep((int)patternSpeed);
                }
            }

            // A stop during the last pause must not advance the machine into the answer state.
            if (!gameStopped)
            {
                await simonStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        /// <summary>
        /// Called when the base class reports that the overall time has run out. The Done event is
        /// fired without awaiting it.
        /// </summary>
        private void TimerExpiredHandler(object sender, EventArgs e)
        {
            gameStopped = true;
            StopAllTimers();
            CurrentTriviaStats.TerminationCode = TerminationCode.TimeLimit;
            simonStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
        }

        /// <summary>
        /// Motion callback from AccelerometerTracking. It records the same stats as the stop
        /// command, with a motion-detected code and no stop sound, then fires Stop.
        /// </summary>
        private async void AbortDueToMovement()
        {
            gameStopped = true;
            StopAllTimers();

            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            CurrentTriviaStats.TimeCompleted =
                (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            CurrentTriviaStats.QuestionsCorrect = score;
            CurrentTriviaStats.TerminationCode = TerminationCode.MotionDetected;
            _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted;

            await simonStateMachine.SubMachineStates.Fire(
                TriviaStateMachine.TriviaStateEvent.Stop);
        }

        private void PlayButtonSound(int buttonIndex)
        {
            switch (buttonIndex)
            {
                case 0: _soundService.PlayGameSound(GameSounds.Simon1); break;
                case 1: _soundService.PlayGameSound(GameSounds.Simon2); break;
                case 2: _soundService.PlayGameSound(GameSounds.Simon3); break;
                case 3: _soundService.PlayGameSound(GameSounds.Simon4); break;
            }
        }

        /// <summary>
        /// Shared by every ending path. Each resource is nulled after disposal, so calling it
        /// again, or calling Dispose afterwards, does nothing further.
        /// </summary>
        private void StopAllTimers()
        {
            if (accelerometerTracking != null)
            {
                accelerometerTracking.Stop();
                accelerometerTracking.Dispose();
                accelerometerTracking = null;
            }

            if (patternTimer != null)
            {
                patternTimer.Dispose();
                patternTimer = null;
            }

            if (TotalTimer != null)
            {
                TotalTimer.Dispose();
                TotalTimer = null;
            }

            stopWatch?.Stop();
        }

        /// <summary>
        /// Loads the current shape set into the four buttons, each with a fixed colour, and puts
        /// them in a 2×2 grid. It is async void, so the question state goes on before the shapes
        /// finish loading.
        /// </summary>
        private async void PlaceSimon()
        {
            if (shapeIndex >= shapes.Length)
            {
                shapeIndex = 0;
            }

            // Indexes 0–3 are read, so each shape set needs at least four SVG entries.
            List<CognitiveSVGs> cognitiveSVGs = await branelinRepository.GetCognitiveSVGs(shapes[shapeIndex]);
            SVGServices.LoadPath(Simon1, cognitiveSVGs[0].SVGPath, Color.Red);
            SVGServices.LoadPath(Simon2, cognitiveSVGs[1].SVGPath, Color.Blue);
            SVGServices.LoadPath(Simon3, cognitiveSVGs[2].SVGPath, Color.Green);
            SVGServices.LoadPath(Simon4, cognitiveSVGs[3].SVGPath, Color.Purple);

            // Button 1 goes top-left, 2 top-right, 3 bottom-left and 4 bottom-right; FlashButton
            // and the commands use the same order.
            Simon1Row = 0;
            Simon1Col = 0;
            Simon2Row = 0;
            Simon2Col = 1;
            Simon3Row = 1;
            Simon3Col = 0;
            Simon4Row = 1;
            Simon4Col = 1;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the same resources as StopAllTimers, then unsubscribes every handler the
        /// constructor added, so the state machine no longer calls into this instance.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (accelerometerTracking != null)
                {
                    accelerometerTracking.Stop();
                    accelerometerTracking.Dispose();
                    accelerometerTracking = null;
                }

                if (patternTimer != null)
                {
                    patternTimer.Dispose();
                    patternTimer = null;
                }

                if (TotalTimer != null)
                {
                    TotalTimer.Dispose();
                    TotalTimer = null;
                }

                if (stopWatch != null)
                {
                    stopWatch.Stop();
                }

                simonStateMachine.OnLoadState -= StateMachine_OnLoadState;
                simonStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
                simonStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
                simonStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                simonStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                simonStateMachine.OnDoneState -= StateMachine_OnDoneState;

                StopGame -= OnStopGame;
                OverallTimerExpired -= TimerExpiredHandler;
            }
        }
    }
}
