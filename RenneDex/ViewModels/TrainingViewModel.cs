/*
 * Drives the exercise-selection step of a training session by reacting to TrainingStateMachine
 * events and firing the next transition on its sub-machine. On the training state it loads the
 * countdown, skips exercises already attempted and sends check-in exercises to their survey
 * states. It then either shows a picker of playable dual tasks or auto-selects one and skips to
 * preview. The chosen item, kept in selectedItem, is mapped by code prefix to a game state, and
 * after the game a celebration blurb shows a star graphic and score text. Progress is shared
 * through DataService, and Dispose unsubscribes the four handlers.
 */
using Appccelerate.StateMachine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Globalization;
using System.Threading.Tasks;
using RenneDex.BranelinShared;
using RenneDex.Models.BuiltIn;
using RenneDex.Models.BranelinAPI;
using RenneDex.Models.DB;
using RenneDex.Strings;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Repositories;
using RenneDex.AppTracking;
using System.Collections.Generic;
using RenneDex.DeviceInterface;
using Markdig;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Enums;
using static RenneDex.Utilities.GameUtility;

namespace RenneDex.ViewModels
{
    public class TrainingViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Assigned only when the constructor receives a non-null machine, and in that case the
        /// four state handlers are subscribed to it.
        /// </summary>
        readonly TrainingStateMachine trainingStateMachine;
        readonly BranelinRepository settingsRepository;

        private readonly RenneDex.AppTracking.IEventService _eventService;

        /// <summary>
        /// Set by a picker tap, by a random pick, or by auto-selection in the training-state
        /// handler. It is read later to choose the game state and the celebration text.
        /// </summary>
        private PickerListItem selectedItem;

        private bool showPickerScreen;
        private bool enableNext;

        private List<PickerListItem> exerciseList;
        /// <summary>
        /// Number of exercises in the user's training level, or 0 when any link in that chain is
        /// null. It bounds the skip loop and is the total shown in ExerciseCount.
        /// </summary>
        private int exerciseCount;

        public string AnimationCode { get; private set; }
        public int CountdownTime { get; private set; }

        /// <summary>
        /// A new Command is built on each read. It picks a random list entry, then sets demo mode
        /// before advancing, so the random choice is final once tapped.
        /// </summary>
        public ICommand PickForMeCommand  => new Command(async () =>
                                        {
                                            DataService.IsSurpriseMe = true;
                                            RandomTraining();

                                            // HasDemoMode is true when any DualTaskCodeWithOptions
                                            // entry starts with the selected code. Find returns
                                            // null on no match, which leaves it false.
                                            DataService.HasDemoMode = !string.IsNullOrEmpty(DualTaskCodeWithOptions.Find(x => x.StartsWith(selectedItem.DualTaskCode, StringComparison.OrdinalIgnoreCase)));

                                            // ConfigureAwait(true) resumes on the captured
                                            // context, so the code after each await here stays on
                                            // the UI context.
                                            await trainingStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                                        });


        /// <summary>
        /// Same as PickForMeCommand, but it uses the item the user tapped and clears the
        /// surprise-me flag.
        /// </summary>
        public ICommand NextCommand => new Command(async () =>
                                        {
                                            DataService.IsSurpriseMe = false;
                                            DataService.HasDemoMode = !string.IsNullOrEmpty(DualTaskCodeWithOptions.Find(x => x.StartsWith(selectedItem.DualTaskCode, StringComparison.OrdinalIgnoreCase)));

                                            await trainingStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                                        });

        public bool ShowPickerScreen
        {
            get => showPickerScreen;
            set
            {
                Set(ref showPickerScreen, value);
            }
        }

        public bool EnableNext
        {
            get => enableNext;
            set
            {
                Set(ref enableNext, value);
            }
        }

        /// <summary>
        /// A null args or a null selection is ignored. A real selection rebuilds the list with a
        /// check mark on the chosen entry and enables Next.
        /// </summary>
        public void ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if ((args != null) && (args.SelectedItem != null))
            {
                selectedItem = (PickerListItem)args.SelectedItem;

                UpdateSelectedItemText(selectedItem.DualTaskCode);

                EnableNext = true;
            };
        }

        public List<PickerListItem> ExerciseList
        {
            get { return exerciseList; }
            private set { Set(ref exerciseList, value); }
        }

        /// <summary>
        /// Shows a 1-based position: with CurrentExerciseIndex 2 and 5 exercises, the format
        /// receives 3 and 5.
        /// </summary>
        public string ExerciseCount
        {
            get { return string.Format(CultureInfo.CurrentCulture, AppResources.Training_ExerciseCount, DataService.CurrentExerciseIndex + 1, exerciseCount); }
        }

        public string Instructions
        {
            get { return AppResources.Training_Instructions; }
        }

        public string PickForMeText
        {
            get { return AppResources.Training_PickForMeButton; }
        }

        public string NextButtonText
        {
            get { return AppResources.Training_NextButton; }
        }

        public TrainingViewModel(BranelinRepository repository, TrainingStateMachine stateMachine, IEventService eventService, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnTrainingState += StateMachine_OnTrainingState;
                stateMachine.OnTaskSelectedState += StateMachine_OnTaskSelectedState;
                stateMachine.OnCelebrationState += StateMachine_OnCelebrationState;
                stateMachine.OnPostBlurbState += StateMachine_OnPostBlurbState;

                trainingStateMachine = stateMachine;
            }

            if (repository != null)
            {
                settingsRepository = repository;
            }

            InitGameList();
        }

        /// <summary>
        /// Entry point of each selection pass. It ends by firing exactly one sub-machine event, or,
        /// when the picker is shown, by returning to wait for NextCommand or PickForMeCommand.
        /// </summary>
        private async void StateMachine_OnTrainingState(object sender, bool popView)
        {
            DeviceDisplay.KeepScreenOn = true;

            DataService.HasDemoMode = false;
            DataService.InDemoMode = false;

            var bUseDefaultCountdown = true;

            if (settingsRepository != null)
            {
                // Me?.Id may be null here, and that null is passed as is to the repository.
                var preferences = await settingsRepository.GetPreferencesAsync(DataService.Me?.Id).ConfigureAwait(true);

                if (preferences != null)
                {
                    CountdownTime = preferences.CountdownTime;
                    bUseDefaultCountdown = false;
                }
            }

            if (bUseDefaultCountdown)
            {
                // Falls back to a 7-second countdown when there is no repository or no stored
                // preferences.
                CountdownTime = 7;
            }


			// When no exercises remain to be done, it goes straight to Done without building a
			// list.
			if (!DataService.ExercisesNotDone)
			{
                await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Done).ConfigureAwait(true);
                return;
            }

            exerciseCount = DataService.Me?.RtTrainingLevel?.Exercises?.Count ?? 0;
			ExerciseList = new List<PickerListItem>();

			// Keys are dual task names, so Dictionary.Add requires them to be unique within the
			// exercise.
			if (FeatureFlagsStore.IsAppLoggingVerbose)
			{
				if (DataService.CurrentExercise?.DualTasks is not null)
				{
					// Track the list we present from the back end
					var dict = new Dictionary<string, string>();
					foreach (var gameModel in DataService.CurrentExercise.DualTasks)
					{
						dict.Add(gameModel.Name, gameModel.Type + ":" + gameModel.DualTaskCode);
					}
					dict.Add("USERID", DataService.Me?.Id);
					_eventService.TrackEvent("ExerciseList", dict);
				}
			}

			// On the first day, the event carries day 1 and the 1-based exercise number. On later
			// days it is only sent at the first exercise, with the computed day.
			if (DataService.FirstDayOfTraining)
			{
				Dictionary<string, object> eventMetadata = new()
				{
						{ "Day", 1 },
						{ "Exercise", DataService.CurrentExerciseIndex + 1}

				};
				DependencyService.Get<ICleverTapService>().TrackEvent("Started Training Day", eventMetadata);
			}
			else if (DataService.CurrentExerciseIndex == 0)
			{
				var eventDay = DataService.CalculateTrainingDay();
				DependencyService.Get<ICleverTapService>().TrackEvent("Started Training Day", "Day", eventDay);
			}

			// Walks forward from the current index to the first exercise that still needs playing.
			// Every branch that handles such an exercise returns, so the loop only ends by running
			// past exerciseCount.
			while (DataService.CurrentExerciseIndex < exerciseCount)
            {
                var exercise = DataService.CurrentExercise;
                if (exercise?.DualTasks != null)
                {
                    // Already-attempted exercises advance both the sort and exercise indexes
                    // before the loop re-reads CurrentExercise.
                    if (exercise.IsAttempted is true)
                    {
                        DataService.CurrentSortIndex++;
                        DataService.CurrentExerciseIndex++;
                        continue;
                    }

                    // Only dual tasks whose code starts with a known game prefix go into the list.
                    List<PickerListItem> tmplist = new List<PickerListItem>();
                    foreach (var dualTask in exercise.DualTasks)
                    {
                        if (ValidGame(dualTask.DualTaskCode))
                        {
                            tmplist.Add(new PickerListItem()
                            {
                                Type = dualTask.Type,
                                DualTaskCode = dualTask.DualTaskCode,
                                Name = dualTask.Name
                            });
                        }
                    }

                    // The picker is shown only for two or more playable games; with one or none, a
                    // task is chosen automatically.
                    if (tmplist.Count > 1)
                    {
                        ShowPickerScreen = true;
                    }
                    else
                    {
                        ShowPickerScreen = false;
                    }

                    AnimationCode = exercise.ExerciseCode;
                    
                    // Check-in exercises go to their own states only when their data is loaded.
                    // Otherwise they fall through to the picker or auto-select logic below.
                    if (exercise.ExerciseCode.StartsWith(PhysicalCheckIn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DataService.CheckinExercise != null)
                        {
                            await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Checkins).ConfigureAwait(true);
                            return;
                        }
                    }
                    else if (exercise.ExerciseCode.StartsWith(SurveyCheckIn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Survey data is checked in this order: either form of check-in survey
                        // questions first, then Likert questions.
                        if (DataService.CheckInSurveyQuestions != null || DataService.DynamicCheckinSurveyQuestions != null)
                        {
                            await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.STEADIPlus).ConfigureAwait(true);
                            return;
                        }
                        else if (DataService.LikertSurveyQuestions != null)
                        {
                            await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Likert).ConfigureAwait(true);
                            return;
                        }
                    }

                    if (showPickerScreen)
                    {
                        // Sorted by PickerListItem's default ordering, then trophies are added.
                        // Next stays disabled until the user picks an item.
                        tmplist.Sort();
                        ExerciseList = await AddAnyTrophies(tmplist).ConfigureAwait(true);

                        EnableNext = false;
                        return;
                    }
                    else
                    {
                        // Prefers the first playable game. If none is playable, it takes the
                        // exercise's first raw dual task with an empty name. If the exercise has
                        // no dual tasks at all, it uses a placeholder item.
                        if (tmplist.Count > 0)
                        {
                            selectedItem = tmplist.First();
                        }
                        else
                        {
                            if (DataService.CurrentExercise.DualTasks.Count > 0)
                            {
                                selectedItem = new PickerListItem()
                                {
                                    Type = DataService.CurrentExercise.DualTasks[0].Type,
                                    DualTaskCode = DataService.CurrentExercise.DualTasks[0].DualTaskCode,
                                    Name = string.Empty,
                                };
                            }
                            else if (tmplist.Count <= 0)
                            {
                                selectedItem = new PickerListItem() { Type = "BogusType", DualTaskCode = "BogusTaskCode", Name = string.Empty };
                            }
                        }

                        // CurrentDualTask ends up null when no dual task has exactly the selected
                        // code, as with the placeholder item.
                        DataService.CurrentDualTask = exercise.DualTasks?.FirstOrDefault(x => x.DualTaskCode == selectedItem.DualTaskCode);

                        // Auto-selection bypasses the picker and goes straight to preview.
                        await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.SkipToPreview).ConfigureAwait(true);
                        return;
                    }
                }
                else
                {
                    // An exercise with no dual tasks only advances CurrentSortIndex before the
                    // loop reads CurrentExercise again.
                    DataService.CurrentSortIndex++;
                }
            }

            // Reached when every remaining exercise was skipped.
            await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Done).ConfigureAwait(true);
        }

        /// <summary>
        /// Maps the selected code to a game state by case-insensitive prefix, and the first
        /// matching branch wins. Every prefix in ValidGameList has a branch here. Nothing fires
        /// when the index is already past the last exercise.
        /// </summary>
        private async void StateMachine_OnTaskSelectedState(object sender, EventArgs e)
        {
            if (DataService.CurrentExerciseIndex < DataService.Me.RtTrainingLevel.Exercises.Count)
            {
                if (selectedItem.DualTaskCode.StartsWith(FourQTQualifier, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(ThreeQTQualifier, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeMath, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeOddManOut, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The selected item goes along as the transition argument so the game state
                    // knows which dual task to run.
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Trivia, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeStroop1, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Stroop, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(SingleScreenQualifier, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.SingleScreen, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeShapesBasic, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeShapesAnimals, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeShapesOlympics, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Shapes, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeSites, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeAnimals, StringComparison.InvariantCultureIgnoreCase) ||
                    selectedItem.DualTaskCode.StartsWith(CognitiveTypeOlympics, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Sites, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeSimon, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Simon, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeShapesOddManOut, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.ShapesOddMan, selectedItem).ConfigureAwait(true);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeMatch, StringComparison.InvariantCultureIgnoreCase))
                {
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Match, selectedItem).ConfigureAwait(true);
                }
                else
                {
                    // Codes matching no prefix go to Placeholder, with no argument.
                    await trainingStateMachine.SubMachineStates.Fire(TrainingStateMachine.TrainingStateEvent.Placeholder).ConfigureAwait(true);
                }
            }
        }

        private async void StateMachine_OnCelebrationState(object sender, EventArgs e)
        {
            // The star popup appears only for a finished game. Any other termination code advances
            // directly.
            if (DataService.TerminationCode == TerminationCode.Finished)
            {
                //Calculate the blurb
                int tmpProgress;
                string blurb, text;

                // Progress is rounded to whole tenths and then scaled to a percentage. For 3 of 7,
                // 0.4286×10 = 4.29 rounds to 4, giving FillStar_40.svg. For 1 of 4, 2.5 rounds to
                // even, giving 2 and FillStar_20.svg.
                tmpProgress = (int)Math.Round(((float)DataService.CurrentExerciseIndex / (float)DataService.Me.RtTrainingLevel.Exercises.Count) * 10);

                tmpProgress *= 10;
                blurb = await SVGServices.LoadFromResourceAsync($"RenneDex.Graphics.FillStar_{tmpProgress}.svg").ConfigureAwait(true);

                // Text is chosen in this order: Simon, Match (singular wording when the score is
                // exactly 1), scored games that asked questions, and finally a no-score text.
                if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeSimon, StringComparison.InvariantCultureIgnoreCase))
                {
                    text = string.Format(CultureInfo.CurrentCulture, AppResources.PostExercise_BlurbSimon, DataService.CurrentExerciseIndex, DataService.Me.RtTrainingLevel.Exercises.Count, DataService.CurrentGameScore, DataService.CurrentGameTimeCompleted);
                }
                else if (selectedItem.DualTaskCode.StartsWith(CognitiveTypeMatch, StringComparison.CurrentCultureIgnoreCase))
                {
                    text = String.Format(CultureInfo.CurrentCulture, (DataService.CurrentGameScore == 1) ? AppResources.PostExercise_BlurbMatch : AppResources.PostExercise_BlurbMatch_Plural, DataService.CurrentExerciseIndex, DataService.Me.RtTrainingLevel.Exercises.Count, DataService.CurrentGameScore, DataService.CurrentGameTimeCompleted);
                }
                else if (DataService.CurrentGameQuestionsAsked > 0)
                {
                    text = String.Format(CultureInfo.CurrentCulture, AppResources.PostExercise_Blurb, DataService.CurrentExerciseIndex, DataService.Me.RtTrainingLevel.Exercises.Count, DataService.CurrentGameScore, DataService.CurrentGameQuestionsAsked);
                }
                else
                {
                    text = string.Format(CultureInfo.CurrentCulture, AppResources.PostExercise_BlurbNoScore, DataService.CurrentExerciseIndex, DataService.Me.RtTrainingLevel.Exercises.Count);
                }

                BlurbModel blurbModel = new()
                {
                    Text = text
                };

                // The sub-machine and NextState are handed to the popup instead of being fired
                // here.
                await PopupServices.ShowPopupBlurb(new List<BlurbModel> { blurbModel }, blurb, trainingStateMachine.SubMachineStates, NTAStateEnums.StateEvent.NextState, 0, null, TextAlignment.Center).ConfigureAwait(true);
            }
            else
            {
                await trainingStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }

            // Tracked after either branch, with the termination code's name.
            DependencyService.Get<ICleverTapService>().TrackEvent("Exercise Completed", "TerminationCode", DataService.TerminationCode.ToString());
        }

        /// <summary>
        /// Cloud results are processed first. PreviousState fires only when there are none or when
        /// ProcessCloudResult returns true.
        /// </summary>
        private async void StateMachine_OnPostBlurbState(object sender, EventArgs e)
        {
            bool bProceed = true;
            if (DataService.CloudResults != null)
            {
                bProceed = await ProcessCloudResult(PopupServices, DataService.CloudResults).ConfigureAwait(true);
            }

            if (bProceed)
            {
                await trainingStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
            }
        }

        private void RandomTraining()
        {
            // Random.Next's upper bound is exclusive, so the index falls in 0..Count-1.
            // ExerciseList must be non-empty.
            var randomNumber = new Random().Next(0, ExerciseList.Count);
            selectedItem = ExerciseList.ElementAt(randomNumber);

            UpdateSelectedItemText(selectedItem.DualTaskCode);
        }

        /// <summary>
        /// Rebuilds the list with a check mark on every entry whose code exactly equals
        /// dualTaskCode, and sets CurrentDualTask to that task even if it fails ValidGame. It is
        /// async void and not awaited, so ExerciseList may be replaced after the caller has moved
        /// on.
        /// </summary>
        private async void UpdateSelectedItemText(string dualTaskCode)
        {
            List<PickerListItem> tmplist = new List<PickerListItem>();

            foreach (var dualTask in DataService.CurrentExercise.DualTasks)
            {
                if (dualTask.DualTaskCode == dualTaskCode)
                {
                    DataService.CurrentDualTask = dualTask;
                    tmplist.Add(new PickerListItem()
                    {
                        Type = dualTask.Type,
                        DualTaskCode = dualTask.DualTaskCode,
                        Name = string.Format("✓ {0}", dualTask.Name)
                    });
                }
                else if (ValidGame(dualTask.DualTaskCode))
                {
                    tmplist.Add(new PickerListItem()
                    {
                        Type = dualTask.Type,
                        DualTaskCode = dualTask.DualTaskCode,
                        Name = dualTask.Name
                    });
                }
            }

            tmplist.Sort();
            ExerciseList = await AddAnyTrophies(tmplist).ConfigureAwait(true);
        }

        // The dual-task codes this screen can start a game for (those its picker dispatches on).
        private List<string> ValidGameList { get; } = new List<string>();

        /// <summary>
        /// Must stay in step with the prefixes tested in StateMachine_OnTaskSelectedState; a new
        /// game needs an entry in both places.
        /// </summary>
        private void InitGameList()
        {
            ValidGameList.Clear();
            ValidGameList.AddRange(new[]
            {
                FourQTQualifier, ThreeQTQualifier, CognitiveTypeMath, CognitiveTypeOddManOut, CognitiveTypeStroop1,
                SingleScreenQualifier, CognitiveTypeShapesBasic, CognitiveTypeShapesAnimals, CognitiveTypeShapesOlympics,
                CognitiveTypeSites, CognitiveTypeAnimals, CognitiveTypeOlympics, CognitiveTypeSimon,
                CognitiveTypeShapesOddManOut, CognitiveTypeMatch
            });
        }

        /// <summary>
        /// Case-insensitive prefix match against ValidGameList. A null or empty code is never
        /// valid.
        /// </summary>
        private bool ValidGame(string dualTaskCode)
        {
            if (!string.IsNullOrEmpty(dualTaskCode))
            {
                foreach (var gameCode in ValidGameList)
                {
                    if (dualTaskCode.StartsWith(gameCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only FourQTQualifier items can get a trophy. They get one when a TriviaGameStates entry
        /// with the same code has a completion date or is no longer a first play. Other items pass
        /// through unchanged, in the same order.
        /// </summary>
        private async Task<List<PickerListItem>> AddAnyTrophies(List<PickerListItem> pickerList)
        {
            var trophyImage = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.trophy.svg").ConfigureAwait(true);
            var newList = new List<PickerListItem>();

            foreach (var item in pickerList)
            {
                var ithItem = new PickerListItem();
                ithItem = item;

                if (item.DualTaskCode.StartsWith(FourQTQualifier, StringComparison.InvariantCultureIgnoreCase))
                {
                    var x = DataService.Me.RtTrainingLevel.TriviaGameStates.Where(x => x.Code == item.DualTaskCode && (x.DateCompleted.HasValue || x.IsFirstPlay == false)).FirstOrDefault();
                    if (x != null)
                    {
                        ithItem.Image = trophyImage;
                    }
                }

                newList.Add(ithItem);
            }

            return newList;
        }

        /// <summary>
        /// Called when the countdown circle completes. The Fire result isn't awaited here.
        /// </summary>
        public void OnProgressCircleComplete(object sender, EventArgs e)
        {
            trainingStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing stops the state machine from invoking these handlers, and from keeping
        /// this view model reachable, after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && trainingStateMachine != null)
            {
                trainingStateMachine.OnTrainingState -= StateMachine_OnTrainingState;
                trainingStateMachine.OnTaskSelectedState -= StateMachine_OnTaskSelectedState;
                trainingStateMachine.OnCelebrationState -= StateMachine_OnCelebrationState;
                trainingStateMachine.OnPostBlurbState -= StateMachine_OnPostBlurbState;
            }
        }
    }
}
