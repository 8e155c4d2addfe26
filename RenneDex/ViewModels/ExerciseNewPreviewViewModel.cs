/*
 * Prepares the instruction screen shown before an exercise. LoadAnimation fills the title, hint,
 * rationale and difficulty texts from an exercise. It then fills the SVG control by trying the
 * local database, then the cloud, then the exercise's static image or an older cached animation,
 * and reports a missing animation when nothing fits. The view must assign SvgControl and
 * ScrollView, and SetStateMachineStates must supply the sub-machine, before LoadAnimation,
 * ReplayAnimation or the OK command run. The OK command fires the tutorial event in demo mode and
 * otherwise the next-state event carrying the loaded exercise, with the private Executing flag
 * disabling the command meanwhile.
 */
using Appccelerate.StateMachine;
using Newtonsoft.Json;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.DB;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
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
    public class ExerciseNewPreviewViewModel : ViewModel
    {

        #region instance variables
        private IAsyncStateMachine<IComparable, IComparable> _subMachineStates;
        private readonly BranelinRepository _branelinRepository;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        private readonly IPopupService _popupService;
        private readonly IDebugService _debugService;
        /// <summary>
        /// Exercise chosen by LoadAnimation; the OK command passes it along with NextState.
        /// </summary>
        private Exercise _exercise;

        private bool _executing;
        private bool _showView;
        private string _exerciseTitle;
        private string _balanceRationale;
        private IReadOnlyList<LocalizedTextComponent> _instructionComponents;
        private IReadOnlyList<LocalizedTextComponent> _difficultyAdjustComponents;

        /// <summary>
        /// Setting it makes OkCommand re-query CanExecute, which is false while the flag is set.
        /// </summary>
        private bool Executing
        {
            get => _executing;
            set
            {
                _executing = value;
                (OkCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        #endregion

        #region commands

        public ICommand OkCommand { get; set; }

        public async Task ExecuteOkCommandAsync()
        {
            Executing = true;

            // Demo mode goes to the tutorial and does not pass the exercise.
            if (_dataCache.HasDemoMode)
            {
                await _subMachineStates.Fire(NTAStateEnums.StateEvent.Tutorial);
            }
            else
            {
                await _subMachineStates.Fire(NTAStateEnums.StateEvent.NextState, _exercise);
            }

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                ["screen"] = "exercise instruction",
                ["type"] = "button",
                ["purpose"] = "begin training",
                ["label"] = "continue to training",
            });

            // Cleared only after the transition and tracking, so the button stays disabled across
            // the whole await.
            Executing = false;
        }

        #endregion

        #region properties

        /// <summary>
        /// Assigned from the view; LoadAnimation and ReplayAnimation use it without a null check.
        /// </summary>
        public Controls.SVGControl SvgControl { get; set; }
        public Controls.BranelinScrollView ScrollView { get; set; }

        public bool ShowView
        {
            get => _showView;
            set => Set(ref _showView, value);
        }

        public string ExerciseTitle
        {
            get => _exerciseTitle;
            set => Set(ref _exerciseTitle, value);
        }

        public string BalanceRationale
        {
            get => _balanceRationale;
            set => Set(ref _balanceRationale, value);
        }

        public IReadOnlyList<LocalizedTextComponent> InstructionComponents
        {
            get => _instructionComponents;
            set => Set(ref _instructionComponents, value);
        }

        public IReadOnlyList<LocalizedTextComponent> DifficultyAdjustComponents
        {
            get => _difficultyAdjustComponents;
            set => Set(ref _difficultyAdjustComponents, value);
        }

        #endregion

        #region methods

        public ExerciseNewPreviewViewModel(BranelinRepository branelinRepository, BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache, IEventService eventService, IPopupService popupService, IDebugService debugService)
        {
            _branelinRepository = branelinRepository;
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _eventService = eventService;
            _popupService = popupService;
            _debugService = debugService;

            OkCommand = new AsyncCommand(ExecuteOkCommandAsync, () => !Executing);
        }

        public void SetStateMachineStates(IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            // A null argument is ignored, keeping any sub-machine set earlier.
            if (subMachineStates != null)
            {
                _subMachineStates = subMachineStates;
            }
        }

        public void ReplayAnimation()
        {
            // Rewinds to the first frame before playing, so playback starts from the beginning.
            SvgControl.FirstFrame();
            SvgControl.PlayAnimation();
        }

        public async void LoadAnimation(string exerciseCode, Exercise exerciseToUse = null)
        {
            // An explicit exercise wins over the cached current one; with neither, the method
            // returns before anything is filled and ShowView is not set.
            _exercise = exerciseToUse ?? _dataCache.CurrentExercise;
            if (_exercise == null)
            {
                return;
            }

            // An empty code falls back to the exercise's own code, which is then used for the
            // database, cloud and error lookups.
            if (string.IsNullOrEmpty(exerciseCode))
            {
                exerciseCode = _exercise.ExerciseCode;
            }

            // populate text
            ExerciseTitle = _exercise.DisplayName;
            // Empty hints are dropped; each remaining hint becomes one tip-styled paragraph.
            InstructionComponents = _exercise.ExerciseHints
                .Where(hint => !string.IsNullOrEmpty(hint))
                .Select(hint => new LocalizedTextComponent { Text = hint, Style = ParagraphStyle.Tip })
                .ToList();
            // Only a non-empty rationale is assigned, so an empty one leaves any previous value in
            // place.
            if (!string.IsNullOrEmpty(_exercise.BalanceRationale))
            {
                BalanceRationale = _exercise.BalanceRationale;
            }

            // Ends with zero, one or two paragraphs, the easier hint first, each formatted into
            // its resource sentence.
            var diffAdjustComps = new List<LocalizedTextComponent>();
            if (!string.IsNullOrEmpty(_exercise.HintEasier))
            {
                diffAdjustComps.Add(new LocalizedTextComponent
                {
                    Text = string.Format(AppResources.EasierHint_Body, _exercise.HintEasier),
                    Style = ParagraphStyle.Normal
                });
            }

            if (!string.IsNullOrEmpty(_exercise.HintHarder))
            {
                diffAdjustComps.Add(new LocalizedTextComponent
                {
                    Text = string.Format(AppResources.HarderHint_Body, _exercise.HintHarder),
                    Style = ParagraphStyle.Normal
                });
            }

            DifficultyAdjustComponents = diffAdjustComps;

            var bShowError = false;
            var failedToLoad = false;

            // Fetch animation from DB if available or fallback onto online service

            var response = await Services.SVGServices.LoadAnimationFromDbAsync(SvgControl, exerciseCode, _branelinRepository, _exercise.SvgVersion ?? 0);

            // Only a missing or outdated database entry triggers the cloud fetch; any other
            // failure reason skips it and leaves failedToLoad false, so none of the fallbacks
            // below run.
            if (!response.Loaded && (response.ReasonCode == SVGServices.ReasonCode.NewerAvailable || response.ReasonCode == SVGServices.ReasonCode.NotFound))
            {
                // The activity popup covers the network call and is hidden again after success, an
                // empty reply or a parse failure alike.
                await _popupService.ShowActivityPopup(false, false);

                // Exercise was not in the DB or is outdated, retrieve it from cloud
                var jsonResult = await _cloudApi.GetExerciseMedia(_dataCache.Token, exerciseCode);

                if (!string.IsNullOrEmpty(jsonResult))
                {
                    try
                    {
                        // The cloud reply is expected to be a JSON list of strings; any parse or
                        // load exception marks the load as failed.
                        var animationList = JsonConvert.DeserializeObject<List<string>>(jsonResult);
                        SVGServices.LoadAnimation(SvgControl, animationList, (Color)Application.Current.Resources["branelin_blue"]);

                        // The exercise's SvgVersion is preferred when present, and the raw JSON is
                        // stored so a later load can come from the database.
                        response.Animations.SvgVersion = _exercise.SvgVersion ?? response.Animations.SvgVersion;
                        response.Animations.Animation = jsonResult;
                        _branelinRepository.InsertOrUpdateAnimationAsync(response.Animations);
                    }
                    catch (Exception)
                    {
                        failedToLoad = true;
                    }
                }
                else
                {
                    failedToLoad = true;
                }

                await _popupService.HideActivityPopup();
            }
            // Only a NotFound entry uses the static image; if the exercise has no SvgImage either,
            // the missing-animation report is raised below.
            if (failedToLoad && response.ReasonCode == SVGServices.ReasonCode.NotFound)
            {
                if (!string.IsNullOrEmpty(_exercise.SvgImage))
                {
                    SVGServices.LoadImage(SvgControl, _exercise.SvgImage, (Color) Application.Current.Resources["branelin_blue"]);
                }
                else
                {
                    bShowError = true;
                }
            }

            if(failedToLoad)
            {
                // Failed to either retrieve from cloud or convert the animation from DB

                // If animations exist in the DB, this is not the first launch after the install
                // Workaround to show the most up-to-date animation available. It could be the already cached one from DB.
                // Otherwise, this is the first launch after the install so the user must have a network connection to retrieve
                // the animations from the cloud.
                if (!string.IsNullOrEmpty(response.Animations?.Animation))
                {
                    var animations = JsonConvert.DeserializeObject<List<string>>(response.Animations.Animation);

                    // A JSON null stored in the record deserializes to null and is skipped.
                    if (animations != null)
                    {
                        SVGServices.LoadAnimation(SvgControl, animations, (Color)Application.Current.Resources["branelin_blue"]);
                    }
                }
            }

            if (bShowError)
            {
                // On a test server the user sees a message naming the exercise code and current
                // sort index; elsewhere the miss is only logged through the debug service.
                if (HttpServiceUtils.IsTestServer)
                {
                    string messageText = string.Format(CultureInfo.InvariantCulture, AppResources.Training_MissingExerciseMessage, exerciseCode, _dataCache.CurrentSortIndex);
                    // Resolves a popup service from the container here instead of using the
                    // injected one.
                    IPopupService popupService = AutoFacResolver.Resolve<IPopupService>();
                    await popupService.DisplayMessage(AppResources.Training_MissingExerciseTitle, messageText, AppResources.Training_MissingExerciseOk);
                }
                else
                {
                    _debugService.TrackEvent("Missing Animation", new Dictionary<string, string>()
                    {
                        { "Exercise Code", exerciseCode }
                    });
                }
            }

            // Runs whether or not any animation or image was loaded.
            if (!_exercise.IsPositionStatic)
                SvgControl.LoopAnimation();

            // The view is revealed only after every loading path and error report has finished.
            ShowView = true;
            ScrollView.ForceUpdate(0);
        }

        #endregion

    }
}
