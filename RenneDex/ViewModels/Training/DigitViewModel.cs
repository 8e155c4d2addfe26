/*
 * Runs a sequence-memory game on a 5×5 grid: each round puts numbered labels on random distinct
 * cells, hides them, and asks the player to tap those cells in numbered order. State-machine
 * events drive the lifecycle (start, game loop, posting results, restart, done). Inside the loop a
 * private phase value cycles through Memorize, Guess and Reveal. It is advanced by NextCommand, by
 * a completed grid, by a wrong tap or, in the Digit4 style, by a periodic timer. A queue of cell
 * indices holds the expected taps and is shared by allocation, guessing and highlighting, while
 * the director supplies digit count, response time and level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Directors.Training;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Utilities;
using RenneDex.Views;
using RenneDex.Views.Training;
using RenneDex.Views.Training.Common;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    /// <summary>
    /// The state-machine subscriptions made in the constructor are dropped in Dispose, which also
    /// runs on the restart event.
    /// </summary>
    public class DigitViewModel : TrainingCognitiveViewModel, IDisposable
    {
        private readonly DigitStateMachine _stateMachine;
        private readonly DigitDirector _director;
        /// <summary>
        /// Palette from GameUtility; AllocateDigits picks one color from it at random for every
        /// label of a round.
        /// </summary>
        private readonly Color[] _colorChoices;

        public InGameExerciseTimerView TimerView { get; set; }
        public Layout<View> DigitLayout { get; set; }
        /// <summary>
        /// The view must assign these before the start event, because the phase methods use them
        /// directly; HighlightFrames is indexed by cell index, so it needs an entry for each index
        /// from 0 to 24.
        /// </summary>
        public Frame[] HighlightFrames { get; set; }
        public Label MemorizeLabel { get; set; }
        public Label InputLabel { get; set; }

        public Style GuessButtonStyle { get; set; }
        public Style AnswerLabelStyle { get; set; }

        /// <summary>
        /// GridIndex and GridCoordinates use only the width, so cell indices run row by row from 0
        /// to 24.
        /// </summary>
        public const int DigitGridWidth = 5;
        public const int DigitGridHeight = 5;
        /// <summary>
        /// Period of the per-phase Timer in the Digit4 style, and also the step used to work out
        /// how much the progress bar shrinks per tick.
        /// </summary>
        private const int TimerTickIntervalMs = 300;

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get => _nextCommand ?? (_nextCommand = MakeNextCommand());
        }
        private ICommand MakeNextCommand()
        {
            // NextIsExecuting is true while a phase transition runs, so canExecute rejects both
            // repeated taps and timer-triggered executions until it finishes.
            return new AsyncCommand(async () =>
            {
                NextIsExecuting = true;
                await TriggerNextPhaseAsync();
                NextIsExecuting = false;
            },
            canExecute: () => !NextIsExecuting);
        }
        private bool _nextIsExecuting;
        private bool NextIsExecuting
        {
            get => _nextIsExecuting;
            set 
            {
                _nextIsExecuting = value;
                // Raised on the main thread so bound controls re-query canExecute from the UI
                // thread.
                Device.BeginInvokeOnMainThread(() => { (NextCommand as AsyncCommand)?.ChangeCanExecute(); });
            }
        }

        private ICommand _timerExpiredCommand;
        public ICommand TimerExpiredCommand { get => _timerExpiredCommand ?? (_timerExpiredCommand = MakeTimerExpiredCommand()); }
        private ICommand MakeTimerExpiredCommand()
        {
            return new Command(() =>
            {
                // Once set, OnTimerTick stops auto-advancing and StartMemorizationPhase fires End
                // instead of dealing a new round; in the Digit4 style the round is ended at once
                // after its phase timer is stopped.
                _gameOver = true;

                if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Digit4)
                {
                    _currentPhaseTimer?.Dispose();
                    _currentPhaseTimer = null;
                    _stateMachine.SubMachineStates.Fire(DigitStateMachine.DigitStateEvent.End);
                }
            });
        }

        private ICommand _stopCommand;
        public ICommand StopCommand { get => _stopCommand ?? (_stopCommand = MakeStopCommand()); }
        private ICommand MakeStopCommand()
        {
            return new AsyncCommand(async () => 
            {
                // A user stop halts both timers, records stats with ExitUserStopped and fires
                // Stop; time completed is assigned minus remaining, e.g. 120 assigned with 45 left
                // gives 75.
                TimerView.StopTimer();
                _currentPhaseTimer?.Dispose();
                _currentPhaseTimer = null;

                CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
                _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
                CurrentTriviaStats.QuestionsAsked = _maxScore;
                CurrentTriviaStats.QuestionsCorrect = _currentScore;
                CurrentTriviaStats.TerminationCode = TerminationCode.ExitUserStopped;

                await _stateMachine.SubMachineStates.Fire(DigitStateMachine.DigitStateEvent.Stop);
            });
        }

        private ICommand _guessCommand;

        private ICommand MakeGuessCommand()
        {
            // The parameter is the tapped cell index, taken from the button's CommandParameter set
            // in AllocateDigits; while ProcessGuess runs, canExecute is false for every grid
            // button, and the finally block re-enables them even if processing throws.
            return new AsyncCommand<int>(async (int idx) =>
            {
                GuessExecuting = true;
                try
                {
                    await ProcessGuess(idx);
                }
                finally
                {
                    GuessExecuting = false;
                }
            },
            (_) => !GuessExecuting);
        }
        private bool _guessExecuting;
        private bool GuessExecuting
        {
            get => _guessExecuting;
            set
            {
                _guessExecuting = value;
                // Uses the field directly because the guess command has no lazy accessor.
                Device.BeginInvokeOnMainThread(() => { (_guessCommand as AsyncCommand<int>)?.ChangeCanExecute(); });
            }
        }

        private double _progressWidth;
        public double ProgressWidth 
        { 
            get => _progressWidth;
            // Width of the per-phase countdown bar in device-independent units; it is reset to
            // full screen width when a timed phase starts and reduced by OnTimerTick.
            set => Set(ref _progressWidth, value); 
        }

        private bool _isProceedVisible;
        public bool IsProceedVisible 
        {
            get => _isProceedVisible; 
            set 
            { 
                // TapToSkipEnabled is derived from this value, so its change notification is
                // raised here as well.
                Set(ref _isProceedVisible, value);
                NotifyPropertyChanged(nameof(TapToSkipEnabled));
            }
        }
        public bool TapToSkipEnabled
        {
            get => IsProceedVisible;
        }

        /// <summary>
        /// Paired by position: element i of both arrays belongs to the number i+1 and sits in the
        /// same cell.
        /// </summary>
        private DefaultBranelinLabel[] _gridAnswerItems;
        private Button[] _gridGuessListeners;
        private Timer _currentPhaseTimer;
        
        private GameLoopPhase _currentPhase;
        private PickerListItem _selectedGame;

        private Color _incorrectBorderColor;
        private Color _standardBorderColor;

        /// <summary>
        /// Only TimerExpiredCommand sets this, and nothing in this class clears it.
        /// </summary>
        private bool _gameOver;
        /// <summary>
        /// _currentScore counts correct taps and _maxScore counts all numbers dealt; both are reset
        /// at game start.
        /// </summary>
        private int _currentScore;
        private int _maxScore;

        private int _startingTimerTimeMs;
        private int _remainingTimerTimeMs;
        private double _progressWidthDelta;

        /// <summary>
        /// Cell indices in tap order, with the next expected cell at the front; AllocateDigits
        /// fills it, and correct taps and HighlightAnswers remove from it.
        /// </summary>
        private readonly Queue<int> _correctSequence = new Queue<int>();

        public DigitViewModel(
            DigitDirector director, 
            DigitStateMachine stateMachine,
            BranelinCloudAPI cloudApi, 
            IDataCache dataCache, 
            IPopupService popupService,
            ISoundService soundService,
            AppTracking.IEventService eventService
        ) : base(cloudApi, dataCache, popupService, soundService, eventService)
        {
            _director = director;
            // Created eagerly because AllocateDigits assigns _guessCommand to every guess button
            // and there is no lazy accessor for it.
            _guessCommand = MakeGuessCommand();
            _nextCommand = MakeNextCommand();
            _stopCommand = MakeStopCommand();
            _colorChoices = GameUtility.GameColorChoices;

            // With no state machine nothing is subscribed, and the game never receives lifecycle
            // events.
            if (stateMachine != null)
            {
                _stateMachine = stateMachine;
                _stateMachine.OnStartGameState += StateMachine_StartGame;
                _stateMachine.OnGameLoopState += StateMachine_GameLoop;
                _stateMachine.OnPostResults += StateMachine_PostResults;
                _stateMachine.OnRestartState += StateMachine_Restart;
                _stateMachine.OnDoneState += StateMachine_Done;
            }
        }

        public int GridIndex(int row, int column)
        {
            // Row-major index, e.g. row 2, column 3 gives 2*5+3 = 13.
            return (row * DigitGridWidth) + column;
        }

        public (int row, int column) GridCoordinates(int index)
        {
            // Inverse of GridIndex: 13 gives row 13/5 = 2 and column 13%5 = 3.
            int row = index / DigitGridWidth;
            int column = index % DigitGridWidth;

            return (row, column);
        }

        private async void StateMachine_StartGame(object sender, PickerListItem e)
        {
            // Start event: resets scores, optionally restores the level, starts the exercise timer
            // and icon, looks up the highlight color and advances the sub-machine.
            _selectedGame = e;
            ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

            _currentScore = 0;
            _maxScore = 0;

            // director - load level data
            if (_dataCache.Me?.RtTrainingLevel?.TriviaGameStates?.FirstOrDefault(x=> x.Code == "game_digit") is TriviaGameState triviaGameState && _dataCache.InOptionalMode)
            {
                // In optional mode the level saved as CurrentQuestionIndex by
                // StateMachine_PostResults is restored, so play resumes at that level.
                _director.SetCurrentLevel((int)triviaGameState.CurrentQuestionIndex);
            }

            TimerView.StartTimer(TimeSpan.FromSeconds(_dataCache.CurrentExercise.AssignedTime));

            if (!string.IsNullOrEmpty(_dataCache.CurrentExercise.SvgImage))
            {
                TimerView.ShowSvg(_dataCache.CurrentExercise.SvgImage);
            }
            else
            {
                TimerView.ShowPng(_dataCache.CurrentExercise.ExerciseCode);
            }

            // Setting up some colors used by highlighting effects
            if (Application.Current.Resources.TryGetValue("Red_01", out object incorrectBorderColor))
            {
                // If the resource is missing, _incorrectBorderColor keeps its previous value,
                // which is the default Color on a first run.
                _incorrectBorderColor = (Color)incorrectBorderColor;
            }
            _standardBorderColor = Color.White;

            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
        private void StateMachine_GameLoop(object sender, EventArgs args)
        {
            // The returned task is not awaited; round setup continues on the main thread.
            StartMemorizationPhase();
        }
        private async void StateMachine_PostResults(object sender, EventArgs e)
        {
            CurrentTriviaStats.TotalTime = (int)_dataCache.CurrentExercise.AssignedTime;
            // Questions asked is every number dealt and questions correct is every correct tap,
            // e.g. rounds of 4 and 5 numbers with a wrong tap after two correct ones in the second
            // give 9 and 6.
            _dataCache.CurrentGameTimeCompleted = CurrentTriviaStats.TimeCompleted = (int)(_dataCache.CurrentExercise.AssignedTime - TimerView.SecondsRemaining);
            _dataCache.CurrentGameQuestionsAsked = CurrentTriviaStats.QuestionsAsked = _maxScore;
            _dataCache.CurrentGameScore = CurrentTriviaStats.QuestionsCorrect = _currentScore;
            CurrentTriviaStats.TerminationCode = TerminationCode.ExitSuccess;

            DataAccess.Models.BranelinSession.BranelinSessionExercise postData = CreateSessionExercisePostData(
                CurrentSecondsLeft,
                _selectedGame.DualTaskCode,
                CurrentTriviaStats.TerminationCode

            );
            TriviaGameState triviaGameState;
            // Creates the list on first play so the lookup and Add below work.
            _dataCache.Me.RtTrainingLevel.TriviaGameStates ??= new List<TriviaGameState>();
            triviaGameState = _dataCache.Me.RtTrainingLevel.TriviaGameStates.FirstOrDefault(tgs => tgs.Code == "game_digit");
            // The first play creates a state with IsFirstPlay and a start date; later plays reuse
            // it and overwrite the fields below.
            if (triviaGameState == null)
            {
                triviaGameState = new TriviaGameState
                {
                    IsFirstPlay = true,
                    DateStarted = DateTime.Now
                };
                _dataCache.Me.RtTrainingLevel.TriviaGameStates.Add(triviaGameState);
            }

            // Guid.Parse throws a FormatException if Me.Id is not in GUID format.
            triviaGameState.UserId = Guid.Parse(_dataCache.Me.Id);
            triviaGameState.Code = "game_digit";
            // Stores the director's level so StateMachine_StartGame can restore it in optional
            // mode.
            triviaGameState.CurrentQuestionIndex = _director.LevelNumber;
            triviaGameState.DateLastUpdated = DateTime.Now;
            triviaGameState.Is4qtSingleSession = false;
            triviaGameState.DateCompleted = DateTime.Now;
            postData.TriviaGameState = triviaGameState;

            await PostExerciseData(postData);
            // Awaited after the post, so the sub-machine advances only once PostExerciseData has
            // completed.
            await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }
        private void StateMachine_Restart(object sender, EventArgs e)
        {
            // After this the instance receives no more state-machine events and its phase timer is
            // stopped.
            Dispose();
        }
        private async void StateMachine_Done(object sender, EventArgs e)
        {
            var sm = AutoFacResolver.Resolve<CategoryStateMachine>();
            // Advances the parent CategoryStateMachine resolved from the container, leaving this
            // game.
            await sm.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);            
        }

        private Task StartMemorizationPhase()
        {
            // Every phase start disposes the previous phase timer first, so ticks from the old
            // phase stop arriving.
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            if (_gameOver)
            {
                // The End transition is not awaited, and no new round is set up.
                _stateMachine.SubMachineStates.Fire(DigitStateMachine.DigitStateEvent.End);
                return Task.CompletedTask;
            }

            // Setup touches views, so it runs on the main thread; the returned task completes when
            // that work finishes.
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                CleanBoard();
                AllocateDigits();

                await ShowDigits();
                
                if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Digit4)
                {
                    _startingTimerTimeMs = _director.ResponseTimeMs;
                    ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                    // Example: width 400 and ResponseTimeMs 6000 give 400/6000*300 = 20 per tick;
                    // with a due time of 0 the first tick is immediate, so the bar empties and the
                    // remaining time hits 0 on the 20th tick, about 5.7 s in.
                    _progressWidthDelta = ProgressWidth / _startingTimerTimeMs * TimerTickIntervalMs;
                    _remainingTimerTimeMs = _startingTimerTimeMs;

                    // System.Threading.Timer callbacks run on a thread-pool thread, hence the
                    // marshalling inside OnTimerTick.
                    _currentPhaseTimer = new Timer(OnTimerTick, null, 0, TimerTickIntervalMs);
                }

                await InputLabel.FadeTo(0.0, 150, Easing.Linear);
                // Not awaited, so the phase is set without waiting for the 500 ms fade.
                MemorizeLabel.FadeTo(1.0, 500, Easing.Linear);

                _currentPhase = GameLoopPhase.Memorize;
                IsProceedVisible = true;
            });            
        }
        private Task StartGuessPhase()
        {
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            // Next is hidden while guessing; the phase ends through taps or, in the Digit4 style,
            // the timer.
            IsProceedVisible = false;
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await HideDigits();

                if (_dataCache.UserTrainingSetupModel.GameStyle == TrainingSetupGameStyle.Digit4)
                {
                    // Guessing gets 1.5 times the response time, e.g. 6000 ms becomes 9000 ms, or
                    // 30 ticks.
                    _startingTimerTimeMs = (int)(_director.ResponseTimeMs * 1.5f);
                    ProgressWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                    _progressWidthDelta = ProgressWidth / _startingTimerTimeMs * TimerTickIntervalMs;
                    _remainingTimerTimeMs = _startingTimerTimeMs;

                    _currentPhaseTimer = new Timer(OnTimerTick, null, 0, TimerTickIntervalMs);
                }

                await MemorizeLabel.FadeTo(0.0, 150, Easing.Linear);
                InputLabel.FadeTo(1.0, 500, Easing.Linear);

                _currentPhase = GameLoopPhase.Guess;
            });
        }
        private Task StartRevealPhase()
        {
            // No timer is started for Reveal, so even in the Digit4 style it waits for Next.
            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;

            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await ShowDigits();
                // ShowDigits shows every label first; HighlightAnswers then marks the cell the
                // player should have tapped next.
                HighlightAnswers();

                IsProceedVisible = true;
                _currentPhase = GameLoopPhase.Reveal;
            });
        }

        private void CleanBoard()
        {
            // Clean up the boxes (we can actually do this anywhere, really)
            foreach (var highlightFrames in HighlightFrames)
            {
                // Resets every frame to white and transparent, undoing the highlight from a
                // previous Reveal.
                highlightFrames.BackgroundColor = highlightFrames.BorderColor = _standardBorderColor;
                highlightFrames.Opacity = 0.0;
            }

            // Remove previously allocated digit labels
            foreach (var gridAnswerItem in _gridAnswerItems ?? new DefaultBranelinLabel[0])
            {
                DigitLayout.Children.Remove(gridAnswerItem);
            }

            // Remove previously allocated digit listener areas
            foreach (var gridGuessListener in _gridGuessListeners ?? new Button[0])
            {
                DigitLayout.Children.Remove(gridGuessListener);
            }
        }

        private void AllocateDigits()
        {
            // Setting up the parameters for this round
            int digitCount = _director.DigitCount;

            // Allocate our number array)
            List<int> choices = new List<int>();
            // Collects all 25 cell indices as candidates.
            for (int row = 0; row < DigitGridWidth; row++)
            {
                for (int column = 0; column < DigitGridHeight; column++)
                {
                    choices.Add(GridIndex(row, column));
                }
            }

            // Allocating labels on the grid
            Random random = new Random();
            // One color is shared by all labels of this round.
            var myColor = _colorChoices[random.Next(_colorChoices.Length)];

            _gridAnswerItems = new DefaultBranelinLabel[digitCount];
            _gridGuessListeners = new Button[digitCount];
            _correctSequence.Clear();

            // Draws without replacement, removing each chosen cell from choices so cells are
            // distinct; a DigitCount above 25 would empty the list, and indexing it would throw
            // ArgumentOutOfRangeException.
            for (int i = 0; i < digitCount; i++)
            {
                int index = random.Next(choices.Count);
                int insertedDigit = choices[index];
                _correctSequence.Enqueue(insertedDigit);
                choices.RemoveAt(index);

                (var column, var row) = GridCoordinates(insertedDigit);            
                // Label text is the 1-based draw order, which matches the enqueue order, so label
                // 1 marks the first expected tap.
                DefaultBranelinLabel answerItem = new DefaultBranelinLabel
                {
                    Text = $"{i + 1}",
                    TextColor = myColor,
                    Style = AnswerLabelStyle
                };
                // Stays hidden until HideDigits; its parameter is the cell index that ProcessGuess
                // compares against the queue.
                Button guessButton = new Button
                {
                    IsVisible = false,
                    Command = _guessCommand,
                    CommandParameter = insertedDigit,
                    Style = GuessButtonStyle
                };
                // Width is bound to the element's own Height, keeping labels and buttons square.
                answerItem.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: answerItem));
                answerItem.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: answerItem));
                guessButton.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: guessButton));
                guessButton.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: guessButton));
                
                // Label and button go in the same grid cell, and the button is added first so the
                // label follows it in child order.
                Grid.SetColumn(answerItem, column);
                Grid.SetRow(answerItem, row);
                Grid.SetColumn(guessButton, column);
                Grid.SetRow(guessButton, row);

                DigitLayout.Children.Add(guessButton);
                DigitLayout.Children.Add(answerItem);

                _gridAnswerItems[i] = answerItem;
                _gridGuessListeners[i] = guessButton;
            }

            // Accumulates across rounds, giving the total questions asked.
            _maxScore += digitCount;
        }
        /// <summary>
        /// Fades the guess buttons out over 150 ms and hides them, then shows the labels and fades
        /// them in over 250 ms, waiting on each group with WhenAll.
        /// </summary>
        private async Task ShowDigits()
        {
            List<Task> tasks = new List<Task>();
            foreach (var guessListener in _gridGuessListeners)
            {
                tasks.Add(guessListener.FadeTo(0.0, 150, Easing.Linear));
            }
            await Task.WhenAll(tasks);
            _gridGuessListeners.ForEach(ggl => ggl.IsVisible = false);

            tasks.Clear();
            foreach(var answerItem in _gridAnswerItems)
            {
                answerItem.IsVisible = true;
                tasks.Add(answerItem.FadeTo(1.0, 250, Easing.Linear));
            }
            await Task.WhenAll(tasks);
        }
        /// <summary>
        /// Reverse of ShowDigits: labels fade out and are hidden, then the guess buttons are shown
        /// and faded in.
        /// </summary>
        private async Task HideDigits()
        {
            List<Task> tasks = new List<Task>();
            foreach (var gridAnswerItem in _gridAnswerItems)
            {
                tasks.Add(gridAnswerItem.FadeTo(0.0, 150, Easing.Linear));
            }
            await Task.WhenAll(tasks);
            _gridAnswerItems.ForEach(gai => gai.IsVisible = false);

            tasks.Clear();
            foreach (var guessListener in _gridGuessListeners)
            {
                guessListener.IsVisible = true;
                tasks.Add(guessListener.FadeTo(1.0, 250, Easing.Linear));
            }
            await Task.WhenAll(tasks);
        }

        private async Task ProcessGuess(int idx)
        {
            // Peeks so the expected cell is removed only after a correct tap.
            var expectedAnswer = _correctSequence.Peek();
            if (idx == expectedAnswer)
            {
                // Finds the tapped button's array position, which is also the position of its
                // label.
                int arrayIndex = _gridGuessListeners.IndexOf((gl) => ((int)gl.CommandParameter) == idx);
                var listener = _gridGuessListeners[arrayIndex];
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    listener.IsVisible = false;
                    var answer = (VisualElement)_gridAnswerItems[arrayIndex];
                    answer.IsVisible = true;
                    // The fade is not awaited.
                    answer.FadeTo(1.0, 250, Easing.Linear);
                });
                
                _currentScore++;
                _correctSequence.Dequeue();

                var completedDigitGrid = !_correctSequence.Any();
                // Intermediate correct taps play Address, and the last one plays Correct.
                _soundService.PlayGameSound(completedDigitGrid ? GameSounds.Correct : GameSounds.Address);
                if (completedDigitGrid)
                {
                    // The director hears once per round: success after the last tap, failure on
                    // the first wrong tap; a Guess timeout that reaches Reveal reports nothing.
                    _director.OnAnswerProvided(true);

                    // GuessExecuting is still true during this pause, so further taps are rejected
                    // until the new round is dealt.
                    await Task.Delay(450);
                    await StartMemorizationPhase();
                }
            }
            else
            {
                _soundService.PlayGameSound(GameSounds.Wrong);
                _director.OnAnswerProvided(false);
                // A wrong tap ends the round; the remaining cells stay queued for
                // HighlightAnswers.
                await StartRevealPhase();
            }
        }

        private void HighlightAnswers()
        {
            if (_correctSequence.Any())
            {
                // Dequeues the next expected cell and colors the frame at that cell index.
                var firstIncorrectAnswer = _correctSequence.Dequeue();
                var targetFrame = HighlightFrames[firstIncorrectAnswer];
                targetFrame.BackgroundColor = targetFrame.BorderColor = _incorrectBorderColor;
                targetFrame.Opacity = 1.0;
            }
        }

        private async Task TriggerNextPhaseAsync()
        {
            // Cycles Memorize, Guess, Reveal and back; a completed grid skips Reveal by starting
            // memorization directly from ProcessGuess.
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
            }
        }

        private void OnTimerTick(object state)
        {
            // Runs on the timer thread; only the bar update and the phase advance are marshalled
            // to the main thread.
            _remainingTimerTimeMs -= TimerTickIntervalMs;

            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressWidth -= _progressWidthDelta;
            });

            if (_remainingTimerTimeMs <= 0)
            {
                // The phase is captured at expiry, so the main-thread check skips the advance if
                // the phase has already changed, the game is over or a Next is running; later
                // ticks before the timer is disposed hit the same guard.
                var phase = _currentPhase;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_gameOver && phase == _currentPhase && NextCommand.CanExecute(null))
                    {
                        NextCommand.Execute(null);
                    }
                });
            }
        }

        public void Dispose()
        {
            // Removes exactly the handlers the constructor added.
            if (_stateMachine != null)
            {
                _stateMachine.OnStartGameState -= StateMachine_StartGame;
                _stateMachine.OnGameLoopState -= StateMachine_GameLoop;
                _stateMachine.OnPostResults -= StateMachine_PostResults;
                _stateMachine.OnRestartState -= StateMachine_Restart;
                _stateMachine.OnDoneState -= StateMachine_Done;
            }

            _currentPhaseTimer?.Dispose();
            _currentPhaseTimer = null;
        }

        /// <summary>
        /// Phases of one round inside the game loop; TriggerNextPhaseAsync maps each one to the
        /// next.
        /// </summary>
        private enum GameLoopPhase
        {
            Memorize,
            Guess,
            Reveal
        }
    }
}
