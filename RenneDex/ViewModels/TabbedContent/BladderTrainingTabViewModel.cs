/*
 * Backs the bladder-training tab. Init first asks the cloud API for the user's commitment status
 * and stores it on the home-screen state machine. If the user is not committed, it fires
 * CheckCommitment on that machine and stops. Otherwise it loads the training summary, the
 * commitment tally, the user's name and the usage calendar, and builds the first-session progress
 * steps. NextCommand either pushes the first-time instructions page or fetches a training session,
 * copies it into the data cache and starts the training state machine. The view must assign
 * Calendar before Init reaches the usage history.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.Models.BuiltIn;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using RenneDex.Views.Bladder;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RenneDex.ViewModels.TabbedContent
{
    public class BladderTrainingTabViewModel : ViewModel
    {
        private readonly IPopupService _popupService;
        private readonly DataAccess.Services.IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly BladderHomeScreenStateMachine _bladderHomeScreenStateMachine;
        /// <summary>
        /// Built only by InitializeInitialProgress, so it stays null unless a first session has
        /// been detected.
        /// </summary>
        private IReadOnlyList<ProgressItem<ProgressDetailItem>> _progressItems;
        private bool _isFirstSession;
        private bool _isFirstTimeInstructionsComplete;
        private string _nameText;
        private string _commitmentStreak;
        private string _commitmentStreakExplanation;
        private string _commitmentLevel;
        private string _weekLabel;
        private bool _isLoading;

        public ICommand NextCommand { get; private set; }
        public ICommand HowItWorksCommand { get; private set; }
        public ICommand EditCommitmentCommand { get; }

        public bool IsFirstSession
        {
            get => _isFirstSession;
            set => Set(ref _isFirstSession, value);
        }

        public bool IsFirstTimeInstructionsComplete
        {
            get => _isFirstTimeInstructionsComplete;
            set => Set(ref _isFirstTimeInstructionsComplete, value);
        }

        public IReadOnlyList<ProgressItem<ProgressDetailItem>> ProgressItems
        {
            get => _progressItems;
            set => Set(ref _progressItems, value);
        }

        public CalendarView Calendar { get; set; }

        public string NameText
        {
            get => _nameText;
            set => Set(ref _nameText, value);
        }

        public string CommitmentStreak
        {
            get => _commitmentStreak;
            set => Set(ref _commitmentStreak, value);
        }

        public string CommitmentStreakExplanation
        {
            get => _commitmentStreakExplanation;
            set => Set(ref _commitmentStreakExplanation, value);
        }

        public string CommitmentLevel
        {
            get => _commitmentLevel;
            set => Set(ref _commitmentLevel, value);
        }

        public string WeekLabel
        {
            get => _weekLabel;
            set => Set(ref _weekLabel, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => Set(ref _isLoading, value);
        }

        /// <summary>
        /// Every exit path, including both early returns and any exception, passes through the
        /// finally block. That block clears IsLoading and hides the activity popup shown at the
        /// start.
        /// </summary>
        public async Task Init()
        {
            IsLoading = true;

            try
            {
                await _popupService.ShowActivityPopup(false, false);

                // Determine if commitment exists
                _bladderHomeScreenStateMachine.CommitmentStatus = await _cloudApi.GetCommitmentStatusAsync(_dataCache.Token, "Bladder");

                // The status is written to the state machine before CheckCommitment fires. Any
                // status other than Commited ends loading here, so the name, streak and calendar
                // are left unset.
                if (_bladderHomeScreenStateMachine.CommitmentStatus != DataAccess.Enums.CommitmentStatus.Commited)
                {
                    await _bladderHomeScreenStateMachine.SubMachineStates.Fire(BladderHomeScreenStateMachine.HomeScreenStateEvent.CheckCommitment);
                    return;
                }

                var homeSummary = await _cloudApi.GetProgramTrainingSummary(_dataCache.Token);
                // DisplayUserBladderCommitment sets CommitmentLevel again below from the same
                // value.
                CommitmentLevel = BranelinUtils.ConvertCommitmentDaysToLevel(homeSummary.Commitment);
                // A missing user or missing name parts become empty strings, so the format call
                // never receives null arguments.
                NameText = string.Format(
                    CultureInfo.CurrentCulture,
                    AppResources.HomeStandard_Name,
                    (_dataCache.Me?.FirstName ?? string.Empty),
                    (_dataCache.Me?.LastName ?? string.Empty));
                await GetBladderTally();
                DisplayUserBladderCommitment(homeSummary.Commitment);

                // ConfigureAwait(true) resumes on the captured context, so the calendar and bound
                // properties below are updated from that context. A null conversion result fires
                // ReLogin on the app-wide state machine and skips the calendar.
                var convertedUsageHistory = await BranelinUtils.SetUsageHistory(homeSummary.UsageHistory).ConfigureAwait(true);
                if (convertedUsageHistory == null)
                {
                    await AutoFacResolver.Resolve<RenneDex.StateMachine.BranelinStateMachine>().Branelin.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.ReLogin);
                    return;
                }

                Calendar.InitUsageHistory(convertedUsageHistory);
                Calendar.UpdateCalendar(DateTime.Now);
                IsFirstSession = !_dataCache.BladderOnboardingComplete;
                // This must be set before InitializeInitialProgress runs, because the step states
                // are computed from it.
                IsFirstTimeInstructionsComplete = _dataCache.BladderFirstTimeInstructionsComplete;

                if (IsFirstSession)
                    InitializeInitialProgress();
            }
            finally
            {
                IsLoading = false;
                await _popupService.HideActivityPopup();
            }
        }

        /// <summary>
        /// NextCommand is asynchronous. The other two commands are synchronous wrappers that fire
        /// state-machine events without awaiting them.
        /// </summary>
        public BladderTrainingTabViewModel(
            BranelinCloudAPI cloudApi,
            DataAccess.Services.IDataCache dataCache,
            IPopupService popupService,
            BladderHomeScreenStateMachine bladderHomeScreenStateMachine)
        {
            _cloudApi = cloudApi;
            _dataCache = dataCache;
            _popupService = popupService;
            _bladderHomeScreenStateMachine = bladderHomeScreenStateMachine;

            NextCommand = new AsyncCommand(ExecuteNextCommand);
            HowItWorksCommand = new Command(ExecuteHowItWorksCommand);
            EditCommitmentCommand = new Command(ExecuteEditCommitmentCommand);
        }

        /// <summary>
        /// The singular label is chosen only when the tally is exactly 1, so a tally of 0 uses the
        /// plural label.
        /// </summary>
        private async Task GetBladderTally()
        {
            int value = await _cloudApi.GetUserCommitmentTallyAsync(_dataCache.Token, "Bladder");

            CommitmentStreak = value.ToString();

            WeekLabel = value == 1 ?
                AppResources.HomeScreen_WeekLabel_Single :
                AppResources.HomeScreen_WeekLabel_Plural;
        }

        /// <summary>
        /// A null commitment becomes 0 through GetValueOrDefault and takes the multiple-form text.
        /// For example, 1 gives the single text with 1, and 3 gives the multiple text with 3.
        /// </summary>
        private void DisplayUserBladderCommitment(int? commitment)
        {
            if (commitment == 1)
                CommitmentStreakExplanation = string.Format(AppResources.BladderTraining_CommitmentStreakExplanation_Single, commitment.GetValueOrDefault());
            else
                CommitmentStreakExplanation = string.Format(AppResources.BladderTraining_CommitmentStreakExplanation_Multiple, commitment.GetValueOrDefault());

            CommitmentLevel = BranelinUtils.ConvertCommitmentDaysToLevel(commitment);
        }

        /// <summary>
        /// Builds two steps. Before the instructions are complete, the first step is Current and
        /// the second is None. Afterwards, the first is Complete and the second is Current. A new
        /// array is assigned each time, so the setter raises a change notification.
        /// </summary>
        private void InitializeInitialProgress()
        {
            ProgressItems = new[]
            {
                new ProgressItem<ProgressDetailItem>
                {
                    Item = new ProgressDetailItem
                    {
                        Header = AppResources.Bladder_TrainingTab_FindingYourPelvicFloor,
                        Body = AppResources.Bladder_TrainingTab_InstructionsDuration
                    },
                    State = IsFirstTimeInstructionsComplete ? Progress.Complete : Progress.Current
                },
                new ProgressItem<ProgressDetailItem>
                {
                    Item = new ProgressDetailItem
                    {
                        Header = AppResources.Bladder_TrainingTab_GiveItATry,
                        Body = AppResources.Bladder_TrainingTan_FirstTrainingDuration
                    },
                    State = IsFirstTimeInstructionsComplete ? Progress.Current : Progress.None
                },
            };
        }

        /// <summary>
        /// While this is a first session and the instructions are not complete, the command opens
        /// the instructions page. Otherwise it requests a training session and starts training.
        /// </summary>
        private async Task ExecuteNextCommand()
        {
            if (IsFirstSession && !_isFirstTimeInstructionsComplete)
            {
                var firstTrainingInstructionsView = AutoFacResolver.Resolve<FirstTrainingInstructionsView>();
                // The callback is attached before the page is pushed. When the page completes, it
                // marks the instructions done and rebuilds the steps, moving the first step to
                // Complete.
                firstTrainingInstructionsView.ViewModel.FirstTimeInstructionsCompleted = () =>
                {
                    IsFirstTimeInstructionsComplete = true;
                    InitializeInitialProgress();
                };

                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(firstTrainingInstructionsView);
            }
            else
            {
                var session = await _cloudApi.GetBranelinSessionAsync(_dataCache.Token, ReflectionStuff.SoftwareVersion());

                // Returns without any message when no session comes back, the session has no
                // training plan, or it already has a closure disposition.
                if (session?.TrainingPlan == null || session.ClosureDisposition != null)
                    return;

                // Requires _dataCache.Me to be set. The session details are written to the cache
                // before the training state machine starts.
                _dataCache.Me.LatestTraining = DateTimeOffset.Now;
                _dataCache.Me.RtTrainingLevel = session.TrainingPlan;
                _dataCache.BranelinSessionId = session.SessionId;
                _dataCache.BranelinSessionPlanParts = session.PlanParts;
                _dataCache.UpcomingBlurbs = session.PreTrainingBlurbs;

                await AutoFacResolver.Resolve<BladderTrainingStateMachine>().StartMachineAsync();
            }
        }

        private void ExecuteHowItWorksCommand()
        {
            // Fire is not awaited, so the command returns as soon as the event is raised.
            _bladderHomeScreenStateMachine.SubMachineStates.Fire(BladderHomeScreenStateMachine.HomeScreenStateEvent.HowItWorks);
        }

        private void ExecuteEditCommitmentCommand()
        {
            _bladderHomeScreenStateMachine.SubMachineStates.Fire(BladderHomeScreenStateMachine.HomeScreenStateEvent.BladderCommitment);
        }
    }
}
