/*
 * Holds the application object's shared state. It keeps read-only references to the cloud API,
 * data cache, debug, event, feature-flag, popup and settings services. It also declares public
 * string keys and culture names that other code can match against, and fields for the pages, view
 * models, blurbs and state machine the app works with. The service references and the two id
 * properties are read-only, so they can be assigned only during construction, while the page and
 * view-model fields stay writable and can be replaced at any time. GetDeviceId reads AnonymousId
 * on every access, so both always give the same value.
 */
using System;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using DevExpress.XamarinForms.Editors;
using Flurl.Http;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Models;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Menu;
using RenneDex.ViewModels.Registration;
using RenneDex.ViewModels.Training;
using RenneDex.ViewModels.Training.SitToStand;
using RenneDex.Views;
using RenneDex.Views.Bladder;
using RenneDex.Views.Checkins;
using RenneDex.Views.Commitments;
using RenneDex.Views.Feedback;
using RenneDex.Views.Likert;
using RenneDex.Views.Menu;
using RenneDex.Views.Onboarding;
using RenneDex.Views.Registration;
using RenneDex.Views.STEADIPlus;
using RenneDex.Views.Training;
using RenneDex.Views.Training.Checkins.SitToStand;
using RenneDex.Views.Training.CustomSurvey;
using Plugin.StoreReview;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace RenneDex
{
    public partial class App : Application
    {
        /// <summary>
        /// Read-only: each of these service references can be set only in a constructor or
        /// initializer and never replaced afterwards.
        /// </summary>
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;
        private readonly IEventService _eventService;
        private readonly IFeatureFlagService _featureFlagService;
        private readonly IPopupService _popupService;
        private readonly IRepository _settingsRepository;
        /// <summary>
        /// A bool field with no initializer, so it starts false.
        /// </summary>
        private bool isSkipPicker;

        #region Notification Constants

        /// <summary>
        /// Keys for launch data. Each value equals its constant's name except this one, whose value
        /// reads LaunchedFromNotification, so matching must use the constant and not its name.
        /// Being public const, the values are compiled into any code that uses them.
        /// </summary>
        public const string LaunchFromNotification = "LaunchedFromNotification";
        public const string LaunchDaysSinceLast = "LaunchDaysSinceLast";
        public const string LaunchBalance = "LaunchBalance";
        public const string LaunchBladder = "LaunchBladder";
        public const string LaunchReminders = "LaunchReminders";
        public const string LaunchSharing = "LaunchSharing";
        public const string DeepLink = "DeepLink";

        #endregion

        #region language culture constants

        /// <summary>
        /// Culture names: the first three pair a language with a region, while Swahili is a
        /// language alone with no region part.
        /// </summary>
        public const string English = "en-US";
        public const string NewZealand = "en-NZ";
        public const string Spanish = "es-US";
        public const string Swahili = "sw";

        #endregion


        /// <summary>
        /// Until assigned, holds the PDEFType member with value zero, the default for an enum
        /// field.
        /// </summary>
        private PDEFStateMachine.PDEFType currentPDEFType;

        #region VIEW MODEL DECLARATIONS

        /// <summary>
        /// Not read-only, so each page and view model below can be created or swapped after
        /// construction; until then each is null.
        /// </summary>
        private WelcomeToBranelinView _welcomeToBranelinView;
        private WelcomeToBranelinViewModel _welcomeToBranelinViewModel;
        private RenneDex.Views.Registration.DOBView dobView;
        private DOBViewModel dobViewModel;
        private LaunchpadView _launchpadView;
        private IntroToBranelinView _introToBranelinView;
        private RenneDex.Views.GenericViews.GenericVideoView _howItWorksView;
        private Views.Onboarding.HowItWorksView _howItWorksTextView;
        private RegistrationLongFormView _longFormView;
        private MainMenuView mainMenuView;
        private MainMenuViewModel mainMenuViewModel;
        private BalanceMenuView balanceMenuView;
        private BalanceMenuViewModel balanceMenuViewModel;
        private TimerSettingsView settingsCountdownTimerView;
        private TimerSettingsViewModel _timerSettingsViewModel;
        private DifficultySettingsView settingsGameView;
        private DifficultySettingsViewModel _settingsDifficultyViewModel;
        private LanguageSettingsView settingsLanguageView;
        private LanguageSettingsViewModel settingsLanguageViewModel;
        private AccountDeletionView settingsAccountDeletionView;
        private AccountDeletionViewModel settingsAccountDeletionViewModel;
        private WhatsNewView _whatsNewView;
        private WhatsNewViewModel _whatsNewViewModel;
        private CategoryView categoryView;
        private CategoryViewModel categoryViewModel;
        private GamePickerView gamePickerView;
        private GamePickerViewModel _gamePickerViewModel;
        private CheckinIntroView checkinIntroView;
        private CheckinViewModel checkinViewModel;
        private PDEFView pdefView;
        private PDEFViewModel pdefViewModel;
        private STEADIPlusIntroView steadiPlusIntroView;
        private STEADIPlusViewModel steadiPlusViewModel;
        private LikertIntroView likertIntroView;
        private LikertViewModel likertViewModel;
        private CustomSurveyIntroView customSurveyIntroView;
        private CustomSurveyViewModel customSurveyViewModel;
        private SimonView simonView;
        private SimonViewModel simonViewModel;
        private CelebrationViewModel celebrationViewModel;
        private RefreshViewModel refreshViewModel;
        private BlurbPopupViewModel blurbPopupViewModel;
        private TriviaViewModel triviaViewModel;
        private SurveyTriviaViewModel surveyTriviaViewModel;
        private StroopViewModel stroopViewModel;
        private ShapesViewModel shapesViewModel;
        private ShapesOddManOutViewModel shapesOddManOutViewModel;
        private NameTheImageViewModel nameTheImageViewModel;
        private SingleScreenViewModel singleScreenViewModel;
        private SitToStandViewModel sitToStandViewModel;
        private MatchViewModel matchViewModel;
        private DotsViewModel dotsViewModel;
        private DigitViewModel digitViewModel;
        private FocusPointViewModel focusPointViewModel;

        /// <summary>
        /// Two width and height pairs, each with the width below the height, so both describe a
        /// portrait screen; being private const, they are visible only inside this class.
        /// </summary>
        private const int SmallWidthResolution = 800;
        private const int SmallHeightResolution = 1280;
        private const int HDWidthResolution = 1080;
        private const int HDHeightResolution = 1920;

        private BalanceCommitmentView _balanceCommitmentView;
        private BalanceCommitmentsIntroView _balanceCommitmentsIntroView;
        private BladderCommitmentView _bladderCommitmentView;
        private PelvicTrainingPrimerView _pelvicTrainingPrimerView;
        private PelvicTrainingView _pelvicTrainingView;
        private RenneDex.Views.Onboarding.PracticeFeedbackView _practiceFeedbackView;
        private GotItFeedbackView _gotItFeedbackView;
        private TrainingCompleteView _trainingCompleteView;
        /// <summary>
        /// Typed with IComparable for both states and events, so any comparable type such as an
        /// enum can serve. It is the same machine type BranelinUtils.LaunchEmail takes when it
        /// returns a link as web-view data instead of opening the browser.
        /// </summary>
        private IAsyncStateMachine<IComparable, IComparable> _blurbSubMachineStates;

        #endregion

        #region REGISTRATION VIEWS

        private WelcomeView _welcomeView;

        private NotEligibleView _notEligibleView;

        private BranelinSupportView _branelinSupportView;

        private BranelinSupportView2 _branelinSupportView2;

        private FinalCongratsView _finalCongratsView;

        private ConfirmEmailView _confirmEmailView;

        private RenneDex.Views.Login.LanguageView _languageView;

        private CompanyCodeView _companyCodeView;

        private RenneDex.Views.Login.PrivacyPolicyView _privacyPolicyView;

        private RenneDex.Views.Login.AgreementLinksView _agreementLinksView;

        private BlurbModel _adjustTrainingPromptBlurb;

        private BlurbModel _adjustTrainingAcceptBlurb;

        private BlurbModel _adjustTrainingRejectBlurb;

        /// <summary>
        /// A TaskCompletionSource completes only once: its Task stays pending until a result is
        /// set, and a second SetResult throws, so each new wait needs a fresh instance.
        /// </summary>
        private TaskCompletionSource<bool> blurbsComplete;

        private SitToStandEntryView sitToStandEntryView;

        #endregion

        // Set once by the constructor from the event service's anonymous id (the install's id).
        public string AnonymousId { get; }

        /// <summary>
        /// Reads AnonymousId on each access and holds no value of its own.
        /// </summary>
        public string GetDeviceId => AnonymousId;

        /// <summary>
        /// A get-only auto property, so it can be assigned only in the constructor.
        /// </summary>
        public Guid AnonymousUserCentId { get; }
    }
}
