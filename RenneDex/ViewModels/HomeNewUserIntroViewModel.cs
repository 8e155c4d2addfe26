/*
 * Drives an onboarding home screen that lists four tasks, each marked with a hollow or filled
 * checkmark. When the state machine raises OnHomeState, the handler fetches the user's
 * training-intro state from the cloud API. It sets four Incomplete flags, and each flag's setter
 * swaps its task's icon, before choosing the header and button texts. Three commands either fire
 * state-machine events or open a reminder-time popup. A shared IsExecuting flag disables all three
 * commands while any of them runs, and disposal unsubscribes from OnHomeState.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Views.Training.Onboarding;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using RenneDex.DataAccess.Models;

namespace RenneDex.ViewModels
{
    public class HomeNewUserIntroViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Set to true only at the end of the OnHomeState handler, on both the failure path and the
        /// success path.
        /// </summary>
        private bool _readyToShow;
        /// <summary>
        /// Embedded resource names of the icons: the hollow one is shown while a task is incomplete
        /// and the filled one once it is done.
        /// </summary>
        const string HollowCheckmarkFilename = "RenneDex.Graphics.Checkmark_Hollow.svg";
        const string FilledCheckmarkFilename = "RenneDex.Graphics.Checkmark_Filled.svg";

        private string _headerText;
        private string _taskHeaderText;

        #region Public Properties
        public bool ReadyToShow
        {
            get => _readyToShow;
            set => Set(ref _readyToShow, value);
        }
        private readonly RenneDex.StateMachine.NewUserIntroStateMachine _stateMachine;

        private readonly IRepository _repository;


        /// <summary>
        /// These controls are assigned from outside. While one is null, its flag setter skips
        /// loading the icon, so the icon is only updated by a later set of that flag.
        /// </summary>
        public SVGControl TaskItemTraining { get; set; }
        public SVGControl TaskItemPersonalization { get; set; }
        public SVGControl TaskItemSetReminderTime { get; set; }
        public SVGControl TaskItemHealthQuestions { get; set; }

        public string HeaderText
        {
            get { return _headerText; }
            set { Set(ref _headerText, value); }
        }

        public string TaskHeaderText
        {
            get { return _taskHeaderText; }
            set { Set(ref _taskHeaderText, value); }
        }

        #region booleans for Items that need to be done
        private bool _day1TrainingIncomplete;
        /// <summary>
        /// The setter loads the icon before storing the value. It then raises change notifications
        /// for RequiredItemsIncomplete and RequiredItemsComplete, because both are computed from
        /// this flag and would otherwise show stale values.
        /// </summary>
        public bool Day1TrainingIncomplete
        {
            get => _day1TrainingIncomplete;
            set
            {
                if (TaskItemTraining != null)
                {
                    SVGServices.LoadImageFromFile(TaskItemTraining, value ? HollowCheckmarkFilename : FilledCheckmarkFilename, Color.Black);
                }
                Set(ref _day1TrainingIncomplete, value);
                NotifyPropertyChanged("RequiredItemsIncomplete");
                NotifyPropertyChanged("RequiredItemsComplete");
            }
        }

        private bool _personalizationIncomplete;
        /// <summary>
        /// Raises the same two notifications as Day1TrainingIncomplete, because this flag also
        /// feeds RequiredItemsIncomplete.
        /// </summary>
        public bool PersonalizationIncomplete
        {
            get => _personalizationIncomplete;
            set
            {
                if (TaskItemPersonalization != null)
                {
                    SVGServices.LoadImageFromFile(TaskItemPersonalization, value ? HollowCheckmarkFilename : FilledCheckmarkFilename, Color.Black);
                }
                Set(ref _personalizationIncomplete, value);
                NotifyPropertyChanged("RequiredItemsIncomplete");
                NotifyPropertyChanged("RequiredItemsComplete");
            }
        }
        private bool _setReminderTimeIncomplete;
        /// <summary>
        /// Unlike the first two flags, this flag does not feed the required-items properties, so it
        /// raises no extra notifications.
        /// </summary>
        public bool SetReminderTimeIncomplete
        {
            get => _setReminderTimeIncomplete;
            set
            {
                if (TaskItemSetReminderTime != null)
                {
                    SVGServices.LoadImageFromFile(TaskItemSetReminderTime, value ? HollowCheckmarkFilename : FilledCheckmarkFilename, Color.Black);
                }
                Set(ref _setReminderTimeIncomplete, value);
            }
        }
        private bool _healthQuestionsIncomplete;
        /// <summary>
        /// After storing the value, the setter re-queries HealthItemCommand, because that command
        /// can execute only while this flag is true.
        /// </summary>
        public bool HealthQuestionsIncomplete
        {
            get => _healthQuestionsIncomplete;
            set
            {
                if (TaskItemHealthQuestions != null)
                {
                    SVGServices.LoadImageFromFile(TaskItemHealthQuestions, value ? HollowCheckmarkFilename : FilledCheckmarkFilename, Color.Black);
                }
                Set(ref _healthQuestionsIncomplete, value);
                (HealthItemCommand as Command)?.ChangeCanExecute();
            }
        }

        #endregion

        #region Automatic properties based on the underlying data
        /// <summary>
        /// Only training and personalization count as required. For example, Day1TrainingIncomplete
        /// false with PersonalizationIncomplete true gives RequiredItemsIncomplete true and
        /// RequiredItemsComplete false.
        /// </summary>
        public bool RequiredItemsIncomplete
        {
            get { return Day1TrainingIncomplete || PersonalizationIncomplete; }
        }
        public bool RequiredItemsComplete
        {
            get { return !RequiredItemsIncomplete; }
        }

        #endregion

        private string _nextButtonText;
        public string NextButtonText
        {
            get { return _nextButtonText; }
            set { Set(ref _nextButtonText, value); }
        }

        //Commands
        private ICommand _nextButtonCommand;
        private ICommand _reminderItemCommand;
        private ICommand _healthItemCommand;

        /// <summary>
        /// The getter creates the command lazily, but the constructor already creates it, so the
        /// getter normally returns that same instance.
        /// </summary>
        public ICommand NextButtonCommand
        {
            get
            {
                if (_nextButtonCommand == null)
                {
                    _nextButtonCommand = new Command(NextButtonTask, () => { return !_isExecuting; });
                }
                return _nextButtonCommand;
            }
        }

        private readonly IEventService _eventService;

        public ICommand ReminderItemCommand
        {
            get
            {
                if (_reminderItemCommand == null)
                {
                    _reminderItemCommand = new Command(ReminderTimeTask, () => { return !_isExecuting; });
                }
                return _reminderItemCommand;
            }
        }

        public ICommand HealthItemCommand
        {
            get
            {
                if (_healthItemCommand == null)
                {
                    _healthItemCommand = new Command(HealthItemTask, () => { return !_isExecuting && HealthQuestionsIncomplete; });
                }
                return _healthItemCommand;
            }
        }
        #endregion

        /// <summary>
        /// Backing field read directly by the three CanExecute lambdas.
        /// </summary>
        bool _isExecuting = false;

        /// <summary>
        /// Writing through this property, rather than to the field, raises ChangeCanExecute on all
        /// three commands so their buttons enable and disable together.
        /// </summary>
        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                (NextButtonCommand as Command)?.ChangeCanExecute();
                (ReminderItemCommand as Command)?.ChangeCanExecute();
                (HealthItemCommand as Command)?.ChangeCanExecute();
            }
        }
        #region Constructor
        public HomeNewUserIntroViewModel(RenneDex.StateMachine.NewUserIntroStateMachine stateMachine,
                                         RenneDex.Services.BranelinCloudAPI branelinCloudApi,
                                         IRepository repository, IEventService eventService)
            : base(branelinCloudApi)
        {
            _eventService = eventService;
            _repository = repository;
            //Make sure the commands are bound early
            _stateMachine = stateMachine;
            // Creating the commands here means the first binding read gets the same instance that
            // later ChangeCanExecute calls target.
            _nextButtonCommand = new Command(NextButtonTask, () => { return !_isExecuting; });
            _reminderItemCommand = new Command(ReminderTimeTask, () => { return !_isExecuting; });
            _healthItemCommand = new Command(HealthItemTask, () => { return !_isExecuting && HealthQuestionsIncomplete; });

            NextButtonText = AppResources.NewUserIntroHome_Continue;
            HeaderText = AppResources.NewUserIntroHome_TitleStart;
            TaskHeaderText = AppResources.NewUserIntroHome_TaskHeaderStart;

            // The handler is removed in Dispose(bool disposing). Until then, the state machine
            // keeps a reference to this view model.
            stateMachine.OnHomeState += StateMachine_OnHomeState;
            _stateMachine = stateMachine;
        }
        #endregion

        /// <summary>
        /// Item1 of the result holds the training-intro state and Item2 holds an error. A null
        /// result, an error, or a null state all take the fallback path below.
        /// </summary>
        private async void StateMachine_OnHomeState(object sender, EventArgs e)
        {
            Tuple<TrainingIntroState, ErrorMessage> result =
                await _cloudApi.GetUserTrainingIntroState(DataService.Token);
            TrainingIntroState trainingIntroState = result?.Item1;

            if (result?.Item2 != null || trainingIntroState == null)
            {
                _eventService.TrackEvent("Failed to retrieve Training introduction status",
                                         new System.Collections.Generic.Dictionary<string, string>
                                         {
                                             {"Message",result?.Item2?.Message
                                                        ?? "No message provided"}
                                         });
                //Revert to defaults
                Day1TrainingIncomplete = false;
                // On failure, the required items count as done and the optional ones as not done.
                // The header and button texts keep their earlier values.
                PersonalizationIncomplete = false;
                // This is a chained assignment: HealthQuestionsIncomplete is set to true first,
                // then SetReminderTimeIncomplete gets the same value.
                SetReminderTimeIncomplete = HealthQuestionsIncomplete = true;

                ReadyToShow = true;
                return;
            }

            Day1TrainingIncomplete = !trainingIntroState.IntroComplete;
            PersonalizationIncomplete = !trainingIntroState.PersonalizeComplete;
            SetReminderTimeIncomplete = !trainingIntroState.NotificationTimeSet;
            HealthQuestionsIncomplete = !trainingIntroState.HealthQuestionsComplete;

            // The header and task header use the start texts while any required item is open, and
            // the complete texts otherwise.
            HeaderText = (Day1TrainingIncomplete || PersonalizationIncomplete) ?
                AppResources.NewUserIntroHome_TitleStart : AppResources.NewUserIntroHome_TitleComplete;

            TaskHeaderText = (Day1TrainingIncomplete || PersonalizationIncomplete) ?
                AppResources.NewUserIntroHome_TaskHeaderStart : AppResources.NewUserIntroHome_TaskHeaderComplete;

            // Skip is shown only when personalization is done and at least one optional task is
            // still open. For example, PersonalizationIncomplete false with
            // SetReminderTimeIncomplete true gives Skip. If personalization is still incomplete,
            // the button shows Continue.
            NextButtonText = !PersonalizationIncomplete &&
                             (SetReminderTimeIncomplete || HealthQuestionsIncomplete)
                                 ? AppResources.NewUserIntroHome_Skip : AppResources.NewUserIntroHome_Continue;

            ReadyToShow = true;

            DependencyService.Get<ICleverTapService>().
                              TrackEvent("Viewed Day 1 Lets Get Started");
        }

        /// <summary>
        /// IsExecuting stays true while the NextState event is awaited, which keeps all three
        /// commands disabled in the meantime.
        /// </summary>
        private async void NextButtonTask()
        {
            IsExecuting = true;
            DependencyService.Get<ICleverTapService>().
                              TrackEvent("Clicked Day 1 Lets Get Started Continue");
            await _stateMachine.SubMachineStates.Fire(
                BranelinShared.NTAStateEnums.StateEvent.NextState);
            IsExecuting = false;
        }

        private async void ReminderTimeTask()
        {
            IsExecuting = true;
            // The popup view is resolved from the container, and its BindingContext is cast to the
            // reminder view model so this method can subscribe to its time-accepted event.
            var setReminderView =
                AutoFacResolver.Resolve<Day1SetReminderView>();

            var viewModel = ((ViewModels.Onboarding.Day1SetReminderViewModel)setReminderView.BindingContext);

            // The handler runs when the user accepts a time, which can happen after this method
            // has already cleared IsExecuting.
            viewModel.OnTimeAcceptedEvent += async (sender, selectedDate) =>
            {
                // Concatenates the hour with a two-digit minute and parses the result. For
                // example, 7:05 gives "705", which becomes 705, and 18:30 gives 1830.
                int militaryTime = Convert.ToInt32(
                                        string.Format("{0}{1:00}",
                                                   selectedDate.Hour,
                                                   selectedDate.Minute));
                DataService.Me.DailyReminder = true;
                DataService.Me.DailyReminderTime = militaryTime;
                DataService.ReminderTime = selectedDate;
                // Steps run in order: update the user profile with the reminder, save the user
                // settings, then rebuild the local notifications from the back end.
                await _cloudApi.
                        UpdateMeAsync(DataService.Me,
                                      DataService.Token,
                                      null,
                                      true,
                                      militaryTime).
                        ConfigureAwait(true);

                await _cloudApi.SetUserSettings(DataService.Token,
                                                ReflectionStuff.SoftwareVersion(),
                                                selectedDate).ConfigureAwait(true);
                await BranelinUtils.UpdateAndSetRemindersFromBackEndAsync
                                  (_repository,
                                   CrossLocalNotifications.Current,
                                   _cloudApi).ConfigureAwait(true);

                //Tracking
                string formattedDate = selectedDate.ToString("t");
                var properties =
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"NewTime",formattedDate}
                    };
                _eventService.TrackEvent("DailyReminderChanged",
                                         properties);

                DependencyService.Get<ICleverTapService>().
                                TrackEvent("Changed Reminder",
                                           new System.Collections.Generic.Dictionary<string, object>
                                           {
                                               {"New Time", formattedDate},
                                               {"On First Day", true }
                                           });

                // The reminder task is marked done before the GoHome event is fired.
                SetReminderTimeIncomplete = false;
                await _stateMachine.SubMachineStates.
                  Fire(RenneDex.StateMachine.NewUserIntroStateMachine.
                        NewUserIntroStateEvents.GoHome);
            };


            // IsExecuting is cleared once the push completes. The time-accepted handler above runs
            // separately, when the popup raises its event.
            await PopupNavigation.Instance.PushAsync(setReminderView);
            IsExecuting = false;
        }

        /// <summary>
        /// Fires StartHealthSurvey. The command is enabled only while HealthQuestionsIncomplete is
        /// true and no other command is running.
        /// </summary>
        private async void HealthItemTask()
        {
            IsExecuting = true;
            await _stateMachine.SubMachineStates.Fire(
                    RenneDex.StateMachine.
                    NewUserIntroStateMachine.
                    NewUserIntroStateEvents.StartHealthSurvey);
            IsExecuting = false;
        }
        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handler is unsubscribed only when disposing is true and a state machine is held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_stateMachine != null)
                {
                    _stateMachine.OnHomeState -= StateMachine_OnHomeState;
                }
            }
        }
        #endregion

    }
}
