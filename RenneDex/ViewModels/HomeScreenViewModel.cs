/*
 * Fills the home-screen labels from the data cache and the cloud API, then routes the main button
 * according to today's training state. Init shows an activity popup and runs DetermineHomeMessage
 * first, which also stores _currentSessionStatus and _blurbs from the session service. It then
 * sets the name and level text, fetches the commitment and tally, and marks today on the calendar.
 * NextCommand later switches on that stored status, so a tap before Init takes the default branch.
 * The Executing flag is raised around every command so the bound buttons disable while an action
 * is awaited.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Appccelerate.StateMachine;
using Autofac;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.StateMachine;
using RenneDex.ViewModels.Training.MultiDayTraining;
using RenneDex.Views.Training.MultiDayTraining;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// Handles the navigation to the pages depending on the user details.
    /// </summary>
    public class HomeScreenViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Sub-machine that the commands fire NextState, HowItWorks or BalanceCommitment on. It is
        /// assigned only in the constructor.
        /// </summary>
        private readonly HomeScreenStateMachine _homeScreenStateMachine;
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDebugService _debugService;
        private readonly IBranelinSessionService _sessionService;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        /// <summary>
        /// Written only by DetermineHomeMessage when the training day is 2 or later. On earlier
        /// days it keeps its default NoTraining (0), so the next button then uses the switch's
        /// default branch.
        /// </summary>
        private SessionStatus _currentSessionStatus;

        /// <summary>
        /// Blurbs returned with the session status: element 0 supplies the home message for
        /// FirstTrainingCompleted, and element 1 supplies the learn-more page text.
        /// </summary>
        private List<BlurbModel> _blurbs;

        private bool _executing;

        /// <summary>
        /// Determine if a command is executing.
        /// </summary>
        public bool Executing
        {
            get => _executing;
            set
            {
                // After raising the change, the predicates of NextCommand and ShowHowItWorksVideo
                // are re-evaluated so their buttons follow the !Executing rule at once.
                Set(ref _executing, value);
                (ShowHowItWorksVideo as AsyncCommand)?.ChangeCanExecute();
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
                (EditCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Set from outside, and it must be assigned before Init whenever the user has usage
        /// history, because Init loads that history into it.
        /// </summary>
        public Controls.CalendarView Calendar { get; set; }

        /// <summary>
        /// Bind name to message.
        /// </summary>
        private string nameText;

        public string NameText
        {
            get => nameText;
            set => Set(ref nameText, value);
        }

        /// <summary>
        /// Determines users commitment streak.
        /// </summary>
        private string _commitmentStreak;

        public string CommitmentStreak
        {
            get => _commitmentStreak;
            set => Set(ref _commitmentStreak, value);
        }

        /// <summary>
        /// Determine users commitment streak explanation.
        /// </summary>
        private string _commitmentStreakExplanation;

        public string CommitmentStreakExplanation
        {
            get => _commitmentStreakExplanation;
            set => Set(ref _commitmentStreakExplanation, value);
        }

        /// <summary>
        /// Determine users commitment level.
        /// </summary>
        private string commitmentLevel;

        public string CommitmentLevel
        {
            get => commitmentLevel;
            set => Set(ref commitmentLevel, value);
        }

        /// <summary>
        /// Determines which message is readout.
        /// </summary>
        private string trainingLevelText;

        public string TrainingLevelText
        {
            get => trainingLevelText;
            set => Set(ref trainingLevelText, value);
        }

        /// <summary>
        /// Readout the week label e.g. day/days.
        /// </summary>
        private string weekLabel;

        public string WeekLabel
        {
            get => weekLabel;
            set => Set(ref weekLabel, value);
        }

        /// <summary>
        /// Message text label.
        /// </summary>
        private string messageText;

        public string MessageText
        {
            get => messageText;
            set => Set(ref messageText, value);
        }

        /// <summary>
        /// Set to 1 while the next button is visible and to 2 when it is hidden, so the message can
        /// take over the button's row.
        /// </summary>
        private int messageRowSpan = 1;

        public int MessageRowSpan
        {
            get => messageRowSpan;
            set => Set(ref messageRowSpan, value);
        }
        
        private bool nextVisible;
        public bool NextVisible
        {
            get => nextVisible;
            set => Set(ref nextVisible, value);
        }

        private string _nextText;

        public string NextText
        {
            get => _nextText;
            set => Set(ref _nextText, value);
        }

        /// <summary>
        /// Set true by DetermineHomeMessage whenever a message was produced; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _showMessage;

        public bool ShowMessage
        {
            get => _showMessage;
            set => Set(ref _showMessage, value);
        }

        private string _rightArrow;

        public string RightArrow
        {
            get => _rightArrow;
            set => Set(ref _rightArrow, value);
        }

        /// <summary>
        /// Tap command handler for next button
        /// </summary>
        public ICommand NextCommand { get; }

        /// <summary>
        /// Routes the main button by the status stored during Init: it resumes training, opens the
        /// learn-more page, starts a second session, or falls back to continuing training or
        /// re-login.
        /// </summary>
        private async Task ExecuteNextCommandAsync()
        {
            Executing = true;
            try
            {
            switch (_currentSessionStatus)
            {
                // Resuming the first session only needs the sub-machine advanced to its next
                // state.
                case SessionStatus.FirstTrainingInProgress:
                    await _homeScreenStateMachine.SubMachineStates.Fire(StateEvent.NextState);
                    break;

                case SessionStatus.FirstTrainingCompleted:

                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    { { "screen", "home" }, { "type", "button" }, { "purpose", "get info" }, { "label", "learn more" } });

                    // The page comes from the container, and its view model is taken from its
                    // BindingContext; if that is not a MultiDayLearnMoreViewModel, the ?. calls
                    // skip setting the text.
                    var multiDayLearnMoreView = AutoFacResolver.Resolve<MultiDayLearnMoreView>();
                    var multiDayLearnMoreView_ViewModel = multiDayLearnMoreView.BindingContext as MultiDayLearnMoreViewModel;

                    // Index 1 is read, so at least two blurbs are required; for example, with a
                    // single blurb the default header and text are used instead.
                    if (_blurbs?.Count > 1)
                    {
                        multiDayLearnMoreView_ViewModel?.InitText(_blurbs[1].Subheader, _blurbs[1].Text);
                    }
                    else
                    {
                        multiDayLearnMoreView_ViewModel?.InitText(AppResources.HomeScreen_LearnMoreDefaultHeader, AppResources.HomeScreen_LearnMoreDefaultText); ;
                    }

                    await Application.Current.MainPage.Navigation.PushAsync(multiDayLearnMoreView);
                    break;

                case SessionStatus.FirstTrainingCompletedSkipLearnMore:

                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    { { "screen", "home" }, { "type", "button" }, { "purpose", "start second session" }, { "label", "train a second time today" } });

                    //check if RtTrainingLevel is not null so that Training second session can work
                    if (_dataCache.Me?.RtTrainingLevel == null || _dataCache.BranelinSessionId == Guid.Empty)
                    {
                        await _popupService.ShowActivityPopup();
                        try
                        {
                        // The user profile is refetched with the cached token so the training
                        // level and exercises below are current before the second session starts.
                        await HttpServiceUtils.GetMe(_dataCache.Token);

                        // True only when the refreshed exercise list contains code MES_005; a null
                        // level or list gives false, and then no micro evaluation is fetched.
                        bool microEvalNotSubmitted = _dataCache.Me?.RtTrainingLevel?.Exercises?.Any(x => x.ExerciseCode == "MES_005") == true;
                        if (microEvalNotSubmitted)
                        { 
                            await HttpServiceUtils.GetMicroEval().ConfigureAwait(true);
                        }

                        }
                        finally
                        {
                            await _popupService.HideActivityPopup();
                        }
                    }

                    // If exercises remain, the sub-machine continues training; otherwise the
                    // app-level state machine fires ReLogin.
                    if (_dataCache.ExercisesNotDone)
                    {
                        await _homeScreenStateMachine.SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);
                    }
                    else
                    {
                        await AutoFacResolver.Resolve<BranelinStateMachine>()
                            .Branelin.Fire(StateEvent.ReLogin)
                            .ConfigureAwait(true);
                    }
                    break;

                // Resuming the second session only tracks the tap and advances the sub-machine.
                case SessionStatus.SecondTrainingInProgress:
                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    { { "screen", "home" }, { "type", "button" }, { "purpose", "resume second session" }, {"label", "resume second session" } });

                    //continue to day training
                    await _homeScreenStateMachine.SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);
                    break;

                // Reached for NoTraining, AllTrainingCompleted (where the button is hidden) and
                // for the unset status on early training days. It uses the same rule as the
                // skip-learn-more case: continue training if exercises remain, otherwise re-login.
                default:
                    if (_dataCache.ExercisesNotDone)
                    {
                        await _homeScreenStateMachine.SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);
                    }
                    else
                    {
                        await AutoFacResolver.Resolve<BranelinStateMachine>()
                            .Branelin.Fire(StateEvent.ReLogin)
                            .ConfigureAwait(true);
                    }
                    break;
            }
            }
            finally
            {
                Executing = false;
            }
        }


        /// <summary>
        /// Tap command handler for how it works button
        /// </summary>
        public ICommand ShowHowItWorksVideo { get; }

        /// <summary>
        /// The video state is fired first and the tap is tracked only after the transition's await
        /// completes.
        /// </summary>
        private async Task ExecuteShowHowItWorksCommandAsync()
        {
            Executing = true;

            await _homeScreenStateMachine.SubMachineStates.Fire(HomeScreenStateMachine.HomeScreenStateEvent.HowItWorks);

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    { { "screen", "home" }, { "type", "button" }, { "purpose", "watch video" }, { "label", "am I doing this right" } });
            Executing = false;
        }

        /// <summary>
        /// Tap command handler for calendar edit button
        /// </summary>
        public ICommand EditCommand { get; }

        /// <summary>
        /// Moves the sub-machine to the balance-commitment state; the flag disables the next and
        /// video buttons during the transition.
        /// </summary>
        private async Task ExecuteEditCommitmentCommandAsync()
        {
            Executing = true;
            await _homeScreenStateMachine.SubMachineStates
                .Fire(HomeScreenStateMachine.HomeScreenStateEvent.BalanceCommitment).ConfigureAwait(true);
            Executing = false;
        }

        /// <summary>
        /// Constructor for home screen
        /// </summary>
        /// <param name="stateMachine">State machine</param>
        /// <param name="cloudApi">Cloud API</param>
        /// <param name="dataCache">Data Cache</param>
        /// <param name="debugService">Debug Service</param>
        /// <param name="branelinSessionService">Branelin Session Service</param>
        /// <param name="popupService">Popup Service</param>
        /// <param name="eventService">Event tracking</param>
        public HomeScreenViewModel(HomeScreenStateMachine stateMachine, BranelinCloudAPI cloudApi, IDataCache dataCache, IDebugService debugService, IBranelinSessionService branelinSessionService, IPopupService popupService, IEventService eventService)
        {
            _cloudApi = cloudApi;
            _dataCache = dataCache;
            _debugService = debugService;
            _sessionService = branelinSessionService;
            _popupService = popupService;
            _eventService = eventService;
            // The profile's display name replaces the cached training level only when it is
            // non-empty, so an existing cached value survives a missing profile.
            if (!string.IsNullOrEmpty(dataCache.Me?.RtTrainingLevel?.DisplayName))
            {
                _dataCache.TrainingLevel = dataCache.Me.RtTrainingLevel.DisplayName;
            }

            // The type test is false for null, so a null argument leaves the field unassigned.
            if (stateMachine is HomeScreenStateMachine)
            {
                _homeScreenStateMachine = stateMachine;
            }

            // Both cache indexes are reset to zero each time this view model is built.
            _dataCache.CurrentSortIndex = 0;
            _dataCache.CurrentExerciseIndex = 0;

            // All three commands share the Executing flag, so only one of them can run at a time.
            NextCommand = new AsyncCommand(ExecuteNextCommandAsync, () => !Executing);
            EditCommand = new AsyncCommand(ExecuteEditCommitmentCommandAsync, () => !Executing);
            ShowHowItWorksVideo = new AsyncCommand(ExecuteShowHowItWorksCommandAsync, () => !Executing);

        }

        /// <summary>
        /// Initializes labels
        /// </summary>
        public async Task Init()
        {
            // The popup is hidden after the try/catch, so it also closes when a
            // NullReferenceException is handled.
            await _popupService.ShowActivityPopup(false, false);

            try
            {
                // This must run before the calendar block, which reads the _currentSessionStatus
                // it sets.
                await DetermineHomeMessage();

                TrainingLevelText = _dataCache.TrainingLevel ?? string.Empty;

                // Missing first or last names become empty strings in the formatted resource
                // rather than null.
                NameText = string.Format(CultureInfo.CurrentCulture, AppResources.HomeStandard_Name,
                    _dataCache.Me?.FirstName ?? string.Empty, _dataCache.Me?.LastName ?? string.Empty);

                await GetUserBalanceCommitment();
                await GetBalanceTally();

                // Without usage history, the calendar is left untouched.
                if (_dataCache.Me?.HomeSummary?.UsageHistory != null)
                {
                    Dictionary<DateTime, string> calData =
                        await BranelinUtils.SetUsageHistory(_dataCache.Me.HomeSummary.UsageHistory);

                    // Remove followed by Add replaces any entry for today, and Remove on a missing
                    // key does not throw, so Add never hits a duplicate key. For example, today's
                    // entry from the history becomes "Success".
                    if (_dataCache.FirstDayOfTraining)
                    {
                        calData.Remove(DateTime.Now.Date);
                        calData.Add(DateTime.Now.Date, "Success");
                    }
                    else
                    {
                        // Outside the first day, today is marked only when some session activity
                        // exists. Before training day 2 the status is never computed and stays
                        // NoTraining, so today is not marked then.
                        if (_currentSessionStatus != SessionStatus.NoTraining)
                        {
                            calData.Remove(DateTime.Now.Date);
                            calData.Add(DateTime.Now.Date, "Success");
                        }
                    }

                    Calendar.InitUsageHistory(calData);
                    Calendar.UpdateCalendar(DateTime.Now);
                }
            }
            catch (NullReferenceException e)
            {
                _debugService.TrackError(e, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                await _popupService.DisplayMessage(AppResources.LoginView_ErrorLoginTitle, AppResources.GenericServerError, null, AppResources.Error_NoInternetCancel, false);
            }
            await _popupService.HideActivityPopup();
        }

        /// <summary>
        /// Determine which message to show based on users session
        /// </summary>
        private async Task DetermineHomeMessage()
        {
            // Cleared first so that the ShowMessage check at the end reflects only this call.
            MessageText = string.Empty;

            // From training day 2 on, the server's session status decides the button. Earlier days
            // rely only on the cached ExercisesNotDone and the exercise attempts.
            if (_dataCache.CalculateTrainingDay() >= 2)
            {
                NextVisible = true;
                MessageRowSpan = 1;

                (_currentSessionStatus, _blurbs) = await GetCurrentSessionStatus();

                switch (_currentSessionStatus)
                {
                    case SessionStatus.NoTraining:
                        NextText = AppResources.Train;
                        // TrainingSessionNumber is recorded for the session that the button will
                        // start or resume: 1 for the first, 2 for the second.
                        _dataCache.TrainingSessionNumber = SessionNumber.First;
                        break;

                    case SessionStatus.FirstTrainingInProgress:
                        NextText = AppResources.HomeStandard_Resume;
                        _dataCache.TrainingSessionNumber = SessionNumber.First;
                        break;

                    case SessionStatus.FirstTrainingCompleted:
                        MessageText = _blurbs?.FirstOrDefault()?.Text ?? AppResources.HomeScreen_SecondSessionDefault;
                        NextText = AppResources.LearnMore;
                        _dataCache.TrainingSessionNumber = SessionNumber.Second;
                        break;

                    case SessionStatus.FirstTrainingCompletedSkipLearnMore:
                        NextText = AppResources.HomeScreen_SecondSessionDirect;
                        _dataCache.TrainingSessionNumber = SessionNumber.Second;
                        break;

                    case SessionStatus.SecondTrainingInProgress:
                        NextText = AppResources.HomeScreen_ResumeSession2;
                        _dataCache.TrainingSessionNumber = SessionNumber.Second;
                        break;

                    case SessionStatus.AllTrainingCompleted:
                        MessageText = AppResources.HomeScreen_DoneForToday;
                        NextVisible = false;
                        MessageRowSpan = 2;
                        break;
                }
            }
            else
            {
                if (_dataCache.ExercisesNotDone)
                {
                    // A null profile, level or exercise list counts as nothing attempted (??
                    // true), so the first day then offers a full session.
                    if (_dataCache.FirstDayOfTraining && ((_dataCache.Me?.RtTrainingLevel?.Exercises?.All(x => x.IsAttempted == false)) ?? true))
                    {
                        NextText = AppResources.HomeScreen_TryAFullSession;
                    }
                    else
                    {
                        // Any attempted exercise turns the button into Resume; otherwise it reads
                        // Train.
                        NextText = _dataCache.Me?.RtTrainingLevel?.Exercises?.Any(x => x.IsAttempted == true) == true
                            ? AppResources.HomeStandard_Resume
                            : AppResources.Train;
                    }

                    NextVisible = true;
                    MessageRowSpan = 1;
                }
                else
                {
                    // With no exercises left, the button is hidden and the done message spans both
                    // rows.
                    MessageText = AppResources.HomeScreen_DoneForToday;
                    NextVisible = false;
                    MessageRowSpan = 2;
                }
            }

            if (!string.IsNullOrEmpty(MessageText))
            {
                ShowMessage = true;
            }
        }

        /// <summary>
        /// Maps today's session count to a status. For example, 0 performed with training started
        /// gives FirstTrainingInProgress; 1 of 2 not started with SkipLearnMore false gives
        /// FirstTrainingCompleted; 2 of 2 gives AllTrainingCompleted.
        /// </summary>
        public async Task<(SessionStatus status, List<BlurbModel> blurbModels)> GetCurrentSessionStatus()
        {
            DataAccess.Models.BranelinSession.BranelinSessionStatus status = await _sessionService.GetSessionStatus(_dataCache.Token);
            SessionStatus sessionStatus = SessionStatus.NoTraining;
            // This branch is tested first, so 0 performed yields NoTraining or
            // FirstTrainingInProgress even when the allowed maximum is 0.
            if (status.SessionsPerformedToday == 0)
            {
                //no session performed today
                if (_dataCache.TrainingStarted)
                {
                    sessionStatus = SessionStatus.FirstTrainingInProgress;
                }
                else
                {
                    sessionStatus = SessionStatus.NoTraining;
                }
            }
            else if (status.SessionsPerformedToday < status.MaxSessionsAllowedToday)
            {
                if (_dataCache.TrainingStarted)
                {
                    sessionStatus = SessionStatus.SecondTrainingInProgress;
                }
                else
                {
                    sessionStatus = status.SkipLearnMore
                        ? SessionStatus.FirstTrainingCompletedSkipLearnMore
                        : SessionStatus.FirstTrainingCompleted;
                }
            }
            else if (status.SessionsPerformedToday >= status.MaxSessionsAllowedToday)
            {
                sessionStatus = SessionStatus.AllTrainingCompleted;
            }

            // The blurbs are copied into a new list, which the caller keeps in _blurbs.
            return (sessionStatus, status.BlurbModels.ToList());
        }

        /// <summary>
        /// Gets the balance commitment from the API
        /// </summary>
        private async Task GetUserBalanceCommitment()
        {
            // The settings are fetched with the cached token, and a null result is replaced by a
            // default UserSettings so the checks below still run.
            UserSettings settings = await _cloudApi.GetUserSettings(_dataCache.Token);

            settings ??= new UserSettings();

            // Only exactly 1 uses the singular wording. A null commitment uses the plural wording
            // with 0 through GetValueOrDefault; for example, 3 gives the plural text containing 3.
            if (settings.BalanceTrainingCommitment == 1)
            {
                CommitmentStreakExplanation = string.Format(AppResources.HomeScreen_CommitmentStreakExplanation_Single, settings.BalanceTrainingCommitment.GetValueOrDefault());
            }
            else
            {
                CommitmentStreakExplanation = string.Format(AppResources.HomeScreen_CommitmentStreakExplanation_Multiple, settings.BalanceTrainingCommitment.GetValueOrDefault());
            }

            // The nullable commitment in days is passed as is for conversion to the level label.
            CommitmentLevel = BranelinUtils.ConvertCommitmentDaysToLevel(settings.BalanceTrainingCommitment);
        }

        /// <summary>
        /// Calls API for balance tally and assigns to CommitmentStreak.
        /// </summary>
        private async Task GetBalanceTally()
        {
            // Fetches the tally for the "Balance" category and shows it as the streak number.
            int tally = await _cloudApi.GetUserCommitmentTallyAsync(_dataCache.Token, "Balance");
            CommitmentStreak = tally.ToString();

            // A tally of 1 gets the singular week label; 0 and every other value get the plural
            // one.
            if (tally == 1)
            {
                WeekLabel = AppResources.HomeScreen_WeekLabel_Single;
            }
            else
            {
                WeekLabel = AppResources.HomeScreen_WeekLabel_Plural;
            }
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            // Calls Dispose(true) and then SuppressFinalize, following the standard dispose
            // pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safely dispose of resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Statuses produced by GetCurrentSessionStatus; their numeric values are fixed explicitly,
        /// and NoTraining (0) is the field's default.
        /// </summary>
        public enum SessionStatus
        {
            NoTraining = 0,
            FirstTrainingInProgress = 1,
            FirstTrainingCompleted = 2,
            FirstTrainingCompletedSkipLearnMore = 3,
            SecondTrainingInProgress = 4,
            AllTrainingCompleted = 5,
        }

    }
}
