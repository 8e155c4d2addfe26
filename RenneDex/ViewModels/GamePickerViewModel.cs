/*
 * Builds the list of playable games when the category state machine enters its game-list state,
 * and sends the chosen game to a game-specific sub-state when it enters the task-selected state.
 * The game-list handler filters the cached dual tasks by Category, turns the shown ones into rows
 * with header and locked-count texts, and resets the scroll view. A tap runs NextCommand, which
 * maps the row back to a DualTask by name, stores it in SelectedItem and the data cache, and fires
 * NextState. The task-selected handler reads SelectedItem to choose an event, so NextCommand must
 * set it first; a null selection falls back to a fixed stroop game. Executing blocks both commands
 * while one runs, and Dispose detaches the handlers from the machine.
 */
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Utilities;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using AppResources = RenneDex.Strings.AppResources;

namespace RenneDex.ViewModels
{
    public class GamePickerViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Kept only when a machine is supplied; its two events are the only triggers for the
        /// handlers below, and Dispose detaches through this field.
        /// </summary>
        private readonly CategoryStateMachine _categoryStateMachine;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;
        /// <summary>
        /// The tasks of the current category or favourites, disabled ones included; NextCommand
        /// searches it, so the game-list handler must have filled it before any tap.
        /// </summary>
        private List<DualTask> _dualTasks;

        /// <summary>
        /// Compared to the localized favourites label to choose the favourites filter; any other
        /// value must equal a task's Category for that task to be kept.
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// Set by NextCommand, and null when no task has the tapped row's name; the task-selected
        /// handler branches on it.
        /// </summary>
        public DualTask SelectedItem { get; set; }

        /// <summary>
        /// Must be assigned before the game-list handler runs, since that handler calls ForceUpdate
        /// on it without a null check.
        /// </summary>
        public BranelinScrollView BranelinScrollView { get; set; }

        private string _categoryName;
        public string CategoryName
        {
            get { return _categoryName; }
            set => Set(ref _categoryName, value);
        }

        private string _headerText;
        public string HeaderText
        {
            get { return _headerText; }
            set => Set(ref _headerText, value);
        }

        private List<GameInfoStruct> _gameList;
        public List<GameInfoStruct> GameList
        {
            get { return _gameList; }
            set => Set(ref _gameList, value);
        }

        private int _disabledCount;
        public int DisabledCount
        {
            get { return _disabledCount; }
            set => Set(ref _disabledCount, value);
        }

        private string _lockedCountText;
        public string LockedCountText
        {
            get { return _lockedCountText; }
            set => Set(ref _lockedCountText, value);
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set => Set(ref _isLoading, value);
        }

        /// <summary>
        /// Each change notifies both commands, so bound buttons query their can-execute checks
        /// again; setting only the field would leave them enabled during a run.
        /// </summary>
        private bool _executing;
        private bool Executing
        {
            get => _executing;
            set
            {
                _executing = value;
                (NextCommand as AsyncCommand<GameInfoStruct>)?.ChangeCanExecute();
                (LockCommand as Command)?.ChangeCanExecute();
            }
        }

        public ICommand NextCommand { get; }
        public ICommand LockCommand { get; }

        public GamePickerViewModel(CategoryStateMachine stateMachine, IDataCache dataCache, IPopupService popupService, IEventService eventService)
        {
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnGameListState += StateMachine_OnGameListState;
                stateMachine.OnTaskSelectedState += StateMachine_OnTaskSelectedState;
                _categoryStateMachine = stateMachine;
            }

            // The parameter of the can-execute lambda is ignored; only the busy flag decides.
            NextCommand = new AsyncCommand<GameInfoStruct>(ExecuteNextCommandAsync, i => !Executing);
            LockCommand = new Command(ExecuteLockCommand, _ => !Executing);
            GameList = new List<GameInfoStruct>();
        }

        /// <summary>
        /// The string argument is not read; Category supplies the filter. IsLoading and the
        /// activity popup are reset in finally, so they clear even when building the list throws.
        /// </summary>
        private async void StateMachine_OnGameListState(object sender, string e)
        {
            IsLoading = true;
            try
            {
                await _popupService.ShowActivityPopup(false, false);

                // True when there is no current exercise or it holds no tasks; then every enabled
                // task is listed, otherwise only tasks whose code also appears in the exercise.
                var progressGames = _dataCache.CurrentExercise?.DualTasks == null || _dataCache.CurrentExercise?.DualTasks.Count == 0;

                //Select selected games
                if (Category == AppResources.Category_MyFavorites)
                {
                    // Favourites cross all categories and skip the game-type prefix check that the
                    // category branch applies.
                    _dualTasks = _dataCache.Me.RtTrainingLevel.DualTasks
                        .Where(x => x.Favorite == true).ToList();
                }
                else
                {
                    // A task is kept when its Category matches exactly and its DualTaskCode starts
                    // with one of the GameUtility.ValidGameTypes prefixes.
                    _dualTasks = _dataCache.Me.RtTrainingLevel.DualTasks
                        .Where(x => x.Category == Category
                         && GameUtility.ValidGameTypes.Any(vgl => x.DualTaskCode.StartsWith(vgl))).ToList();
                }

                var gameList = new List<GameInfoStruct>();
                // Tasks whose Enabled is false get no row, and the rest are sorted by name, so
                // DisabledCount below counts tasks that never appear in GameList.
                foreach (var game in from dt in _dualTasks
                                     where dt.Enabled != false
                                     orderby dt.Name
                                     select dt)
                {
                    // Example: if the exercise holds codes A and B, an enabled task with code C is
                    // skipped here.
                    var exists = progressGames
                        ? true
                        : _dataCache.CurrentExercise?.DualTasks
                            .Find(x => x.DualTaskCode == game.DualTaskCode) != null;
                    if (!exists) { continue; }

                    var gameItem = new GameInfoStruct
                    {
                        CategoryOrGameName = game.Name,
                        Difficulty = game.ChallengeLevelText,
                    };

                    // The New badge is only set under the scarcity flag; otherwise it keeps its
                    // default.
                    if (Services.FeatureFlagsStore.IsGameScarcityEnabled)
                    {
                        gameItem.New = game.IsNew();
                    }

                    // A score of zero or less leaves HighScore at its default, so the row carries
                    // no score text.
                    if (game.HighScore > 0)
                    {
                        gameItem.HighScore = game.HighScore.ToString();
                    }
                    gameList.Add(gameItem);
                }
                GameList = gameList;

                CategoryName = Category;
                // Only counts above one use the formatted plural text; one game and an empty list
                // both get the singular text. Example: 3 rows give the header format filled with
                // 3.
                HeaderText = this.GameList.Count > 1
                    ? string.Format(AppResources.GamesListView_HeaderText, this.GameList.Count)
                    : AppResources.GamesListView_HeaderText_Singular;

                if (Services.FeatureFlagsStore.IsGameScarcityEnabled)
                {
                    // Locked Count
                    DisabledCount = _dualTasks.Count(dt => dt.Enabled == false);
                    // Reuses the header strings with the locked count: 2 locked tasks give the
                    // format filled with 2, while 0 or 1 give the singular text.
                    LockedCountText = DisabledCount > 1
                        ? string.Format(AppResources.GamesListView_HeaderText, DisabledCount)
                        : AppResources.GamesListView_HeaderText_Singular;
                }
                else
                {
                    // LockedCountText is not cleared here and keeps whatever value it last held.
                    DisabledCount = 0;
                }

                // Scrolls back to offset 0 so the new list is shown from its top.
                BranelinScrollView.ForceUpdate(0);
            }
            finally
            {
                IsLoading = false;

                await _popupService.HideActivityPopup();
            }
        }

        /// <summary>
        /// Tests the selected DualTaskCode in order and fires the first matching event, passing the
        /// item along. Most tests are case-insensitive prefixes: "4QT_x" gives Trivia and
        /// "game_match_2" gives Match.
        /// </summary>
        private async void StateMachine_OnTaskSelectedState(object sender, EventArgs e)
        {
            // special case
            if (SelectedItem == null)
            {
                _dataCache.CurrentDualTask = new DataAccess.Models.DualTask()
                {
                    Category = "Puzzles and Math",
                    Name = "Easy Stroop",
                    ChallengeLevelText = "Easy",
                    DualTaskCode = "stroop",
                    Enabled = true,
                };

                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Stroop, new PickerListItem()
                {
                    DualTaskCode = "stroop",
                    Name = "stroop",
                    Type = "stroop",
                }).ConfigureAwait(true);

                return;
            }

            // Only code, name and type travel with the event; the full task is already in the data
            // cache.
            var pickerListItem = new PickerListItem()
            {
                DualTaskCode = SelectedItem.DualTaskCode,
                Name = SelectedItem.Name,
                Type = SelectedItem.Type,
            };

            if (pickerListItem.DualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("3qt", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("math", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("oddManOut", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Trivia, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("stroop", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Stroop, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("SS", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.SingleScreen, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("playground_shapes_", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("playground_animals_", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("playground_olympics_", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Shapes, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("image_nameTheSite", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("image_nameTheAnimal", StringComparison.InvariantCultureIgnoreCase)
                || pickerListItem.DualTaskCode.StartsWith("image_nameTheSport", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Sites, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("game_simon", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Simon, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("shapesOddManOut", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.ShapesOddMan, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith("game_match", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Match, pickerListItem)
                    .ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.Equals("game_dots", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Dots, pickerListItem);
            }
            else if (pickerListItem.DualTaskCode.Equals("game_digit", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Digit, pickerListItem);
            }
            else if (pickerListItem.DualTaskCode.Equals("game_focuspoint", StringComparison.InvariantCultureIgnoreCase))
            {
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.FocusPoint, pickerListItem);
            }
            else
            {
                // Any code that matches no test fires Placeholder without an item.
                await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Placeholder).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Maps the tapped row back to its task by an exact, case-sensitive name match; if two
        /// tasks share a name the first wins, and no match returns without any action.
        /// </summary>
        private async Task ExecuteNextCommandAsync(GameInfoStruct item)
        {
            Executing = true;

            try
            {
                var selectedGameName = item.CategoryOrGameName;
                SelectedItem = _dualTasks.FirstOrDefault(d => String.Equals(d.Name, selectedGameName, StringComparison.Ordinal));
                if (SelectedItem == null)
                {
                    return;
                }

                // Only a task whose Enabled is true opens; any other value shows the locked modal
                // instead.
                if (SelectedItem.Enabled == true)
                {
                    _dataCache.IsSurpriseMe = false;
                    // Demo mode is on when some entry of Constants.DualTaskCodeWithOptions begins
                    // with the selected code, ignoring case; the entry is tested for the code as a
                    // prefix, not the other way round.
                    _dataCache.HasDemoMode = !string.IsNullOrEmpty(Constants.DualTaskCodeWithOptions.Find(x => x.StartsWith(SelectedItem.DualTaskCode, StringComparison.OrdinalIgnoreCase)));
                    _dataCache.CurrentDualTask = SelectedItem;

                    // Rows with the New badge log the tap before the state changes.
                    if (item.New)
                    {
                        _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                        {
                            ["screen"] = "game picker",
                            ["type"] = "button",
                            ["purpose"] = "select game - new",
                        });                        
                    }

                    // The cache values above must be in place before this fire, since the next
                    // state reads the current task from the cache.
                    await _categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                }
                else
                {
                    // If the style key is not in the app resources, the cast gives a null Style
                    // and the label falls back to its default look.
                    Application.Current.Resources.TryGetValue("ModalDescriptionTextDefault", out var resource);
                    var contents = new StackLayout
                    {
                        Children = {
                            new DefaultBranelinLabel
                            {
                                Text = AppResources.Game_LockedInfo,
                                Style = (Style)resource,
                            }
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };

                    // The modal title is the game name and its body is the fixed locked-game text.
                    await _popupService.ShowModal(SelectedItem.Name, contents);
                }

            }
            finally
            {
                // Clears the busy flag on every path, including the early return and exceptions,
                // so the commands can run again.
                Executing = false;
            }
        }

        /// <summary>
        /// Only logs the tap on a locked game; it shows no popup.
        /// </summary>
        private void ExecuteLockCommand(object obj)
        {
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "game picker",
                ["type"] = "button",
                ["purpose"] = "select game - locked",
            });            
        }

        /// <summary>
        /// Detaching the handlers means later state changes no longer reach this view model;
        /// repeated calls just remove handlers that are already gone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_categoryStateMachine != null)
                {
                    _categoryStateMachine.OnGameListState -= StateMachine_OnGameListState;
                    _categoryStateMachine.OnTaskSelectedState -= StateMachine_OnTaskSelectedState;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
