/*
 * Runs one focus-point training game. A state machine raises events, and this view model handles
 * them to load animal shapes, start the exercise timer, deal rounds, post results and hand control
 * back to the category flow. Each round fills a plus-shaped group of five cells in a 3×3 grid of
 * SVG controls with one randomly chosen shape and color, with each cell randomly mirrored. The
 * player then taps left or right according to the centre cell. Scores, the chosen shape and the
 * expected answer are held in fields shared by the round logic and the left, right and next
 * commands. The view must assign TimerView, SvgControls and both buttons before the start event
 * fires, and Dispose detaches the handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Appccelerate.StateMachine;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Directors.Training;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Utilities;
using RenneDex.Views.Training;
using RenneDex.Views.Training.Common;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    public class FocusPointViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// AllocateImages indexes SvgControls through GridIndex, so the array must cover the 3×3
        /// grid in row-major order.
        /// </summary>
        public const int GridWidth = 3;
        public const int GridHeight = 3;
        /// <summary>
        /// Compared case-insensitively with each shape's direction to decide which button is
        /// correct.
        /// </summary>
        private const string Left = "left";
        private const string Right = "right";

        private readonly FocusPointStateMachine _stateMachine;
        private readonly FocusPointDirector _director;
        private readonly IRepository _repository;

        public InGameExerciseTimerView TimerView { get; set; }
        public SVGControl[] SvgControls { get; set; }
        public DefaultBranelinButton LeftButton { get; set; }
        public DefaultBranelinButton RightButton { get; set; }

        private ICommand _timerExpiredCommand;
        public ICommand TimerExpiredCommand
        {
            get
            {
                _timerExpiredCommand ??= MakeTimerExpiredCommand();
                return _timerExpiredCommand;
            }
        }

        /// <summary>
        /// Timer expiry only flags the game as over. In the TD game style it also ends the
        /// sub-machine at once; in other styles End is fired by the next BeginRound, so the round
        /// in progress can still be answered.
        /// </summary>
        private ICommand MakeTimerExpiredCommand()
        {
            return new Command(async () =>
            {
                _gameOver = true;

                if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.TD)
                {
                    await _stateMachine.SubMachineStates.Fire(FocusPointStateMachine.FocusPointStateEvent.End);
                }
            });
        }

        private ICommand _stopCommand;
        public ICommand StopCommand
        {
            get
            {
                _stopCommand ??= MakeStopCommand();
                return _stopCommand;
            }
        }

        /// <summary>
        /// The timer is stopped first so SecondsRemaining is frozen. Elapsed time is then assigned
        /// minus remaining seconds (for example 60 − 15 = 45) before Stop is fired. Unlike
        /// PostResults, the question counts go only into CurrentTriviaStats and not into the data
        /// cache.
        /// </summary>
        private ICommand MakeStopCommand()
        {
            return new AsyncCommand(async () =>
            {
                TimerView.StopTimer();

                CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted
                    = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
                CurrentTriviaStats.QuestionsAsked = _maxScore;
                CurrentTriviaStats.QuestionsCorrect = _currentScore;
                CurrentTriviaStats.TerminationCode = TerminationCode.ManualTermination;

                await _stateMachine.SubMachineStates.Fire(FocusPointStateMachine.FocusPointStateEvent.Stop);
            });
        }

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get
            {
                _nextCommand ??= MakeNextCommand();
                return _nextCommand;
            }
        }

        /// <summary>
        /// Used after a wrong answer to leave the reveal and deal the next round. IsExecuting
        /// disables the command while BeginRound runs, so a double tap cannot deal two rounds.
        /// </summary>
        private ICommand MakeNextCommand()
        {
            return new AsyncCommand(async () =>
                {
                    IsExecuting = true;

                    try
                    {
                        await BeginRound();
                        // Proceed is hidden only after the new round has been dealt.
                        IsProceedVisible = false;
                    }
                    finally
                    {
                        IsExecuting = false;
                    }
                },
                () => (!IsExecuting));
        }

        private ICommand _leftCommand;
        public ICommand LeftCommand
        {
            get
            {
                _leftCommand ??= MakeLeftCommand();
                return _leftCommand;
            }
        }

        /// <summary>
        /// Answers that the centre shape calls for left. AwaitingAnswer is cleared first so neither
        /// answer command can run again this round. A correct answer scores and deals a new round
        /// immediately. A wrong one flashes RightButton, the correct button, and then waits for
        /// NextCommand.
        /// </summary>
        private ICommand MakeLeftCommand()
        {
            return new AsyncCommand(async () =>
                {
                    AwaitingAnswer = false;
                    IsExecuting = true;

                    try
                    {
                        if (_answerLeft)
                        {
                            _soundService.PlayGameSound(GameSounds.Correct);

                            _currentScore++;

                            await BeginRound();
                        }
                        else
                        {
                            _soundService.PlayGameSound(GameSounds.Wrong);
                            ShowImages(RightButton);
                            IsProceedVisible = true;
                        }
                    }
                    finally
                    {
                        IsExecuting = false;
                    }
                },
                () => (!IsExecuting && AwaitingAnswer));
        }

        private ICommand _rightCommand;
        public ICommand RightCommand
        {
            get
            {
                _rightCommand ??= MakeRightCommand();
                return _rightCommand;
            }
        }

        /// <summary>
        /// Mirror of LeftCommand with the test inverted; a wrong answer flashes LeftButton, which
        /// was the correct button.
        /// </summary>
        private ICommand MakeRightCommand()
        {
            return new AsyncCommand(async () =>
                {
                    AwaitingAnswer = false;
                    IsExecuting = true;

                    try
                    {
                        if (!_answerLeft)
                        {
                            _soundService.PlayGameSound(GameSounds.Correct);

                            _currentScore++;

                            await BeginRound();
                        }
                        else
                        {
                            _soundService.PlayGameSound(GameSounds.Wrong);
                            ShowImages(LeftButton);
                            IsProceedVisible = true;
                        }
                    }
                    finally
                    {
                        IsExecuting = false;
                    }
                },
                () => (!IsExecuting && AwaitingAnswer));
        }

        private bool _awaitingAnswer;
        /// <summary>
        /// True from the end of BeginRound until the player answers, and it gates both answer
        /// commands. The setter can run on an async continuation, so ChangeCanExecute is dispatched
        /// to the main thread, where bound buttons re-query it.
        /// </summary>
        private bool AwaitingAnswer
        {
            get => _awaitingAnswer;
            set
            {
                _awaitingAnswer = value;
                Device.BeginInvokeOnMainThread(() =>
                {
                    (LeftCommand as AsyncCommand)?.ChangeCanExecute();
                    (RightCommand as AsyncCommand)?.ChangeCanExecute();
                });
            }
        }

        private bool _isExecuting;
        /// <summary>
        /// True while a command body runs; it disables Next, Left and Right together so their
        /// bodies cannot overlap.
        /// </summary>
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                Device.BeginInvokeOnMainThread(() =>
                {
                    (NextCommand as AsyncCommand)?.ChangeCanExecute();
                    (LeftCommand as AsyncCommand)?.ChangeCanExecute();
                    (RightCommand as AsyncCommand)?.ChangeCanExecute();
                });
            }
        }

        private double _progressWidth;
        public double ProgressWidth
        {
            get => _progressWidth;
            set => Set(ref _progressWidth, value, nameof(ProgressWidth));
        }

        private bool _isProceedVisible;
        public bool IsProceedVisible
        {
            get => _isProceedVisible;
            set => Set(ref _isProceedVisible, value, nameof(IsProceedVisible));
        }

        private PickerListItem _selectedGame;
        private Color[] _colorChoices;
        /// <summary>
        /// Shape SVG paths paired with the direction the unmirrored shape faces, filled by
        /// LoadResources.
        /// </summary>
        private (string svg, string direction)[] _availableSvgShapes;

        /// <summary>
        /// Shape and direction picked for the current round; AllocateImages reads them to draw the
        /// grid and to set _answerLeft.
        /// </summary>
        private string _focusSvg;
        private string _direction;

        private int _currentScore;

        /// <summary>
        /// Incremented once per dealt round and reported as questions asked, while _currentScore
        /// counts correct answers.
        /// </summary>
        private int _maxScore;
        /// <summary>
        /// Set on timer expiry and checked at the start of each round.
        /// </summary>
        private bool _gameOver;

        private bool _answerLeft;

        /// <summary>
        /// Captured at game start so BeginRound can undo the LightCoral color that a wrong-answer
        /// flash leaves on a button.
        /// </summary>
        private Color _originalDisabledColor;

        public FocusPointViewModel(FocusPointStateMachine stateMachine,
                                   FocusPointDirector director,
                                   IRepository repository,
                                   BranelinCloudAPI branelinCloudApi,
                                   IDataCache dataCache,
                                   IPopupService popupService,
                                   ISoundService soundService,
                                   IEventService eventService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            // Both commands are created here, so their lazy getters just return these instances.
            _stopCommand = MakeStopCommand();
            _timerExpiredCommand = MakeTimerExpiredCommand();

            _director = director;
            _repository = repository;

            // init state machine
            if (stateMachine != null)
            {
                _stateMachine = stateMachine;
                _stateMachine.OnStartGameState += StateMachine_StartGame;
                _stateMachine.OnGameLoopState += StateMachine_GameLoop;
                _stateMachine.OnRestartState += StateMachine_Restart;
                _stateMachine.OnPostResults += StateMachine_PostResults;
                _stateMachine.OnDoneState += StateMachine_Done;
            }
        }

        /// <summary>
        /// Row-major layout: GridIndex(1, 2) = 1 × 3 + 2 = 5, and GridCoordinates(5) = (5 / 3, 5 %
        /// 3) = (1, 2).
        /// </summary>
        public int GridIndex(int row, int column) => row * GridWidth + column;

        public (int row, int column) GridCoordinates(int index) => (index / GridWidth, index % GridWidth);

        private async void StateMachine_StartGame(object sender, PickerListItem item)
        {
            // Stores the picked item for use when results are posted. It captures the button color
            // before any flash can alter it, and it loads shapes before the first round needs
            // them.
            _selectedGame = item;

            _originalDisabledColor = LeftButton.BranelinDisabledColor;
            
            await LoadResources();

            // In optional mode, the director resumes at the level that the last PostResults saved
            // under the "game_focuspoint" code.
            var triviaGameState = _dataCache.Me?.RtTrainingLevel?.TriviaGameStates?
                .FirstOrDefault(x => x.Code == "game_focuspoint");
            if (triviaGameState != null && _dataCache.InOptionalMode)
            {
                _director.SetCurrentLevel((int)triviaGameState.CurrentQuestionIndex);
            }

            TimerView.StartTimer(TimeSpan.FromSeconds(_dataCache.CurrentExercise.AssignedTime));

            // The timer icon is the exercise's SVG if it has one, otherwise a PNG looked up by
            // exercise code.
            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise.SvgImage))
            {
                TimerView.ShowSvg(_dataCache.CurrentExercise.SvgImage);
            }
            else
            {
                TimerView.ShowPng(_dataCache.CurrentExercise.ExerciseCode);
            }

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        private void StateMachine_GameLoop(object sender, EventArgs args)
        {
            // The round is started without awaiting, so this event handler returns immediately.
            _ = BeginRound();
        }

        private async void StateMachine_PostResults(object sender, EventArgs e)
        {
            // Time completed is assigned minus remaining seconds. The counts go to both
            // CurrentTriviaStats and the data cache, and termination is marked as questions
            // exhausted.
            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted
                = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
            _dataCache.CurrentGameQuestionsAsked = CurrentTriviaStats.QuestionsAsked = _maxScore;
            _dataCache.CurrentGameScore = CurrentTriviaStats.QuestionsCorrect = _currentScore;
            CurrentTriviaStats.TerminationCode = TerminationCode.QuestionsExhausted;

            var sessionExerciseData = CreateSessionExercisePostData(CurrentSecondsLeft, _selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);
            var trainingLevel = _dataCache.Me.RtTrainingLevel;
            // The state list may be null, so it is created before it is searched.
            if (trainingLevel.TriviaGameStates == null)
            {
                trainingLevel.TriviaGameStates = new List<TriviaGameState>();
            }
            var triviaGameState = _dataCache.Me.RtTrainingLevel.TriviaGameStates
                .FirstOrDefault(tgs => tgs.Code == "game_focuspoint");
            // On the first play a new state with a start date is added, so later plays update this
            // same entry.
            if (triviaGameState == null)
            {
                triviaGameState = new TriviaGameState
                {
                    IsFirstPlay = true,
                    DateStarted = DateTime.Now
                };
                _dataCache.Me.RtTrainingLevel.TriviaGameStates.Add(triviaGameState);
            }

            triviaGameState.UserId = Guid.Parse(_dataCache.Me.Id);
            triviaGameState.Code = "game_focuspoint";
            // Saving the director's level lets StartGame resume from it in optional mode.
            triviaGameState.CurrentQuestionIndex = _director.LevelNumber;
            triviaGameState.DateLastUpdated = DateTime.Now;
            triviaGameState.Is4qtSingleSession = false;
            triviaGameState.DateCompleted = DateTime.Now;

            sessionExerciseData.TriviaGameState = triviaGameState;
            await PostExerciseData(sessionExerciseData);

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        private void StateMachine_Restart(object sender, EventArgs e)
        {
            // Restart only detaches this view model's handlers, so later state events no longer
            // reach it.
            Dispose();
        }

        private async void StateMachine_Done(object sender, EventArgs e)
        {
            // Control returns to the category-level state machine, which is resolved from the
            // container because it is not injected.
            var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();

            await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        private async Task LoadResources()
        {
            var svgs = await _repository.GetCognitiveSVGs("animal", false);

            // Keeps only "animal" entries that have both a path and a direction, because drawing
            // needs the path and scoring needs the direction. BeginRound indexes this array, so at
            // least one entry has to remain.
            _availableSvgShapes = svgs
                .Where(svg => !string.IsNullOrEmpty(svg.SVGPath) && !string.IsNullOrEmpty(svg.Direction) && svg.Category == "animal")
                .Select(svg => (svg.SVGPath, svg.Direction))
                .ToArray();

            _colorChoices = GameUtility.GameColorChoices;
        }

        /// <summary>
        /// Ends the game instead of dealing if the timer has expired. Otherwise it picks a random
        /// shape, lays out and shows the grid, counts the question, restores the button colors, and
        /// only then accepts an answer.
        /// </summary>
        private async Task BeginRound()
        {
            if (_gameOver)
            {
                await _stateMachine.SubMachineStates.Fire(FocusPointStateMachine.FocusPointStateEvent.End);
                return;
            }

            var rand = new Random();
            var svgIndex = rand.Next(_availableSvgShapes.Length);
            _focusSvg = _availableSvgShapes[svgIndex].svg;
            _direction = _availableSvgShapes[svgIndex].direction;

            AllocateImages();

            await ShowImages();

            // Rounds refused because the game is over return before this line and are never
            // counted.
            _maxScore++;

            LeftButton.BranelinDisabledColor  = _originalDisabledColor;
            RightButton.BranelinDisabledColor = _originalDisabledColor;

            // Set last so that no answer is accepted before the cells have been made visible.
            AwaitingAnswer = true;
        }

        /// <summary>
        /// Clearing every control first leaves only the five plus-shaped cells drawn, so the corner
        /// cells stay blank.
        /// </summary>
        private void AllocateImages()
        {
            // reset all the svgs to invisible
            foreach (var control in SvgControls)
            {
                SVGServices.LoadPath(control, string.Empty, Color.White);
            }

            var rand = new Random();
            int x, y, position;

            // The centre must lie between 1 and GridWidth − 2 so that its four neighbours fall
            // inside the grid. On a 3×3 grid both branches give (1, 1), because rand.Next(1, 1)
            // returns 1.
            if (_director?.FormationShift ?? false)
            {
                x = rand.Next(1, GridWidth - 2);
                y = rand.Next(1, GridHeight - 2);
            }
            else
            {
                x = 1;
                y = 1;
            }

            // All five cells share one color and one shape; only each cell's mirroring differs.
            var selectedColor = _colorChoices[rand.Next(_colorChoices.Length)];

            // inner ring
            position = GridIndex(x - 1, y);
            SVGServices.LoadPath(SvgControls[position], _focusSvg, selectedColor);
            SvgControls[position].IsReversed = rand.Next(2) == 0;
            position = GridIndex(x, y - 1);
            SVGServices.LoadPath(SvgControls[position], _focusSvg, selectedColor);
            SvgControls[position].IsReversed = rand.Next(2) == 0;
            position = GridIndex(x + 1, y);
            SVGServices.LoadPath(SvgControls[position], _focusSvg, selectedColor);
            SvgControls[position].IsReversed = rand.Next(2) == 0;
            position = GridIndex(x, y + 1);
            SVGServices.LoadPath(SvgControls[position], _focusSvg, selectedColor);
            SvgControls[position].IsReversed = rand.Next(2) == 0;

            // center
            position = GridIndex(x, y);
            SVGServices.LoadPath(SvgControls[position], _focusSvg, selectedColor);
            SvgControls[position].IsReversed = rand.Next(2) == 0;

            // Only the centre's mirroring decides the answer. When mirrored, the answer matches
            // the shape's direction ("left" gives left); when unmirrored, it is the opposite
            // ("left" gives right). A direction that is neither leaves _answerLeft as it was in
            // the previous round.
            if (SvgControls[position].IsReversed)
            {
                if (string.Equals(_direction, Left, StringComparison.OrdinalIgnoreCase))
                {
                    _answerLeft = true;
                }
                else if (string.Equals(_direction, Right, StringComparison.OrdinalIgnoreCase))
                {
                    _answerLeft = false;
                }
            }
            else
            {
                if (string.Equals(_direction, Left, StringComparison.OrdinalIgnoreCase))
                {
                    _answerLeft = false;
                }
                else if (string.Equals(_direction, Right, StringComparison.OrdinalIgnoreCase))
                {
                    _answerLeft = true;
                }
            }
        }

        /// <summary>
        /// Makes every grid cell visible and starts a 200 ms fade-in on the main thread; the fades
        /// themselves are not awaited. Given a button, it sets that button's disabled color to
        /// LightCoral, which stays until BeginRound restores it. It also awaits two
        /// fade-out/fade-in blinks of 200 ms per step, about 800 ms in total. The returned task
        /// completes when all dispatched work finishes.
        /// </summary>
        private Task ShowImages(DefaultBranelinButton buttonToFlash = null)
        {
            var tasks = new List<Task>();

            // fade in
            foreach (var svgControl in SvgControls)
            {
                tasks.Add(Device.InvokeOnMainThreadAsync(() =>
                {
                    svgControl.IsVisible = true;
                    svgControl.FadeTo(1, 200, Easing.Linear);
                }));
            }

            if (buttonToFlash != null)
            {
                buttonToFlash.BranelinDisabledColor = Color.LightCoral;

                tasks.Add(Device.InvokeOnMainThreadAsync(async () =>
                {
                    // flash if necessary
                    await buttonToFlash.FadeTo(0, 200, Easing.Linear);
                    await buttonToFlash.FadeTo(1, 200, Easing.Linear);

                    await buttonToFlash.FadeTo(0, 200, Easing.Linear);
                    await buttonToFlash.FadeTo(1, 200, Easing.Linear);
                }));
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so calling this again after
        /// Restart has no further effect.
        /// </summary>
        public void Dispose()
        {
            // dispose of state machine
            if (_stateMachine != null)
            {
                _stateMachine.OnStartGameState -= StateMachine_StartGame;
                _stateMachine.OnGameLoopState -= StateMachine_GameLoop;
                _stateMachine.OnRestartState -= StateMachine_Restart;
                _stateMachine.OnPostResults -= StateMachine_PostResults;
                _stateMachine.OnDoneState -= StateMachine_Done;
            }
        }
    }
}
