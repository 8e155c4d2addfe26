/*
 * Runs a dot-memory training game: each round scatters a set number of coloured dots on a grid,
 * shows them, hides them, and lets the player tap the cells they remember. A state machine drives
 * the outer flow of start, game loop, results, restart and done through events this view model
 * subscribes to. Each round cycles Memorize, Guess and Reveal, moved along by NextCommand, by
 * player taps and, in four-quadrant style, by a ticking phase timer. The director supplies grid
 * size and dot count and is told of each pass or fail, while score totals build up across rounds
 * and are posted when results are requested. The view must set DotsLayout, TimerView,
 * MemorizeLabel and InputLabel before the start event, since the handlers use them directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Polly;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Directors.Training;
using RenneDex.Models.BuiltIn;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using RenneDex.Views.Training.Common;
using RenneDex.Utilities;
using RenneDex.BranelinShared;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    public class DotsViewModel : TrainingCognitiveViewModel, IDisposable
    {
        #region Consts, fields & enums

        /// <summary>
        /// Length of the memorize countdown in four-quadrant style; with 300 ms ticks it runs out
        /// after 10 ticks.
        /// </summary>
        private const int DelayToUseMs = 3000;
        /// <summary>
        /// Period of the phase timer; each tick takes this many milliseconds off the remaining time
        /// and shrinks the progress bar by a matching share.
        /// </summary>
        private const int TimerTickIntervalMs = 300;

        /// <summary>
        /// Palette taken from GameUtility in the constructor; AllocateDots picks one entry at
        /// random for each round.
        /// </summary>
        private readonly Color[] _colorChoices;
        /// <summary>
        /// Background of every grid cell, on both the answer and the guess layer.
        /// </summary>
        private readonly Color _defaultColor = Color.White;

        private readonly DotsStateMachine _stateMachine;
        private readonly DotsDirector _director;
        private readonly IFileService _fileService;

        private ICommand _timerExpiredCommand;
        private ICommand _stopCommand;

        private ICommand _nextCommand;
        /// <summary>
        /// Drives NextCommand's CanExecute, so a timer tick and a tap cannot start two phase
        /// changes at the same time.
        /// </summary>
        private bool _nextIsExecuting = false;

        private ICommand _guessCommand;
        /// <summary>
        /// Blocks further taps while one guess is still being handled on the main thread.
        /// </summary>
        private bool _guessExecuting = false;

        private double _progressWidth;
        private bool _isProceedVisible = false;

        /// <summary>
        /// Phases of one round; TriggerNextPhaseAsync moves Memorize to Guess, Guess to Reveal, and
        /// Reveal back to Memorize for a new round.
        /// </summary>
        private enum GameLoopPhase
        {
            Memorize,
            Guess,
            Reveal
        }

        #endregion

        #region Controls bound to ViewModel

        /// <summary>
        /// Host for the grid; AllocateDots swaps in a new grid each round.
        /// </summary>
        public StackLayout DotsLayout { get; set; }
        public InGameExerciseTimerView TimerView { get; set; }
        public Label MemorizeLabel { get; set; }
        public Label InputLabel { get; set; }

        #endregion

        #region Public properties

        public ICommand TimerExpiredCommand => _timerExpiredCommand ?? (_timerExpiredCommand = MakeTimerExpiredCommand());
        /// <summary>
        /// Raises the game-over flag when the overall exercise timer ends. In four-quadrant style
        /// the phase timer is stopped and End is fired at once; otherwise the current round goes
        /// on, and StartMemorizationPhase fires End when the next round would begin.
        /// </summary>
        private ICommand MakeTimerExpiredCommand()
        {
            return new Command(() =>
            {
                _gameOver = true;

                if (_dataCache.UserTrainingSetupModel.GameStyle is TrainingSetupGameStyle.FourQuadrant)
                {
                    _currentPhaseTimer?.Dispose();
                    _currentPhaseTimer = null;
                    _ = _stateMachine.SubMachineStates.Fire(DotsStateMachine.DotsStateEvent.End);
                }
            });
        }

        public ICommand StopCommand => _stopCommand ?? (_stopCommand = MakeStopCommand());
        /// <summary>
        /// Stops both timers, records elapsed time and the score totals with a StopTapped code,
        /// then fires Stop. Elapsed time is assigned time minus seconds left, e.g. 120 assigned
        /// with 45 left gives 75.
        /// </summary>
        private ICommand MakeStopCommand()
        {
            return new AsyncCommand(async () =>
            {
                TimerView.StopTimer();

                _currentPhaseTimer?.Dispose();
                _currentPhaseTimer = null;

                CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
                CurrentTriviaStats.QuestionsAsked = _maxScore;
                CurrentTriviaStats.QuestionsCorrect = _currentScore;
                CurrentTriviaStats.TerminationCode = TerminationCode.StopTapped;

                await _stateMachine.SubMachineStates.Fire(DotsStateMachine.DotsStateEvent.Stop);
            });
        }

        #endregion

        #region Game loop commands and controls

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = MakeNextCommand());
        /// <summary>
        /// Moves the round to its next phase; CanExecute stays false until the previous advance has
        /// finished awaiting, and OnTimerTick checks this before firing.
        /// </summary>
        private ICommand MakeNextCommand()
        {
            return new AsyncCommand(async () =>
            {
                NextIsExecuting = true;
                await TriggerNextPhaseAsync();
                NextIsExecuting = false;
            }, () => !NextIsExecuting);
        }
        /// <summary>
        /// ChangeCanExecute is raised on the main thread, so bound controls refresh whichever
        /// thread set the flag, including the timer thread.
        /// </summary>
        private bool NextIsExecuting { get => _nextIsExecuting; set { _nextIsExecuting = value; Device.BeginInvokeOnMainThread(() => (NextCommand as AsyncCommand)?.ChangeCanExecute()); } }
        /// <summary>
        /// Handles a tap on cell idx by toggling its guess. With 3 dots to find, the first two taps
        /// only mark cells and play a pop, a tap on a marked cell unmarks it, and the tap that
        /// brings the count to 3 ends the guess.
        /// </summary>
        private ICommand MakeGuessCommand()
        {
            return new AsyncCommand<int>(async (int idx) =>
            {
                GuessExecuting = true;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // The cell is toggled before counting, so unmarking a cell always lowers
                        // the count and is always accepted.
                        _currentGuesses[idx] = !_currentGuesses[idx];
                        int currentGuessCt = _currentGuesses.Count(x => x);

                        // Player selected too many dots, cancel last choice and exit
                        if (currentGuessCt > _maxDotsToUse)
                        {
                            // Undoing the toggle keeps the number of marked cells at or below the
                            // dot count.
                            _currentGuesses[idx] = !_currentGuesses[idx];
                            return;
                        }

                        // Update UI
                        SVGServices.LoadPath(_gridGuessItems[idx], _currentGuesses[idx] ? _circleSvg : string.Empty, _currentColor);

                        // Player has selected exact amount, validate answers via CheckAnswers()
                        if (currentGuessCt == _maxDotsToUse)
                        {
                            // Reaching exactly the dot count scores the round and picks the next
                            // phase, so the final tap returns before the pop sound below.
                            await ValidateAnswers();
                            return;
                        }

                        // Play Pop() sound to indicate positive guess
                        if (_currentGuesses[idx])
                        {
                            _soundService.PlayGameSound(GameSounds.Pop);
                        }
                    }
                    finally
                    {
                        // Cleared in finally, so an early return or an exception does not leave
                        // taps blocked.
                        GuessExecuting = false;
                    }
                });
            }, (object _) => !GuessExecuting);
        }
        /// <summary>
        /// Same main-thread refresh as NextIsExecuting, applied to the guess command.
        /// </summary>
        private bool GuessExecuting { get => _guessExecuting; set { _guessExecuting = value; Device.BeginInvokeOnMainThread(() => (_guessCommand as AsyncCommand<int>)?.ChangeCanExecute()); } }

        /// <summary>
        /// Width of the phase progress bar in device-independent units; set to the full screen
        /// width when a timed phase starts and reduced on each tick.
        /// </summary>
        public double ProgressWidth { get => _progressWidth; set => Set(ref _progressWidth, value); }
        /// <summary>
        /// TapToSkipEnabled is derived from this value, so its change is raised here as well.
        /// </summary>
        public bool IsProceedVisible { get => _isProceedVisible; set { Set(ref _isProceedVisible, value); NotifyPropertyChanged(nameof(TapToSkipEnabled)); } }

        public bool TapToSkipEnabled => IsProceedVisible;

        /// <summary>
        /// Binds to layout container for all dots, including pseudo-invisible ones as guesses (used for binding taps).
        /// </summary>
        private SVGControl[] _gridGuessItems;
        /// <summary>
        /// Binds to layout container for all dots (i.e. just the ones that are/were visible) to represent a game round,
        /// both during memorization and post-guess review and possible correction.
        /// </summary>
        private SVGControl[] _gridAnswerItems;

        /// <summary>
        /// Backing storage for current game round's grid items, active (toggled-on) by the player after each guess.
        /// </summary>
        private bool[] _currentGuesses;
        /// <summary>
        /// Backing storage for current game round's grid items for which the player should actively achieve parity (i.e. all correct dots toggled-on via clicking on a guess item).
        /// </summary>
        private List<int> _correctAnswers;

        /// <summary>
        /// Backing storage and accumulator for player's score - dot items counted as correctly guessed for being visible and toggled on by the player.
        /// </summary>
        private int _currentScore;
        /// <summary>
        /// Backing storage and accumulator for maximum player score attainable across all rounds played - dot items that were visible, whether the player toggled them
        /// on or not.
        /// </summary>
        private int _maxScore;

        /// <summary>
        /// Backing storage and accumulator for current phase of this training game's single round.  Processing for the game loop is messaged back to the client using  TriggerNextPhaseAsync() to the ViewModel via NextCommand.
        /// </summary>
        private GameLoopPhase _currentPhase;

        #endregion

        #region Constructor

        public DotsViewModel(
            DotsStateMachine stateMachine,
            DotsDirector director,
            IFileService fileService,
            BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache,
            IPopupService popupService,
            ISoundService soundService,
            IEventService eventService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            // The guess command has no lazy property, so it has to be built here before
            // ReadPlayerInput wires taps to it.
            _nextCommand = MakeNextCommand();
            _stopCommand = MakeStopCommand();
            _timerExpiredCommand = MakeTimerExpiredCommand();
            _guessCommand = MakeGuessCommand();

            _director = director;
            _fileService = fileService;

            _colorChoices = GameUtility.GameColorChoices;

            // With no state machine, no handlers are attached and this instance never starts a
            // game.
            if (stateMachine != null)
            {
                _stateMachine = stateMachine;
                _stateMachine.OnStartGameState += this.StateMachine_StartGame;
                _stateMachine.OnGameLoopState += this.StateMachine_GameLoop;
                _stateMachine.OnPostResults += this.StateMachine_PostResults;
                _stateMachine.OnRestartState += this.StateMachine_Restart;
                _stateMachine.OnDoneState += this.StateMachine_Done;
            }
        }

        #endregion

        #region Player selected ResultDetailsModal events

        /// <summary>
        /// Start handler: loads the dot, cross and hollow-circle paths, resets the score totals,
        /// restores the saved level in optional mode, starts the overall timer and shows the
        /// exercise icon, then advances the state machine.
        /// </summary>
        private async void StateMachine_StartGame(object sender, PickerListItem e)
        {
            _selectedGame = e;

            var cognitiveSvgs = await AutoFacResolver.Resolve<BranelinRepository>().GetCompleteCognitiveSvgs("basic");
            // Picks the first "circle" shape with a case-insensitive match; if none is found, the
            // path stays null.
            _circleSvg = cognitiveSvgs.FirstOrDefault(s => s.Shape.Equals("circle", StringComparison.OrdinalIgnoreCase))?.SVGPath;
            _xSvg = await _fileService.LoadTextFile("X-mark-svgpath.txt");
            _hollowCircleSvg = await _fileService.LoadTextFile("hollow-circle-svgpath.txt");

            // Screen width in device-independent units is the pixel width divided by density, e.g.
            // 1080 / 2.625 ≈ 411.
            ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            _currentScore = 0;
            _maxScore = 0;
            _correctAnswers = new List<int>();

            // Saved progress for "game_dots" is applied only in optional mode; otherwise the
            // director keeps its own level.
            var currentState = _dataCache.Me?.RtTrainingLevel?.TriviaGameStates?.FirstOrDefault(x => x.Code == "game_dots");

            if (currentState != null && _dataCache.InOptionalMode)
            {
                _director.SetCurrentLevel((int)currentState.CurrentQuestionIndex);
            }

            // Overall exercise timer; its expiry runs TimerExpiredCommand.
            TimerView.StartTimer(TimeSpan.FromSeconds(_dataCache.CurrentExercise.AssignedTime));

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
            // The round task is started without being awaited, since the event handler returns
            // void.
            _ = StartMemorizationPhase();
        }

        #endregion

        #region Game loop and dots animations


        /// <summary>
        /// Starts a round: ends the game if the overall timer has expired, otherwise builds a new
        /// grid from the director's settings, fades the dots in, starts the memorize countdown in
        /// four-quadrant style, and shows the memorize label and skip option.
        /// </summary>
        private Task StartMemorizationPhase()
        {
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            // Game over is checked only here, at the start of a round, so a round in progress is
            // played to its end.
            if (_gameOver)
            {
                _ = _stateMachine.SubMachineStates.Fire(DotsStateMachine.DotsStateEvent.End);
                return Task.CompletedTask;
            }

            // Grid size and dot count are read again each round, so a level change made by
            // OnAnswerProvided applies to the next grid.
            _gridWidth = _director.GridWidth;
            _gridHeight = _director.GridHeight;
            _maxDotsToUse = _director.DotCount;

            return Device.InvokeOnMainThreadAsync(async () =>
            {
                AllocateDots();
                await ShowDots();

                if (_dataCache.UserTrainingSetupModel.GameStyle is TrainingSetupGameStyle.FourQuadrant)
                {
                    _startingTimerTimeMs = DelayToUseMs;
                    ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                    // Shrink per tick is the full width over the ticks in the phase, e.g. 411 /
                    // 3000 × 300 ≈ 41.1 units, ten times.
                    _progressWidthDelta = (ProgressWidth / _startingTimerTimeMs) * TimerTickIntervalMs;
                    _remainingTimerTimeMs = _startingTimerTimeMs;
                    // A due time of 0 makes the first tick fire right away, so the bar starts
                    // shrinking with no lag.
                    _currentPhaseTimer = new Timer(OnTimerTick, null, 0, TimerTickIntervalMs);
                }

                // The input label fades out before the memorize label fades in; the second fade is
                // not awaited.
                await InputLabel.FadeTo(0, 150, Easing.Linear);
                MemorizeLabel.FadeTo(1, 500, Easing.Linear);

                _currentPhase = GameLoopPhase.Memorize;
                IsProceedVisible = true;
            });
        }

        /// <summary>
        /// Hides the answer layer, starts a 4500 ms countdown in four-quadrant style, swaps the
        /// labels and wires taps to the guess command; skipping is turned off for the whole phase.
        /// </summary>
        private Task StartGuessPhase()
        {
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            IsProceedVisible = false;

            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await HideDots();

                if (_dataCache.UserTrainingSetupModel.GameStyle is TrainingSetupGameStyle.FourQuadrant)
                {
                    // 4500 ms at 300 ms per tick gives 15 ticks before the guess phase times out.
                    _startingTimerTimeMs = 4500;
                    ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                    _progressWidthDelta = (ProgressWidth / _startingTimerTimeMs) * TimerTickIntervalMs;
                    _remainingTimerTimeMs = _startingTimerTimeMs;
                    _currentPhaseTimer = new Timer(OnTimerTick, null, 0, TimerTickIntervalMs);
                }
                await MemorizeLabel.FadeTo(0, 150, Easing.Linear);
                InputLabel.FadeTo(1, 500, Easing.Linear);
                // Taps are wired only after the answer layer is hidden, so guesses are made on a
                // blank grid.
                ReadPlayerInput();

                _currentPhase = GameLoopPhase.Guess;
            });
        }

        /// <summary>
        /// Shows the answer layer again and marks the mismatches, leaving the player to move on
        /// with NextCommand or the timer.
        /// </summary>
        private Task StartRevealPhase()
        {
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await ShowDots();
                HighlightAnswers();
                IsProceedVisible = true;

                _currentPhase = GameLoopPhase.Reveal;
            });
        }

        /// <summary>
        /// Builds the round's grid with two layers in each cell: a guess item that takes taps and
        /// an answer item that holds the dot. It also picks the colour and the set of correct cells
        /// at random.
        /// </summary>
        private void AllocateDots()
        {
            var dotsContainer = new Grid()
            {
                ColumnSpacing = 8,
                RowSpacing = 8,
                Padding = 8,
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.DarkGray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            for (int i = 0; i < _gridWidth; i++)
            {
                // Auto-width columns with star-height rows; each cell is then made square by the
                // bindings below.
                dotsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            for (int i = 0; i < _gridHeight; i++)
            {
                dotsContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

            _correctAnswers.Clear();
            // One slot per cell in each layer, e.g. a 4 by 3 grid gives 12.
            _gridAnswerItems = new SVGControl[(_gridWidth * _gridHeight)];
            _gridGuessItems = new SVGControl[(_gridWidth * _gridHeight)];

            var possiblePlacements = new List<int>();
            // Fills the candidate list with every cell index from 0 to cell count minus 1.
            _gridAnswerItems.ForEach(_ =>
            {
                possiblePlacements.Add(possiblePlacements.Count);
            });

            var rand = new Random();
            var correct = new List<int>();

            var colorIdx = rand.Next(_colorChoices.Length);
            _currentColor = _colorChoices[colorIdx];

            // Draws distinct cells by removing each pick from the candidates. The dot count must
            // not exceed the cell count, or indexing the emptied list throws.
            for (int i = 0; i < _maxDotsToUse; i++)
            {
                int placementIdx = rand.Next(0, possiblePlacements.Count);
                correct.Add(possiblePlacements[placementIdx]);
                possiblePlacements.RemoveAt(placementIdx);
            }

            for (int y = 0; y < _gridHeight; y++)
            {
                for (int x = 0; x < _gridWidth; x++)
                {
                    // Cells are numbered row by row: with a width of 4, row 1 column 2 is index 6.
                    int idx = (y * _gridWidth) + x;

                    var answerItem = new SVGControl()
                    {
                        Opacity = 0,
                        IsVisible = false,
                        BackgroundColor = _defaultColor,
                        Padding = new Thickness(3)
                    };
                    answerItem.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: answerItem));
                    // Binding both width and height requests to the item's own height keeps each
                    // cell square as its row height changes.
                    answerItem.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: answerItem));

                    var guessItem = new SVGControl()
                    {
                        Opacity = 1,
                        IsVisible = true,
                        BackgroundColor = _defaultColor,
                        Padding = new Thickness(3)
                    };
                    guessItem.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: guessItem));
                    guessItem.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: guessItem));

                    Grid.SetRow(guessItem, y);
                    Grid.SetColumn(guessItem, x);
                    // The guess item is added before the answer item in the same cell, so the
                    // answer layer is drawn on top while it is visible.
                    dotsContainer.Children.Add(guessItem);

                    Grid.SetRow(answerItem, y);
                    Grid.SetColumn(answerItem, x);
                    dotsContainer.Children.Add(answerItem);

                    _gridAnswerItems[idx] = answerItem;
                    _gridGuessItems[idx] = guessItem;

                    // Only the chosen cells get a solid dot; the rest stay blank unless
                    // HighlightAnswers later marks them.
                    if (correct.Contains(idx))
                    {
                        SVGServices.LoadPath(answerItem, _circleSvg, _currentColor);
                        _correctAnswers.Add(idx);
                    }
                }
            }

            // Clearing the host drops the previous round's grid and its tap handlers.
            DotsLayout.Children.Clear();
            DotsLayout.Children.Add(dotsContainer);
        }

        /// <summary>
        /// Makes every answer item visible and fades all of them in together; the task ends when
        /// the last fade ends.
        /// </summary>
        private Task ShowDots()
        {
            var animationsQueued = new List<Task>();
            foreach (var dot in _gridAnswerItems)
            {
                dot.IsVisible = true;
                animationsQueued.Add(dot.FadeTo(1, 250, Easing.Linear));
            }

            return Task.WhenAll(animationsQueued);
        }

        private async Task HideDots()
        {
            var animationsQueued = new List<Task>();
            foreach (var dot in _gridAnswerItems)
            {
                animationsQueued.Add(dot.FadeTo(0, 250, Easing.Linear));
            }

            await Task.WhenAll(animationsQueued);

            // Items are set invisible only after the fades end, so the hidden answer layer no
            // longer covers the guess items underneath.
            _gridAnswerItems.ForEach(gai => { gai.IsVisible = false; });
        }

        private void ReadPlayerInput()
        {
            // A fresh array clears all marks from the previous round.
            _currentGuesses = new bool[_gridGuessItems.Length];

            for (int i = 0; i < _gridGuessItems.Length; i++)
            {
                // Copying the loop variable gives each handler its own cell index instead of the
                // shared loop counter.
                var idx = i;
                _gridGuessItems[idx].AssignOnTappedHandler((_, _) => _guessCommand.Execute(idx));
            }
        }

        /// <summary>
        /// Stops the guess countdown, scores the round and reports the result to the director. A
        /// pass plays the correct sound and starts a new round after a short pause; a fail plays
        /// the wrong sound and shows the reveal.
        /// </summary>
        private async Task ValidateAnswers()
        {
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            bool? passed = CheckAnswers(_currentGuesses, _correctAnswers);

            _director.OnAnswerProvided(passed.Value);

            if (passed.Value)
            {
                _soundService.PlayGameSound(GameSounds.Correct);
                // A 400 ms pause so the correct sound plays before the grid is rebuilt.
                await Task.Delay(400);
                await StartMemorizationPhase();
            }
            else
            {
                _soundService.PlayGameSound(GameSounds.Wrong);
                await StartRevealPhase();
            }
        }

        /// <summary>
        /// Scores one round and returns whether every cell matches. Each call adds to both totals,
        /// so it has to run once per round. With correct cells {2, 5, 7} and guesses at 2, 5 and 8:
        /// the max score rises by 3, the score by 2, and the result is false.
        /// </summary>
        public bool CheckAnswers(IList<bool> guesses, ICollection<int> correctAnswers)
        {
            bool passed = true;
            for (int i = 0; i < guesses.Count; i++)
            {
                bool guess = guesses[i];
                bool answer = correctAnswers.Contains(i);

                if (answer)
                {
                    _maxScore++;
                }

                if (guess != answer)
                {
                    passed = false;
                }
                else if (answer)
                {
                    _currentScore++;
                }
            }
            return passed;
        }

        /// <summary>
        /// Marks each cell where guess and answer differ: a marked cell that was not a dot gets a
        /// cross, and a missed dot gets a hollow circle. Matching cells keep what they already
        /// show.
        /// </summary>
        private void HighlightAnswers()
        {
            for (int i = 0; i < _currentGuesses.Length; i++)
            {
                var passed = _currentGuesses[i];
                var answer = _correctAnswers.Exists(a => a == i);
                if (passed != answer)
                {
                    SVGServices.LoadPath(_gridAnswerItems[i], passed ? _xSvg : _hollowCircleSvg, _currentColor);
                }
            }
        }

        /// <summary>
        /// Timer backing variables for the countdown of the current game loop phase and its progress indicator.
        /// </summary>
        private int _startingTimerTimeMs;
        private int _remainingTimerTimeMs;
        private double _progressWidthDelta;
        private Timer _currentPhaseTimer;

        /// <summary>
        /// Counts down the current phase and shrinks the progress indicator; moves on to the next phase once the time has run out.
        /// </summary>
        private void OnTimerTick(object state)
        {
            // Runs on a thread-pool thread; only the bar update and the phase change are sent to
            // the main thread.
            _remainingTimerTimeMs -= TimerTickIntervalMs;
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressWidth -= _progressWidthDelta;
            });

            if (_remainingTimerTimeMs <= 0)
            {
                // Captures the phase at expiry, so a late tick cannot push past a phase the player
                // has already left by tapping.
                var phase = _currentPhase;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The advance is skipped if the game has ended, the phase has moved on, or a
                    // previous advance is still running.
                    if (!_gameOver && phase == _currentPhase && NextCommand.CanExecute(null))
                    {
                        NextCommand.Execute(null);
                    }
                });
            }
        }

        /// <summary>
        /// Picks the next phase from the current one. A guess phase that ends through NextCommand
        /// goes to the reveal without calling ValidateAnswers, so that round adds nothing to the
        /// scores or the director.
        /// </summary>
        private async Task TriggerNextPhaseAsync()
        {
            switch (_currentPhase)
            {
                case GameLoopPhase.Memorize:
                    await StartGuessPhase();
                    break;

                case GameLoopPhase.Guess:
                    await StartRevealPhase();
                    break;

                case GameLoopPhase.Reveal:
                    await StartMemorizationPhase();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Detaches every state machine handler and stops the phase timer, after which this
        /// instance no longer reacts to state changes.
        /// </summary>
        public void Dispose()
        {
            if (_stateMachine != null)
            {
                _stateMachine.OnStartGameState -= this.StateMachine_StartGame;
                _stateMachine.OnGameLoopState -= this.StateMachine_GameLoop;
                _stateMachine.OnPostResults -= this.StateMachine_PostResults;
                _stateMachine.OnRestartState -= this.StateMachine_Restart;
                _stateMachine.OnDoneState -= this.StateMachine_Done;
            }

            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;
        }
        #endregion

        #region ResultsModal
        /// <summary>
        /// Game chosen in the start event; its dual-task code goes into the posted exercise data.
        /// </summary>
        private PickerListItem _selectedGame;
        /// <summary>
        /// Color picked for the dots of the current round.
        /// </summary>
        private Color _currentColor;
        /// <summary>
        /// SVG paths for the hollow-circle, solid-circle and "X" symbols.
        /// </summary>
        private string _circleSvg;
        private string _hollowCircleSvg;
        private string _xSvg;
        /// <summary>
        /// Round setup taken from the director, and whether the game timer has run out.
        /// </summary>
        private long _maxDotsToUse;
        private int _gridHeight;
        private int _gridWidth;
        private bool _gameOver;

        /// <summary>
        /// Results handler: records time, questions asked and correct answers in both the stats and
        /// the data cache with a timer-reached-zero code, updates or creates the "game_dots" saved
        /// state, posts the exercise data, then advances the state machine.
        /// </summary>
        private async void StateMachine_PostResults(object sender, EventArgs e)
        {
            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
            _dataCache.CurrentGameQuestionsAsked = CurrentTriviaStats.QuestionsAsked = _maxScore;
            _dataCache.CurrentGameScore = CurrentTriviaStats.QuestionsCorrect = _currentScore;
            CurrentTriviaStats.TerminationCode = TerminationCode.TimerReachedZero;

            var completedExercise = CreateSessionExercisePostData(CurrentSecondsLeft, _selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode);

            var trainingLevel = _dataCache.Me.RtTrainingLevel;
            // A missing list is created so the lookup below can add a new state to it.
            if (trainingLevel.TriviaGameStates == null)
            {
                trainingLevel.TriviaGameStates = new List<TriviaGameState>();
            }

            var state = _dataCache.Me.RtTrainingLevel.TriviaGameStates.FirstOrDefault((tgs) => tgs.Code == "game_dots");
            // The first play creates a state flagged as first play with its start time; later
            // plays update that same entry.
            if (state == null)
            {
                state = new TriviaGameState
                {
                    IsFirstPlay = true,
                    DateStarted = DateTime.Now
                };
                _dataCache.Me.RtTrainingLevel.TriviaGameStates.Add(state);
            }

            state.UserId = Guid.Parse(_dataCache.Me.Id);
            state.Code = "game_dots";
            // Saves the director's level, which the start handler restores in optional mode.
            state.CurrentQuestionIndex = _director.LevelNumber;
            state.DateLastUpdated = DateTime.Now;
            state.Is4qtSingleSession = false;
            state.DateCompleted = DateTime.Now;

            completedExercise.TriviaGameState = state;

            await PostExerciseData(completedExercise);

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
        /// <summary>
        /// Restart disposes this instance, removing its handlers and timer.
        /// </summary>
        private void StateMachine_Restart(object sender, EventArgs e)
        {
            Dispose();
        }
        /// <summary>
        /// Done hands control back to the category state machine by advancing it.
        /// </summary>
        private async void StateMachine_Done(object sender, EventArgs e)
        {
            var parent = AutoFacResolver.Resolve<CategoryStateMachine>();
            await parent.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }


        #endregion
    }
}
