/*
 * Drives the screen shown after a dual-task game ends. Init reads the finished game's score and
 * the current dual task from the data cache. It derives lifetime and high scores, writes them back
 * onto the cached training level, and picks which result view to show and which analytics event to
 * send. The three commands share the IsExecuting flag, so while one handler runs every button is
 * disabled. A favorite toggle only changes local state; OnNext may show an unlocked-game popup,
 * sends the favorite to the cloud if it differs from the value seen in Init, and then fires
 * NextState on the sub-machine handed over in Init, so Init must run before Next is used.
 */
using Appccelerate.StateMachine;
using DevExpress.XamarinForms.Charts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class ExerciseCompleteViewModel : ViewModel
    {

        #region viewmodel fields

        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        private readonly IPopupService _popupService;
        /// <summary>
        /// How long the new-high-score overlay stays up before the background task started in Init
        /// hides it; tapping the overlay hides it sooner.
        /// </summary>
        private readonly TimeSpan _showNewHighScoreTime = TimeSpan.FromSeconds(5);
        private int _score;
        private int _lifetimeScore;
        private int _highScore;
        private string _nextButtonText;
        private string _favoriteText;
        private bool _isSingleScreen;
        private bool _isFavorite;
        private string _dualTaskName;
        private bool _isExecuting;
        private bool _newHighScoreVisible;

        /// <summary>
        /// Supplied by Init; OnNext fires the next-state event on it.
        /// </summary>
        private IAsyncStateMachine<IComparable, IComparable> _subMachineStates;
        /// <summary>
        /// Favorite flag as it stood when Init ran; OnNext compares against it, so toggling twice
        /// ends with no cloud call.
        /// </summary>
        private bool _originalFavoriteStatus;

        #endregion viewmodel fields

        #region ctor
        public ExerciseCompleteViewModel(BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IPopupService popupService, IEventService eventService)
        {
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _eventService = eventService;
            _popupService = popupService;

            // setup commands
            NextButtonCommand = new AsyncCommand(OnNext, _ => !IsExecuting);
            FavoriteButtonCommand = new Command(OnFavoriteTapped, _ => !IsExecuting);
            HighScoreScreenTappedCommand = new Command(OnHighScoreScreenTapped, _ => !IsExecuting);
        }
        #endregion ctor

        #region properties and bindable properties
        /// <summary>
        /// Formatted with the current culture from the cached current exercise index and the plan's
        /// total count, read fresh on every get.
        /// </summary>
        public string ExerciseCountText => string.Format(
                CultureInfo.CurrentCulture,
                AppResources.ExerciseComplete_ExerciseCount,
                _dataCache.CurrentExerciseIndex,
                _dataCache.TotalExercisePlanCount);

        public int Score
        {
            get => _score;
            set => Set(ref _score, value);
        }

        public int LifetimeScore
        {
            get => _lifetimeScore;
            set => Set(ref _lifetimeScore, value);
        }

        public int HighScore
        {
            get => _highScore;
            set => Set(ref _highScore, value);
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set => Set(ref _nextButtonText, value);
        }

        public string FavoriteText
        {
            get => _favoriteText;
            set => Set(ref _favoriteText, value);
        }

        public bool IsSingleScreen
        {
            get => _isSingleScreen;
            set => Set(ref _isSingleScreen, value);
        }

        public bool IsFavorite
        {
            get => _isFavorite;
            // FavoriteText is reassigned on every set, even when the flag is unchanged, so the
            // label always matches the flag.
            set
            {
                Set(ref _isFavorite, value);
                FavoriteText = value ? AppResources.ExerciseComplete_Favorite : AppResources.ExerciseComplete_NotFavorite;
            }
        }

        public string DualTaskName
        {
            get => _dualTaskName;
            set => Set(ref _dualTaskName, value);
        }

        /// <summary>
        /// The setter writes the field directly and makes all three commands re-query CanExecute,
        /// so their buttons disable while a handler runs and enable again when the flag is cleared.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (NextButtonCommand as AsyncCommand)?.ChangeCanExecute();
                (FavoriteButtonCommand as Command)?.ChangeCanExecute();
                (HighScoreScreenTappedCommand as Command)?.ChangeCanExecute();
            }
        }

        public bool NewHighScoreVisible
        {
            get => _newHighScoreVisible;
            set => Set(ref _newHighScoreVisible, value);
        }

        #endregion properties and bindable properties

        #region commands
        public ICommand NextButtonCommand { get; }
        public ICommand FavoriteButtonCommand { get; }
        public ICommand HighScoreScreenTappedCommand { get; }

        #endregion commands

        #region methods

        public void Init(IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            // receives the submachine so it can fire events on it
            _subMachineStates = subMachineStates;

            var currentExerciseIndex = _dataCache.CurrentExerciseIndex;
            // A comparison against a null count is false under lifted operators, so with no loaded
            // exercises the NextExercise text is used; once the index reaches the count (for
            // example index 5 of 5) the plain Next text is shown.
            if (currentExerciseIndex >= _dataCache.Me?.RtTrainingLevel?.Exercises?.Count)
            {
                NextButtonText = AppResources.ExerciseComplete_Next;
            }
            else
            {
                NextButtonText = AppResources.ExerciseComplete_NextExercise;
            }

            Score = _dataCache.CurrentGameScore;
            // CurrentDualTask is dereferenced without a null check, so Init needs it set in the
            // cache.
            DualTaskName = _dataCache.CurrentDualTask.Name;
            IsFavorite = _originalFavoriteStatus = _dataCache.CurrentDualTask.Favorite ?? false;
            // The lifetime total includes this game: a stored 300 plus a score of 40 gives 340.
            LifetimeScore = (_dataCache.CurrentDualTask.LifetimeScore ?? 0) + Score;

            // "highScore" -- hack to get around easily confused variable names
            var highScore = _dataCache.CurrentDualTask.HighScore ?? 0;
            // Example: a stored best of 120 and a score of 150 give 150; a stored 200 and a score
            // of 150 keep 200.
            HighScore = Math.Max(highScore, Score);

            var gameCode = _dataCache.CurrentDualTask.DualTaskCode;

            // update score for all exercises--needed because this should match the legacy app
            if (_dataCache.Me?.RtTrainingLevel?.DualTasks != null)
            {
                // Only the first dual task with a matching code is updated here; the loop below
                // covers the copies held inside exercises.
                var dualTask = _dataCache.Me.RtTrainingLevel.DualTasks.FirstOrDefault(dt =>
                    dt.DualTaskCode == gameCode);
                if (dualTask is not null)
                {
                    dualTask.LifetimeScore = LifetimeScore;
                    if (dualTask.HighScore < Score)
                        dualTask.HighScore = Score;
                }
            }
            // Starts at the current exercise index, so only exercises from there on are touched; a
            // null exercise list makes the comparison false and skips the loop.
            for (var i = _dataCache.CurrentExerciseIndex; i < _dataCache.Me?.RtTrainingLevel?.Exercises?.Count; i++)
            {
                var currentExercise = _dataCache.Me?.RtTrainingLevel?.Exercises?[i];
                currentExercise?.DualTasks?.ForEach(dt =>
                {
                    if (dt.DualTaskCode == gameCode)
                    {
                        dt.LifetimeScore = LifetimeScore;
                        if (dt.HighScore < Score)
                            dt.HighScore = Score;
                    }
                });
            }

            // A stored best of 0 counts as no earlier score, so a first play (stored 0, score 50)
            // goes to the plain score view instead of the new-high-score overlay.
            if (Score > highScore && highScore > 0)
            {
                _eventService.TrackEvent("app_screen_viewed",
                    new Dictionary<string, object> {["name"] = "well done - high score"});
                IsSingleScreen = false;
                NewHighScoreVisible = true;
                // The task sleeps for the overlay time off the UI thread, then hides the overlay
                // through the main thread because the property is bound to the view.
                new Task(() =>
                    {
                        System.Threading.Thread.Sleep(_showNewHighScoreTime);
                        Device.BeginInvokeOnMainThread(() => NewHighScoreVisible = false);
                    })
                    .Start();
            }
            else
            {
                // With no questions asked there is nothing to score, so the single-screen layout
                // is used.
                if (_dataCache.CurrentGameQuestionsAsked > 0)
                {
                    _eventService.TrackEvent("app_screen_viewed",
                        new Dictionary<string, object> {["name"] = "well done - score"});
                    IsSingleScreen = false;
                }
                else
                {
                    _eventService.TrackEvent("app_screen_viewed",
                        new Dictionary<string, object> {["name"] = "well done - no score"});
                    IsSingleScreen = true;
                }
            }
        }

        private async Task PopupUnlockedGame() =>
            await _popupService.DisplaySmallMessageWithImage(
                AppResources.Game_Unlock_Body,
                AppResources.Game_Unlock_Ok,
                string.Empty,
                "RenneDex.Graphics.unlocked_game.svg",
                AppResources.Game_Unlock_Title
            );

        /// <summary>
        /// Only flips the local flag and the cached dual task; the cloud learns of the change later
        /// in OnNext.
        /// </summary>
        private void OnFavoriteTapped(object a)
        {
            IsExecuting = true;
            try
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                {
                    ["screen"] = "exercise complete - game score",
                    ["type"] = "icon",
                    ["purpose"] = "add game to favorites",
                    ["icon"] = "heart",
                    ["game"] = _dataCache.CurrentDualTask
                });

                IsFavorite = !IsFavorite;
                _dataCache.CurrentDualTask.Favorite = IsFavorite;
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private void OnHighScoreScreenTapped(object a)
        {
            IsExecuting = true;
            try
            {
                // Lets the user dismiss the high-score overlay before the timer does.
                NewHighScoreVisible = false;
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private async Task OnNext()
        {
            IsExecuting = true;

            try
            {
                // determine if we need to unlock an exercise
                if (FeatureFlagsStore.IsGameScarcityEnabled && _dataCache.Me?.RtTrainingLevel?.Exercises != null && _dataCache.Me.RtTrainingLevel.HasDualTaskUnlock == true)
                {
                    // Physical and survey check-ins are left out, so only the remaining exercises
                    // decide the unlock.
                    var exercises = _dataCache.Me.RtTrainingLevel.Exercises.Where(e => !e.ExerciseCode.StartsWith(PhysicalCheckIn) && !e.ExerciseCode.StartsWith(SurveyCheckIn)).ToList();
                    // Only IsAttempted equal to true counts, so null counts as not attempted; an
                    // empty filtered list also meets the condition, since 0 equals 0.
                    if (exercises.Count(ex => ex.IsAttempted == true) == exercises.Count)
                    {
                        await PopupUnlockedGame().ConfigureAwait(true);
                    }
                }

                // update favorites ONLY if changed
                if (_originalFavoriteStatus != IsFavorite)
                {
                    // Sent with the cached token; a null current dual task passes a null code.
                    await _cloudApi.UpdateUserFavoriteGame(_dataCache.CurrentDualTask?.DualTaskCode, IsFavorite,
                        _dataCache.Token);
                }

                // Fired last, after awaiting the popup and the favorite call; an exception from
                // either skips the transition, while finally still re-enables the buttons.
                await _subMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        #endregion methods
    }
}
