/*
 * Lists the dual-task games of one category and routes the player into the chosen game through a
 * CategoryStateMachine. The constructor subscribes to two machine events. On the game-picker
 * event, the dualTasks list is filtered, sorted and turned into GameList rows in the same order.
 * NextCommand gets a row index, picks the matching entry from dualTasks into selectedItem, records
 * it in DataService and fires NextState. The task-selected event then maps that item's code prefix
 * to a category event. Dispose removes both subscriptions.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using RenneDex.StateMachine;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Controls;

using Xamarin.Forms;
using RenneDex.Services;
using RenneDex.DeviceInterface;
using RenneDex.Strings;
using RenneDex.DataAccess.Models;
using static RenneDex.Utilities.GameUtility;

namespace RenneDex.ViewModels
{

    public class GameViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Null when the constructor got no machine; NextTask and StateMachine_OnTaskSelectedState
        /// use it without a null check.
        /// </summary>
        readonly CategoryStateMachine categoryStateMachine = null;
        /// <summary>
        /// Null until the first game-picker event fills it. Its order matches GameList row for row,
        /// so NextCommand's index addresses both.
        /// </summary>
        List<DualTask> dualTasks;
        public string Category { get; set; }
        /// <summary>
        /// Written by NextTask even for locked games, and read later by
        /// StateMachine_OnTaskSelectedState to choose the game type.
        /// </summary>
        public DualTask selectedItem { get; set; }
        string categoryName;
        public string CategoryName
        {
            get { return categoryName; }
            set => Set(ref categoryName, value);
        }
        string headerText;
        public string HeaderText
        {
            get { return headerText; }
            set => Set(ref headerText, value);
        }

        List<GameInfoStruct> gameList;
        public List<GameInfoStruct> GameList
        {
            get { return gameList; }
            set => Set(ref gameList, value);
        }

        Style newOrLockedStyle;
        public Style NewOrLockedStyle
        {
            get => newOrLockedStyle;
            set => Set(ref newOrLockedStyle, value);
        }

        bool _executing;
        /// <summary>
        /// The setter calls ChangeCanExecute so the command re-reads its !Executing predicate. This
        /// disables further taps while NextTask is running.
        /// </summary>
        bool Executing
        {
            get { return _executing; }
            set
            {
                _executing = value;
                (NextCommand as Command)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Command&lt;int&gt; whose parameter is the index of the tapped row.
        /// </summary>
        public readonly ICommand NextCommand;

        /// <summary>
        /// Any path out of this method resets Executing. An index at or past the end of dualTasks
        /// does nothing.
        /// </summary>
        async Task NextTask(int i)
        { 
            Executing = true;
            if (i >= dualTasks.Count)
            {
                Executing = false;
                return;
            }
            selectedItem = dualTasks.ElementAt(i);
            if (selectedItem == null)
            {
                Executing = false;
                return;
            }
            // A null Enabled is reported as disabled, because GetValueOrDefault yields false.
            ICleverTapService cleverTapService = DependencyService.Get<ICleverTapService>();
            cleverTapService.TrackEvent("Game Selected - Game Categories", new Dictionary<string, object>{
                    { "Game Name", selectedItem.Name },
                    { "Game Code", selectedItem.DualTaskCode },
                    { "Is Disabled", !selectedItem.Enabled.GetValueOrDefault() }
            });
            // Only an Enabled of exactly true starts the game; false or null shows the locked
            // modal instead.
            if (selectedItem.Enabled == true)
            {
                DataService.IsSurpriseMe = false;
                // Demo mode is on when any entry of DualTaskCodeWithOptions starts with the
                // selected code, ignoring case. Find returns null when nothing matches, and
                // IsNullOrEmpty then gives false.
                DataService.HasDemoMode = !string.IsNullOrEmpty(DualTaskCodeWithOptions.Find(
                     (string x) => x.StartsWith(selectedItem.DualTaskCode, StringComparison.OrdinalIgnoreCase)));
                // Set before NextState fires, and FirstDaySelectedDualTask is written only after
                // that transition has been awaited.
                DataService.CurrentDualTask = selectedItem;
                await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                if (DataService.FirstDayOfTraining)
                {
                    DataService.FirstDaySelectedDualTask = selectedItem.DualTaskCode;
                }
            }
            else
            {
                // If the style key is missing, modelStyle is null and the label gets a null Style.
                Application.Current.Resources.TryGetValue("ModalDescriptionTextDefault", out object modelStyle);
                StackLayout modalContent = new StackLayout { Children = { new DefaultBranelinLabel { Text = AppResources.Game_LockedInfo, Style = (Style)modelStyle } }, HorizontalOptions = LayoutOptions.FillAndExpand };
                await PopupServices.ShowModal(selectedItem.Name, modalContent);
            }
            Executing = false;
        }

        public GameViewModel(CategoryStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                stateMachine.OnGamePickerState += StateMachine_OnOnGamePickerState;
                stateMachine.OnTaskSelectedState += StateMachine_OnTaskSelectedState;
                categoryStateMachine = stateMachine;
            }
            // The canExecute check ignores the index and depends only on Executing.
            NextCommand = new Command<int>(async (int i) => await NextTask(i), (int i) => !Executing);
            GameList = new List<GameInfoStruct>();
        }

        private void StateMachine_OnOnGamePickerState(object sender, string e)
        {
            // True when the current exercise lists at least one dual task. The games shown are
            // then narrowed to the ones that list names.
            bool reset = DataService.CurrentExercise?.DualTasks != null && DataService.CurrentExercise?.DualTasks.Count > 0;
            // The favorites category selects by the Favorite flag instead of by category name.
            if (Category == AppResources.Category_MyFavorites)
            {
                dualTasks = DataService.Me.RtTrainingLevel.DualTasks.Where(x => x.Favorite == true).ToList().Cast<DualTask>().ToList();
            }
            else
            {
                dualTasks = DataService.Me.RtTrainingLevel.DualTasks.Where(x => x.Category == Category).ToList().Cast<DualTask>().ToList();
            }

            // Enabled promoted games come first, then other enabled games, then disabled ones.
            // Names in the current culture order each group, except that promoted and unpromoted
            // enabled games never mix. For example, promoted-enabled "Z", enabled "A" and disabled
            // "B" sort as Z, A, B.
            dualTasks.Sort((a, b) =>
            {
                if (a.Promoted == true && a.Enabled == true && !(b.Promoted == true && b.Enabled == true))
                {
                    return -1;
                }
                else if (b.Promoted == true && b.Enabled == true && !(a.Promoted == true && a.Enabled == true))
                {
                    return 1;
                }
                else if (a.Enabled == true && b.Enabled == true)
                {
                    return string.Compare(a.Name, b.Name, StringComparison.CurrentCulture);
                }
                else if (a.Enabled == true)
                {
                    return -1;
                }
                else if (b.Enabled == true)
                {
                    return 1;
                }
                return string.Compare(a.Name, b.Name, StringComparison.CurrentCulture);
            });

            if (reset)
            {
                // Keeps only games whose DualTaskCode appears in the current exercise's DualTasks.
                dualTasks = dualTasks.Where(game => DataService.CurrentExercise?.DualTasks.Find(x => x.DualTaskCode == game.DualTaskCode) != null).ToList();
            }

            List<GameInfoStruct> gameList = new List<GameInfoStruct>();
            foreach (DualTask game in dualTasks)
            {
                GameInfoStruct gameInfoStruct = new GameInfoStruct { CategoryOrGameName = game.Name, DifficultyTitle = AppResources.GamePicker_DifficultyTitle, Difficulty = game.ChallengeLevelText };
                if (reset && DataService.CurrentExercise?.DualTasks.Find(x => x.DualTaskCode == game.DualTaskCode) == null)
                {
                    continue; //filter continue loop
                }
                // A game with a high score shows that score. Otherwise it gets a New tag if
                // enabled or a Locked tag if not, each with its own border colour. The style is
                // applied only when the resource key exists.
                if (game.HighScore != null)
                {
                    gameInfoStruct.HighScoreTitle = AppResources.GamePicker_HighScoreTitle;
                    gameInfoStruct.HighScore = game.HighScore.ToString();
                }
                else
                {
                    if (game.Enabled == true)
                    {
                        gameInfoStruct.NewOrLocked = AppResources.GamePicker_NewTitle;
                        if (Application.Current.Resources.TryGetValue("GamePickerGameNew", out object newStyle))
                        {
                            gameInfoStruct.NewOrLockedStyle = (Style)newStyle;
                        }
                        gameInfoStruct.NewOrLockedBorder = Xamarin.Forms.Color.FromHex("#9B51E0");
                    }
                    else
                    {
                        gameInfoStruct.NewOrLocked = AppResources.GamePicker_LockedTitle;
                        if (Application.Current.Resources.TryGetValue("GamePickerGameLocked", out object lockedStyle))
                        {
                            gameInfoStruct.NewOrLockedStyle = (Style)lockedStyle;
                        }
                        gameInfoStruct.NewOrLockedBorder = Xamarin.Forms.Color.FromHex("#2F80ED");
                    }

                }
                gameList.Add(gameInfoStruct);
            }

            GameList = gameList;
            CategoryName = Category;
            // The plural format is used for every count except one, including zero.
            if (GameList.Count != 1)
            {
                HeaderText = string.Format(AppResources.GamesListView_HeaderText, GameList.Count);
            }
            else
            {
                HeaderText = AppResources.GamesListView_HeaderText_Singular;
            }
        }

        /// <summary>
        /// With no selection, the machine fires Stroop with a built-in Stroop item.
        /// </summary>
        async void StateMachine_OnTaskSelectedState(object sender, EventArgs e)
        {
            if (selectedItem == null)
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Stroop, new PickerListItem { DualTaskCode = CognitiveTypeStroop1, Name = CognitiveTypeStroop1, Type = CognitiveTypeStroop1 }).ConfigureAwait(true);
                return;
            }
            PickerListItem pickerListItem = new PickerListItem
            {
                DualTaskCode = selectedItem.DualTaskCode,
                Name = selectedItem.Name,
                Type = selectedItem.Type
            };

            // Prefixes are tested in order and the first match decides the event. An earlier
            // prefix that also begins a later branch's codes would capture them. Codes that match
            // no prefix fire Placeholder without an item.
            if (pickerListItem.DualTaskCode.StartsWith(FourQTQualifier, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(ThreeQTQualifier, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeMath, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeOddManOut, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Trivia, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeStroop1, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Stroop, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(SingleScreenQualifier, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.SingleScreen, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeShapesBasic, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeShapesAnimals, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeShapesOlympics, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Shapes, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeSites, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeAnimals, StringComparison.InvariantCultureIgnoreCase) ||
                pickerListItem.DualTaskCode.StartsWith(CognitiveTypeOlympics, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Sites, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeSimon, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Simon, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeShapesOddManOut, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.ShapesOddMan, pickerListItem).ConfigureAwait(true);
            }
            else if (pickerListItem.DualTaskCode.StartsWith(CognitiveTypeMatch, StringComparison.InvariantCultureIgnoreCase))
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Match, pickerListItem).ConfigureAwait(true);
            }
            else
            {
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Placeholder).ConfigureAwait(true);
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaching both handlers stops the machine from holding a reference to this view model
        /// and from calling it after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && categoryStateMachine != null)
            {
                categoryStateMachine.OnGamePickerState -= StateMachine_OnOnGamePickerState;
                categoryStateMachine.OnTaskSelectedState -= StateMachine_OnTaskSelectedState;
            }
        }
        #endregion
    }
}
