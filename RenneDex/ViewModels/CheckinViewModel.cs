/*
 * Runs the check-in step of a training session as a view model driven by a check-in state machine.
 * The constructor subscribes handlers to the machine's state events, and each handler fills the
 * bound texts, button layout and images for that screen. User commands fire events back into the
 * machine; one shared executing flag gates all four. In the exercise state a one-second timer
 * counts down the stand-up test and fires the next event when it reaches zero. The save state
 * posts the result to the cloud API, and the done state advances the enclosing category state
 * machine.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Threading;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using Xamarin.Forms;
using RenneDex.BranelinShared;
using System.Threading.Tasks;
using RenneDex.Models.DB;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.Repositories;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.Strings;
using XDevice = Xamarin.Forms.Device;
using RenneDex.Services;
using static RenneDex.ViewModels.Training.TrainingCognitiveViewModel;
using RenneDex.DeviceInterface;
using RenneDex.ViewModels.Training;

namespace RenneDex.ViewModels
{
    public partial class CheckinViewModel
    {
        // ReSharper disable once CognitiveComplexity
        public ICommand NextCommand => nextCommand ?? (nextCommand = new AsyncCommand(NextClickAsync, () => !executing, allowsMultipleExecutions: false));

        /// <summary>
        /// Fires an event for the next screen. On the intro screen, a user with no date of birth in
        /// the cache is sent to the DOB step first; otherwise the machine gets a plain NextState.
        /// </summary>
        private async Task NextClickAsync()
        {
            // Setting executing first makes every command's can-execute predicate return false
            // while the transition is awaited, so a second tap cannot fire another event.
            executing = true;
            UpdateCommandsCanExecute();
            if (currentState == CurrentState.CheckinState &&
                _dataCache.Me?.DateOfBirth == null)
            {
                await checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.DOB);
                executing = false;
                UpdateCommandsCanExecute();
            }
            else
            {
                await checkinStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                executing = false;
                UpdateCommandsCanExecute();
            }
        }

        /// <summary>
        /// Marks the check-in as one the user cannot do. The result reaches the backend as a zero
        /// duration and an EndedByUser termination code.
        /// </summary>
        public ICommand UnableCommand => unableCommand ?? (unableCommand = new AsyncCommand(UnableClickAsync, () => !executing, allowsMultipleExecutions: false));

        private async Task UnableClickAsync()
        {
            executing = true;
            UpdateCommandsCanExecute();
            // Read in OnSaveResultsState, where it resets the remaining time so the posted
            // duration is zero.
            isUserUnable = true;
            if (checkinType == CheckinType.StandUp)
            {
                // The stand-up test has its own unable event; every other type uses the generic
                // one.
                await checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.SitToStandUnable);
            }
            else
            {
                await checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.Unable);
            }
            executing = false;
            UpdateCommandsCanExecute();
        }

        /// <summary>
        /// Ends the running exercise early. The elapsed time so far becomes the posted duration.
        /// </summary>
        public ICommand StopCommand => stopCommand ?? (stopCommand = new AsyncCommand(StopClickAsync, () => !executing, allowsMultipleExecutions: false));

        private async Task StopClickAsync()
        {
            executing = true;
            UpdateCommandsCanExecute();
            isUserStopped = true;
            // The timer is taken and disposed before the state event fires. Only the path that
            // takes it fires SitToStandNext, so the event cannot fire a second time.
            var timer = Interlocked.Exchange(ref exerciseTimer, null);
            if (timer != null)
            {
                timer.Dispose();
            }

            _soundService.PlayGameSound(GameSounds.Stop);

            if (checkinType == CheckinType.StandUp)
            {
                // Same event the timer fires when time runs out, so stopping early and finishing
                // lead to the same next state.
                if (timer != null)
                {
                    await checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.SitToStandNext);
                }
            }
            else
            {
                await checkinStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            executing = false;
            UpdateCommandsCanExecute();
        }

        /// <summary>
        /// Called after every change to executing so each command re-reads its !executing
        /// predicate.
        /// </summary>
        private void UpdateCommandsCanExecute()
        {
            (NextCommand as AsyncCommand)?.ChangeCanExecute();
            (NotTodayCommand as AsyncCommand)?.ChangeCanExecute();
            (UnableCommand as AsyncCommand)?.ChangeCanExecute();
            (StopCommand as AsyncCommand)?.ChangeCanExecute();
        }

        /// <summary>
        /// Embedded resource path read by the SVGControl and PNGControl setters, so it must be set
        /// before the view assigns either control.
        /// </summary>
        public string FileToLoad { get; set; }

        public bool ShowSVG
        {
            get => _showSvg;
            set => Set(ref _showSvg, value);
        }

        public bool ShowPNG
        {
            get => _showPng;
            set => Set(ref _showPng, value);
        }

        /// <summary>
        /// When the view assigns the control, only the SVG is made visible and the image is loaded
        /// from FileToLoad, tinted with the app's branelin_blue resource colour.
        /// </summary>
        public SVGControl SVGControl
        {
            get => svgControl;
            set
            {
                ShowSVG = true;
                ShowPNG = false;
                Set(ref svgControl, value);
                SVGServices.LoadImageFromFile(svgControl, FileToLoad, (Color)Application.Current.Resources["branelin_blue"]);
            }
        }

        /// <summary>
        /// The PNG counterpart of SVGControl. It hides the SVG and loads a thumbnail of FileToLoad
        /// as the image source.
        /// </summary>
        public Image PNGControl
        {
            get => pngControl;
            set
            {
                ShowSVG = false;
                ShowPNG = true;
                Set(ref pngControl, value);
                pngControl.Source = SVGServices.LoadPngThumbnail(FileToLoad);
            }
        }

        /// <summary>
        /// The stopwatch graphic is loaded as soon as the view hands over the control.
        /// </summary>
        public SVGControl ExerciseButton
        {
            get => exerciseButton;
            set 
            {
                Set(ref exerciseButton, value);
                SVGServices.LoadImageFromFile(exerciseButton, "RenneDex.Graphics.stopwatch-white.svg", Color.Blue);
            }
        }

        public string IntroText
        {
            get => introText;
            set => Set(ref introText, value);
        }

        public string HintText
        {
            get => hintText;
            set => Set(ref hintText, value);
        }

        public string UnableText => AppResources.Checkin_UnableButton;

        public string NotTodayButtonText
        {
            get => notTodayButtonText;
            set => Set(ref notTodayButtonText, value);
        }

        public string NextButtonText
        {
            get => nextButtonText;
            set => Set(ref nextButtonText, value);
        }

        public string InstructionsText
        {
            get => instructionsText;
            set => Set(ref instructionsText, value);
        }

        public GridLength InstructionsHeight
        {
            get => instructionsHeight;
            set => Set(ref instructionsHeight, value);
        }

        public GridLength ButtonHeight
        {
            get => buttonHeight;
            set => Set(ref buttonHeight, value);
        }

        public int NextButtonColumn
        {
            get => nextButtonColumn;
            set => Set(ref nextButtonColumn, value);
        }

        public int NextButtonColumnSpan
        {
            get => nextButtonColumnSpan;
            set => Set(ref nextButtonColumnSpan, value);
        }

        public Style NextButtonStyle
        {
            get => nextButtonStyle;
            set => Set(ref nextButtonStyle, value);
        }

        public bool ShowNotTodayButton
        {
            get => showNotTodayButton;
            set => Set(ref showNotTodayButton, value);
        }

        public string StopText => AppResources.Checkin_StopButton;

        /// <summary>
        /// Taken from the user's stored preferences when a repository exists, else 5.
        /// </summary>
        public int CountdownTime { get; internal set; }

        public CheckinType ExerciseType => checkinType;   
    }

    public partial class CheckinViewModel : TrainingCognitiveViewModel, IDisposable
    {
        private CurrentState currentState;
        /// <summary>
        /// Starts at 2; the intro screen sets it again each time it is shown.
        /// </summary>
        private int nextButtonColumnSpan = 2;
        private bool userSkippedCheckin;

        public string AnimationCode => _dataCache.CheckinExercise.ExerciseCode;

        /// <summary>
        /// Lets the user skip the check-in. The flag set here makes the posted result carry
        /// IsSkipped and a SkippedCheckin termination code, unless stopped or unable takes
        /// precedence.
        /// </summary>
        public ICommand NotTodayCommand =>
            notTodayCommand ?? (notTodayCommand = new AsyncCommand(async () =>
            {
                executing = true;
                UpdateCommandsCanExecute();
                userSkippedCheckin = true;
                await checkinStateMachine.SubMachineStates.Fire(
                    CheckinsStateMachine.CheckinsStateEvent.Skip);
                executing = false;
                UpdateCommandsCanExecute();
            },
            () => !executing, allowsMultipleExecutions: false));

        private readonly CheckinsStateMachine checkinStateMachine;

        // Settings
        private readonly BranelinRepository settingsRepository;
        private readonly IDebugService _debugService;
        private CheckinType checkinType = CheckinType.StandUp;
        /// <summary>
        /// System.Threading timer, so its callback runs off the UI thread.
        /// </summary>
        private Timer exerciseTimer;
        /// <summary>
        /// Seconds left in the stand-up test. It starts at the exercise's AssignedTime and goes
        /// down by one each tick.
        /// </summary>
        private int currentTime;
        private bool isUserStopped;
        private bool isUserUnable;
        private bool executing;
        private ICommand nextCommand;
        private ICommand unableCommand;
        private ICommand stopCommand;
        private ICommand notTodayCommand;
        private bool _showSvg;
        private bool _showPng;
        private SVGControl svgControl;
        private Image pngControl;
        private SVGControl exerciseButton;
        private string introText;
        private string hintText;
        private string notTodayButtonText;
        private string nextButtonText;
        private string instructionsText;
        private GridLength instructionsHeight;
        private GridLength buttonHeight;
        private int nextButtonColumn;
        private Style nextButtonStyle; 
        private bool showNotTodayButton;

        /// <summary>
        /// The six handlers are attached only when a state machine is given, and Dispose detaches
        /// the same six.
        /// </summary>
        public CheckinViewModel(CheckinsStateMachine stateMachine, BranelinRepository repository,
            IDataCache dataCache, IDebugService debugService, IEventService eventService, BranelinCloudAPI branelinCloudApi,
            IPopupService popupService, ISoundService soundService) : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;

            // Kickoff the CheckIn StateMachine
            if (stateMachine != null)
            {
                stateMachine.OnSaveResultsState += StateMachine_OnSaveResultsState;
                stateMachine.OnExerciseState += StateMachine_OnExerciseState;
                stateMachine.OnHintState += StateMachine_OnHintState;
                stateMachine.OnPreviewState += StateMachine_OnPreviewState;
                stateMachine.OnCheckinsState += StateMachine_OnCheckinsState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                checkinStateMachine = stateMachine;
            }

            if (repository != null)
            {
                settingsRepository = repository;
            }
        }

        /// <summary>
        /// Sets up the intro screen. It loads the countdown length, picks the check-in type from
        /// the exercise code and builds the intro text.
        /// </summary>
        private async void StateMachine_OnCheckinsState(object sender, EventArgs e)
        {
            currentState = CurrentState.CheckinState;

            Application.Current.Resources.TryGetValue("PrimaryButton", out var theStyle);

            NotTodayButtonText = AppResources.Checkin_NotToday;
            ShowNotTodayButton = true;

            NextButtonStyle = (Style)theStyle;
            NextButtonColumn = 2;
            NextButtonColumnSpan = 2;
            NextButtonText = AppResources.Checkin_Ok;

            _soundService.PlaySound("BranelinMoment.mp3");

            // Get the CountdownTimer
            if (settingsRepository != null)
            {
                // The preferences come from the current user's id, which is null when no user is
                // cached.
                Preferences preferences = await settingsRepository.GetPreferencesAsync(_dataCache.Me?.Id);
                CountdownTime = preferences.CountdownTime;
            }
            else
            {
                CountdownTime = 5;
            }

            // Without a check-in exercise the error is logged and the machine jumps straight to
            // Done, so the type and intro text stay at their previous values.
            if (_dataCache.CheckinExercise == null)
            {
                var data = string.Format(CultureInfo.InvariantCulture, "No Checkin?!?! GUID: " + _dataCache.Me?.Id);
                _debugService.TrackError(new Exception(data));
                // Go straight to the save results screen.  Do not pass Go.
                await checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.Done);
            }
            else
            {
                string typeText;
                if (_dataCache.CheckinExercise.ExerciseCode == PhysicalCheckInStandUp)
                {
                    checkinType = CheckinType.StandUp;
                    typeText = AppResources.Checkin_TypeStandup;
                    // The stand-up layout gives the instructions row five star units and collapses
                    // the button row to zero height.
                    InstructionsHeight = new GridLength(5, GridUnitType.Star);
                    ButtonHeight = new GridLength(0);
                }
                else // Default if we don't have the exercise code
                {
                    checkinType = CheckinType.Other;
                    typeText = AppResources.Checkin_TypeDefault;
                }
                // Each [RET] marker becomes two line breaks. The type text is then put into the
                // {0} slot with the current culture.
                string introInstructions = AppResources.Checkin_IntroText.Replace("[RET]", "\r\n\r\n");
                IntroText = string.Format(CultureInfo.CurrentCulture, introInstructions, typeText);
            }
        }

        private void StateMachine_OnPreviewState(object sender, EventArgs e)
        {
            // The Preview is from the CategoryViewModel so just set the Done Text
            currentState = CurrentState.Other;
            NextButtonText = AppResources.Checkin_NextButton;
        }

        /// <summary>
        /// Builds a bulleted list from the exercise hints. For hints "A" and "B" the loop gives "•
        /// A\r\n\r\n• B\r\n\r\n", and TrimEnd drops the trailing breaks to leave "• A\r\n\r\n• B".
        /// </summary>
        private void StateMachine_OnHintState(object sender, EventArgs e)
        {
            // We're being handed the exercise.
            HintText = "";
            foreach (var hint in _dataCache.CheckinExercise.ExerciseHints)
            {
                HintText += "• " + hint + "\r\n\r\n";
            }
            HintText = HintText.TrimEnd();
            NextButtonText = AppResources.Checkin_StartButton;
        }

        /// <summary>
        /// Starts the exercise. The stop and unable flags are cleared so that a new run does not
        /// carry the last run's outcome into the saved result.
        /// </summary>
        private void StateMachine_OnExerciseState(object sender, EventArgs e)
        {
            // We're being handed the exercise.
            if (checkinType == CheckinType.StandUp)
            {
                // Use the first hint as the instructions
                InstructionsText = _dataCache.CheckinExercise.ExerciseHints[0];
            }

            isUserUnable = false;
            isUserStopped = false;

            if (checkinType == CheckinType.StandUp)
            {
                currentTime = (int)_dataCache.CheckinExercise.AssignedTime;

                // Start the timer
                exerciseTimer = new Timer(OnExerciseTimer, null, 1000, 1000);
            }

            // For a non-stand-up check-in no timer starts, and currentTime keeps whatever value it
            // already held.
            TimerText = string.Format(CultureInfo.InvariantCulture, ":{0:d}", currentTime);
        }

        /// <summary>
        /// Builds the check-in record and posts it. checkinResults is the count passed in by the
        /// state machine and is sent as ActualReps.
        /// </summary>
        private async void StateMachine_OnSaveResultsState(object sender, int checkinResults)
        {
            long actual = 0;
            long actualResult = 0;

            // Only the stand-up test reports numbers; other types post 0 for both reps and
            // duration.
            if (checkinType == CheckinType.StandUp)
            {
                if (isUserUnable)
                    currentTime = (int)_dataCache.CheckinExercise.AssignedTime;

                actual = checkinResults;
                // Duration is the seconds used. With AssignedTime 30, stopping at 12 seconds left
                // gives 18, running out gives 30, and an unable user gives 0 because currentTime
                // was reset just above.
                actualResult = _dataCache.CheckinExercise.AssignedTime - currentTime;
            }

            await _popupService.ShowActivityPopup(false, false);

            var branelinPartCheckin = new BranelinSessionCheckIn()
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty,
                ActivityAt = DateTimeOffset.Now,
                ActualReps = (int?)actual,
                ActualDuration = (int?)actualResult,
                CheckInCode = _dataCache.CheckinExercise.ExerciseCode,
                IsSkipped = userSkippedCheckin,
                TerminationCode = CurrentTriviaStats.TerminationCode
            };

            // The code taken from CurrentTriviaStats is always overwritten here. Stopped or unable
            // wins over skipped, and skipped wins over completed.
            if (isUserStopped || isUserUnable) //set termination code so backend knows if user stopped standup
                branelinPartCheckin.TerminationCode = TerminationCode.EndedByUser;
            else if (userSkippedCheckin) // If the user skipped the checkin, log SkippedCheckin to Session.TerminateationCode
                branelinPartCheckin.TerminationCode = TerminationCode.SkippedCheckin;
            else
                branelinPartCheckin.TerminationCode = TerminationCode.UserCompleted;

            // The session moves on and the blurbs are stored right after the post returns. With a
            // null response the blurb fields are set to null.
            var response = await _cloudApi.PostCheckInAsync(_dataCache.Token, branelinPartCheckin);

            this.NextSessionPart();
            _dataCache.UpcomingBlurbs = response?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;

            await _popupService.HideActivityPopup();

            // Advances the check-in machine only after the activity popup is hidden.
            await checkinStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Hands control back to the category-level state machine, which is resolved from the
        /// container when this runs.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            var categoryStateMachine = AutoFacResolver
                                        .Resolve<CategoryStateMachine>();
            await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Called when the view's progress circle finishes. The event is fired without awaiting its
        /// completion.
        /// </summary>
        public void OnProgressCircleComplete(object sender, EventArgs e)
        {
            checkinStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }

        /// <summary>
        /// Ticks once a second on a timer thread and updates TimerText each time. At zero it stops
        /// the timer, plays the ding and fires SitToStandNext.
        /// </summary>
        private void OnExerciseTimer(object state)
        {
            if (checkinType == CheckinType.StandUp)
            {             
                currentTime--;
                TimerText = string.Format(CultureInfo.InvariantCulture, ":{0:d}", currentTime);
                // Using <= 0 rather than == 0 still catches a count that has already gone below
                // zero.
                if (currentTime <= 0)
                {
                    // We need to stop and restart the State Machine
                    var timer = Interlocked.Exchange(ref exerciseTimer, null);
                    if (timer == null)
                    {
                        return;
                    }
                    timer.Dispose();

                    _soundService.PlayGameSound(GameSounds.Ding);

                    // The state machine event is sent to the main thread because its handlers
                    // change bound properties and UI-driven state.
                    XDevice.BeginInvokeOnMainThread(() =>
                    {
                        checkinStateMachine.SubMachineStates.Fire(CheckinsStateMachine.CheckinsStateEvent.SitToStandNext);
                    });
                }
            }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the countdown and detaches the six handlers added in the constructor, so the
        /// machine no longer calls into this view model.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing && checkinStateMachine != null)
            {
                if (exerciseTimer != null)
                {
                    exerciseTimer.Dispose();
                    exerciseTimer = null;
                }
                checkinStateMachine.OnSaveResultsState -= StateMachine_OnSaveResultsState;
                checkinStateMachine.OnExerciseState -= StateMachine_OnExerciseState;
                checkinStateMachine.OnHintState -= StateMachine_OnHintState;
                checkinStateMachine.OnPreviewState -= StateMachine_OnPreviewState;
                checkinStateMachine.OnCheckinsState -= StateMachine_OnCheckinsState;
                checkinStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
        #endregion

        /// <summary>
        /// Chosen in OnCheckinsState from the exercise code. StandUp turns on the timer, the
        /// instructions layout and reps and duration reporting.
        /// </summary>
        public enum CheckinType
        {
            StandUp,
            Other
        }

        /// <summary>
        /// Lets NextClickAsync tell the intro screen, where the date-of-birth check applies, from
        /// every later screen.
        /// </summary>
        private enum CurrentState
        {
            CheckinState,
            Other
        }
    }
}
