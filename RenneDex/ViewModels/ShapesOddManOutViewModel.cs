/*
 * Runs one timed "odd one out" round: each question draws four shapes, places them in a 2x2 grid,
 * and scores the player's tap against the one slot marked correct. A state machine sequences the
 * round. The load step builds the question list and starts the overall timer. The question step
 * draws the shapes. The answer step waits for a tap or a timeout. NextQuestion steps back to the
 * question step, and the post-results and done steps report the score and advance the outer
 * category machine. gameStopped, the timers and the correctAnswerList slots are shared across
 * these handlers. StopAllTimers and the gameStopped flag keep late timer ticks or taps from
 * driving the machine after the round ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
using RenneDex.Strings;
using RenneDex.StateMachine;
using RenneDex.Controls;
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// View model for the shapes exercise; the round only progresses once the sub-machine's events
    /// are hooked in the constructor and the load state fires.
    /// </summary>
    public class ShapesOddManOutViewModel : TrainingCognitiveViewModel, IDisposable
    {
        private readonly ShapesOddManOutStateMachine shapesStateMachine;
        private readonly IDebugService _debugService;

        // backing vars
        private PickerListItem selectedGame;
        private int currentExercise; //pointer to which exercise in the list we're on
        private int currentQuestion; //pointer to which question in the list we're on
        private List<Exercise> exercises;
        private List<CognitiveTriviaItemModel> questionsAndAnswers;
        private AccelerometerTracking accelerometerTracking;

        /// <summary>
        /// One entry per grid slot (Shape1..Shape4); PlaceShapes rewrites all four for every
        /// question, and the button commands and RevealAnswer read them by index.
        /// </summary>
        private readonly List<AnswerType> correctAnswerList = new List<AnswerType> { AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong };
        /// <summary>
        /// Filled once from a comma-separated resource; each entry is passed to Color.FromHex, so
        /// entries must be hex colour strings.
        /// </summary>
        private readonly List<string> colors;
        private static readonly Random shapeRandom = new Random();

        /// <summary>
        /// Seconds left in the current question or answer phase, counted down by OnTimerTick in
        /// QuestionTickInterval steps.
        /// </summary>
        private double questionTime = 0;
        private System.Threading.Timer questionTimer;
        private const double QuestionTickInterval = .500; // seconds to wait between timer ticks
        /// <summary>
        /// progressStart is the full bar width in device-independent units; progressDelta is how
        /// much the bar shrinks per tick so it reaches zero when questionTime does.
        /// </summary>
        private double progressStart;
        private double progressDelta;

        /// <summary>
        /// Set from the generated question list (always 100 after GenerateShapes); the question
        /// step stops once currentQuestion reaches it.
        /// </summary>
        private int totalQuestions;
        private int score = 0;
        private int questionsAsked;
        /// <summary>
        /// Set by stop, abort and overall expiry; checked by NextAnswers, NextQuestion and
        /// OnTimerTick so that nothing advances the machine after the round has ended.
        /// </summary>
        private bool gameStopped = false;
        /// <summary>
        /// Selects what OnTimerTick does when questionTime runs out: Question moves on to the
        /// answer step, Answer reveals the correct shape and moves to the next question.
        /// </summary>
        private enum TimeoutType { Question, Answer }
        private TimeoutType timeoutType = TimeoutType.Question;

        private ImageSource thumbnail;
        private SVGControl svgControl;
        private bool showPng;
        private bool showSvg;

        private double progressWidth;
        private string questionText;

        private SVGControl shape1;
        private int shape1row;
        private int shape1col;
        private bool shape1Enabled;

        private SVGControl shape2;
        private int shape2row;
        private int shape2col;
        private bool shape2Enabled;

        private SVGControl shape3;
        private int shape3row;
        private int shape3col;
        private bool shape3Enabled;

        private SVGControl shape4;
        private int shape4row;
        private int shape4col;
        private bool shape4Enabled;

        private bool shape1Visible;
        private bool shape2Visible;
        private bool shape3Visible;
        private bool shape4Visible;

        /// <summary>
        /// Length in seconds of each timed phase; also divides the bar width in progressDelta, and
        /// is reset to 5 on every load.
        /// </summary>
        private int _timeToAnswer = 5;

        /// <summary>
        /// Tap on slot 0. Each getter builds a new AsyncCommand. The four button commands differ
        /// only in the correctAnswerList index they check.
        /// </summary>
        public ICommand Button1Command
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    // Stop the per-phase timer first so a tick cannot reveal the answer or advance
                    // while the tap is being handled.
                    if (questionTimer != null)
                    {
                        questionTimer.Dispose();
                        questionTimer = null;
                    }
                    // A Right slot scores and plays the correct sound. Any other slot reveals the
                    // answer before moving on, so the player sees which shape was correct.
                    if (correctAnswerList[0] == AnswerType.Right)
                    {
                        ++score;
                        PlayCorrectAnswerSound();
                    }
                    else
                    {
                        // Awaited so the reveal and wrong-answer sound finish before NextQuestion
                        // redraws the grid.
                        await RevealAnswer();
                    }
                    NextQuestion();
                });
            }
        }

        /// <summary>
        /// Tap on slot 1; same flow as Button1Command, checking correctAnswerList[1].
        /// </summary>
        public ICommand Button2Command
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    if (questionTimer != null)
                    {
                        questionTimer.Dispose();
                        questionTimer = null;
                    }
                    if (correctAnswerList[1] == AnswerType.Right)
                    {
                        ++score;
                        PlayCorrectAnswerSound();
                    }
                    else
                    {
                        await RevealAnswer();
                    }
                    NextQuestion();
                });
            }
        }

        /// <summary>
        /// Tap on slot 2; same flow as Button1Command, checking correctAnswerList[2].
        /// </summary>
        public ICommand Button3Command
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    if (questionTimer != null)
                    {
                        questionTimer.Dispose();
                        questionTimer = null;
                    }
                    if (correctAnswerList[2] == AnswerType.Right)
                    {
                        ++score;
                        PlayCorrectAnswerSound();
                    }
                    else
                    {
                        await RevealAnswer();
                    }
                    NextQuestion();
                });
            }
        }


        /// <summary>
        /// Tap on slot 3; same flow as Button1Command, checking correctAnswerList[3].
        /// </summary>
        public ICommand Button4Command
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    if (questionTimer != null)
                    {
                        questionTimer.Dispose();
                        questionTimer = null;
                    }
                    if (correctAnswerList[3] == AnswerType.Right)
                    {
                        ++score;
                        PlayCorrectAnswerSound();
                    }
                    else
                    {
                        await RevealAnswer();
                    }
                    NextQuestion();
                });
            }
        }

        /// <summary>
        /// User stop: marks the round stopped, releases all timers and the accelerometer, records
        /// partial stats, and fires Stop on the sub-machine.
        /// </summary>
        public ICommand StopCommand
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    gameStopped = true;

                    StopAllTimers();

                    CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                    // Elapsed seconds are assigned time minus seconds left, e.g. 60 assigned with
                    // 15 left gives 45.
                    CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - this.CurrentSecondsLeft);
                    CurrentTriviaStats.QuestionsAsked = questionsAsked;
                    CurrentTriviaStats.QuestionsCorrect = score;
                    CurrentTriviaStats.TerminationCode = TerminationCode.GameStopped;
                    _soundService.PlayGameSound(GameSounds.Stop);

                    // Fired last, after the stats are filled in, so that whatever the Stop
                    // transition runs sees the final counts and the GameStopped code.
                    await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
                });
            }
        }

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

        public double ProgressWidth
        {
            get => progressWidth;
            set => Set(ref progressWidth, value);
        }

        public string QuestionText
        {
            get => questionText;
            set => Set(ref questionText, value);
        }

        public SVGControl Shape1
        {
            get => shape1;
            set => Set(ref shape1, value);
        }

        public int Shape1Row
        {
            get => shape1row;
            set => Set(ref shape1row, value);
        }

        public int Shape1Col
        {
            get => shape1col;
            set => Set(ref shape1col, value);
        }

        public bool Shape1Enabled
        {
            get => shape1Enabled;
            set => Set(ref shape1Enabled, value);
        }

        public SVGControl Shape2
        {
            get => shape2;
            set => Set(ref shape2, value);
        }

        public int Shape2Row
        {
            get => shape2row;
            set => Set(ref shape2row, value);
        }

        public int Shape2Col
        {
            get => shape2col;
            set => Set(ref shape2col, value);
        }

        public bool Shape2Enabled
        {
            get => shape2Enabled;
            set => Set(ref shape2Enabled, value);
        }

        public SVGControl Shape3
        {
            get => shape3;
            set => Set(ref shape3, value);
        }

        public int Shape3Row
        {
            get => shape3row;
            set => Set(ref shape3row, value);
        }

        public int Shape3Col
        {
            get => shape3col;
            set => Set(ref shape3col, value);
        }

        public bool Shape3Enabled
        {
            get => shape3Enabled;
            set => Set(ref shape3Enabled, value);
        }

        public SVGControl Shape4
        {
            get => shape4;
            set => Set(ref shape4, value);
        }

        public int Shape4Row
        {
            get => shape4row;
            set => Set(ref shape4row, value);
        }

        public int Shape4Col
        {
            get => shape4col;
            set => Set(ref shape4col, value);
        }

        public bool Shape4Enabled
        {
            get => shape4Enabled;
            set => Set(ref shape4Enabled, value);
        }

        public bool Shape1Visible
        {
            get => shape1Visible;
            set => Set(ref shape1Visible, value);
        }

        public bool Shape2Visible
        {
            get => shape2Visible;
            set => Set(ref shape2Visible, value);
        }

        public bool Shape3Visible
        {
            get => shape3Visible;
            set => Set(ref shape3Visible, value);
        }

        public bool Shape4Visible
        {
            get => shape4Visible;
            set => Set(ref shape4Visible, value);
        }

        /// <summary>
        /// Subscribes this instance to every state event of the shapes sub-machine and to the base
        /// class's stop and overall-expiry events; Dispose removes the same subscriptions.
        /// </summary>
        public ShapesOddManOutViewModel(ShapesOddManOutStateMachine stateMachine, IDataCache dataCache, IDebugService debugService, BranelinCloudAPI branelinCloudApi, IPopupService popupService, ISoundService soundService, IEventService eventService) : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;

            // With a null machine no state handlers are hooked and shapesStateMachine stays null.
            if (stateMachine != null)
            {
                stateMachine.OnLoadState += StateMachine_OnLoadState;
                stateMachine.OnQuestionState += StateMachine_OnQuestionState;
                stateMachine.OnAnswerState += StateMachine_OnAnswerState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                shapesStateMachine = stateMachine;
            }

            // Hook some events
            this.StopGame += OnStopGame;
            this.OverallTimerExpired += TimerExpiredHandler;

            // Colour choices are shared with another exercise's resource string; one colour is
            // picked per question in PlaceShapes.
            colors = new List<string>();
            colors.AddRange(AppResources.Stroop_ColorChoices.Split(','));
        }

        /// <summary>
        /// Load step: shows the exercise thumbnail, resets all counters, builds the questions,
        /// starts the overall timer and optional motion tracking, then advances to the first
        /// question.
        /// </summary>
        private async void StateMachine_OnLoadState(object sender, object e)
        {
            // The event argument is the chosen picker item; it is kept for its DualTaskCode, which
            // is needed when results are posted.
            if (e != null)
            {
                this.selectedGame = (PickerListItem)e;
            }

            // take care of the exercise thumbnail
            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
            {
                // An SVG image on the exercise takes priority; otherwise a PNG thumbnail is looked
                // up by exercise code.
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

            //grab the exercise list and prepare
            this.exercises = _dataCache.Me.RtTrainingLevel.Exercises;
            // Both pointers restart at zero on every load so a repeated round starts from the
            // first generated question.
            this.currentExercise = 0;
            this.currentQuestion = 0;

            //load questions from model
            await this.LoadQuestions();

            score = 0;
            questionsAsked = 0;
            gameStopped = false;

            // Reset before progressDelta is computed below, since the bar step depends on it.
            _timeToAnswer = 5;

            // Overall countdown ticks every second after a 250 ms delay; LoadQuestions has already
            // set CurrentSecondsLeft from the assigned time by this point.
            TotalTimer = new System.Threading.Timer(OnTotalTimerTick, null, 250, 1000);

            // monitor the accelerometer for moving event (e.g. standing up) when trying to maintain balance
            if (_dataCache.CurrentExercise?.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // Only exercise codes starting with "STAB" (case-insensitive) get motion tracking;
                // movement calls AbortDueToMovement, which ends the round as Aborted.
                this.accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, new Action(this.AbortDueToMovement));
                accelerometerTracking.Start();
            }

            // Pixel width divided by density gives device-independent width, e.g. 1080 px at
            // density 3 gives 360.
            this.progressStart = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density; //convert density to factor
            // With 360 as the start, 5 seconds and 0.5 s ticks, the step is 360 / 5 * 0.5 = 36, so
            // ten ticks empty the bar.
            this.progressDelta = progressStart / _timeToAnswer * QuestionTickInterval;

            // Advances from load to the question step.
            await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Question step: draws the next question when the three guards pass; otherwise stops
        /// timers and ends the round as completed.
        /// </summary>
        private async void StateMachine_OnQuestionState(object sender, EventArgs e)
        {
            // Questions continue only while the exercise pointer is within the exercise list,
            // unused questions remain, and overall time is left.
            if (currentExercise < exercises.Count && currentQuestion < totalQuestions && CurrentSecondsLeft > 0)
            {
                QuestionText = questionsAndAnswers[currentQuestion].Question;
                PlaceShapes(questionsAndAnswers[currentQuestion]);

                // Counts questions shown, not answered; posted as QuestionsAsked alongside score.
                ++questionsAsked;

                // Bar and countdown restart full for each question.
                questionTime = _timeToAnswer;
                ProgressWidth = progressStart;

                timeoutType = TimeoutType.Question;

                if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Quiz) // in quiz mode the timer is only active when waiting for an answer
                    questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, (int)(QuestionTickInterval * 1000));

                // Called straight away, so the grid moves on to the answer step without waiting;
                // NextAnswers also disposes any timer started just above.
                this.NextAnswers();
            }
            else
            {
                // Reached when the questions or the time run out; timers are released before Done
                // so no tick fires during posting.
                StopAllTimers();

                CurrentTriviaStats.TerminationCode = TerminationCode.GameCompleted;              
                await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
            }
        }

        /// <summary>
        /// Answer step: makes all four shapes tappable and visible again, then restarts the
        /// countdown as an answer timeout.
        /// </summary>
        private void StateMachine_OnAnswerState(object sender, EventArgs e)
        {
            // Undoes RevealAnswer from the previous question, which disabled every slot and hid
            // the wrong ones.
            EnableAllShapes();

            questionTime = _timeToAnswer;
            ProgressWidth = progressStart;
            timeoutType = TimeoutType.Answer;

            // Outside Quiz style no timer is made, so the answer phase waits for a tap.
            if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Quiz) // in quiz mode the timer is only active when waiting for an answer
                questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, (int)(QuestionTickInterval * 1000));
        }

        /// <summary>
        /// Saves score and questions asked to the cache, posts the exercise record with the
        /// termination code set earlier, then advances the sub-machine.
        /// </summary>
        private async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            _dataCache.CurrentGameScore = score;
            _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            // selectedGame is set only when the load event carried an argument.
            BranelinSessionExercise exercise = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);

            await PostExerciseData(exercise);

            await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Reuses the post-results handler.
        /// </summary>
        private void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            StateMachine_OnPostResultsState(this, null);
        }

        /// <summary>
        /// Done step: resolves the category state machine from the container and advances it,
        /// moving on in the exercise sequence.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            CategoryStateMachine categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// The base class's stop event runs the same path as the Stop button.
        /// </summary>
        private void OnStopGame(object sender, EventArgs e)
        {
            StopCommand.Execute(null);
        }

        /// <summary>
        /// Moves from the question step to the answer step after discarding the running phase
        /// timer.
        /// </summary>
        private async void NextAnswers()
        {
            // Guards against a tick marshalled to the main thread arriving after the round ended.
            if (gameStopped) return;

            // stop timer
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Moves on after a tap or answer timeout: discards the phase timer, advances the question
        /// pointer, optionally pings, and steps the machine back to the question step.
        /// </summary>
        private async void NextQuestion(bool withSound = false)
        {
            if (gameStopped) return;

            // stop timer
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // Must be incremented before PreviousState fires, since the question handler reads
            // questionsAndAnswers[currentQuestion].
            ++currentQuestion; // grab next q&a

            if (withSound)
            {
                _soundService.PlayGameSound(GameSounds.Ping);
            }

            await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
        }

        /// <summary>
        /// Enables and shows every slot; visibility must be restored because RevealAnswer hides
        /// slots.
        /// </summary>
        private void EnableAllShapes()
        {
            Shape1Enabled = true;
            Shape2Enabled = true;
            Shape3Enabled = true;
            Shape4Enabled = true;
            Shape1Visible = true;
            Shape2Visible = true;
            Shape3Visible = true;
            Shape4Visible = true;
        }

        /// <summary>
        /// Only turns off tapping; visibility is left to the caller.
        /// </summary>
        private void DisableAllShapes()
        {
            Shape1Enabled = false;
            Shape2Enabled = false;
            Shape3Enabled = false;
            Shape4Enabled = false;
        }

        /// <summary>
        /// Disables every slot and hides all but the Right one, so only the correct shape stays on
        /// screen while the wrong-answer sound plays.
        /// </summary>
        private async Task RevealAnswer()
        {
            DisableAllShapes();

            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // Hides every slot not marked Right; with one Right slot per question, exactly one
            // shape remains visible.
            if (correctAnswerList[0] != AnswerType.Right)
            {
                Shape1Visible = false;
            }
            if (correctAnswerList[1] != AnswerType.Right)
            {
                Shape2Visible = false;
            }
            if (correctAnswerList[2] != AnswerType.Right)
            {
                Shape3Visible = false;
            }
            if (correctAnswerList[3] != AnswerType.Right)
            {
                Shape4Visible = false;
            }

            await PlayWrongAnswerSound();
        }


        /// <summary>
        /// Runs on a thread-pool thread every 0.5 s; each tick takes QuestionTickInterval off
        /// questionTime and progressDelta off the bar.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            // Ticks already queued when the timer was disposed can still arrive; this drops them
            // once the round is over.
            if (gameStopped) return;

            switch (timeoutType)
            {
                case TimeoutType.Question:
                    questionTime -= QuestionTickInterval;

                    ProgressWidth -= progressDelta;

                    if (questionTime <= 0)
                    {
                        // Marshalled to the main thread because NextAnswers fires state-machine
                        // events that update the UI.
                        Device.BeginInvokeOnMainThread(this.NextAnswers);
                    }
                    break;
                case TimeoutType.Answer:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (gameStopped || questionTimer == null || timeoutType != TimeoutType.Answer) return;

                        questionTime -= QuestionTickInterval;

                        ProgressWidth -= progressDelta;

                        if (questionTime <= 0)
                        {
                            // Timeout counts as a miss: the correct shape is shown, no score is added,
                            // and the next question follows.
                            await RevealAnswer();
                            this.NextQuestion();
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Overall time ran out: ends the round as completed and fires Done.
        /// </summary>
        private void TimerExpiredHandler(object sender, EventArgs e)
        {
            gameStopped = true;

            StopAllTimers();

            CurrentTriviaStats.TerminationCode = TerminationCode.GameCompleted;
            shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
        }

        /// <summary>
        /// Called by motion tracking when the player moves during a balance exercise; records the
        /// same stats as a user stop but with the Aborted code and no stop sound.
        /// </summary>
        private async void AbortDueToMovement()
        {
            gameStopped = true;

            StopAllTimers();

            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - this.CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            CurrentTriviaStats.QuestionsCorrect = score;
            CurrentTriviaStats.TerminationCode = TerminationCode.Aborted;

            await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop).ConfigureAwait(true);
        }

        /// <summary>
        /// Releases the accelerometer, the phase timer and the overall timer, nulling each so
        /// repeated calls do nothing.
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
        /// Sets the overall seconds from the exercise's assigned time, then builds the question
        /// pool and records its size.
        /// </summary>
        private async Task LoadQuestions()
        {
            CurrentSecondsLeft = _dataCache.CurrentExercise.AssignedTime;

            await GenerateShapes().ConfigureAwait(true);
            // Must follow GenerateShapes, which replaces questionsAndAnswers.
            totalQuestions = questionsAndAnswers.Count;
        }
 
        /// <summary>
        /// Builds a fresh quiz model initialised from the repository and pre-generates 100 trivia
        /// items, so a round can show at most 100 questions.
        /// </summary>
        private async Task GenerateShapes()
        {
            ShapeOddManOutQuizModel shapesQuiz = new ShapeOddManOutQuizModel(null);
            BranelinRepository branelinRepo = AutoFacResolver.Resolve<BranelinRepository>();
            await shapesQuiz.Initialize(branelinRepo);

            questionsAndAnswers = new List<CognitiveTriviaItemModel>();
            for (int i = 0; i < 100; i++)
            {
                questionsAndAnswers.Add(shapesQuiz.GenerateOddManOutTriviaItem());
            }
        }

        /// <summary>
        /// Deals the four answers into the four slots in random order, drawing without replacement,
        /// and tells DetermineAnswers which slot index each answer went to so correctAnswerList
        /// matches the grid.
        /// </summary>
        private void PlaceShapes(CognitiveTriviaItemModel shapeQuestion)
        {
            Random rand = shapeRandom;

            List<string> shapesToDisplay = new List<string>
            {
                shapeQuestion.AnswerCorrect,
                shapeQuestion.AnswerWrong,
                shapeQuestion.AnswerMoreWrong,
                shapeQuestion.AnswerMostWrong
            };

            // One colour applies to all four shapes, so colour never distinguishes the odd one
            // out.
            string color = colors[rand.Next(colors.Count)];

            //
            // Assign the SVG shape IDs
            //
            var pos = rand.Next(shapesToDisplay.Count);
            // Each pick removes the drawn answer, so picks are made from 4, 3, 2 and then 1
            // remaining.
            SVGServices.LoadPath(Shape1, shapesToDisplay[pos], Color.FromHex(color));
            DetermineAnswers(shapesToDisplay[pos], 0, shapeQuestion, correctAnswerList, false);
            shapesToDisplay.RemoveAt(pos);

            pos = rand.Next(shapesToDisplay.Count);
            SVGServices.LoadPath(Shape2, shapesToDisplay[pos], Color.FromHex(color));
            DetermineAnswers(shapesToDisplay[pos], 1, shapeQuestion, correctAnswerList, false);
            shapesToDisplay.RemoveAt(pos);

            pos = rand.Next(shapesToDisplay.Count);
            SVGServices.LoadPath(Shape3, shapesToDisplay[pos], Color.FromHex(color));
            DetermineAnswers(shapesToDisplay[pos], 2, shapeQuestion, correctAnswerList, false);
            shapesToDisplay.RemoveAt(pos);

            // Only one answer remains here, so pos is always 0 and no removal is needed.
            pos = rand.Next(shapesToDisplay.Count);
            SVGServices.LoadPath(Shape4, shapesToDisplay[pos], Color.FromHex(color));
            DetermineAnswers(shapesToDisplay[pos], 3, shapeQuestion, correctAnswerList, false);

            //
            // Assign the shape variables in a specific random order
            //
            Shape1Row = 0; Shape1Col = 0; Shape1Enabled = true;
            // Slots map to a fixed 2x2 grid: Shape1 top-left, Shape2 top-right, Shape3
            // bottom-left, Shape4 bottom-right; the random order comes only from the draw above.
            Shape2Row = 0; Shape2Col = 1; Shape2Enabled = true;
            Shape3Row = 1; Shape3Col = 0; Shape3Enabled = true;
            Shape4Row = 1; Shape4Col = 1; Shape4Enabled = true;
        }

        #region IDisposable Support

        /// <summary>
        /// Releases resources and unhooks events; no finalizer work remains afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the same timers and tracker as StopAllTimers, then removes every handler added
        /// in the constructor.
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

                // Unsubscribing stops the state machine's events from reaching this instance once
                // it is disposed.
                shapesStateMachine.OnLoadState -= StateMachine_OnLoadState;
                shapesStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
                shapesStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
                shapesStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                shapesStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                shapesStateMachine.OnDoneState -= StateMachine_OnDoneState;

                // Unhook Events
                this.StopGame -= OnStopGame;
                this.OverallTimerExpired -= TimerExpiredHandler;
            }
        }
        #endregion
    }
}
