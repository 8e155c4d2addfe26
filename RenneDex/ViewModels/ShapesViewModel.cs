/*
 * Runs one timed shapes memory round as a view model driven by a state machine. The load state
 * builds up to 100 generated questions and starts the overall timer, plus accelerometer tracking
 * for some exercises. Each question then has two phases: the question state shows randomly placed
 * shapes with a lead-in text, and the answer state hides them and offers four answer buttons. The
 * round ends through the Stop or Done events when the user stops, movement is detected, time runs
 * out or the questions run out. Score and counts are then written to the data cache and posted,
 * and control passes to the category state machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using RenneDex.AppTracking;
using RenneDex.ViewModels.Training;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.CognitiveChallenges;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
  public class ShapesViewModel : TrainingCognitiveViewModel, IDisposable
  {
    /// <summary>
    /// Assigned only when the constructor receives a non-null state machine; every transition in
    /// this class fires events on its SubMachineStates.
    /// </summary>
    private readonly ShapesStateMachine shapesStateMachine;
    private readonly IDebugService _debugService;

    private PickerListItem selectedGame;
    private int currentExercise;
    private int currentQuestion;

    private List<Exercise> exercises;

    private string dualTaskCode;
    /// <summary>
    /// One entry per generated question; each dictionary is read only through its first key
    /// (question, answers, pre-question) and its first value (the shapes to display).
    /// </summary>
    private List<Dictionary<CognitiveTriviaItemModel, List<ShapeQuestion>>> questionsAndAnswers;

    /// <summary>
    /// Created only for exercises whose code starts with "STAB"; it calls AbortDueToMovement, and
    /// StopAllTimers or Dispose stop it and set it back to null.
    /// </summary>
    private AccelerometerTracking accelerometerTracking;

    /// <summary>
    /// One slot per answer button, index 0 to 3, handed to DetermineAnswers for each slot on every
    /// question; the button commands and RevealAnswer compare each slot with AnswerType.Correct.
    /// </summary>
    private readonly List<AnswerType> correctAnswerList = new List<AnswerType>() { AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong, AnswerType.Wrong };

    /// <summary>
    /// Length of each question and answer phase in seconds; reset to 5 on every load before
    /// progressDelta is derived from it.
    /// </summary>
    private int _timeToAnswer = 5;
    /// <summary>
    /// Seconds left in the current phase, reset to _timeToAnswer on entering each phase and reduced
    /// by QuestionTickInterval on every timer tick.
    /// </summary>
    private double questionTime;
    private System.Threading.Timer questionTimer;
    /// <summary>
    /// Full progress bar width in device-independent units, the screen width in pixels divided by
    /// display density; for example 1080 / 3 gives 360.
    /// </summary>
    private double progressStart;
    /// <summary>
    /// Width removed per tick so the bar empties over one phase; with a 360 start, 5 seconds and
    /// 0.5-second ticks, 360 / 5 * 0.5 = 36 per tick.
    /// </summary>
    private double progressDelta;
    /// <summary>
    /// Must match the 500 ms period used when questionTimer is created, or the countdown and the
    /// bar drift from real time.
    /// </summary>
    private const double QuestionTickInterval = 0.5;

    private int totalQuestions;
    private int score;
    /// <summary>
    /// Incremented each time a question is shown, including the last one when the round is cut
    /// short, so it can exceed the number answered.
    /// </summary>
    private int questionsAsked;

    /// <summary>
    /// Set before timers are torn down so that a tick, Next press or answer already under way
    /// returns without moving the state machine.
    /// </summary>
    private bool gameStopped;
    /// <summary>
    /// Tells OnTimerTick which phase the running questionTimer belongs to, and so what happens when
    /// it runs out.
    /// </summary>
    private TimeoutType timeoutType;

    private enum TimeoutType
    {
      Question,
      Answer
    }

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
    public string QuestionText { get => questionText; set => Set(ref questionText, value); }

    private bool showAnswers;
    public bool ShowAnswers
    {
      get => showAnswers;
      set => Set(ref showAnswers, value);
    }

    #region Shapes

    /// <summary>
    /// Six display slots; PlaceShapes fills them and sets their grid row, column and visibility,
    /// and the answer state hides them all.
    /// </summary>
    private SVGControl shape1;
    public SVGControl Shape1
    {
      get => shape1;
      set => Set(ref shape1, value);
    }

    private int shape1row;
    public int Shape1Row
    {
      get => shape1row;
      set => Set(ref shape1row, value);
    }

    private int shape1col;
    public int Shape1Col
    {
      get => shape1col;
      set => Set(ref shape1col, value);
    }

    private bool shape1Visible;
    public bool Shape1Visible
    {
      get => shape1Visible;
      set => Set(ref shape1Visible, value);
    }

    private SVGControl shape2;
    public SVGControl Shape2
    {
      get => shape2;
      set => Set(ref shape2, value);
    }

    private int shape2row;
    public int Shape2Row
    {
      get => shape2row;
      set => Set(ref shape2row, value);
    }

    private int shape2col;
    public int Shape2Col
    {
      get => shape2col;
      set => Set(ref shape2col, value);
    }

    private bool shape2Visible;
    public bool Shape2Visible
    {
      get => shape2Visible;
      set => Set(ref shape2Visible, value);
    }

    private SVGControl shape3;
    public SVGControl Shape3
    {
      get => shape3;
      set => Set(ref shape3, value);
    }

    private int shape3row;
    public int Shape3Row
    {
      get => shape3row;
      set => Set(ref shape3row, value);
    }

    private int shape3col;
    public int Shape3Col
    {
      get => shape3col;
      set => Set(ref shape3col, value);
    }

    private bool shape3Visible;
    public bool Shape3Visible
    {
      get => shape3Visible;
      set => Set(ref shape3Visible, value);
    }

    private SVGControl shape4;
    public SVGControl Shape4
    {
      get => shape4;
      set => Set(ref shape4, value);
    }

    private int shape4row;
    public int Shape4Row
    {
      get => shape4row;
      set => Set(ref shape4row, value);
    }

    private int shape4col;
    public int Shape4Col
    {
      get => shape4col;
      set => Set(ref shape4col, value);
    }

    private bool shape4Visible;
    public bool Shape4Visible
    {
      get => shape4Visible;
      set => Set(ref shape4Visible, value);
    }

    private SVGControl shape5;
    public SVGControl Shape5
    {
      get => shape5;
      set => Set(ref shape5, value);
    }

    private int shape5row;
    public int Shape5Row
    {
      get => shape5row;
      set => Set(ref shape5row, value);
    }

    private int shape5col;
    public int Shape5Col
    {
      get => shape5col;
      set => Set(ref shape5col, value);
    }

    private bool shape5Visible;
    public bool Shape5Visible
    {
      get => shape5Visible;
      set => Set(ref shape5Visible, value);
    }

    private SVGControl shape6;
    public SVGControl Shape6
    {
      get => shape6;
      set => Set(ref shape6, value);
    }

    private int shape6row;
    public int Shape6Row
    {
      get => shape6row;
      set => Set(ref shape6row, value);
    }

    private int shape6col;
    public int Shape6Col
    {
      get => shape6col;
      set => Set(ref shape6col, value);
    }

    private bool shape6Visible;
    public bool Shape6Visible
    {
      get => shape6Visible;
      set => Set(ref shape6Visible, value);
    }

    #endregion

    #region Buttons

    /// <summary>
    /// Text, visibility, enabled state and style of the four answer buttons; the button number
    /// matches the index into correctAnswerList.
    /// </summary>
    private string button1Text;
    public string Button1Text
    {
      get => button1Text;
      set => Set(ref button1Text, value);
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

    private Style button1Style;
    public Style Button1Style
    {
      get => button1Style;
      set => Set(ref button1Style, value);
    }

    private Style button2Style;
    public Style Button2Style
    {
      get => button2Style;
      set => Set(ref button2Style, value);
    }

    private Style button3Style;
    public Style Button3Style
    {
      get => button3Style;
      set => Set(ref button3Style, value);
    }

    private Style button4Style;
    public Style Button4Style
    {
      get => button4Style;
      set => Set(ref button4Style, value);
    }

    /// <summary>
    /// Each read of this property builds a new command. The question timer is disposed first so its
    /// countdown cannot also end the phase; a right answer scores and plays a sound, and a wrong
    /// one reveals the right button before moving on.
    /// </summary>
    public ICommand Button1Command =>
      new AsyncCommand(async () =>
        {
          if (questionTimer != null)
          {
            questionTimer.Dispose();
            questionTimer = null;
          }
          if (correctAnswerList[0] == AnswerType.Correct)
          {
            score++;
            PlayCorrectAnswerSound();
          }
          else
          {
            DisableAllButtons();
            await RevealAnswer();
          }
          NextQuestion();
        }
      );

    public ICommand Button2Command =>
      new AsyncCommand( async () =>
        {
          if (questionTimer != null)
          {
            questionTimer.Dispose();
            questionTimer = null;
          }
          if (correctAnswerList[1] == AnswerType.Correct)
          {
            score++;
            PlayCorrectAnswerSound();
          }
          else
          {
            DisableAllButtons();
            await RevealAnswer();
          }
          NextQuestion();
        }
      );

    public ICommand Button3Command =>
      new AsyncCommand(async () =>
        {
          if (questionTimer != null)
          {
            questionTimer.Dispose();
            questionTimer = null;
          }
          if (correctAnswerList[2] == AnswerType.Correct)
          {
            score++;
            PlayCorrectAnswerSound();
          }
          else
          {
            DisableAllButtons();
            await RevealAnswer();
          }
          NextQuestion();
        }
      );

    public ICommand Button4Command =>
      new AsyncCommand(async () =>
        {
          if (questionTimer != null)
          {
            questionTimer.Dispose();
            questionTimer = null;
          }
          if (correctAnswerList[3] == AnswerType.Correct)
          {
            score++;
            PlayCorrectAnswerSound();
          }
          else
          {
            DisableAllButtons();
            await RevealAnswer();
          }
          NextQuestion();
        }
      );

    /// <summary>
    /// Marks the game stopped before tearing down timers, then records stats. TimeCompleted is
    /// assigned time minus seconds left, so 60 assigned with 22 left gives 38.
    /// </summary>
    public ICommand StopCommand => new AsyncCommand(async () =>
      {
        gameStopped = true;

        StopAllTimers();

        CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
        CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
        CurrentTriviaStats.QuestionsAsked = questionsAsked;
        CurrentTriviaStats.QuestionsCorrect = score;
        CurrentTriviaStats.TerminationCode = TerminationCode.Stop;

        _soundService.PlayGameSound(GameSounds.Stop);

        await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop);
      }
    );

    /// <summary>
    /// Lets the user leave the shapes phase early; NextAnswers ignores it once the game has
    /// stopped.
    /// </summary>
    public ICommand NextCommand => new Command(NextAnswers);

    #endregion

    private bool enableNext;

    public bool EnableNext
    {
      get => enableNext;
      set => Set(ref enableNext, value);
    }

    /// <summary>
    /// The Next button is never hidden by this view model; EnableNext controls whether it can be
    /// used.
    /// </summary>
    public bool NextVisible => true;

    /// <summary>
    /// Subscribes to the state machine's phase events and to the base class StopGame and
    /// OverallTimerExpired events; Dispose removes the same handlers.
    /// </summary>
    public ShapesViewModel(ShapesStateMachine stateMachine, IDataCache dataCache, IDebugService debugService, BranelinCloudAPI branelinCloudApi, IPopupService popupService, ISoundService soundService, IEventService eventService)
      : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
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

        shapesStateMachine = stateMachine;
      }

      StopGame += OnStopGame;
      OverallTimerExpired += TimerExpiredHandler;
    }

    /// <summary>
    /// The event argument is the chosen game as a PickerListItem. With a null argument no setup
    /// runs, but the state machine is still advanced.
    /// </summary>
    private async void StateMachine_OnLoadState(object sender, object e)
    {
      if (e != null)
      {
        selectedGame = (PickerListItem)e;

        // An SVG image in the current exercise takes priority; otherwise a PNG thumbnail is looked
        // up by exercise code.
        if (!string.IsNullOrEmpty(_dataCache.CurrentExercise?.SvgImage))
        {
          ShowPng = false;
          ShowSvg = true;
          SVGServices.LoadImage(svgControl, _dataCache.CurrentExercise.SvgImage, (Color)Xamarin.Forms.Application.Current.Resources["branelin_blue"]);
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
        // LoadQuestions sets CurrentSecondsLeft and needs selectedGame, which is assigned above,
        // for the dual task code.
        await LoadQuestions();

        score = 0;
        questionsAsked = 0;
        gameStopped = false;

        _timeToAnswer = 5;

        // First tick after 250 ms, then every second, handled by the base class OnTotalTimerTick.
        TotalTimer = new System.Threading.Timer(OnTotalTimerTick, null, 250, 1000);

        if (_dataCache.CurrentExercise?.ExerciseCode.StartsWith("STAB", StringComparison.InvariantCultureIgnoreCase) ?? false)
        {
          accelerometerTracking = new AccelerometerTracking(_dataCache, _debugService, AbortDueToMovement);

          accelerometerTracking.Start();
        }

        progressStart = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        // Depends on _timeToAnswer having been reset just above; see progressDelta for a worked
        // value.
        progressDelta = progressStart / _timeToAnswer * QuestionTickInterval;
      }

      // Moves on to the first question state once loading finishes, whether or not setup ran.
      await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
    }

    private async void StateMachine_OnQuestionState(object sender, EventArgs e)
    {
      // The round continues only while currentExercise is below exercises.Count, unused
      // questions remain and time is left. currentExercise is set to 0 on load, so the list must
      // hold at least one exercise. Otherwise timers stop and Done is fired with a Completed
      // code.
      if ((currentExercise < exercises.Count) && (currentQuestion < totalQuestions) && (CurrentSecondsLeft > 0))
      {
        {
          var dualTask = _dataCache.CurrentDualTask;
          var challengeLevel = dualTask?.ChallengeLevel1 ?? 0;
          string question;
          // The pre-question text is used only for a challenge level from 1 to 499 and when it is
          // non-empty; level 0, a missing dual task or 500 and above fall back to the standard
          // Shapes_Question string.
          if (challengeLevel > 0 && challengeLevel <= 499 && !string.IsNullOrEmpty(questionsAndAnswers[currentQuestion].Keys.First().PreQuestion))
          {
            question = questionsAndAnswers[currentQuestion].Keys.First().PreQuestion;
          }
          else
          {
            question = AppResources.Shapes_Question;
          }
          QuestionText = question;
        }

        string[] answers = new string[4] { "", "", "", "" };

        Color[] colors = new Color[4] { Color.Black, Color.Black, Color.Black, Color.Black };
        // Three answers always, plus a fourth only when AnswerMostWrong is non-empty;
        // RandomizeAnswers then spreads them into the four-slot arrays.
        var defaultAnswerList = new List<string>() { questionsAndAnswers[currentQuestion].Keys.First().AnswerCorrect, questionsAndAnswers[currentQuestion].Keys.First().AnswerWrong, questionsAndAnswers[currentQuestion].Keys.First().AnswerMoreWrong };
        if (!string.IsNullOrEmpty(questionsAndAnswers[currentQuestion].Keys.First().AnswerMostWrong))
        {
          defaultAnswerList.Add(questionsAndAnswers[currentQuestion].Keys.First().AnswerMostWrong);
        }

        RandomizeAnswers(answers, colors, defaultAnswerList);

        // Each call receives one button slot index and the shared correctAnswerList, so the list
        // matches the order the buttons are labelled in just below.
        DetermineAnswers(answers[0], 0, questionsAndAnswers[currentQuestion].Keys.First(), correctAnswerList, true);
        DetermineAnswers(answers[1], 1, questionsAndAnswers[currentQuestion].Keys.First(), correctAnswerList, true);
        DetermineAnswers(answers[2], 2, questionsAndAnswers[currentQuestion].Keys.First(), correctAnswerList, true);
        DetermineAnswers(answers[3], 3, questionsAndAnswers[currentQuestion].Keys.First(), correctAnswerList, true);

        Button1Text = answers[0];
        Button2Text = answers[1];
        Button3Text = answers[2];
        Button4Text = answers[3];

        Button1Visible = !string.IsNullOrEmpty(Button1Text);
        Button2Visible = true;
        Button3Visible = true;
        Button4Visible = true;

        // A null result leaves the current button styles unchanged.
        var newFont = DetermineButtonFont();

        if (newFont != null)
        {
          Button1Style = newFont;
          Button2Style = newFont;
          Button3Style = newFont;
          Button4Style = newFont;
        }

        PlaceShapes(questionsAndAnswers[currentQuestion].Values.First());

        // Answers stay hidden while the shapes are shown; the answer state reveals them.
        ShowAnswers = false;

        EnableNext = true;

        questionsAsked++;

        questionTime = _timeToAnswer;
        ProgressWidth = progressStart;
        // questionTimer runs only in Testing game style; in other styles the phase lasts until
        // Next is pressed. The first tick fires at once, so with 5 seconds ticks at 0, 0.5 ... 4.5
        // seconds bring questionTime to 0.
        timeoutType = TimeoutType.Question;

        if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Testing)
        {
          questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, 500);
        }
      }
      else
      {
        StopAllTimers();

        CurrentTriviaStats.TerminationCode = TerminationCode.Completed;

        await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
      }
    }

    /// <summary>
    /// Second phase of each question: shows the real question, hides the shapes and re-enables the
    /// buttons. Next is disabled, so only an answer or the timeout moves on.
    /// </summary>
    private void StateMachine_OnAnswerState(object sender, EventArgs e)
    {
      QuestionText = questionsAndAnswers[currentQuestion].Keys.First().Question;

      EnableAllButtonsHideAllShapes();

      ShowAnswers = true;

      EnableNext = false;

      questionTime = _timeToAnswer;
      ProgressWidth = progressStart;
      timeoutType = TimeoutType.Answer;

      if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Testing)
      {
        questionTimer = new System.Threading.Timer(OnTimerTick, null, 0, 500);
      }
    }

    /// <summary>
    /// Copies score and question count into the data cache. It then posts the session with seconds
    /// left, dual task code and termination code, and advances the state machine after the post
    /// completes.
    /// </summary>
    private async void StateMachine_OnPostResultsState(object sender, EventArgs e)
    {
      _dataCache.CurrentGameScore = score;
      _dataCache.CurrentGameQuestionsAsked = questionsAsked;
      var postSessionExercise = CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);
      await PostExerciseData(postSessionExercise);

      await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
    }
    /// <summary>
    /// Runs the same post-and-advance logic, including firing NextState; the call is not awaited
    /// because the handler is async void.
    /// </summary>
    private void StateMachine_OnPostResultsAndExitState(object sender, EventArgs e)
    {
      StateMachine_OnPostResultsState(this, null);
    }

    /// <summary>
    /// Hands control back to the category state machine, resolved from the container, by firing its
    /// NextState.
    /// </summary>
    private async void StateMachine_OnDoneState(object sender, EventArgs e)
    {
      var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
      await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
    }

    private void OnStopGame(object sender, EventArgs e)
    {
      StopCommand.Execute(null);
    }

    /// <summary>
    /// Ends the shapes phase. The timer is disposed first so no later tick re-enters, then
    /// NextState moves into the answer state.
    /// </summary>
    private async void NextAnswers()
    {
      if (!gameStopped)
      {
        if (questionTimer != null)
        {
          questionTimer.Dispose();
          questionTimer = null;
        }

        await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
      }
    }

    /// <summary>
    /// Advances currentQuestion before firing PreviousState, so the next question-state entry reads
    /// the following item. The optional ping sound is off for every call here.
    /// </summary>
    private async void NextQuestion(bool withSound = false)
    {
      if (!gameStopped)
      {
        if (questionTimer != null)
        {
          questionTimer.Dispose();
          questionTimer = null;
        }

        // Go to next question
        currentQuestion++;

        if (withSound)
        {
          _soundService.PlayGameSound(GameSounds.Ping);
        }

        await shapesStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
      }
    }

    private void EnableAllButtonsHideAllShapes()
    {
      Shape1Visible = false;
      Shape2Visible = false;
      Shape3Visible = false;
      Shape4Visible = false;
      Shape5Visible = false;
      Shape6Visible = false;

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
    /// Disables input and stops the countdown, then hides every button whose slot is not Correct,
    /// leaving only the right answer visible while the wrong-answer sound plays.
    /// </summary>
    private async Task RevealAnswer()
    {
      DisableAllButtons();
      if (questionTimer != null)
      {
        questionTimer.Dispose();
        questionTimer = null;
      }
      
      if (correctAnswerList[0] != AnswerType.Correct)
      {
        Button1Visible = false;
      }
      if (correctAnswerList[1] != AnswerType.Correct)
      {
        Button2Visible = false;
      }
      if (correctAnswerList[2] != AnswerType.Correct)
      {
        Button3Visible = false;
      }
      if (correctAnswerList[3] != AnswerType.Correct)
      {
        Button4Visible = false;
      }

      await PlayWrongAnswerSound();
    }

    /// <summary>
    /// Runs on a thread-pool thread of System.Threading.Timer every 500 ms. A question timeout
    /// marshals NextAnswers to the main thread, while an answer timeout reveals the answer and
    /// moves on from the timer callback itself.
    /// </summary>
    private async void OnTimerTick(object state)
    {
      if (gameStopped)
      {
        return;
      }

      switch (timeoutType)
      {
        case TimeoutType.Question:
          questionTime -= QuestionTickInterval;
          ProgressWidth -= progressDelta;

          if (questionTime <= 0.0)
          {
            Device.BeginInvokeOnMainThread(() => { NextAnswers(); });
          }
          break;
        case TimeoutType.Answer:
          Device.BeginInvokeOnMainThread(async () =>
          {
            if (gameStopped || questionTimer == null || timeoutType != TimeoutType.Answer) return;

            questionTime -= QuestionTickInterval;
            ProgressWidth -= progressDelta;

            if (questionTime <= 0.0)
            {
              await RevealAnswer().ConfigureAwait(true);

              NextQuestion();
            }
          });
          break;
      }
    }

    /// <summary>
    /// Raised by the base class when the overall time runs out. Unlike the stop paths, it leaves
    /// the stats fields as they are, sets the Completed code and fires Done without awaiting it.
    /// </summary>
    private void TimerExpiredHandler(object sender, EventArgs e)
    {
      gameStopped = true;
      StopAllTimers();

      CurrentTriviaStats.TerminationCode = TerminationCode.Completed;

      shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Done);
    }

    /// <summary>
    /// Passed to AccelerometerTracking as its callback. It records the same stats as StopCommand,
    /// but with the MotionDetected code and no stop sound, then fires Stop.
    /// </summary>
    private async void AbortDueToMovement()
    {
      gameStopped = true;
      StopAllTimers();

      CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
      CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - CurrentSecondsLeft);
      CurrentTriviaStats.QuestionsAsked = questionsAsked;
      CurrentTriviaStats.QuestionsCorrect = score;
      CurrentTriviaStats.TerminationCode = TerminationCode.MotionDetected;

      await shapesStateMachine.SubMachineStates.Fire(TriviaStateMachine.TriviaStateEvent.Stop).ConfigureAwait(true);
    }

    /// <summary>
    /// Each resource is set to null after disposal, so calling this more than once is harmless;
    /// gameStopped is left for the caller to set.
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
    /// Starts the clock at the exercise's assigned time and caches the dual task code that
    /// GenerateShapes parses. totalQuestions is the number of questions actually generated.
    /// </summary>
    private async Task LoadQuestions()
    {
      CurrentSecondsLeft = _dataCache.CurrentExercise.AssignedTime;
      dualTaskCode = selectedGame.DualTaskCode;

      await GenerateShapes().ConfigureAwait(true);

      totalQuestions = questionsAndAnswers.Count;
    }

    private async Task GenerateShapes()
    {
      var shapesQuiz = new ShapesQuizModel(_dataCache, _debugService);

      questionsAndAnswers = new List<Dictionary<CognitiveTriviaItemModel, List<ShapeQuestion>>>();

      var repository = AutoFacResolver.Resolve<BranelinRepository>();

      var shapeType = "";

      // The dual task code prefix picks the shape family; when no prefix matches, shapeType stays
      // the empty string and is passed on as is.
      if (dualTaskCode.StartsWith("playground_shapes_", StringComparison.InvariantCultureIgnoreCase))
      {
        shapeType = "basic";
      }
      else if (dualTaskCode.StartsWith("playground_animals_", StringComparison.InvariantCultureIgnoreCase))
      {
        shapeType = "animal";
      }
      else if (dualTaskCode.StartsWith("playground_olympics_", StringComparison.InvariantCultureIgnoreCase))
      {
        shapeType = "olympics";
      }

      var svgList = await repository.GetCognitiveSVGs(shapeType, false).ConfigureAwait(true);
      var shapeKeys = await repository.GetCognitiveShapeKeys().ConfigureAwait(true);

      var svgsWithShapeKeys = new List<CognitiveSVGs>();

      // Keeps only SVGs that have at least one shape key with the same Shape value, so every
      // candidate shape has key data for the quiz model.
      foreach (var svg in svgList)
      {
        if (shapeKeys.FirstOrDefault(x => x.Shape == svg.Shape) != null)
        {
          svgsWithShapeKeys.Add(svg);
        }
      }

      // Level is the text after the last underscore, so "playground_shapes_3" gives 3; a
      // non-numeric suffix makes Convert.ToInt32 throw FormatException.
      var level = Convert.ToInt32(dualTaskCode.Substring(dualTaskCode.LastIndexOf('_') + 1), CultureInfo.InvariantCulture);

      // Makes 100 generation attempts and drops null results, so a round holds at most 100
      // questions.
      for (var i = 0; i < 100; i++)
      {
        Dictionary<CognitiveTriviaItemModel, List<ShapeQuestion>> quest = shapesQuiz.GenerateShapeQuestion(shapeType, level, svgsWithShapeKeys, shapeKeys);

        if (quest != null)
        {
          questionsAndAnswers.Add(quest);
        }
      }
    }

    /// <summary>
    /// Shows the current question's shapes in random slot order. More than four shapes use a 2-by-3
    /// grid; otherwise a 2-by-2 grid with slots 5 and 6 hidden.
    /// </summary>
    private void PlaceShapes(List<ShapeQuestion> shapeQuestions)
    {
      var temp = new List<ShapeQuestion>();

      // Works on copies holding only the first colour mapping of each shape, so the RemoveAt calls
      // below never change the question's own list.
      for (var i = 0; i < shapeQuestions.Count; i++)
      {
        temp.Add(new ShapeQuestion { CognitiveShapeKeys = shapeQuestions[i].CognitiveShapeKeys, CognitiveSVGs = shapeQuestions[i].CognitiveSVGs });
        temp[i].ColorMap.Add(shapeQuestions[i].ColorMap.Keys.First(), shapeQuestions[i].ColorMap.Values.First());
      }

      var rand = new Random();
      int index;

      // Each pick removes its shape from temp, so no shape fills two slots; with four shapes the
      // picks draw from 4, 3, 2 and 1 entries.
      index = rand.Next(temp.Count);
      SVGServices.LoadPath(Shape1, temp[index].CognitiveSVGs.SVGPath, temp[index].ColorMap.Values.First());
      temp.RemoveAt(index);

      index = rand.Next(temp.Count);
      SVGServices.LoadPath(Shape2, temp[index].CognitiveSVGs.SVGPath, temp[index].ColorMap.Values.First());
      temp.RemoveAt(index);

      index = rand.Next(temp.Count);
      SVGServices.LoadPath(Shape3, temp[index].CognitiveSVGs.SVGPath, temp[index].ColorMap.Values.First());
      temp.RemoveAt(index);

      index = rand.Next(temp.Count);
      SVGServices.LoadPath(Shape4, temp[index].CognitiveSVGs.SVGPath, temp[index].ColorMap.Values.First());
      temp.RemoveAt(index);

      if (shapeQuestions.Count > 4)
      {
        index = rand.Next(temp.Count);
        SVGServices.LoadPath(Shape5, temp[index].CognitiveSVGs.SVGPath, temp[index].ColorMap.Values.First());
        temp.RemoveAt(index);

        // The sixth slot takes the first entry left in temp after five picks.
        SVGServices.LoadPath(Shape6, temp[0].CognitiveSVGs.SVGPath, temp[0].ColorMap.Values.First());


        Shape1Row = 0;
        Shape1Col = 0;
        Shape1Visible = true;

        Shape2Row = 0;
        Shape2Col = 1;
        Shape2Visible = true;

        Shape3Row = 0;
        Shape3Col = 2;
        Shape3Visible = true;

        Shape4Row = 1;
        Shape4Col = 0;
        Shape4Visible = true;

        Shape5Row = 1;
        Shape5Col = 1;
        Shape5Visible = true;

        Shape6Row = 1;
        Shape6Col = 2;
        Shape6Visible = true;
      }
      else
      {
        Shape1Row = 0;
        Shape1Col = 0;
        Shape1Visible = true;

        Shape2Row = 0;
        Shape2Col = 1;
        Shape2Visible = true;

        Shape3Row = 1;
        Shape3Col = 0;
        Shape3Visible = true;

        Shape4Row = 1;
        Shape4Col = 1;
        Shape4Visible = true;

        Shape5Row = 0;
        Shape5Col = 0;
        Shape5Visible = false;

        Shape6Row = 0;
        Shape6Col = 0;
        Shape6Visible = false;
      }
    }

    #region IDisposable Support

    /// <inheritdoc />
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose(false) does nothing. Otherwise it releases the same resources as StopAllTimers and
    /// then detaches every handler the constructor attached, so a disposed instance no longer
    /// reacts to the state machine or to the base events.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
      if (!isDisposing)
      {
        return;
      }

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

      shapesStateMachine.OnLoadState -= StateMachine_OnLoadState;
      shapesStateMachine.OnQuestionState -= StateMachine_OnQuestionState;
      shapesStateMachine.OnAnswerState -= StateMachine_OnAnswerState;
      shapesStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
      shapesStateMachine.OnPostResultsAndExitState -= StateMachine_OnPostResultsAndExitState;
      shapesStateMachine.OnDoneState -= StateMachine_OnDoneState;

      StopGame -= OnStopGame;
      OverallTimerExpired -= TimerExpiredHandler;
    }

    #endregion
  }
}
