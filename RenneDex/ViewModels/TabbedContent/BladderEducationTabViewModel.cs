/*
 * Drives the bladder hub education tab: InitAsync fetches an education summary from the cloud API
 * and maps it onto bindable properties for the current course, the next course, a tip, resource
 * tiles and a training encouragement prompt. It also copies the current and next course into the
 * data cache for use elsewhere in the app. The five commands share one IsExecuting flag as their
 * can-execute test. Four of them set that flag while they run. They act by resolving a page or a
 * state machine through AutoFacResolver and pushing the page or firing an event.
 * LaunchCourseCommand reads the summary stored by InitAsync, so InitAsync must have finished
 * first.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using RenneDex.Views.Bladder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.TabbedContent
{
    /// <summary>
    /// View model behind the bladder education tab; InitAsync fills its properties and the commands
    /// navigate away from it.
    /// </summary>
    public class BladderEducationTabViewModel : ViewModel
    {
        readonly BranelinCloudAPI _branelinCloudApi;
        readonly IDataCache _dataCache;
        readonly IEventService _eventService;
        /// <summary>
        /// Backing field for IsExecuting, read by every command's can-execute lambda.
        /// </summary>
        bool _isExecuting;
        /// <summary>
        /// Set only by InitAsync and read by ExecuteLaunchCourseCommandAsync to pick the course
        /// object; it is null until the first InitAsync call returns.
        /// </summary>
        EducationSummary _educationSummary;
        bool _allCoursesComplete;
        bool _anyCoursesComplete;
        bool _currentCourseVisible;

        string _currentCourseSvg;

        /// <summary>
        /// SVG image string for the current course image.
        /// </summary>
        public string CurrentCourseImageSvg { get => _currentCourseSvg; set => Set(ref _currentCourseSvg, value); }

        string _currentCourseState;

        /// <summary>
        /// The state of the current course. e.g. "In Progress", "Next", "Complete"
        /// </summary>
        public string CurrentCourseState { get => _currentCourseState; set => Set(ref _currentCourseState, value); }

        string _currentCourseTitle;

        /// <summary>
        /// The title of the current course.
        /// </summary>
        public string CurrentCourseTitle { get => _currentCourseTitle; set => Set(ref _currentCourseTitle, value); }

        string _currentCourseDescription;

        /// <summary>
        /// The percent complete of the current course. e.g. "2.0%  Complete"
        /// </summary>
        public string CurrentCourseDescription { get => _currentCourseDescription; set => Set(ref _currentCourseDescription, value); }

        /// <summary>
        /// Compared against the launch command's argument to decide between the current and the
        /// next course.
        /// </summary>
        Guid _currentCourseId;

        /// <summary>
        /// The ID of the current course. We need this for resuming the course.
        /// </summary>
        public Guid CurrentCourseId { get => _currentCourseId; set => Set(ref _currentCourseId, value); }

        /// <summary>
        /// Whether the current course is visible or not. We defer visible until we have data ready.
        /// </summary>
        public bool CurrentCourseVisible { get => _currentCourseVisible; set => Set(ref _currentCourseVisible, value); }


        bool _nextCourseVisible;

        /// <summary>
        /// Whether the next course is visible or not. We defer visible until we have data ready.
        /// </summary>
        public bool NextCourseVisible { get => _nextCourseVisible; set => Set(ref _nextCourseVisible, value); }

        string _nextCourseSvg;

        /// <summary>
        /// SVG image data for the next course image.
        /// </summary>
        public string NextCourseImageSvg { get => _nextCourseSvg; set => Set(ref _nextCourseSvg, value); }

        string _nextCourseState;

        /// <summary>
        /// The state of the next course. e.g. "In Progress", "Next", "Complete"
        /// </summary>
        public string NextCourseState { get => _nextCourseState; set => Set(ref _nextCourseState, value); }

        string _nextCourseTitle;

        /// <summary>
        /// The title of the next course.
        /// </summary>
        public string NextCourseTitle { get => _nextCourseTitle; set => Set(ref _nextCourseTitle, value); }

        string _nextCourseDescription;

        /// <summary>
        /// The percent complete of the next course. e.g. "-.-%  Complete"
        /// </summary>
        public string NextCourseDescription { get => _nextCourseDescription; set => Set(ref _nextCourseDescription, value); }

        Guid _nextCourseId;

        string _tipTitle;
        string _tipDescription;

        Guid _tipId;
        public Guid TipId { get => _tipId; set => Set(ref _tipId, value); }

        bool _tipVisible;

        /// <summary>
        /// Whether the tip is visible or not. We defer visible until we have data ready.
        /// </summary>
        public bool TipVisible { get => _tipVisible; set => Set(ref _tipVisible, value); }

        /// <summary>
        /// The education tip title.
        /// </summary>
        public string TipTitle { get => _tipTitle; set => Set(ref _tipTitle, value); }

        /// <summary>
        /// The education tip brief description.
        /// </summary>
        public string TipDescription { get => _tipDescription; set => Set(ref _tipDescription, value); }

        /// <summary>
        /// Replaced only when the summary carries a resource list; otherwise the previous list
        /// stays bound.
        /// </summary>
        IReadOnlyList<ResourceContainer> _resources;
        public IReadOnlyList<ResourceContainer> Resources { get => _resources; set => Set(ref _resources, value); }

        bool _trainingTipVisible;

        /// <summary>
        /// Whether the bladder training encouragement prompt should be shown or not.
        /// </summary>
        public bool TrainingTipVisible { get => _trainingTipVisible; set => Set(ref _trainingTipVisible, value); }

        string _trainingTipBody;

        /// <summary>
        /// The body text of the bladder training encouragement.
        /// </summary>
        public string TrainingTipBody { get => _trainingTipBody; set => Set(ref _trainingTipBody, value); }

        public BladderEducationTabViewModel(BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IEventService eventService)
        {
            _branelinCloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _eventService = eventService;
            // Every can-execute lambda ignores its parameter and only checks IsExecuting, so all
            // five commands are enabled or disabled together.
            LaunchCourseCommand = new AsyncCommand<Guid>(ExecuteLaunchCourseCommandAsync, _ => !IsExecuting);

            ExploreAllTipsCommand = new AsyncCommand(ExecuteExploreAllTipsCommand, _ => !IsExecuting);
            CompletedCoursesCommand = new AsyncCommand(ExecuteCompletedCoursesCommandAsync, _ => !IsExecuting);
            ViewResourceCommand = new AsyncCommand<BladderResourceKind>(ExecuteViewResourceCommandAsync, _ => !IsExecuting);
            GoToTrainingCommand = new AsyncCommand(ExecuteGoToTrainingCommandAsync, _ => !IsExecuting);
        }

        /// <summary>
        /// Resolves a fresh AllTipsView and pushes it onto the main page's navigation stack.
        /// </summary>
        async Task ExecuteExploreAllTipsCommand()
        {
            var page = AutoFacResolver.Resolve<AllTipsView>();

            await Application.Current.MainPage.Navigation.PushAsync(page);
            // Tracked after the push is awaited, so the event is only sent if navigation did not
            // throw.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "bladder hub",
                ["type"] = "text",
                ["purpose"] = "view all quick tips",
                ["label"] = "explore all tips"
            });
        }

        /// <summary>
        /// Command invoked to launch a Bladder Education course.
        /// </summary>
        public ICommand LaunchCourseCommand { get; }

        public ICommand ExploreAllTipsCommand { get; }

        /// <summary>
        /// Command invoked to view completed Bladder Education courses.
        /// </summary>
        public ICommand CompletedCoursesCommand { get; }

        /// <summary>
        /// Command invoked to view a document from the Bladder Education page resources.
        /// </summary>
        public ICommand ViewResourceCommand { get; }

        /// <summary>
        /// Command invoked to navigate to the bladder training page.
        /// </summary>
        public ICommand GoToTrainingCommand { get; }

        /// <summary>
        /// Whether work is currently executing, used to prevent re-entry.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                // The field is written directly rather than through Set, so no property-changed
                // event fires for IsExecuting; each command instead re-queries its can-execute
                // state.
                _isExecuting = value;
                (LaunchCourseCommand as AsyncCommand<Guid>)?.ChangeCanExecute();
                (ExploreAllTipsCommand as AsyncCommand)?.ChangeCanExecute();
                (CompletedCoursesCommand as AsyncCommand)?.ChangeCanExecute();
                (ViewResourceCommand as AsyncCommand<BladderResourceKind>)?.ChangeCanExecute();
                (GoToTrainingCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True only when the summary has neither a current nor a next course.
        /// </summary>
        public bool AllCoursesComplete { get => _allCoursesComplete; set => Set(ref _allCoursesComplete, value); }

        public bool AnyCoursesComplete { get => _anyCoursesComplete; set => Set(ref _anyCoursesComplete, value); }

        /// <summary>
        /// Perform asynchronous initialization.
        /// </summary>
        /// <returns>asynchronous Task</returns>
        public async Task InitAsync()
        {
            // Hides the course and tip sections and disables the commands before the network
            // calls, so stale data is not shown or acted on while loading.
            IsExecuting = true;
            AllCoursesComplete = false;
            CurrentCourseVisible = false;
            NextCourseVisible = false;
            TipVisible = false;

            try
            {
                // Uses the cached auth token; if this call throws, the finally block still
                // re-enables the commands and the exception reaches the caller.
                _educationSummary = await _branelinCloudApi.GetEducationSummaryAsync(_dataCache.Token);

                // Ensure current and next courses are available to other parts of the app.
                _dataCache.CurrentEducationCourse ??= new();
                _dataCache.CurrentEducationCourse.EducationCourse = _educationSummary.CurrentCourse;
                _dataCache.NextEducationCourse = _educationSummary.NextCourse;

                // Shown only while bladder onboarding is incomplete and the program started more
                // than three days ago. Example: a start date five days back is earlier than now
                // minus three days, so the prompt shows; a start two days back does not.
                TrainingTipVisible = !_dataCache.BladderOnboardingComplete && _dataCache.BladderLaunchInfo.ProgramStartDate < DateTime.Now.AddDays(-3);

                if (TrainingTipVisible)
                {
                    TrainingTipBody = AppResources.Bladder_Education_TrainingPrompt_Body;
                    _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
                    {
                        ["screen"] = "bladder training encouragement"
                    });
                }

                // With no current and no next course, both flags are set and the completed-courses
                // request is skipped; otherwise that list is fetched and only its non-emptiness is
                // used.
                if (_educationSummary?.CurrentCourse == null && _educationSummary?.NextCourse == null)
                {
                    AllCoursesComplete = true;
                    AnyCoursesComplete = true;
                }
                else
                {
                    var completedCourses = await _branelinCloudApi.GetCompletedCourses(_dataCache.Token);
                    AnyCoursesComplete = completedCourses.Any();
                }

                // The chained assignment stores the course id both on the view model, for the
                // launch command, and in the data cache.
                if (_educationSummary?.CurrentCourse != null)
                {
                    CurrentCourseVisible = true;
                    CurrentCourseTitle = _educationSummary.CurrentCourse.CourseTitle;
                    _dataCache.CurrentBladderCourseId = CurrentCourseId = _educationSummary.CurrentCourse.Id;
                    // Invariant culture keeps the percentage's number formatting independent of
                    // the device locale.
                    CurrentCourseDescription = string.Format(System.Globalization.CultureInfo.InvariantCulture, AppResources.Bladder_Education_Description, _educationSummary.CurrentCourse.PercentComplete);
                    CurrentCourseState = AppResources.Bladder_Education_InProgress;

                    // The image is fetched only when the course reports one; otherwise the
                    // property keeps its earlier value.
                    if(_educationSummary.CurrentCourse.HasImage)
                    {
                        CurrentCourseImageSvg = await _branelinCloudApi.GetEducationImage(_dataCache.Token, _educationSummary.CurrentCourse.Id);
                    }
                }

                // Mirrors the current-course block, but no id is stored: the launch command treats
                // any id other than the current one as the next course.
                if (_educationSummary?.NextCourse != null)
                {
                    NextCourseVisible = true;
                    NextCourseTitle = _educationSummary.NextCourse.CourseTitle;
                    NextCourseDescription = string.Format(System.Globalization.CultureInfo.InvariantCulture, AppResources.Bladder_Education_Description, _educationSummary.NextCourse.PercentComplete);
                    NextCourseState = AppResources.Bladder_Education_Next;

                    if(_educationSummary.NextCourse.HasImage)
                    {
                        NextCourseImageSvg = await _branelinCloudApi.GetEducationImage(_dataCache.Token, _educationSummary.NextCourse.Id);
                    }
                }

                // The tip id is exposed through TipId for binding.
                if (_educationSummary?.Tip != null)
                {
                    TipVisible = true;
                    TipId = _educationSummary.Tip.Id;
                    TipTitle = _educationSummary.Tip.Title;
                    TipDescription = _educationSummary.Tip.BriefText;
                }

                if (_educationSummary?.Resources != null)
                {
                    var resources = new List<ResourceContainer>();

                    // Builds a new list on each InitAsync call, so entries do not accumulate
                    // across refreshes.
                    foreach (var resource in _educationSummary.Resources)
                    {
                        // Only the two listed kinds produce a tile; any other kind falls through
                        // the switch and is skipped.
                        switch (resource)
                        {
                            case BladderResourceKind.PhysicianLetter:
                            case BladderResourceKind.DrKhannDiary:

                                // Both kinds map to the same tile with ResourceKind
                                // PhysicianLetter, so tapping either opens the same resource.
                                // IsNew is true only for the second case label. A summary listing
                                // both kinds yields two tiles, and each tile loads the embedded
                                // SVG again.
                                resources.Add(new ResourceContainer
                                {
                                    SvgResource = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.talk_to_doctor_tile.svg"),
                                    Text = AppResources.Bladder_Resources_TalkToDoctor,
                                    ResourceKind = BladderResourceKind.PhysicianLetter,
                                    IsNew = resource == BladderResourceKind.DrKhannDiary
                                });
                                break;

                        }
                    }

                    // Assigned once after the loop, so bindings receive a single change
                    // notification.
                    Resources = resources;
                }
            }
            finally
            {
                // Runs on success and failure alike, so the commands are never left disabled by a
                // failed load.
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Command executed to launch a Bladder Education course.
        /// </summary>
        /// <param name="courseId">ID of the course to launch.</param>
        /// <returns>asynchronous Task</returns>
        async Task ExecuteLaunchCourseCommandAsync(Guid courseId)
        {
            IsExecuting = true;

            try
            {
                var stateMachine = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
                // Example: with the current course id X, launching X uses CurrentCourse and any
                // other id uses NextCourse. The state machine is resolved fresh for each launch
                // and given the course before it starts.
                stateMachine.Course = courseId == _currentCourseId ? _educationSummary.CurrentCourse : _educationSummary.NextCourse;
                await stateMachine.StartMachineAsync();
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Does not set IsExecuting; it only fires the CompletedCourses event on the bladder
        /// machine's sub-machine.
        /// </summary>
        async Task ExecuteCompletedCoursesCommandAsync()
        {
            await AutoFacResolver.Resolve<BladderStateMachine>()
                .SubMachineStates
                .Fire(BladderStateMachine.BladderStateEvents.CompletedCourses);
        }

        async Task ExecuteViewResourceCommandAsync(BladderResourceKind resourceKind)
        {
            IsExecuting = true;

            try
            {
                // The selected resource kind is passed as the event's argument.
                await AutoFacResolver.Resolve<BladderHomeScreenStateMachine>()
                    .SubMachineStates
                    .Fire(BladderHomeScreenStateMachine.HomeScreenStateEvent.ViewResource, resourceKind);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        async Task ExecuteGoToTrainingCommandAsync()
        {
            // The tab selection is written to the cache before the event fires, so the new value
            // is already there when the transition runs.
            _dataCache.BladderTabSelected = IDataCache.BladderTabSelection.Training;
            await AutoFacResolver.Resolve<BladderStateMachine>()
                .SubMachineStates
                .Fire(BladderStateMachine.BladderStateEvents.HomeEducation);

            // Tracked only after the transition is awaited.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "bladder training encouragement",
                ["type"] = "button",
                ["purpose"] = "start bladder training"
            });
        }
    }

    /// <summary>
    /// One resource tile in Resources: the SVG markup to draw, its label, the kind passed to
    /// ViewResourceCommand, and whether to mark it as new.
    /// </summary>
    public class ResourceContainer
    {
        public string SvgResource { get; set; }

        public string Text { get; set; }

        public BladderResourceKind ResourceKind { get; set; }

        public bool IsNew { get; set; }
    }
}
