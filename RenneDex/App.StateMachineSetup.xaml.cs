/*
 * Sets up the app at startup. The constructor stores the injected services, loads the XAML and
 * styles, and shows a splash page inside a NavigationPage. It then fixes the anonymous ids and
 * resolves forty-five state machines from AutoFacResolver, attaching App handler methods to each
 * machine's state events. Apart from the splash page, the constructor does no navigation;
 * reactions to flow states arrive through the attached handlers when machines raise events.
 * Finally it resets cached user fields and fires NextState on the Branelin machine, the only Fire
 * call here, so every subscription is in place before any flow begins.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.StateMachine.Bladder;
using RenneDex.StateMachine.Registration;
using RenneDex.DataAccess.Services;
using RenneDex.AppTracking;
using RenneDex.Services;
using RenneDex.Repositories;
using RenneDex.StateMachine;
using RenneDex.Views;
using Xamarin.Essentials;
using RenneDex.Models;
using RenneDex.StateMachine.SessionFeedback;
using Appccelerate.StateMachine;
using RenneDex.DataAccess.Models;
using RenneDex.Utilities;
using RenneDex.StateMachine.Feedback;
using RenneDex.BranelinShared;
using static RenneDex.StateMachine.PDEFStateMachine;

namespace RenneDex
{
    public partial class App
    {
        /// <summary>
        /// The injected services arrive through the constructor and are copied into fields before
        /// anything else runs. InitializeComponent, the splash page and every state event handler
        /// attached below can then read them. The caller must supply all seven; nothing here checks
        /// them for null, so a missing service would only fail later, when a member first uses it.
        /// </summary>
        public App(  IDataCache dataCache, 
                     IDebugService debugService, 
                     IEventService eventService, 
                     BranelinCloudAPI branelinCloudApi, 
                     IFeatureFlagService featureFlagService,
                     IPopupService popupService,
                     IRepository settingsRepository)
        {
            // The field assignments come before InitializeComponent and LoadStyles, so code
            // reached from those calls already sees the services.
            _dataCache = dataCache;
            _debugService = debugService;
            _eventService = eventService;
            _cloudApi = branelinCloudApi;
            _featureFlagService = featureFlagService;
            _popupService = popupService;
            _settingsRepository = settingsRepository;

            // InitializeComponent loads this class's XAML. LoadStyles follows it, so any styles it
            // adds are in place before the first page is built.
            InitializeComponent();
            LoadStyles();

            // The splash view is built after styles are loaded, so it can pick them up. It is
            // wrapped in a NavigationPage so later pages can be pushed onto a navigation stack
            // instead of replacing MainPage each time.
            var splashBackgroundView = AutoFacResolver.Resolve<SplashBackgroundView>();
            Current.MainPage = new NavigationPage(splashBackgroundView);

            // AnonymousId comes from the event service, while AnonymousUserCentId below comes from
            // device preferences; the two are separate values.
            AnonymousId = _eventService.GetServiceId();

            // Anonymous user uuid, generated once and kept in preferences
            if (!Guid.TryParse(Preferences.Get("AnonymousId", null), out Guid tempAnonymousId))
            {
                // This branch runs when the key is missing, because Preferences.Get returns the
                // null default and TryParse fails on null. It also runs when the stored text is
                // not a valid Guid. For example, a stored "abc" fails to parse, and a fresh Guid
                // overwrites it.
                tempAnonymousId = Guid.NewGuid();
                // The Guid is stored as its string form so the TryParse above reads it back on
                // later launches. This keeps the id the same across app starts until preferences
                // are cleared.
                Preferences.Set("AnonymousId", tempAnonymousId.ToString());
            }
            // At this point tempAnonymousId holds either the parsed stored value or the freshly
            // generated and saved one, never an empty Guid from a failed parse.
            AnonymousUserCentId = tempAnonymousId;

            #region SetupStateMachines

            //--------------
            // New App Flow
            //--------------

            // New Registration Flow
            //Mobile - Registration - Blurbs
            var newRegistrationStateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
            // Each machine below is resolved and then subscribed with +=. The local variables go
            // out of scope when the constructor ends, but each machine keeps the App alive through
            // its event delegates, not the other way round. Handlers only run for a machine if
            // that same instance is the one that raises events later. Because += appends,
            // subscribing the same instance twice would run each handler twice per event. This
            // registration machine has fifteen handlers.
            newRegistrationStateMachine.OnInitialState += NewRegistrationStateMachine_OnInitialState;
            newRegistrationStateMachine.OnWelcomeState += NewRegistrationStateMachine_OnWelcomeState;
            newRegistrationStateMachine.OnActivateUserState += NewRegistrationStateMachine_OnActivateUserState;
            newRegistrationStateMachine.OnCompanyCodeViewState += NewRegistrationStateMachine_OnCompanyCodeViewState;
            newRegistrationStateMachine.OnNotEligibleViewState += NewRegistrationStateMachine_OnNotEligibleViewState;
            newRegistrationStateMachine.OnPasswordViewState += NewRegistrationStateMachine_OnPasswordViewState;
            // The save-user state goes to a handler with the SaveRegistrationStateMachine_ prefix.
            // Trace this flow by the event on the left, not by the handler's prefix.
            newRegistrationStateMachine.OnSaveUserState += SaveRegistrationStateMachine_OnSaveUserState;
            newRegistrationStateMachine.OnSupportViewState += NewRegistrationStateMachine_OnSupportViewState;
            newRegistrationStateMachine.OnSupportView2State += NewRegistrationStateMachine_OnSupportView2State;
            newRegistrationStateMachine.OnFinalCongratsViewState += NewRegistrationStateMachine_OnFinalCongratsViewState;
            // Two events here use handler names without the NewRegistrationStateMachine_On
            // pattern: OnLongFormViewState goes to NewStateMachine_OnLongFormViewState, and
            // OnLanguageSelectViewState goes to NewRegistrationStateMachine_LanguageView.
            newRegistrationStateMachine.OnLongFormViewState += NewStateMachine_OnLongFormViewState;
            newRegistrationStateMachine.OnLanguageSelectViewState += NewRegistrationStateMachine_LanguageView;
            newRegistrationStateMachine.OnGeneralInfoViewState += NewRegistrationStateMachine_OnGeneralInfoViewState;
            newRegistrationStateMachine.OnPrivacyPolicyViewState += NewRegistrationStateMachine_OnPrivacyPolicyViewState;
            newRegistrationStateMachine.OnAgreementLinksViewState += NewRegistrationStateMachine_OnAgreementLinksViewState;


            //Mobile - Registration - External Registration
            var externalRegistrationStateMachine = AutoFacResolver.Resolve<ExternalRegistrationStateMachine>();
            // The external registration machine gets four handlers: password, date of birth, email
            // confirmation and congrats. No initial or done handler is attached to it here.
            externalRegistrationStateMachine.OnGeneratePasswordState += ExternalRegistrationStateMachine_CreatePassword;
            externalRegistrationStateMachine.OnConfirmDateOfBirthState += ExternalRegistrationStateMachine_ConfirmDateOfBirth;
            externalRegistrationStateMachine.OnConfirmEmailState += ExternalRegistrationStateMachine_OnConfirmEmailState;
            externalRegistrationStateMachine.OnCongratsState += ExternalRegistrationStateMachine_OnCongratsState;

            //Mobile - Login/Registration
            var loginStateMachine = AutoFacResolver.Resolve<LoginStateMachine>();
            // The login machine has six handlers. OnNextStateMachine is the event through which
            // this flow reports a hand-off, and OnTandCState is subscribed alongside the separate
            // T and C machine further down.
            loginStateMachine.OnInitialState += LoginStateMachine_OnInitialState;
            loginStateMachine.OnEmail += LoginStateMachine_OnEmail;
            loginStateMachine.OnPassword += LoginStateMachine_OnPassword;
            loginStateMachine.OnNextStateMachine += LoginStateMachine_OnNextStateMachine;
            loginStateMachine.OnDoneState += LoginStateMachine_OnDoneState;
            loginStateMachine.OnTandCState += LoginStateMachine_OnTandCState;


            //Mobile - Refresh
            var refreshStateMachine = AutoFacResolver.Resolve<RefreshStateMachine>();
            // The refresh machine has only its initial and done events handled here.
            refreshStateMachine.OnInitialState += RefreshStateMachine_OnInitialState;
            refreshStateMachine.OnDoneState += RefreshStateMachine_OnDoneState;

            //Mobile - Daily Reminders
            var remindersStateMachine = AutoFacResolver.Resolve<RemindersStateMachine>();
            // The reminders machine has four handlers. The notification-setting event goes to
            // ReminderStateMachine_OnNotifications, which uses the singular prefix.
            remindersStateMachine.OnRemindersPrimer += RemindersStateMachine_OnRemindersPrimer;
            remindersStateMachine.OnDailyReminders += RemindersStateMachine_OnDailyReminders;
            remindersStateMachine.OnNotificationSetting += ReminderStateMachine_OnNotifications;
            remindersStateMachine.OnDoneState += RemindersStateMachine_OnDoneState;

            //Balance - Commitment Date Picker
            var bladderCommitmentStateMachine = AutoFacResolver.Resolve<BalanceCommitmentStateMachine>();
            // The local is named bladderCommitmentStateMachine but holds a
            // BalanceCommitmentStateMachine, and its handlers use the
            // BalanceCommitmentStateMachine_ prefix. No done handler is attached to this machine.
            bladderCommitmentStateMachine.OnInitialState += BalanceCommitmentStateMachine_OnInitialState;
            bladderCommitmentStateMachine.OnBalanceCommitmentState += BalanceCommitmentStateMachine_OnBalanceCommitmentState;

            //Bladder - Commitment DatePicker
            var bladderCommitmentStateMachineNew = AutoFacResolver.Resolve<BladderCommitmentStateMachine>();
            // The bladder commitment machine is the one in bladderCommitmentStateMachineNew.
            // Unlike the balance machine above, it also has its done state handled.
            bladderCommitmentStateMachineNew.OnInitialState += BladderCommitmentStateMachine_OnInitialState;
            bladderCommitmentStateMachineNew.OnBladderCommitmentState += BladderCommitmentStateMachine_OnBladderCommitmentState;
            bladderCommitmentStateMachineNew.OnDoneState += BladderCommitmentStateMachine_OnDoneState;

            //Bladder - Course Work
            var bladderCourseWorkStateMachine = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
            // The course work machine has the largest handler set among the bladder flows, fifteen
            // events. It covers lesson, quiz, challenge and check-in states, including their
            // primers and completion.
            bladderCourseWorkStateMachine.OnInitialState += BladderCourseWorkStateMachine_OnInitialState;
            bladderCourseWorkStateMachine.OnCourseEntryState += BladderCourseWorkStateMachine_OnCourseEntryState;
            bladderCourseWorkStateMachine.OnBladderCourseWorkState += BladderCourseWorkStateMachine_OnBladderCourseWorkState;
            bladderCourseWorkStateMachine.OnLessonState += BladderCourseWorkStateMachine_OnLessonState;
            bladderCourseWorkStateMachine.OnQuizPrimerState += BladderCourseWorkStateMachine_OnQuizPrimerState;
            // Two handlers in this group use an OnOn form with no underscore: the quiz retake
            // primer and the quiz complete handlers. Search for those exact names when tracing.
            bladderCourseWorkStateMachine.OnQuizRetakePrimerState += BladderCourseWorkStateMachineOnOnQuizRetakePrimerState;
            bladderCourseWorkStateMachine.OnQuizState += BladderCourseWorkStateMachine_OnQuizState;
            bladderCourseWorkStateMachine.OnQuizCompleteState += BladderCourseWorkStateMachineOnQuizCompleteState;
            bladderCourseWorkStateMachine.OnChallengePrimerState += BladderCourseWorkStateMachine_OnChallengePrimerState;
            bladderCourseWorkStateMachine.OnChallengeState += BladderCourseWorkStateMachine_OnChallengeState;
            bladderCourseWorkStateMachine.OnChallengeSkippedState += BladderCourseWorkStateMachine_OnChallengeSkippedState;
            bladderCourseWorkStateMachine.OnCheckInPrimerState += BladderCourseWorkStateMachine_OnCheckInPrimerState;
            bladderCourseWorkStateMachine.OnCheckInState += BladderCourseWorkStateMachine_OnCheckInState;
            bladderCourseWorkStateMachine.OnChallengeCompleteState += BladderCourseWorkStateMachine_OnChallengeCompleteState;
            bladderCourseWorkStateMachine.OnDoneState += BladderCourseWorkStateMachine_OnDoneState;

            //Bladder - Bladder Training
            var bladderTrainingStateMachine = AutoFacResolver.Resolve<BladderTrainingStateMachine>();
            // The training machine has eight handlers, starting with a director state, then pelvic
            // training, two feedback states, completion and done.
            bladderTrainingStateMachine.OnDirectorState += BladderTrainingStateMachine_OnDirectorState;
            bladderTrainingStateMachine.OnPelvicTrainingPrimerState += BladderTrainingStateMachine_OnPelvicTrainingPrimerState;
            bladderTrainingStateMachine.OnPelvicTrainingState += BladderTrainingStateMachine_OnPelvicTrainingState;
            bladderTrainingStateMachine.OnPracticeFeedbackState += BladderTrainingStateMachine_OnPracticeFeedbackState;
            bladderTrainingStateMachine.OnGotItFeedbackState += BladderTrainingStateMachine_OnGotItFeedbackState;
            // The training-complete and exercise-complete events of the training machine are wired
            // to handlers prefixed BladderCommitmentStateMachine_, not
            // BladderTrainingStateMachine_.
            bladderTrainingStateMachine.OnTrainingCompleteState += BladderCommitmentStateMachine_OnTrainingCompleteState;
            bladderTrainingStateMachine.OnExerciseCompleteState += BladderCommitmentStateMachine_OnExerciseCompleteState;
            bladderTrainingStateMachine.OnDoneState += BladderTrainingStateMachine_OnDoneState;

            //Mobile - Forgot Password 
            var forgotPassStateMachine = AutoFacResolver.Resolve<ForgotPassStateMachine>();
            // Only the initial state of the forgot-password machine is handled in this
            // constructor.
            forgotPassStateMachine.OnInitialState += ForgotPassStateMachine_OnInitialState;

            //Mobile - Reset Password 
            var resetPassStateMachine = AutoFacResolver.Resolve<ResetPassStateMachine>();
            // The reset-password machine has its initial and done events handled.
            resetPassStateMachine.OnInitialState += ResetPassStateMachine_OnInitialState;
            resetPassStateMachine.OnDoneState += ResetPassStateMachine_OnDoneState;

            //Mobile - Terms and Condition
            var tandCStateMachine = AutoFacResolver.Resolve<TandCStateMachine>();
            // For the terms and conditions machine only the done event is subscribed here. Entry
            // to it is seen through the login machine's OnTandCState above.
            tandCStateMachine.OnDoneState += TandCStateMachine_OnDoneState;

            //Game - STEADI+
            var steadiPlusStateMachine = AutoFacResolver.Resolve<STEADIPlusStateMachine>();
            // STEADI+, Likert and the custom survey all use the same four-event shape: initial,
            // intro, the main screen event, and done.
            steadiPlusStateMachine.OnInitialState += SteadiPlusStateMachine_OnInitialState;
            steadiPlusStateMachine.OnIntroState += SteadiPlusStateMachine_OnIntroState;
            steadiPlusStateMachine.OnSTEADIPlus += SteadiPlusStateMachine_OnSTEADIPlus;
            steadiPlusStateMachine.OnDoneState += SteadiPlusStateMachine_OnDoneState;

            //Likert
            var likertStateMachine = AutoFacResolver.Resolve<LikertStateMachine>();
            likertStateMachine.OnInitialState += LikertStateMachine_OnInitialState;
            // The Likert handlers follow the LikertStateMachine_On pattern for all four events.
            likertStateMachine.OnIntroState += LikertStateMachine_OnIntroState;
            likertStateMachine.OnLikert += LikertStateMachine_OnLikert;
            likertStateMachine.OnDoneState += LikertStateMachine_OnDoneState;

            //Custom Survey
            var customSurveyStateMachine = AutoFacResolver.Resolve<CustomSurveyStateMachine>();
            customSurveyStateMachine.OnInitialState += CustomSurveyStateMachine_OnInitialState;
            customSurveyStateMachine.OnIntroState += CustomSurveyStateMachine_OnIntroState;
            // The survey screen event of the custom survey is named OnSurveyState, and its handler
            // drops the State suffix.
            customSurveyStateMachine.OnSurveyState += CustomSurveyStateMachine_OnSurvey;
            customSurveyStateMachine.OnDoneState += CustomSurveyStateMachine_OnDoneState;

            //Mobile - Login Blurb
            var loginBlurbStateMachine = AutoFacResolver.Resolve<LoginBlurbStateMachine>();
            // All six login blurb events go to handlers with the BlurbStateMachine_ prefix,
            // without Login. They cover settings, progress, what's new, a URL state and done.
            loginBlurbStateMachine.OnInitialState += BlurbStateMachine_OnInitialState;
            loginBlurbStateMachine.OnSettingsState += BlurbStateMachine_OnSettingsState;
            loginBlurbStateMachine.OnProgressState += BlurbStateMachine_OnProgressState;
            loginBlurbStateMachine.OnWhatsNewState += BlurbStateMachine_OnWhatsNewState;
            loginBlurbStateMachine.OnURLState += BlurbStateMachine_OnURLState;
            loginBlurbStateMachine.OnDoneState += BlurbStateMachine_OnDoneState;

            //Mobile - Launchpad
            var launchpadStateMachine = AutoFacResolver.Resolve<LaunchpadStateMachine>();
            // The launchpad machine exposes a single handled event here.
            launchpadStateMachine.OnLaunchpadState += LaunchpadStateMachine_OnLaunchpadState;

            //Bladder - Manager StateMachine
            var bladderStateMachine = AutoFacResolver.Resolve<BladderStateMachine>();
            // The bladder manager machine has seven handlers, covering assessments, check-ins,
            // home education and completed courses. No done handler is attached.
            bladderStateMachine.OnInitialState += BladderStateMachine_OnInitialState;
            bladderStateMachine.OnInitialAssessment += BladderStateMachine_OnInitialAssessment;
            bladderStateMachine.OnChallengeCheckIn += BladderStateMachine_OnChallengeCheckIn;
            bladderStateMachine.OnCommitmentCheckIn += BladderStateMachine_OnCommitmentCheckIn;
            bladderStateMachine.OnFollowupAssessment += BladderStateMachine_OnFollowupAssessment;
            bladderStateMachine.OnHomeEducation += BladderStateMachine_OnHomeEducation;
            bladderStateMachine.OnCompletedCoursesState += BladderStateMachine_OnCompletedCourses;

            //Mobile - IntroToBranelin
            var introToBranelinStateMachine = AutoFacResolver.Resolve<IntroToBranelinStateMachine>();
            // The intro machine reports going back through OnPreviousStateMachine, which mirrors
            // the login machine's forward hand-off. The how-it-works video event goes to
            // IntroToBranelinStateMachine_OnHowItWorks.
            introToBranelinStateMachine.OnPreviousStateMachine += IntroToBranelinStateMachine_OnPreviousStateMachine;
            introToBranelinStateMachine.OnIntroToBranelinState += IntroToBranelinStateMachine_OnIntroToBranelinState;
            introToBranelinStateMachine.OnHowItWorksVideoState += IntroToBranelinStateMachine_OnHowItWorks;
            introToBranelinStateMachine.OnHowItWorksTextState += IntroToBranelinStateMachine_OnHowItWorksTextState;

            //Balance - HomeScreen StateMachine
            var homeScreenStateMachine = AutoFacResolver.Resolve<HomeScreenStateMachine>();
            // The balance home screen machine has three handlers: initial, how-it-works and
            // commitment status check.
            homeScreenStateMachine.OnInitialState += HomeScreenStateMachine_OnInitialState;
            homeScreenStateMachine.OnHowItWorksState += HomeScreenStateMachine_OnHowItWorks;
            homeScreenStateMachine.OnCheckCommitmentStatusState += HomeScreenStateMachine_OnCheckCommitmentStatusState;

            //Bladder - HomeScreen StateMachine
            var bladderHomeScreenStateMachine = AutoFacResolver.Resolve<BladderHomeScreenStateMachine>();
            // The bladder home screen handlers use the OnOn naming with no underscore. The
            // view-resource event maps to a handler ending in ViewResourcesState, in plural form.
            bladderHomeScreenStateMachine.OnInitialState += BladderHomeScreenStateMachineOnOnInitialState;
            bladderHomeScreenStateMachine.OnHowItWorksState += BladderHomeScreenStateMachineOnOnHowItWorksState;
            bladderHomeScreenStateMachine.OnCheckCommitmentStatusState += BladderHomeScreenStateMachineOnOnCheckCommitmentStatusState;
            bladderHomeScreenStateMachine.OnViewResourceState += BladderHomeScreenStateMachineOnViewResourcesState;

            //Mobile - MainMenu StateMachine
            var mainMenuStateMachine = AutoFacResolver.Resolve<MainMenuStateMachine>();
            // The main menu machine has eight handlers, one for each settings screen, plus
            // language, account deletion and done.
            mainMenuStateMachine.OnInitialState += MainMenuStateMachine_OnInitialState;
            mainMenuStateMachine.OnMainMenuViewState += MainMenuStateMachine_OnMainMenuViewState;
            mainMenuStateMachine.OnLaunchpadSettingsViewState += MainMenuStateMachine_OnLaunchpadSettingsViewState;
            mainMenuStateMachine.OnBalanceTrainingSettingsViewState += MainMenuStateMachine_OnBalanceTrainingSettingsViewState;
            mainMenuStateMachine.OnBladderProgramSettingsViewState += MainMenuStateMachine_OnBladderProgramSettingsViewState;
            mainMenuStateMachine.OnLanguageState += MainMenuStateMachine_OnLanguageSettingsState;
            mainMenuStateMachine.OnAccountDelete += MainMenuStateMachine_OnAccountDeleteState;
            mainMenuStateMachine.OnDoneState += MainMenuStateMachine_OnDoneState;

            //Mobile - Settings StateMachine
            var settingsStateMachine = AutoFacResolver.Resolve<BalanceSettingsStateMachine>();
            // The local settingsStateMachine holds a BalanceSettingsStateMachine. The
            // game-difficulty event goes to SettingsStateMachine_OnGameSettingsState.
            settingsStateMachine.OnCountdownTimerState += SettingsStateMachine_OnCountdownTimerState;
            settingsStateMachine.OnGameDifficultyState += SettingsStateMachine_OnGameSettingsState;

            // Mobile - What's New StateMachine
            var whatsNewStateMachine = AutoFacResolver.Resolve<WhatsNewStateMachine>();
            // The what's new machine has four handlers, including a learn-more state between the
            // main screen and done.
            whatsNewStateMachine.OnInitialState += WhatsNewStateMachine_OnInitialState;
            whatsNewStateMachine.OnWhatsNewState += WhatsNewStateMachine_OnWhatsNewState;
            whatsNewStateMachine.OnLearnMoreState += WhatsNewStateMachine_OnLearnMoreState;
            whatsNewStateMachine.OnDoneState += WhatsNewStateMachine_OnDoneState;

            #region Trivia
            //Mobile - Category StateMachine
            var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            // The category machine has eleven handlers. It covers the path from category view
            // through game picker, preview, tutorial and countdown to a selected task,
            // celebration, a day-one-complete state and done. OnSkipToPreview and
            // OnExercisePreviewState both lead toward preview but use separate handlers.
            categoryStateMachine.OnInitialState += CategoryStateMachine_OnInitialState;
            categoryStateMachine.OnCategoryViewState += CategoryStateMachine_OnCategoryViewState;
            categoryStateMachine.OnSkipToPreview += CategoryStateMachine_OnSkipToPreview;
            categoryStateMachine.OnGamePickerState += CategoryStateMachine_OnGamePickerState;
            categoryStateMachine.OnExercisePreviewState += CategoryStateMachine_OnPreviewState;
            categoryStateMachine.OnTutorialState += CategoryStateMachine_OnTutorialState;
            categoryStateMachine.OnGetReadyCountdownState += CategoryStateMachine_OnGetReadyCountdownState;
            categoryStateMachine.OnTaskSelectedState += CategoryStateMachine_OnTaskSelectedState;
            categoryStateMachine.OnCelebrationState += CategoryStateMachine_OnCelebrationState;
            categoryStateMachine.OnDay1CompleteState += CategoryStateMachine_OnDay1CompleteState;
            categoryStateMachine.OnDoneState += CategoryStateMachine_OnDoneState;

            //Mobile - Trivia StateMachine
            var triviaStateMachine = AutoFacResolver.Resolve<TriviaStateMachine>();
            // The trivia machine uses the six-event game shape shared by several machines below:
            // initial, load, stop, post results and exit, done, and restart.
            triviaStateMachine.OnInitialState += TriviaStateMachine_OnInitialState;
            triviaStateMachine.OnLoadState += TriviaStateMachine_OnLoadState;
            triviaStateMachine.OnStopState += TriviaStateMachine_OnStopState;
            triviaStateMachine.OnPostResultsAndExitState += TriviaStateMachine_OnPostResultsAndExitState;
            triviaStateMachine.OnDoneState += TriviaStateMachine_OnDoneState;
            triviaStateMachine.OnRestartState += TriviaStateMachine_OnRestartState;

            //Mobile - Survey Trivia StateMachine
            var surveyTriviaStateMachine = AutoFacResolver.Resolve<SurveyTriviaStateMachine>();
            // Survey trivia handles only initial, load and done, with no stop, restart or result
            // posting subscribed.
            surveyTriviaStateMachine.OnInitialState += SurveyTriviaStateMachine_OnInitialState;
            surveyTriviaStateMachine.OnLoadState += SurveyTriviaStateMachine_OnLoadState;
            surveyTriviaStateMachine.OnDoneState += SurveyTriviaStateMachine_OnDoneState;
            #endregion

            //Mobile - Stroop StateMachine
            var stroopStateMachine = AutoFacResolver.Resolve<StroopStateMachine>();
            // Stroop uses the same six-event game shape as trivia, each event with its own
            // StroopStateMachine_ handler.
            stroopStateMachine.OnInitialState += StroopStateMachine_OnInitialState;
            stroopStateMachine.OnLoadState += StroopStateMachine_OnLoadState;
            stroopStateMachine.OnStopState += StroopStateMachine_OnStopState;
            stroopStateMachine.OnPostResultsAndExitState += StroopStateMachine_OnPostResultsAndExitState;
            stroopStateMachine.OnDoneState += StroopStateMachine_OnDoneState;
            stroopStateMachine.OnRestartState += StroopStateMachine_OnRestartState;

            //Mobile - Shapes StateMachine
            var shapesStateMachine = AutoFacResolver.Resolve<ShapesStateMachine>();
            // Shapes uses the six-event game shape as well.
            shapesStateMachine.OnInitialState += ShapesStateMachine_OnInitialState;
            shapesStateMachine.OnLoadState += ShapesStateMachine_OnLoadState;
            shapesStateMachine.OnStopState += ShapesStateMachine_OnStopState;
            shapesStateMachine.OnPostResultsAndExitState += ShapesStateMachine_OnPostResultsAndExitState;
            shapesStateMachine.OnDoneState += ShapesStateMachine_OnDoneState;
            shapesStateMachine.OnRestartState += ShapesStateMachine_OnRestartState;

            //Mobile - ShapesOddManOut StateMachine
            var shapesOneMoreStateMachine = AutoFacResolver.Resolve<ShapesOddManOutStateMachine>();
            // The local shapesOneMoreStateMachine holds a ShapesOddManOutStateMachine, and its
            // handlers use the ShapesOddManOutStateMachine_ prefix.
            shapesOneMoreStateMachine.OnInitialState += ShapesOddManOutStateMachine_OnInitialState;
            shapesOneMoreStateMachine.OnLoadState += ShapesOddManOutStateMachine_OnLoadState;
            shapesOneMoreStateMachine.OnStopState += ShapesOddManOutStateMachine_OnStopState;
            shapesOneMoreStateMachine.OnPostResultsAndExitState += ShapesOddManOutStateMachine_OnPostResultsAndExitState;
            shapesOneMoreStateMachine.OnDoneState += ShapesOddManOutStateMachine_OnDoneState;
            shapesOneMoreStateMachine.OnRestartState += ShapesOddManOutStateMachine_OnRestartState;

            //Mobile - NameTheImage StateMachine
            var nameTheImageStateMachine = AutoFacResolver.Resolve<NameTheImageStateMachine>();
            // Name the image uses the six-event game shape.
            nameTheImageStateMachine.OnInitialState += NameTheImageStateMachine_OnInitialState;
            nameTheImageStateMachine.OnLoadState += NameTheImageStateMachine_OnLoadState;
            nameTheImageStateMachine.OnStopState += NameTheImageStateMachine_OnStopState;
            nameTheImageStateMachine.OnPostResultsAndExitState += NameTheImageStateMachine_OnPostResultsAndExitState;
            nameTheImageStateMachine.OnDoneState += NameTheImageStateMachine_OnDoneState;
            nameTheImageStateMachine.OnRestartState += NameTheImageStateMachine_OnRestartState;

            //Mobile - Simon StateMachine
            var simonStateMachine = AutoFacResolver.Resolve<SimonStateMachine>();
            // Simon uses the six-event game shape.
            simonStateMachine.OnInitialState += SimonStateMachine_OnInitialState;
            simonStateMachine.OnLoadState += SimonStateMachine_OnLoadState;
            simonStateMachine.OnStopState += SimonStateMachine_OnStopState;
            simonStateMachine.OnPostResultsAndExitState += SimonStateMachine_OnPostResultsAndExitState;
            simonStateMachine.OnDoneState += SimonStateMachine_OnDoneState;
            simonStateMachine.OnRestartState += SimonStateMachine_OnRestartState;

            //Mobile - Match StateMachine
            var matchStateMachine = AutoFacResolver.Resolve<MatchStateMachine>();
            // Match, dots, digit and focus point have only their initial and stop events handled.
            // There is no load, result posting, done or restart for them here.
            matchStateMachine.OnInitialState += MatchStateMachine_OnInitialState;
            matchStateMachine.OnStopState += MatchStateMachine_OnStopState;

            //Mobile - Dots StateMachine
            var dotsStateMachine = AutoFacResolver.Resolve<DotsStateMachine>();
            // Dots subscribes the same two events as match.
            dotsStateMachine.OnInitialState += DotsStateMachine_OnInitialState;
            dotsStateMachine.OnStopState += DotsStateMachine_OnStopState;

            //Mobile - Digit StateMachine
            var digitStateMachine = AutoFacResolver.Resolve<DigitStateMachine>();
            // Digit subscribes the same two events as match.
            digitStateMachine.OnInitialState += DigitStateMachine_OnInitialState;
            digitStateMachine.OnStopState += DigitStateMachine_OnStopState;

            //Mobile - Focus StateMachine
            var focusPointStateMachine = AutoFacResolver.Resolve<FocusPointStateMachine>();
            // Focus point subscribes the same two events as match.
            focusPointStateMachine.OnInitialState += FocusPointStateMachine_OnInitialState;
            focusPointStateMachine.OnStopState += FocusPointStateMachine_OnStopState;

            //Mobile - Placeholder StateMachine
            var placholderStateMachine = AutoFacResolver.Resolve<PlaceholderStateMachine>();
            // The placeholder machine has just its initial state handled.
            placholderStateMachine.OnInitialState += PlaceholderStateMachine_OnInitialState;

            //Mobile - SingleScreen StateMachine
            var singleScreenStateMachine = AutoFacResolver.Resolve<SingleScreenStateMachine>();
            // Single screen follows the six-event game shape, but a single-screen state takes the
            // place of the load event.
            singleScreenStateMachine.OnInitialState += SingleScreenStateMachine_OnInitialState;
            singleScreenStateMachine.OnSingleScreenState += SingleScreenStateMachine_OnSingleScreenState;
            singleScreenStateMachine.OnStopState += SingleScreenStateMachine_OnStopState;
            singleScreenStateMachine.OnPostResultsAndExitState += SingleScreenStateMachine_OnPostResultsAndExitState;
            singleScreenStateMachine.OnDoneState += SingleScreenStateMachine_OnDoneState;
            singleScreenStateMachine.OnRestartState += SingleScreenStateMachine_OnRestartState;

            //Mobile - Registration - DateOfBirth
            var DOBStateMachine = AutoFacResolver.Resolve<DOBStateMachine>();
            // The local is named DOBStateMachine, the same as its type. C# resolves these member
            // accesses to the local variable. Three of its handlers use the Dob casing, while the
            // initial handler uses DOB.
            DOBStateMachine.OnInitialState += DOBStateMachine_OnInitialState;
            DOBStateMachine.OnNameState += DobStateMachine_OnNameState;
            DOBStateMachine.OnDOBState += DobStateMachine_OnDOBState;
            DOBStateMachine.OnConfirmState += DobStateMachine_OnConfirmState;

            //Mobile - Checkins StateMachine
            var checkinsStateMachine = AutoFacResolver.Resolve<CheckinsStateMachine>();
            // The check-ins machine has nine handlers, from preview and hint through an
            // are-you-sure prompt, countdown and exercise to progress and done. Their names use
            // the singular CheckinStateMachine_ prefix.
            checkinsStateMachine.OnInitialState += CheckinStateMachine_OnInitialState;
            checkinsStateMachine.OnCheckinsState += CheckinStateMachine_OnCheckinsState;
            checkinsStateMachine.OnPreviewState += CheckinStateMachine_OnPreviewState;
            checkinsStateMachine.OnHintState += CheckinStateMachine_OnHintState;
            checkinsStateMachine.OnUnableAreYouSureState += CheckinStateMachine_OnUnableAreYouSureState;
            checkinsStateMachine.OnGetReadyCountdownState += CheckinStateMachine_OnGetReadyCountdownState;
            checkinsStateMachine.OnExerciseState += CheckinStateMachine_OnExerciseState;
            checkinsStateMachine.OnProgressState += CheckinStateMachine_OnProgressState;
            checkinsStateMachine.OnDoneState += CheckinStateMachine_OnDoneState;


            //Mobile - SitToStand StateMachine
            var sitToStandStateMachine = AutoFacResolver.Resolve<SitToStandStateMachine>();
            // Sit to stand has its view and done states handled.
            sitToStandStateMachine.OnSitToStandViewState += SitToStandStateMachine_OnSitToStandViewState;
            sitToStandStateMachine.OnDoneState += SitToStandStateMachine_OnDoneState;

            // The PDEF machine has ten handlers. The using static directive at the top brings this
            // type's static members into scope for the file.
            var pdefStateMachine = AutoFacResolver.Resolve<PDEFStateMachine>();
            // The initial event goes to StateMachine_OnPDEFState, and the physical event to
            // PDEFStateMachine_OnPhysicalTooEasy. The pain and falls-free events go to handlers
            // ending in P and F.
            pdefStateMachine.OnInitialState += StateMachine_OnPDEFState;
            pdefStateMachine.OnPhysicalState += PDEFStateMachine_OnPhysicalTooEasy;
            // The three training-level events cover a prompt followed by an accept or reject
            // outcome, and each outcome has its own handler.
            pdefStateMachine.OnAdjustTrainingLevelPromptState += PdefStateMachine_OnAdjustTrainingLevelPrompt;
            pdefStateMachine.OnAdjustTrainingLevelAcceptState += PdefStateMachine_OnAdjustTrainingLevelAccept;
            pdefStateMachine.OnAdjustTrainingLevelRejectState += PdefStateMachine_OnAdjustTrainingLevelReject;
            pdefStateMachine.OnPainState += PDEFStateMachine_OnPDEFStateP;
            pdefStateMachine.OnFallsFreeState += PDEFStateMachine_OnPDEFStateF;
            // Result posting, grand celebration and done are handled separately, so each can be
            // traced to its own handler.
            pdefStateMachine.OnPostResults += PdefStateMachine_OnPostResults;
            pdefStateMachine.OnGrandCelebrationState += PdefStateMachine_OnGrandCelebrationState;
            pdefStateMachine.OnDoneState += PdefStateMachine_OnDoneState;

            //Mobile - Celebration StateMachine
            var celebrationStateMachine = AutoFacResolver.Resolve<CelebrationStateMachine>();
            // The celebration machine has its view and done states handled.
            celebrationStateMachine.OnCelebrationViewState += CelebrationStateMachine_OnCelebrationViewState;
            celebrationStateMachine.OnDoneState += CelebrationStateMachine_OnDoneState;

            //Mobile - PainPicker StateMachine   
            var painpickerStateMachine = AutoFacResolver.Resolve<PainPickerStateMachine>();
            // The pain picker's thank-you event goes to PickerStateMachine_OnThankYouState,
            // without the PainPicker prefix.
            painpickerStateMachine.OnPainPickerState += PainPickerStateMachine_OnPainPicker;
            painpickerStateMachine.OnThankYouState += PickerStateMachine_OnThankYouState;

            // Mobile - Feedback
            var requestReviewStateMachine = AutoFacResolver.Resolve<RequestReviewStateMachine>();
            // The review request machine has four handlers. Two of them are the thanks states,
            // mapped to handlers named ThanksReviewState and ThanksFeedbackState.
            requestReviewStateMachine.OnRecommendationState += RequestReviewStateMachine_OnRecommendationState;
            requestReviewStateMachine.OnImprovementState += RequestReviewStateMachine_OnImprovementState;
            requestReviewStateMachine.OnThanksForReviewState += RequestReviewStateMachine_OnThanksReviewState;
            requestReviewStateMachine.OnThanksForFeedbackState += RequestReviewStateMachine_OnThanksFeedbackState;

            // This flag is set to false after all subscriptions and before Branelin fires, so the
            // first flow starts with it cleared.
            _dataCache.HaveNewStateMachine = false;

            // The three cached usernames are cleared together, so whatever runs after the Fire
            // below sees null rather than a value left from an earlier session, unless a handler
            // sets them.
            _dataCache.ReturningUsername = null;
            _dataCache.ActivateUsername = null;
            _dataCache.RegisteringUsername = null;

            // The Branelin machine is resolved last, and only its Branelin member is used. No
            // handlers are attached to it in this constructor.
            var branelin = AutoFacResolver.Resolve<BranelinStateMachine>();
            // This is the only Fire call in the constructor, and it comes after every subscription
            // above. If it ran earlier, any state events raised in response would find no App
            // handlers attached yet.
            branelin.Branelin.Fire(NTAStateEnums.StateEvent.NextState);
            #endregion
        }
    }
}
