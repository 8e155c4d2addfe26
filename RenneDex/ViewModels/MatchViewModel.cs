/*
 * Runs a timed card-matching game driven by a MatchStateMachine. State events deal rounds of
 * face-down shape pairs into a grid, accept two taps at a time, and check whether the two cards
 * show the same shape. On timeout or user exit the code records stats, reveals the remaining
 * cards, posts results and advances the outer category machine. The lists _shapesViews,
 * _shapesCoversViews and _shapesCoversListening share one index per grid cell, and _assignedItems
 * maps that same index to a shape. Guess checking runs on a background task and sleeps there,
 * while view changes are marshalled to the main thread.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Views.Training.Common;
using Appccelerate.StateMachine;
using RenneDex.AppTracking;
using Xamarin.CommunityToolkit.ObjectModel;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// IDisposable here covers only detaching the six state-machine handlers that the constructor
    /// attaches.
    /// </summary>
    public class MatchViewModel : Training.TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Source of the game's state events; when the constructor receives null it stays null and
        /// no handlers are attached.
        /// </summary>
        private readonly MatchStateMachine _stateMachine;

        /// <summary>
        /// Shape catalogue loaded at game start; values in _assignedItems index into it and into
        /// _colors.
        /// </summary>
        private List<CognitiveSVGs> _possibleItems;
        /// <summary>
        /// One entry per card position, holding the shape index that position shows; any two
        /// positions holding equal values count as a match.
        /// </summary>
        private IList<int> _assignedItems;
        /// <summary>
        /// Pairs per round, in order: 2 pairs (4 cards), then 3 (6), then 4 (8), then 6 (12) for
        /// that round and every later one. A top value of 6 keeps shape indices below the six
        /// entries of _colors.
        /// </summary>
        private int[] _validNumPairs = new [] { 2, 3, 4, 6 };
        private IList<View> _shapesViews;
        private IList<Button> _shapesCoversViews;
        /// <summary>
        /// Per-cell tap flag read by each cover button's CanExecute; false while a card is face up
        /// or being revealed.
        /// </summary>
        private IList<bool> _shapesCoversListening;
        /// <summary>
        /// Position in _validNumPairs, advanced by StartNextRound and capped at its last entry.
        /// </summary>
        private int _numPairIndex;

        /// <summary>
        /// Positions of the first and second card tapped in the current guess, null until chosen;
        /// with both set, CardTapped ignores taps until SetUserGuessing clears them.
        /// </summary>
        private readonly int?[] _currentGuesses = new int?[2];
        /// <summary>
        /// Matches found so far, raised by one per matched pair.
        /// </summary>
        private int _currentScore;
        /// <summary>
        /// Pairs dealt across all rounds, added when each round starts and reported as questions
        /// asked.
        /// </summary>
        private int _currentMaxScore;
        private PickerListItem selectedGame;

        private string _scoreText;
        public string ScoreText
        {
            get => _scoreText;
            set => Set(ref _scoreText, value);
        }

        private double _progressWidth;
        public double ProgressWidth
        {
            get => _progressWidth;
            set => Set(ref _progressWidth, value);
        }

        private bool _isGameOver;
        public bool IsGameOver
        {
            get => _isGameOver;
            set => Set(ref _isGameOver, value);
        }

        /// <summary>
        /// StartGame and both end commands call it without a null check.
        /// </summary>
        public InGameExerciseTimerView TimerView { get; set; }

        /// <summary>
        /// Rebuilt for every round by CreateDisplayGrid.
        /// </summary>
        public Grid GameGrid { get; set; }

        /// <summary>
        /// Card colour per shape index, so both cards of a pair share a colour.
        /// </summary>
        private readonly Color[] _colors =
        {
            Color.Red,
            Color.Blue,
            Color.Gold,
            Color.Green,
            Color.Orchid,
            Color.Chocolate
        };

        /// <summary>
        /// Pause before a wrong pair flips back or the next round is dealt.
        /// </summary>
        private readonly TimeSpan WaitTime = TimeSpan.FromSeconds(1);
        /// <summary>
        /// TimeSpan.Milliseconds is the millisecond component, 200 here; each flip spends half of
        /// it, 100 ms, on each side.
        /// </summary>
        private readonly TimeSpan FlipAnimationTime = TimeSpan.FromSeconds(0.2);

        private ICommand _timerExpiredCommand;
        public ICommand TimerExpiredCommand => _timerExpiredCommand
                       ??= new AsyncCommand(async () =>
                       {
                           // Elapsed time is assigned minus remaining; e.g. 60 seconds assigned
                           // with 15 left records 45.
                           CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                           _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);

                           // Questions asked counts every pair dealt, including the pairs of a
                           // round the timer cut short.
                           CurrentTriviaStats.QuestionsAsked = _currentMaxScore;
                           CurrentTriviaStats.QuestionsCorrect = _currentScore;
                           CurrentTriviaStats.TerminationCode = TerminationCode.Timeout;

                           _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted;

                           // The stats are filled in before End fires, so later states read the
                           // final values.
                           await _stateMachine.SubMachineStates.Fire(MatchStateMachine.MatchStateEvent.End);
                       });

        private ICommand _stopCommand;
        public ICommand StopCommand => _stopCommand
                       ??= new AsyncCommand(async () =>
                       {
                           // The timer is stopped first so SecondsRemaining no longer changes
                           // while elapsed time is computed from it.
                           TimerView.StopTimer();

                           CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                           _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
                           CurrentTriviaStats.QuestionsAsked = _currentMaxScore;
                           CurrentTriviaStats.QuestionsCorrect = _currentScore;
                           CurrentTriviaStats.TerminationCode = TerminationCode.UserExit;

                           await _stateMachine.SubMachineStates.Fire(MatchStateMachine.MatchStateEvent.Stop);
                       });

        private ICommand _nextCommand;
        public ICommand NextCommand => _nextCommand
                       ??= new AsyncCommand(async () =>
                {
                    await _stateMachine.SubMachineStates.Fire(StateEvent.NextState);
                });

        public MatchViewModel(
            MatchStateMachine stateMachine,
            BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache,
            IPopupService popupService,
            ISoundService soundService,
            IEventService eventService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            if (stateMachine != null)
            {
                _stateMachine = stateMachine;

                // Each handler is detached again in Dispose; both lists must stay in step, or a
                // disposed instance keeps receiving events.
                _stateMachine.OnStartGameState += StateMachine_StartGame;
                _stateMachine.OnGameLoopState += StateMachine_GameLoop;
                _stateMachine.OnGameEndState += StateMachine_GameEnd;
                _stateMachine.OnPostResults += StateMachine_PostResults;
                _stateMachine.OnRestartState += StateMachine_Restart;
                _stateMachine.OnDoneState += StateMachine_Done;
            }
        }

        private async void StateMachine_StartGame(object sender, object e)
        {
            // A null payload leaves selectedGame unchanged, and PostResults later reads its
            // DualTaskCode.
            if (e != null)
            {
                selectedGame = (PickerListItem)e;
            }
            
            // Pull down and store all shape info
            _possibleItems = await AutoFacResolver.Resolve<BranelinRepository>().GetCompleteCognitiveSvgs("basic");

            // Set total score text
            ScoreText = AppResources.Match_GamePrompt;

            // Set total progress width
            ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

            // Initialize game variables
            _currentScore = 0;
            _currentMaxScore = 0;

            // Setup views
            _shapesViews = new List<View>();
            // New lists for each game; CreateDisplayGrid fills them for every round.
            _shapesCoversViews = new List<Button>();
            _shapesCoversListening = new List<bool>();

            // Start the ingame-timer
            TimerView.StartTimer(TimeSpan.FromSeconds(_dataCache.CurrentExercise.AssignedTime));

            // The timer header shows the exercise's SVG when it has one, otherwise a PNG looked up
            // by exercise code.
            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise.SvgImage))
            {
                TimerView.ShowSvg(_dataCache.CurrentExercise.SvgImage);
            }
            else
            {
                TimerView.ShowPng(_dataCache.CurrentExercise.ExerciseCode);
            }
            
            // Fired only after the shapes are loaded and the timer has started, so the next state
            // finds _possibleItems and the view lists ready.
            await _stateMachine.SubMachineStates.Fire(StateEvent.NextState);
        }

        private void StateMachine_GameLoop(object sender, EventArgs args)
        {
            // Each game-loop entry deals one round.
            StartRound();
        }

        private async void StateMachine_GameEnd(object sender, EventArgs args)
        {
            // Set first so that CardTapped, ValidateUserGuess and ResetCard paths stop starting
            // new checks, rounds or flip-backs. The sleep that follows blocks this thread for
            // about 220 ms (200 × 1.1) so a flip already under way can finish.
            IsGameOver = true;
            
            // Wait for our flip animation to finish
            Thread.Sleep((int) (FlipAnimationTime.Milliseconds * 1.1f));
            
            // Create list of all remaining cards
            var revealTasks = new List<Task>();
            // Reveal remaining cards, waiting for all to finish
            for (var i = 0; i < _shapesViews.Count; i++)
            {
                // Only face-down cards are revealed; matched and currently shown cards are
                // skipped.
                if (!_shapesViews[i].IsVisible)
                    revealTasks.Add(RevealCard(i));
            }
            if (revealTasks.Any())
                await Task.WhenAll(revealTasks);
        }

        private async void StateMachine_PostResults(object sender, EventArgs e)
        {
            // Score and pairs dealt are cached before the exercise data is posted.
            _dataCache.CurrentGameScore = _currentScore;
            _dataCache.CurrentGameQuestionsAsked = _currentMaxScore;
            
            await PostExerciseData(CreateSessionExercisePostData(CurrentSecondsLeft, selectedGame.DualTaskCode, CurrentTriviaStats.TerminationCode));

            await _stateMachine.SubMachineStates.Fire(StateEvent.NextState);
        }
        
        private void StateMachine_Restart(object sender, EventArgs e)
        {
            // Restart only detaches handlers; the game fields keep their values.
            Dispose();
        }

        private async void StateMachine_Done(object sender, EventArgs e)
        {
            // Hands control back to the enclosing category flow by advancing its machine.
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(StateEvent.NextState);
        }
        
        /// <summary>
        /// Determine shape assignments of the pairs of locations
        /// </summary>
        /// <param name="itemsToAssign">A list of indices corresponding to the items available</param>
        /// <returns></returns>
        public IList<int> DetermineItemsLocations(IEnumerable<int> itemsToAssign)
        {
            // Get number of items
            var itemCount = itemsToAssign.Count();
            // Initialize container for our assignments
            var itemDistribution = new int[itemCount];
            
            // Create list of all possible locations
            var possibleLocations = new List<int>(Enumerable.Range(0, itemCount));

            // Random number generate to use to determine our locations
            var rando = new Random();

            // Assign sequentially
            foreach (var i in itemsToAssign)
            {
                // Generate a random number corresponding to one of our possible locations
                var index = rando.Next(possibleLocations.Count);
                // Assign this item to our location
                itemDistribution[possibleLocations[index]] = i;
                // Remove this location from our available list
                possibleLocations.RemoveAt(index);
            }
            // Use this randomized assignment to assign or shapes to our locations
            return itemDistribution;
        }

        // Function for setting up and starting the next round after a successful match
        private void StartRound()
        {
            // Max score grows by this round's pairs before any of them is found; e.g. rounds of 2
            // and 3 pairs give 5.
            _currentMaxScore += _validNumPairs[_numPairIndex];
            
            // This list is concatenated with itself below, so each index appears exactly twice;
            // DetermineItemsLocations then puts each copy into a random free slot, e.g. 0,1,0,1
            // might land as 1,0,0,1.
            var possibleItemsIndices = new List<int>();

            // One shape index per pair, wrapping with modulo when the catalogue has fewer shapes
            // than pairs; e.g. 4 pairs from 3 shapes gives 0,1,2,0, so shape 0 fills four cards
            // and any two of them match.
            for (var i = 0; i < _validNumPairs[_numPairIndex]; i++)
                possibleItemsIndices.Add(i % (_possibleItems.Count));

            // Determine the location assignments
            _assignedItems = DetermineItemsLocations(possibleItemsIndices.Concat(possibleItemsIndices));

            // Create and update views
            CreateDisplay();
        }

        // Function for creating our UI grid
        private void CreateDisplay()
        {
            // Runs on the main thread because it replaces grid children; SetUserGuessing below
            // queues its own main-thread work after this block, so that work sees the newly built
            // covers.
            Device.BeginInvokeOnMainThread(() =>
            {
                CreateDisplayGrid(_assignedItems.Count);

                // Make the assigned shapes visible
                for (var i = 0; i < _assignedItems.Count; i++)
                {
                    // Load the shapes into our display
                    SVGServices.LoadPath(_shapesViews[i] as SVGControl, _possibleItems[_assignedItems[i]].SVGPath, _colors[_assignedItems[i]]);
                
                    // Hide the shapes and set them to their reveal animation starting point
                    if (_shapesViews[i] != null)
                    {
                        // The shape starts hidden and squeezed to zero width, so RevealCard's
                        // scale to 1 animates it open.
                        _shapesViews[i].IsVisible = false;
                        _shapesViews[i].ScaleX = 0;
                    }
                
                    // Ensure our covers for our shapes are visible
                    if (_shapesCoversViews[i] != null)
                    {
                        // Covers are made tappable and full width again, since earlier reveals
                        // left them at scale 0.
                        _shapesCoversListening[i] = true; 
                        _shapesCoversViews[i].IsVisible = true;
                        _shapesCoversViews[i].ScaleX = 1;                        
                    }
                }
            });

            SetUserGuessing();
        }

        // Function that sets our view to guess mode
        private void SetUserGuessing()
        {
            // Clearing both guesses is what lets CardTapped accept taps again.
            _currentGuesses[0] = null;
            _currentGuesses[1] = null;
            
            // loop through and reset status of all GUI elements
            Device.BeginInvokeOnMainThread(() =>
            {
                for (var i = 0; i < _shapesCoversViews.Count; i++)
                {
                    // A cover is tappable only while it is visible, so face-up cards cannot be
                    // picked again; ChangeCanExecute makes each button re-read its flag.
                    _shapesCoversListening[i] = _shapesCoversViews[i].IsVisible;
                    (_shapesCoversViews[i].Command as AsyncCommand)?.ChangeCanExecute();
                }
            });
        }

        // Function to validate our user's guess of a given pair
        private async void ValidateUserGuess()
        {
            // The whole check runs on a pool thread, so the one-second sleeps below do not freeze
            // the UI.
            await Task.Run(async () =>
            {
                if (!_currentGuesses[0].HasValue || !_currentGuesses[1].HasValue)
                    return;
                
                // Two cards match when their positions hold the same shape index.
                if (_assignedItems[_currentGuesses[0].Value] == _assignedItems[_currentGuesses[1].Value]) 
                {
                    // The prefix increment raises the score before formatting, so the first match
                    // shows 1.
                    ScoreText = string.Format(CultureInfo.CurrentCulture, AppResources.Match_Score, ++_currentScore);
                    PlayCorrectAnswerSound();

                    // We have a match!
                    // Determine if we have new shapes remaining
                    var areShapesRemaining = false;
                    // Matched cards stay face up, so any hidden shape view means pairs are still
                    // left to find.
                    for (var i = 0; i < _assignedItems.Count; i++)
                    {
                        if (!_shapesViews[i].IsVisible)
                        {
                            areShapesRemaining = true;
                            break;
                        }
                    }

                    if (areShapesRemaining)
                    {
                        // Prepare to recieve next match
                        SetUserGuessing();
                    }
                    else
                    {
                        // Wait for a time
                        Thread.Sleep(WaitTime);
                        
                        // If the game ended during the wait, no new round is dealt.
                        if (!IsGameOver)
                            StartNextRound();
                    }
                }
                else
                {
                    // Both wrong cards stay shown for WaitTime before they flip back.
                    Thread.Sleep(WaitTime);
                    
                    if (!IsGameOver)
                    {    
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Both guesses are checked again on the main thread before use,
                            // because the reset needs both positions.
                            if (!_currentGuesses[0].HasValue || !_currentGuesses[1].HasValue)
                                return;
                            
                            _soundService.PlayGameSound(GameSounds.CardFlip);
                            
                            // Both cards flip back together, and awaiting both keeps guessing
                            // paused until the two animations finish.
                            await Task.WhenAll(new List<Task>
                            {
                                ResetCard(_currentGuesses[0].Value),
                                ResetCard(_currentGuesses[1].Value)
                            }.ToArray());
                        });
                        // Runs after the flips, so both covers are visible again and
                        // SetUserGuessing re-enables them.
                        SetUserGuessing();
                    }
                }
            });
        }

        // Make sure utilized logic for setting up the next round of play
        private void StartNextRound()
        {
            // Stops at the last entry, so every round after the fourth deals 6 pairs.
            if (_numPairIndex < _validNumPairs.Length - 1)
                _numPairIndex++;
            StartRound();
        }

        // Handle when user selects or unselects a shape
        private async Task CardTapped(int itemNum)
        {
            // if two are already true, don't do anything
            if (_currentGuesses[0] != null && _currentGuesses[1] != null)
                return;

            // The flip sound plays for each accepted tap, before the reveal animation starts.
            _soundService.PlayGameSound(GameSounds.CardFlip);

            if (_currentGuesses[0] == null)
            {
                // The guess is stored before the awaited reveal, so a quick second tap is taken as
                // the second card.
                _currentGuesses[0] = itemNum;
                await RevealCard(itemNum);
            }
            else if (_currentGuesses[1] == null)
            {
                _currentGuesses[1] = itemNum;
                await RevealCard(itemNum);
                // After the second reveal a match check starts unless the game has ended; it is
                // not awaited, so the tap command finishes at once.
                if (!IsGameOver)
                    ValidateUserGuess();
            }
        }

        // Function for adding shapes to the GUI
        private void CreateDisplayGrid(int numItems)
        {
            // Rows and columns for the item count; e.g. 12 items give 3 by 4.
            DetermineGameGridDimensions(numItems, out var rows, out var columns);

            for (var i = 0; i < rows; i++)
                GameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            for (var i = 0; i < columns; i++)
                GameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The cover colour comes from the app resource when it is defined, otherwise plain
            // green.
            if (!Application.Current.Resources.TryGetValue("branelin_green", out var branelinGreen))
            {
                branelinGreen = Color.Green;
            }

            _shapesViews.Clear();
            _shapesCoversViews.Clear();
            GameGrid.Children.Clear();
            GameGrid.ColumnDefinitions = new ColumnDefinitionCollection();
            GameGrid.RowDefinitions = new RowDefinitionCollection();
            
            // Add an Svg View with a Button on top of it for each cell
            for (var x = 0; x < rows; x++)
            {
                // Cells are filled row by row, so a cell's list index is x * columns + y.
                for (var y = 0; y < columns; y++)
                {
                    // Svg View
                    var svgControl = new SVGControl()
                    {
                        IsVisible = false,
                        Padding = new Thickness(5)
                    };
                        
                    // The shape view and the cover for one cell are added at the same index in
                    // their lists.
                    _shapesViews.Add(svgControl);
                    Grid.SetRow(svgControl, x);
                    Grid.SetColumn(svgControl, y);
                    GameGrid.Children.Add(svgControl);
                
                    // Button
                    var button = new Button
                    {
                        BackgroundColor = (Color)branelinGreen,
                        IsVisible = true,
                        Margin = new Thickness(5)
                    };
                    button.SetBinding(VisualElement.IsVisibleProperty, new Binding("!IsVisible", source: svgControl));
                    
                    _shapesCoversViews.Add(button);
                    _shapesCoversListening.Add(true);
                    // Copied into a per-iteration local so each button's closures keep their own
                    // cell index.
                    var shapeIndex = _shapesViews.Count - 1;
                    // CanExecute reads the shared tap flag, so setting the flag false and calling
                    // ChangeCanExecute disables only this cover.
                    button.Command = new AsyncCommand(
                        async () => { await CardTapped(shapeIndex); },
                    () => _shapesCoversListening[shapeIndex]);
                
                    Grid.SetRow(button, x);
                    Grid.SetColumn(button, y);
                    GameGrid.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// Uses a fixed layout for the listed counts and otherwise a square one larger than the
        /// truncated square root; e.g. 2 items first get 1 by 1, which is too small, so sqrt(2) ≈
        /// 1.41 gives 2 by 2, and 14 items give 4 by 4.
        /// </summary>
        private void DetermineGameGridDimensions(int numItems, out int rows, out int columns)
        {
            rows = 0;
            columns = 0;
            switch (numItems)
            {
                case 2:
                    rows = 1;
                    columns = 1;
                    break;
                case 4:
                    rows = 2;
                    columns = 2;
                    break;
                case 6:
                    rows = 2;
                    columns = 3;
                    break;
                case 8:
                    rows = 2;
                    columns = 4;
                    break;
                case 10:
                    rows = 2;
                    columns = 5;
                    break;
                case 12:
                    rows = 3;
                    columns = 4;
                    break;
            }

            // This fallback also catches any unlisted count, where rows and columns are still 0.
            if (rows * columns < numItems)
            {
                var colsRows = Math.Sqrt(numItems);
                rows = (int)colsRows + 1;
                columns = (int)colsRows + 1;
            }
        }

        // Ensure our shape's cover has been revealed
        private async Task RevealCard(int index)
        {
            // Runs on the main thread because it animates and changes views; awaiting it waits for
            // the whole flip.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Make this card unclickable
                _shapesCoversListening[index] = false;
                (_shapesCoversViews[index].Command as AsyncCommand)?.ChangeCanExecute();
                
                var cardFront = _shapesViews[index];
                var cardBack = _shapesCoversViews[index];
                
                // The cover shrinks to zero width over half the flip time (100 ms), then the shape
                // is shown and grows back, which looks like a flip.
                await cardBack.ScaleXTo(0, (uint) FlipAnimationTime.Milliseconds / 2, Easing.SinIn);
                
                cardFront.IsVisible = true;
                cardBack.IsVisible = false;
            
                await cardFront.ScaleXTo(1, (uint) FlipAnimationTime.Milliseconds / 2, Easing.SinOut);
            });
        }

        // Flip the token over to it's cover
        private async Task ResetCard(int index)
        {
            // The same two-step flip as RevealCard in reverse, with the cover's tap flag turned
            // back on first.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Make this card clickable
                _shapesCoversListening[index] = true;
                (_shapesCoversViews[index].Command as Xamarin.Forms.Command)?.ChangeCanExecute();
                
                var cardFront = _shapesViews[index];
                var cardBack = _shapesCoversViews[index];
                
                await cardFront.ScaleXTo(0, (uint) FlipAnimationTime.Milliseconds / 2, Easing.SinIn);
                
                cardFront.IsVisible = false;
                cardBack.IsVisible = true;
            
                await cardBack.ScaleXTo(1, (uint) FlipAnimationTime.Milliseconds / 2, Easing.SinOut);
            });
        }

        /// <summary>
        /// Detaches the same six handlers the constructor attached; with no state machine, nothing
        /// was attached and nothing is done.
        /// </summary>
        public void Dispose()
        {
            if (_stateMachine != null)
            {
                _stateMachine.OnStartGameState -= StateMachine_StartGame;
                _stateMachine.OnGameLoopState -= StateMachine_GameLoop;
                _stateMachine.OnGameEndState -= StateMachine_GameEnd;
                _stateMachine.OnPostResults -= StateMachine_PostResults;
                _stateMachine.OnRestartState -= StateMachine_Restart;
                _stateMachine.OnDoneState -= StateMachine_Done;
            }
        }
    }
}
