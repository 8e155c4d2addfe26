/*
 * Runs the exercise step of a training session and turns the cached plan into screen state. Each
 * time the category state machine enters its category state, the handler shows any pending blurbs
 * and skips exercises that are attempted or unusable. It then sends the first remaining exercise
 * to a check-in, a survey or a game preview, or fills the category picker. The four commands share
 * one busy flag, so only one command runs at a time. The same cache fields (exercise index, sort
 * index, current game) are read and advanced here and by the state machine's other states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Utilities;
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.BranelinShared;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
	public class CategoryViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Compared case-insensitively against each game's challenge level text, so players with
        /// fewer than 12 training days never get such games from the random pick.
        /// </summary>
        public const string ChallengingGameDifficultyText = "Challenging";
		/// <summary>
		/// Number of extra copies each favorite game gets in the random pool, on top of its single
		/// original entry.
		/// </summary>
		public const int FavoriteGameWeight = 5;
		/// <summary>
		/// Number of extra times every entry of a favorite's category is appended after the
		/// favorite copies are added, so the favorite copies are multiplied again.
		/// </summary>
		public const int FavoriteCategoryWeight = 3;
		private readonly CategoryStateMachine _categoryStateMachine;
		private readonly BranelinRepository _settingsRepository;
		private readonly IDataCache _dataCache;
		private readonly IPopupService _popupService;
        private readonly IDebugService _debugService;
        private readonly IEventService _eventService;


		private bool _commandExecuting;

		public int CountdownTime { get; private set; }
		public string AnimationCode { get; private set; }

		private bool _showPickerScreen;
		private List<GameInfoStruct> _categoryList;
		private string _exerciseCountDisplay;
		private List<DualTask> _recentDualTasks;
		private int _totalExerciseCount;
		private int _currentExerciseIndex;

		public BranelinScrollView MainScrollView { get; set; }

		/// <summary>
		/// Setting the flag re-evaluates CanExecute on all four commands, because each command's
		/// predicate reads this flag. One running command therefore disables the others.
		/// </summary>
		private bool CommandExecuting
		{
			get => _commandExecuting;

			set
			{
				_commandExecuting = value;
				((AsyncCommand)NextCommand)?.ChangeCanExecute();
				((AsyncCommand<GameInfoStruct>)CategoryCommand)?.ChangeCanExecute();
				((AsyncCommand)MainCtaCommand)?.ChangeCanExecute();
				((AsyncCommand<string>)PlayRecentCommand)?.ChangeCanExecute();
			}
		}
		public ICommand NextCommand { get; }
		public ICommand CategoryCommand { get; }
        public ICommand MainCtaCommand { get; }
        public ICommand PlayRecentCommand { get; }

        private async Task ExecuteNextCommandAsync()
		{
			CommandExecuting = true;
			await _categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
			CommandExecuting = false;
        }

		/// <summary>
		/// Favorites always count as valid. Any other category is valid only if the level has an
		/// enabled game in it. For a valid category, the choice is stored in the cache and passed
		/// along with NextState.
		/// </summary>
		private async Task ExecuteCategoryCommandAsync(GameInfoStruct item)
		{
			CommandExecuting = true;
			var selectedCategory = item.CategoryOrGameName;

            var isSelectedCategoryFavorites = selectedCategory == AppResources.Category_MyFavorites;

            var hasValidGame = isSelectedCategoryFavorites
                               || _dataCache.Me.RtTrainingLevel.DualTasks
                                   .Any(x => x.Category == selectedCategory && x.Enabled == true);

            // Only the analytics event depends on the new badge. Routing is the same for new and
            // old categories.
            if (item.New)
            {
                _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>{
                    {"screen", "category picker"},
                    {"type", "button"},
                    {"purpose", "open category - new"}
                });
            }

            if (hasValidGame)
            {
                _dataCache.CurrentGameCategory = selectedCategory;
                await _categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, selectedCategory);

            }
            else if (isSelectedCategoryFavorites)
            {
                Application.Current.Resources.TryGetValue("ModalDescriptionTextDefault", out var descriptionStyle);
                var stackLayout = new StackLayout
                {
                    Children =
                    {
                        new DefaultBranelinLabel
                        {
                            Text = AppResources.Category_NoFavorites,
                            Style = (Style)descriptionStyle
                        }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                await _popupService.ShowModal(selectedCategory, stackLayout);
            }
            else
            {
                Application.Current.Resources.TryGetValue("ModalDescriptionTextDefault", out var descriptionStyle);
                var stackLayout = new StackLayout
                {
                    Children =
                    {
                        new DefaultBranelinLabel
                        {
                            Text = AppResources.Category_LockedInfo,
                            Style = (Style)descriptionStyle
                        }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                await _popupService.ShowModal(string.Format(AppResources.Category_ModalTitle, selectedCategory), stackLayout);
            }

			CommandExecuting = false;
		}

		private async Task ExecuteMainCtaCommandAsync()
		{
			CommandExecuting = true;

			// Every step is null-propagated, so a missing user or level leaves dtOptions null. In
			// that case nothing is fired and the flag is simply reset.
			var dtOptions = _dataCache.Me?.RtTrainingLevel?.DualTasks?
				.Where(x => x.Enabled == true)
				.ToList();

			if (dtOptions?.Any() == true)
			{
				var dtRandom = SelectRandomDualTask(dtOptions);

				_dataCache.IsSurpriseMe = true;
				// Demo mode is on when some entry of DualTaskCodeWithOptions starts with the
				// chosen code (ignoring case). Find returns null when there is no match, which
				// gives false.
				_dataCache.HasDemoMode = !string.IsNullOrEmpty(DualTaskCodeWithOptions.Find(x => x.StartsWith(dtRandom.DualTaskCode, StringComparison.OrdinalIgnoreCase)));
				_dataCache.CurrentDualTask = dtRandom;
				await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.SkipToPreview, dtRandom);
			}

			CommandExecuting = false;
		}

		/// <summary>
		/// Looks the game up by exact ordinal code match among all level games, whether enabled or
		/// not. The try/finally resets the busy flag on the early return when no game matches.
		/// </summary>
		private async Task ExecutePlayRecentCommand(string dualTaskCode)
		{
			CommandExecuting = true;
			try
			{
				DualTask dualTask = _dataCache.Me.RtTrainingLevel.DualTasks.FirstOrDefault(dt => string.Equals(dt.DualTaskCode, dualTaskCode, StringComparison.Ordinal));

				if (dualTask == null)
				{
					return;
				}

				_dataCache.IsSurpriseMe = false;
				_dataCache.HasDemoMode = !string.IsNullOrEmpty(DualTaskCodeWithOptions.Find(x => x.StartsWith(dualTask.DualTaskCode, StringComparison.OrdinalIgnoreCase)));
				_dataCache.CurrentDualTask = dualTask;
				await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.SkipToPreview, dualTask);
			}
			finally
			{
				CommandExecuting = false;
			}
		}

        public bool ShowPickerScreen
		{
			get => _showPickerScreen;

			set => Set(ref _showPickerScreen, value, nameof(ShowPickerScreen));
		}

		public List<GameInfoStruct> CategoryList
		{
			get => _categoryList;
			set => Set(ref _categoryList, value, nameof(CategoryList));
        }
		
		public string ExerciseCountDisplay
		{ 
			get => _exerciseCountDisplay;
			set => Set(ref _exerciseCountDisplay, value, nameof(ExerciseCountDisplay));
        }

		public List<DualTask> RecentDualTasks
		{
			get => _recentDualTasks;
            private set => Set(ref _recentDualTasks, value, nameof(RecentDualTasks));
        }
		public int TotalExerciseCount
		{
			get => _totalExerciseCount;
			private set => Set(ref _totalExerciseCount, value, nameof(TotalExerciseCount));
		}
		public int CurrentExerciseIndex
		{
			get => _currentExerciseIndex;
			private set => Set(ref _currentExerciseIndex, value, nameof(CurrentExerciseIndex));
		}

		public CategoryViewModel
		(
			BranelinRepository repository,
			CategoryStateMachine stateMachine,
			IDataCache dataCache,
			IPopupService popupService,
			IDebugService debugService,
			IEventService eventService
		)
		{
			_dataCache = dataCache;
			_popupService = popupService;
			_debugService = debugService;
			_eventService = eventService;
			// Both dependencies are optional. Without a state machine no handlers are attached.
			// Without a repository the countdown keeps its default.
			if (stateMachine != null)
			{
				stateMachine.OnCategoryState += StateMachine_OnCategoryState;
				stateMachine.OnPostBlurbState += StateMachine_OnPostBlurbState;
				_categoryStateMachine = stateMachine;
			}

			if (repository != null)
			{
				_settingsRepository = repository;
			}

			NextCommand = new AsyncCommand(ExecuteNextCommandAsync, () => !CommandExecuting);
			CategoryCommand = new AsyncCommand<GameInfoStruct>(ExecuteCategoryCommandAsync, _ => !CommandExecuting);
			MainCtaCommand = new AsyncCommand(ExecuteMainCtaCommandAsync, () => !CommandExecuting);
			PlayRecentCommand = new AsyncCommand<string>(ExecutePlayRecentCommand, _ => !CommandExecuting);

			CategoryList = new List<GameInfoStruct>();
			RecentDualTasks = new List<DualTask>();
		}

		/// <summary>
		/// Builds a weighted pool and picks one uniformly. Each game played this session removes
		/// one matching entry. Every game in the last played category is removed. Challenging games
		/// are removed when TrainingDaysCount is under 12; a null count compares false, so nothing
		/// is removed. Example: category A holds favorite F and game N, category B holds M.
		/// Favorite copies give F×6 and N×1. A's seven entries are then appended 3 more times,
		/// giving F×24 and N×4, so F is picked 24 of 29 times.
		/// </summary>
		public DualTask SelectRandomDualTask(IList<DualTask> dtOptions)
        {
            var tempOptions = new List<DualTask>(dtOptions);
            
            foreach (var dualTask in _dataCache.DualTasksPlayedThisSession)
            {
	            tempOptions.Remove(dualTask);
            }
            var lastPlayed = _dataCache.DualTasksPlayedThisSession.LastOrDefault();
            if (lastPlayed != null)
            {
                tempOptions.RemoveAll(dtp => dtp.Category.Equals(lastPlayed.Category, StringComparison.OrdinalIgnoreCase));
            }
            if (_dataCache.Me?.TrainingDaysCount < 12)
            {
                tempOptions.RemoveAll(dtp => dtp.ChallengeLevelText.Equals(ChallengingGameDifficultyText, StringComparison.OrdinalIgnoreCase));
            }
            var favorites = tempOptions.Where(dtp => dtp.Favorite.GetValueOrDefault()).ToList();
            foreach (var favorite in favorites)
            {
	            // The post-increment test runs the body for j = 0 through 4, which is five
	            // additions.
	            for ( var j = 0; j++ < FavoriteGameWeight; )
	            {
		            tempOptions.Add(favorite);
	            }
            }
            var frequentCategories = favorites.Select(dtp => dtp.Category).Distinct();
            foreach (var category in frequentCategories)
            {
                // This reads from the pool after the favorite copies were added, so those copies
                // are multiplied too.
                var dtOfCategory = tempOptions.Where(dto => dto.Category.Equals(category, StringComparison.Ordinal)).ToList();
                for (var j = 0; j++ < FavoriteCategoryWeight; )
                {
	                tempOptions.AddRange(dtOfCategory);
                }
            }
            // If filtering left nothing, the first unfiltered option is returned after logging the
            // counts. A pick is therefore always made when dtOptions is non-empty.
            if (!tempOptions.Any())
            {
	            _debugService.TrackEvent("Pick for me randomizer algorithm resulted in no options!", new Dictionary<string, string> { { "All options count", dtOptions.Count.ToString() }, { "Training day", _dataCache.Me?.TrainingDaysCount?.ToString() }, { "Last played dual task code", lastPlayed?.DualTaskCode } });
	            return dtOptions.FirstOrDefault();
            }
            var randIndex = new Random().Next(tempOptions.Count);
            return tempOptions[randIndex];
        }
        
		/// <summary>
		/// Runs as an async void event handler. Each entry resets the demo and optional modes and
		/// reloads the countdown, which falls back to 7 seconds when no preference value exists.
		/// </summary>
		private async void StateMachine_OnCategoryState(object sender, EventArgs e)
		{
            _dataCache.HasDemoMode = false;
            _dataCache.InOptionalMode = false;

			if (_settingsRepository != null)
			{
				var preferences = await _settingsRepository.GetPreferencesAsync(_dataCache.Me?.Id);
				CountdownTime = preferences?.CountdownTime ?? 7;
			}

			// A plan with no exercises cannot proceed. The session is closed and the main machine
			// is sent to ReLogin.
			var exerciseCount = _dataCache.Me?.RtTrainingLevel?.Exercises?.Count ?? 0;
			if (exerciseCount <= 0)
            {
	            await HttpServiceUtils.CloseCurrentSession(AutoFacResolver.Resolve<IBranelinSessionService>());
	            _dataCache.HaveNewStateMachine = false;
	            await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin);
                return;
            }

            // if first category do the off screen blurbs
            if (_dataCache.CurrentExerciseIndex == 0 && _dataCache.UpcomingBlurbs != null && _dataCache.UpcomingBlurbs.Any())
            {
	            // Blurbs are shown only before the first exercise. The copy gets a default
	            // next-button text wherever one is blank. The cache list is cleared after the
	            // popup starts, and the handler waits on the completion source before routing any
	            // exercise.
	            var tempBlurbs = new List<BlurbModel>(_dataCache.UpcomingBlurbs);
	            tempBlurbs.ForEach(ub =>
	            {
		            if (string.IsNullOrWhiteSpace(ub.NextActionText))
		            {
			            ub.NextActionText = AppResources.Blurb_DefaultNext;
		            }
                });

	            blurbsComplete = new TaskCompletionSource<bool>();

	            await _popupService.ShowPopupBlurb(tempBlurbs, null, null, NTAStateEnums.StateEvent.NextState, 0,
		            BlurbsComplete, TextAlignment.Center, false, null, null);
	            _dataCache.UpcomingBlurbs.Clear();

                await blurbsComplete.Task;
            }

			// loop through exercises
            while (_dataCache.CurrentExerciseIndex < exerciseCount)
            {
	            var currentExercise = _dataCache.CurrentExercise;
	            if (currentExercise != null && currentExercise.DualTasks != null)
                { 
                    
	                // if attempted skip to next, assume original because it will already be selected
                    if (currentExercise.IsAttempted == true)
                    {
                        _dataCache.CurrentSortIndex += 1;
                        _dataCache.CurrentExerciseIndex += 1;
                        continue;
                    }

                    // skip category view
                    _dataCache.SkipCategoryView = true;
                    // The displayed number is one-based. Index 0 of a 5-exercise plan shows 1 of
                    // 5, while the bound CurrentExerciseIndex stays zero-based.
                    ExerciseCountDisplay = string.Format(CultureInfo.CurrentCulture, AppResources.Training_ExerciseCount, _dataCache.CurrentExerciseIndex + 1, _dataCache.TotalExercisePlanCount);
                    TotalExerciseCount = _dataCache.TotalExercisePlanCount;
                    CurrentExerciseIndex = _dataCache.CurrentExerciseIndex;

                    // set animation to this exercises custom animation
                    AnimationCode = currentExercise.ExerciseCode;

                    // if check-in
                    if (currentExercise.ExerciseCode.StartsWith("ME_", StringComparison.InvariantCultureIgnoreCase)
                        && _dataCache.CheckinExercise != null)
                    {
	                    await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Checkins);
                    }
                    
                    else if (currentExercise.ExerciseCode.StartsWith("MES",
	                             StringComparison.InvariantCultureIgnoreCase))
                    {
	                    await HttpServiceUtils.GetMicroEval();
	                    // Survey order: check-in survey questions (static or dynamic) go to
	                    // STEADIPlus, Likert questions go next, and a custom survey is the
	                    // fallback.
	                    if (_dataCache.CheckInSurveyQuestions != null ||
	                        _dataCache.DynamicCheckinSurveyQuestions != null)
	                    {
		                    await _categoryStateMachine.SubMachineStates
			                    .Fire(CategoryStateMachine.CategoryStateEvent.STEADIPlus);
	                    }

	                    else if (_dataCache.LikertSurveyQuestions != null)
	                    {
		                    await _categoryStateMachine.SubMachineStates
			                    .Fire(CategoryStateMachine.CategoryStateEvent.Likert);
	                    }
	                    else
	                    {
		                    await _categoryStateMachine.SubMachineStates
			                    .Fire(CategoryStateMachine.CategoryStateEvent.CustomSurvey);
	                    }
                    }

                    // if Exercise has only 1 game then skip category screen
                    else if (_dataCache.CurrentExercise?.DualTasks?.Count == 1)
                    {
                        ShowPickerScreen = false;
                        _dataCache.CurrentDualTask = _dataCache.CurrentExercise.DualTasks[0];
						// A single game whose code does not start with any valid game type is
						// skipped like an empty exercise, and the loop moves to the next exercise.
						if (!GameUtility.ValidGameTypes.Any(vgt => _dataCache.CurrentDualTask.DualTaskCode.StartsWith(vgt)))
						{
                            _dataCache.CurrentExerciseIndex += 1;
						    _dataCache.CurrentSortIndex += 1;

                            continue;
						}

                        await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.SkipToPreview, _dataCache.CurrentDualTask);
                    }
                    else
                    {
                        _dataCache.SkipCategoryView = false;
                        ShowPickerScreen = true;
                        PopulateCategories();
                    }
                }
                else
                {
                    _dataCache.CurrentExerciseIndex += 1;
                    _dataCache.CurrentSortIndex += 1;
                    continue;
                }
                return;
            }

            // out of exercises
            if (_dataCache.FirstDayOfTraining && !_dataCache.OnBoardingComplete)
            {
	            await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Day1Complete);
            }
            else
            {
	            await _categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Done);
            }
		}

		/// <summary>
		/// Shows pending blurbs with the default icon and start alignment. The show and close data
		/// are passed only when they hold entries and null otherwise. After the blurbs complete, or
		/// right away when there are none, the machine returns to the previous state.
		/// </summary>
		private async void StateMachine_OnPostBlurbState(object sender, EventArgs e)
		{
			if (_dataCache.UpcomingBlurbs != null && _dataCache.UpcomingBlurbs.Any())
			{
				var tempBlurbs = new List<BlurbModel>(_dataCache.UpcomingBlurbs);
				tempBlurbs.ForEach(ub =>
				{
					if (string.IsNullOrWhiteSpace(ub.NextActionText))
					{
						ub.NextActionText = AppResources.Blurb_DefaultNext;
					}
				});

				blurbsComplete = new TaskCompletionSource<bool>();

				await _popupService.ShowPopupBlurb(tempBlurbs, _dataCache.UpcomingBlurbDefaultIcon, null, NTAStateEnums.StateEvent.NextState, 0,
					BlurbsComplete, TextAlignment.Start, true,
					_dataCache.UpcomingBlurbCtShowData?.Count > 0 ? _dataCache.UpcomingBlurbCtShowData : null,
					_dataCache.UpcomingBlurbCtCloseData?.Count > 0 ? _dataCache.UpcomingBlurbCtCloseData : null);
				_dataCache.UpcomingBlurbs.Clear();

				await blurbsComplete.Task;
			}

			await _categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
		}

		/// <summary>
		/// Only called for exercises with several games. Fills the picker, appends the favorites
		/// tile and refreshes the recent games row.
		/// </summary>
		private void PopulateCategories()
		{
        
            // When the current exercise has no games, every category is listed. Otherwise a
            // category is kept only if it shares a game code with the current exercise.
            var emptyCategories = _dataCache.CurrentExercise?.DualTasks == null || _dataCache.CurrentExercise.DualTasks.Count == 0;
			// populate categories from training days dual tasks
			var categoryList = new List<GameInfoStruct>();
            
			// Games with Enabled null are grouped here, but the shown count includes only games
			// with Enabled true. A category can therefore appear with a count of 0.
			var dtOptions = _dataCache.Me.RtTrainingLevel.DualTasks
				.Where(dt => dt.Enabled != false);
			var categories = dtOptions
				.GroupBy(dt => dt.Category)
				.OrderBy(g => g.Key);
            foreach (var category in categories)
			{
				if (!emptyCategories 
					&& !(_dataCache.CurrentExercise?.DualTasks.Any(dt => category.Select(c => c.DualTaskCode)
						.Any(c => string.Equals(c, dt.DualTaskCode))) ?? false))
				{
					continue;
				}
                
				var count = category.Count(g => g.Enabled == true);
				var categoryItem = new GameInfoStruct
				{
					CategoryOrGameName = category.Key,
					Count = count
				};
				
				if (FeatureFlagsStore.IsGameScarcityEnabled)
				{
					categoryItem.New = category.Any(g => g.IsNew());
				}
				
				categoryList.Add(categoryItem);
			}

			// add favorites to the list if available
			var favoritesCount = _dataCache.Me.RtTrainingLevel.DualTasks.Count(x => x.Favorite == true);

			if (favoritesCount > 0)
			{
				categoryList.Add(new GameInfoStruct
				{
					CategoryOrGameName = AppResources.Category_MyFavorites,
					Count = favoritesCount
				});
			}
			
			CategoryList = categoryList;

			var dualTasks = new List<DualTask>();
			// Keeps the first play of each code and inserts at the front. Played A, B, A, C gives
			// C, B, A: a replayed game keeps the position of its first play.
			foreach (var dualTask in _dataCache.DualTasksPlayedThisSession)
			{
				if (!dualTasks.Any(dt => string.Equals(dt.DualTaskCode, dualTask.DualTaskCode, StringComparison.Ordinal)))
				{
					dualTasks.Insert(0, dualTask);
				}
			}
			RecentDualTasks = dualTasks.Take(3).ToList();

			// Runs only when the view has assigned a scroll view, which then calls ForceUpdate(0).
			MainScrollView?.ForceUpdate(0);
        }
		public void OnProgressCircleComplete(object sender, EventArgs e)
		{
			_categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
		}

		#region IDisposable
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaching both handlers stops the state machine from calling into this view model after
		/// disposal and from holding a reference to it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _categoryStateMachine != null)
			{
				_categoryStateMachine.OnCategoryState -= StateMachine_OnCategoryState;
				_categoryStateMachine.OnPostBlurbState -= StateMachine_OnPostBlurbState;
			}
		}

		#endregion
    }
}
