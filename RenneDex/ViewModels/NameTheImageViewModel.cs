/*
 * Runs one name-the-image trivia round as a view model driven by a sub state machine. The load
 * handler picks the image category, loads quiz data and starts the overall timer and optional
 * movement tracking. Each question state then fills three answer buttons and hands off to the
 * answer state, which enables them and may start a half-second countdown. A button press or an
 * expired countdown fires PreviousState to loop back for a new question until questions or time
 * run out. Quitting, movement or the overall timer end the round through stop paths that dispose
 * every timer and set the termination code posted with the score; the shared gameStopped flag
 * keeps late ticks and presses from firing further state events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Threading;
using Xamarin.Essentials;
using RenneDex.Models.CognitiveChallenges;
using RenneDex.Services;
using RenneDex.Controls.ViewModels;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.Strings;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.DataAccess.Enums;
using RenneDex.ViewModels.Training;
using RenneDex.Repositories;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the timers it owns and the state machine handlers attached in the
    /// constructor can be released.
    /// </summary>
    public class NameTheImageViewModel : TrainingCognitiveViewModel, IDisposable
    {
        readonly NameTheImageStateMachine _nameTheImageStateMachine;
        readonly BranelinRepository settingsRepository;
        private readonly IDebugService _debugService;
        /// <summary>
        /// Seconds allowed per question; the load handler overwrites this default with 15 before
        /// progressDelta is derived from it.
        /// </summary>
        int _timeToAnswer = 5;
        NameTheImageQuizModel _sitesQuiz;
        PickerListItem selectedGame;
        /// <summary>
        /// Reset to 0 on load; the question state only builds a question while this is below
        /// exercises.Count.
        /// </summary>
        int currentExercise;

        List<Exercise> exercises;
        CognitiveTriviaItemModel questionAndAnswers;

        AccelerometerTracking accelerometerTracking;
        /// <summary>
        /// Marks which button holds the right answer: indexes 0, 1 and 2 are read for buttons 1, 2
        /// and 3. It starts with four Wrong entries so those reads stay in range even before the
        /// first question.
        /// </summary>
        readonly List<AnswerType> correctAnswerList;

        /// <summary>
        /// Seconds left for the current question, lowered by QuestionTickInterval on each
        /// questionTimer tick.
        /// </summary>
        double questionTime;

        Timer questionTimer;
        /// <summary>
        /// Full countdown bar width in device-independent units; progressDelta is how much the bar
        /// shrinks per tick.
        /// </summary>
        double progressStart;
        double progressDelta;
        /// <summary>
        /// Seconds between question timer ticks, turned into 500 ms when the timer is created.
        /// </summary>
        const double QuestionTickInterval = 0.5;

        int score, questionsAsked;

        /// <summary>
        /// Set by every stop path and checked before advancing the state machine, so work already
        /// in flight cannot restart the question loop.
        /// </summary>
        bool gameStopped;

        /// <summary>
        /// Hex color strings used to stroke the question image, split from a comma-separated
        /// resource.
        /// </summary>
        List<string> colorChoices;

        Random random;

        // Define Views
        public ICommand Button1Command => new AsyncCommand(async () =>
        {
            // The getter builds a new AsyncCommand on every access. The question timer is disposed
            // first so no further timeout tick can reveal the answer or advance again while this
            // press is handled.
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // RIGHT ANSWER
            if (correctAnswerList[0] == AnswerType.Right)
            {
                score++;
                PlayCorrectAnswerSound();
            }
            else
            { // WRONG ANSWER
                // A wrong answer disables the buttons and awaits the reveal, so only the correct
                // button is shown until PlayWrongAnswerSound completes.
                DisableAllButtons();
                await Reveal3QtAnswer();
            }

            // Fires PreviousState to go back to the question state; skipped once gameStopped is
            // set.
            NextQuestion();
        });

        /// <summary>
        /// Same flow as Button1Command, checking correctAnswerList[1].
        /// </summary>
        public ICommand Button2Command => new AsyncCommand(async () =>
        {
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // RIGHT ANSWER
            if (correctAnswerList[1] == AnswerType.Right)
            {
                score++;
                PlayCorrectAnswerSound();
            }
            else
            { // WRONG ANSWER
                DisableAllButtons();
                await Reveal3QtAnswer();
            }

            NextQuestion();
        });

        /// <summary>
        /// Same flow as Button1Command, checking correctAnswerList[2].
        /// </summary>
        public ICommand Button3Command => new AsyncCommand(async () =>
        {
            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            // RIGHT ANSWER
            if (correctAnswerList[2] == AnswerType.Right)
            {
                score++;
                PlayCorrectAnswerSound();
            }
            else
            { // WRONG ANSWER
                DisableAllButtons();
                await Reveal3QtAnswer();
            }

            NextQuestion();
        });

        public ICommand StopCommand => new AsyncCommand(async () =>
        {
            // Set before the timers stop so a tick or answer already running does not fire another
            // state event.
            gameStopped = true;
            StopAllTimers();

            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            // Time actually played, for example 60 assigned seconds with 22 left gives 38.
            CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            CurrentTriviaStats.QuestionsCorrect = score;
            CurrentTriviaStats.TerminationCode = TerminationCode.Quit;

            _soundService.PlayGameSound(GameSounds.Stop);

            // Fired last, so the stats and the Quit code are already filled in when the Stop event
            // is handled.
            await _nameTheImageStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
        });

        ImageSource thumbnail;
        public ImageSource Thumbnail
        {
            get { return thumbnail; }
            set { Set(ref thumbnail, value); }
        }

        /// <summary>
        /// Control the load handler draws the exercise SVG into; it is separate from QuestionSvg,
        /// which shows each question's image.
        /// </summary>
        SVGControl svgControl;
        public SVGControl SvgControl
        {
            get { return svgControl; }
            set { Set(ref svgControl, value); }
        }

        bool showPng;
        /// <summary>
        /// ShowPng and ShowSvg are always set as a pair by the load handler so only one image view
        /// shows.
        /// </summary>
        public bool ShowPng
        {
            get { return showPng; }
            set { Set(ref showPng, value); }
        }

        bool showSvg;
        public bool ShowSvg
        {
            get { return showSvg; }
            set { Set(ref showSvg, value); }
        }

        /// <summary>
        /// Reset to progressStart for each question and reduced by progressDelta per tick.
        /// </summary>
        double progressWidth = 0;
        public double ProgressWidth
        {
            get { return progressWidth; }
            set { Set(ref progressWidth, value); }
        }

        // Define the Trompe l'oeil buttons...
        SVGControl questionSvg;
        /// <summary>
        /// Receives each question's image in the question state, so it must be set before the first
        /// question is built.
        /// </summary>
        public SVGControl QuestionSvg
        {
            get { return questionSvg; }
            set { Set(ref questionSvg, value); }
        }

        string button1Text;
        public string Button1Text
        {
            get { return button1Text; }
            set { Set(ref button1Text, value); }
        }

        bool button1Visible;
        public bool Button1Visible
        {
            get { return button1Visible; }
            set { Set(ref button1Visible, value); }
        }

        Style button1Style;
        public Style Button1Style
        {
            get { return button1Style; }
            set { Set(ref button1Style, value); }
        }

        string button2Text;
        public string Button2Text
        {
            get { return button2Text; }
            set { Set(ref button2Text, value); }
        }

        bool button2Visible;
        public bool Button2Visible
        {
            get { return button2Visible; }
            set { Set(ref button2Visible, value); }
        }

        Style button2Style;
        public Style Button2Style
        {
            get { return button2Style; }
            set { Set(ref button2Style, value); }
        }

        string button3Text;
        public string Button3Text
        {
            get { return button3Text; }
            set { Set(ref button3Text, value); }
        }

        bool button3Visible;
        public bool Button3Visible
        {
            get { return button3Visible; }
            set { Set(ref button3Visible, value); }
        }

        Style button3Style;
        public Style Button3Style
        {
            get { return button3Style; }
            set { Set(ref button3Style, value); }
        }

        /// <summary>
        /// Enabled only in the answer state and disabled on a wrong answer or timeout, independent
        /// of the visible flags that hide wrong choices.
        /// </summary>
        bool button1Enabled;
        public bool Button1Enabled
        {
            get { return button1Enabled; }
            set { Set(ref button1Enabled, value); }
        }

        bool button2Enabled;
        public bool Button2Enabled
        {
            get { return button2Enabled; }
            set { Set(ref button2Enabled, value); }
        }

        bool button3Enabled;
        public bool Button3Enabled
        {
            get { return button3Enabled; }
            set { Set(ref button3Enabled, value); }
        }

        string questionText;
        public string QuestionText
        {
            get { return questionText; }
            set { Set(ref questionText, value); }
        }

        // CONSTRUCTOR
        public NameTheImageViewModel(
            NameTheImageStateMachine stateMachine,
            BranelinRepository repository,
            IDataCache dataCache,
            IDebugService debugService,
            BranelinCloudAPI branelinCloudApi,
            IPopupService popupService,
            ISoundService soundService,
            IEventService eventService
            )
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;

            // Handlers are attached only when a state machine is supplied; with null, no state
            // change reaches this view model.
            if (stateMachine != null)
            {
                stateMachine.OnLoadState += StateMachine_OnLoadState;
                stateMachine.OnQuestionState += StateMachine_OnQuestionState;
                stateMachine.OnAnswerState += StateMachine_OnAnswerState;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnPostResultsAndExitState += StateMachine_OnPostResultsAndExitState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                _nameTheImageStateMachine = stateMachine;
            }

            if (repository != null)
            {
                settingsRepository = repository;
            }

            // Base class events routed to the same paths as the Stop command and a completed
            // round.
            StopGame += OnStopGame;
            OverallTimerExpired += TimerExpiredHandler;

            correctAnswerList = new List<AnswerType>()
            {
                AnswerType.Wrong,
                AnswerType.Wrong,
                AnswerType.Wrong,
                AnswerType.Wrong
            };
        }

        private async void StateMachine_OnLoadState(object sender, object e)
        {
            // Nothing is set up unless a selected game is passed; e is cast to PickerListItem
            // below.
            if (e != null)
            {
                string imageCategory = "";

                // An exercise with SVG data is drawn into svgControl; otherwise a PNG thumbnail is
                // loaded by exercise code.
                if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
                {
                    ShowPng = false;
                    ShowSvg = true;

                    SVGServices.LoadImage(
                    svgControl,
                    _dataCache.CurrentExercise.SvgImage,
                    (Color)Application.Current.Resources["branelin_blue"]);
                }
                else
                {
                    ShowPng = true;
                    ShowSvg = false;
                    // PNG image
                    Thumbnail = SVGServices.LoadPngThumbnail(_dataCache.CurrentExercise?.ExerciseCode);
                }

                

                // The dual task code prefix, compared without case, picks the quiz category and
                // question text. With no matching prefix imageCategory stays empty and
                // QuestionText keeps its previous value.
                selectedGame = (PickerListItem)e;
                if
                    (selectedGame.DualTaskCode.StartsWith("image_nameTheSite", StringComparison.InvariantCultureIgnoreCase))
                {
                    imageCategory = "sites";
                    QuestionText = AppResources.TriviaSites_Question;
                }
                else if (selectedGame.DualTaskCode.StartsWith("image_nameTheAnimal", StringComparison.InvariantCultureIgnoreCase))
                {
                    imageCategory = "animal";
                    QuestionText = AppResources.TriviaAnimal_Question;
                }
                else if (selectedGame.DualTaskCode.StartsWith("image_nameTheSport", StringComparison.InvariantCultureIgnoreCase))
                {
                    imageCategory = "olympics";
                    QuestionText = AppResources.TriviaOlympic_Question;
                }

                // A fresh Random is given to the quiz model, separate from the one used for stroke
                // colors.
                _sitesQuiz = new NameTheImageQuizModel(imageCategory, new Random(), settingsRepository);

                // load the quiz data
                bool hasSvgData = await _sitesQuiz.InitializeAsync();

                // Test to see if the quiz model actually loaded
                if (!hasSvgData)
                {
                    // A failed load is only reported, with the category's SVG count and the
                    // overall total, and the round still starts.
                    var svgImages = await settingsRepository.GetCognitiveSVGs();
                    int svgCount = svgImages.Count(x => x.Category == imageCategory);
                    _debugService.TrackError(new Exception("SVG_Load_Failed"), new Dictionary<string, string>()
                    {
                        { "UserId", _dataCache.Me?.Id },
                         { "category", imageCategory },
                         { "svg count", svgCount.ToString() },
                         { "svg total count", svgImages.Count.ToString()}
                    });
                }

                exercises = _dataCache.Me.RtTrainingLevel.Exercises;
                currentExercise = 0;

                // Falls back to 30 seconds when there is no current exercise.
                CurrentSecondsLeft = _dataCache.CurrentExercise?.AssignedTime ?? 30;
                score = 0;
                questionsAsked = 0;
                gameStopped = false;

                // Must be set before progressDelta below, which divides by it.
                _timeToAnswer = 15;

                // establish the progress bar data
                TotalTimer = new Timer(OnTotalTimerTick, null, 250, 1000);

                // Only exercises whose code starts with STAB track movement; too much movement
                // calls AbortDueToMovement.
                if (_dataCache.CurrentExercise?.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);
                    accelerometerTracking.Start();
                }

                // Screen width in device-independent units, for example 1080 pixels at density 3
                // gives 360.
                progressStart = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

                // Shrink per tick so the bar empties as time runs out: 360 / 15 * 0.5 = 12 units
                // per half second, reaching 0 after 30 ticks.
                progressDelta = progressStart / _timeToAnswer * QuestionTickInterval;

                colorChoices = new List<string>();
                colorChoices.AddRange(AppResources.Stroop_ColorChoices.Split(',').ToList());
                random = new Random();

                // Moves the sub machine on to the first question.
                await _nameTheImageStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void StateMachine_OnQuestionState(object sender, EventArgs e)
        {
            // A new question is built only while currentExercise is below exercises.Count and
            // overall time remains; otherwise the round ends as complete.
            if ((currentExercise < exercises.Count) &&
                (CurrentSecondsLeft > 0))
            {
                // Create the question
                questionAndAnswers = _sitesQuiz.GenerateNameTheImageItem();

                Button1Text = "";
                Button2Text = "";
                Button3Text = "";

                // Select a random color from the color choices
                string strokoColor = colorChoices[random.Next(colorChoices.Count)];

                // The question is drawn as a single SVG path stroked in the chosen color, so each
                // color resource entry must parse with Color.FromHex.
                QuestionSvg.SetSVG(new Tuple<List<string>, string>(
                    new List<string>() { questionAndAnswers.Question },
                    null), SvgDataType.SvgPath, Color.FromHex(strokoColor), false);

                // Only slots 1 to 3 are read below and shown on the buttons; slot 0 is not read
                // here.
                var answerChoices = new string[] { "", "", "", "" };
                var answerColors = new Color[]
                    { Color.Black,
                      Color.Black,
                      Color.Black,
                      Color.Black,
                    };

                // Correct answer first, then the two wrong ones, passed to RandomizeAnswers with
                // the slot arrays.
                List<string> answers = new List<string>()
                {
                    questionAndAnswers.AnswerCorrect,
                    questionAndAnswers.AnswerWrong,
                    questionAndAnswers.AnswerMoreWrong
                };

                // Randomize answers
                RandomizeAnswers(answerChoices, answerColors, answers);

                // Slot 1 pairs with list index 0, slot 2 with 1 and slot 3 with 2, matching the
                // indexes the button commands and Reveal3QtAnswer check.
                DetermineAnswers(answerChoices[1], 0, questionAndAnswers, correctAnswerList, true);
                DetermineAnswers(answerChoices[2], 1, questionAndAnswers, correctAnswerList, true);
                DetermineAnswers(answerChoices[3], 2, questionAndAnswers, correctAnswerList, true);

                // Update the buttons
                Button1Text = answerChoices[1];
                Button2Text = answerChoices[2];
                Button3Text = answerChoices[3];

                // All three are shown again because a wrong answer or timeout on the previous
                // question hid the wrong choices.
                Button1Visible = true;
                Button2Visible = true;
                Button3Visible = true;

                // One style is shared by all three buttons.
                var style = DetermineButtonFont();



                Button1Style = style;
                Button2Style = style;
                Button3Style = style;

                // Counted when shown, so a question left unanswered at a stop still counts as
                // asked.
                questionsAsked++;

                questionTime = _timeToAnswer;
                ProgressWidth = progressStart;

                // Fires NextState, moving to the answer state that enables the buttons.
                NextAnswers();
            }
            else
            {
                // out of time or out of questions... either way, we're done
                StopAllTimers();

                // this was not an early termination...
                CurrentTriviaStats.TerminationCode = TerminationCode.Complete;

                // Done rather than Stop, because the round ran out of questions or time.
                await _nameTheImageStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
            }

        }

        private void StateMachine_OnAnswerState(object sender, EventArgs e)
        {
            // Buttons are enabled only here, after the question state has set their text and
            // right-answer marks.
            EnableAllButtons();

            questionTime = _timeToAnswer;
            ProgressWidth = progressStart;

            // Only the fixed-speed reaction time style gets a per-question countdown; otherwise a
            // question waits for a press. The timer ticks at once and then every 500 ms.
            if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.FixedSpeedReactionTime)
            {
                questionTimer = new Timer(OnTimerTick, null, 0, (int)(QuestionTickInterval * 1000));
            }
        }

        private async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            BranelinSessionExercise exerciseData;

            // Post the exercise data
            _dataCache.CurrentGameQuestionsAsked = questionsAsked;
            // Score and count are stored in the data cache before the exercise data is built.
            _dataCache.CurrentGameScore = score;

            // Passes CurrentSecondsLeft and the termination code set by whichever path ended the
            // round.
            exerciseData = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);

            await PostExerciseData(exerciseData);

            // Fired only after posting finishes, so the next state starts after the upload.
            await _nameTheImageStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        private void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
        {
            // Reuses the post-results handler; its arguments are not read there.
            StateMachine_OnPostResultsState(this, null);
        }

        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // Resolves the enclosing category state machine from the container and advances it,
            // handing control on after this game.
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        private void OnStopGame(object sender, EventArgs e)
        {
            // Routes the base StopGame event through the same quit path as the Stop button.
            StopCommand.Execute(null);
        }

        private async void NextAnswers()
        {
            // After a stop nothing advances, so a late call cannot move the machine back into the
            // question loop.
            if (!gameStopped)
            {
                if (questionTimer != null)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                await _nameTheImageStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
        }

        private async void NextQuestion(bool withSound = false)
        {
            if (!gameStopped)
            {
                if (questionTimer != null)
                {
                    questionTimer.Dispose();
                    questionTimer = null;
                }

                // Plays a ping only when a caller passes true.
                if (withSound)
                {
                    _soundService.PlayGameSound(GameSounds.Ping);
                }

                // PreviousState returns to the question state, which builds the next question or
                // ends the round.
                await _nameTheImageStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            }
        }
        
        private void EnableAllButtons()
        {
            Button1Enabled = true;
            Button2Enabled = true;
            Button3Enabled = true;
        }

        private void DisableAllButtons()
        {
            Button1Enabled = false;
            Button2Enabled = false;
            Button3Enabled = false;
        }

        /// <summary>
        /// Hides every button not marked Right so only the correct answer stays visible, then
        /// awaits the wrong-answer sound; used for both a wrong press and a timeout.
        /// </summary>
        private async Task Reveal3QtAnswer()
        {
            // Disabling here covers the timeout path, which reaches this without calling
            // DisableAllButtons first.
            DisableAllButtons();

            if (questionTimer != null)
            {
                questionTimer.Dispose();
                questionTimer = null;
            }

            if (correctAnswerList[0] != AnswerType.Right)
            {
                Button1Visible = false;
            }

            if (correctAnswerList[1] != AnswerType.Right)
            {
                Button2Visible = false;
            }

            if (correctAnswerList[2] != AnswerType.Right)
            {
                Button3Visible = false;
            }

            await PlayWrongAnswerSound();
        }

        /// <summary>
        /// Runs on a timer thread every 500 ms; returns at once after a stop so the bar and answer
        /// freeze.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            if (gameStopped)
            {
                return;
            }
            // With 15 seconds, the first tick at time 0 leaves 14.5 and the thirtieth tick, at
            // 14.5 seconds, reaches 0.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (gameStopped || questionTimer == null) return;

                questionTime -= QuestionTickInterval;
                ProgressWidth -= progressDelta;

                // Timeout is handled like a wrong answer: reveal, then move to the next question.
                if (questionTime <= 0)
                {
                    // timed out!!!
                    await Reveal3QtAnswer();
                    NextQuestion();
                }
            });
        }

        /// <summary>
        /// Handles expiry of the base overall timer and ends the round as complete, with no stop
        /// sound.
        /// </summary>
        private void TimerExpiredHandler(object sender, EventArgs e)
        {
            gameStopped = true;
            StopAllTimers();

            // this was not an early termination...
            CurrentTriviaStats.TerminationCode = TerminationCode.Complete;

            // Fired without awaiting, since this handler is synchronous.
            _nameTheImageStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
        }

        /// <summary>
        /// Callback from movement tracking; fills the same stats as the Stop command but with the
        /// movement termination code and no sound.
        /// </summary>
        private async void AbortDueToMovement()
        {
            gameStopped = true;
            StopAllTimers();

            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
            CurrentTriviaStats.QuestionsAsked = questionsAsked;
            CurrentTriviaStats.QuestionsCorrect = score;
            CurrentTriviaStats.TerminationCode = TerminationCode.EarlyCompleteByMovement;

            await _nameTheImageStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
        }

        /// <summary>
        /// Each timer is nulled after disposal, so later calls from the other stop paths or Dispose
        /// find nothing left to release.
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

        #region IDisposable
        /// <summary>
        /// Runs the disposing branch and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the same timers as StopAllTimers and detaches every handler the constructor
        /// attached, so the state machine and base events no longer call into this instance.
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

                _nameTheImageStateMachine.OnLoadState -= StateMachine_OnLoadState;
                _nameTheImageStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
                _nameTheImageStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
                _nameTheImageStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
                _nameTheImageStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
                _nameTheImageStateMachine.OnDoneState -= StateMachine_OnDoneState;

                StopGame -= OnStopGame;

                OverallTimerExpired -= TimerExpiredHandler;
            }
        }
        #endregion
    }
}
