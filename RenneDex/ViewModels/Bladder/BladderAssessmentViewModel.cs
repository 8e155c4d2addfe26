/*
 * Runs a bladder assessment screen through three phases: an intro, a paged list of questions, and
 * an outro. Init chooses between the initial and the follow-up assessment, and InitialSetupAsync
 * then loads the intro content and questions from the API and enables the Continue command. Each
 * Continue moves to the next phase or question, records yes/no answers and clears answers that
 * don't match the chosen anatomy; on the last question it saves up to twelve selected answer codes
 * and builds the outro. The view follows along through the Action callbacks, and OnBackClicked
 * steps back through the same index, ProgressCount and CurrentQuestion that Continue moves
 * forward.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.AppTracking;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Bladder
{
    /// <summary>
    /// A ViewModel that handles the Bladder Assessment
    /// </summary>
    public class BladderAssessmentViewModel : ViewModel
    {
        #region Private Properties

        /// <summary>
        /// Services passed in through the constructor; _dataCache supplies the auth token for every
        /// API call and receives the education course results.
        /// </summary>
        private readonly BranelinCloudAPI _api;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        /// <summary>
        /// Represents the current question index shown on the view.
        /// </summary>
        private int _currentQuestionIndex;

        /// <summary>
        /// The current question to show.
        /// </summary>
        private BladderAssessmentQuestionViewModel _currentQuestion;

        /// <summary>
        /// Backing field for ContinueCommand; IsContinueExecuting,
        /// QuestionViewModelOnPropertyChanged and OnBackClicked call ChangeCanExecute on it when it
        /// is an AsyncCommand&lt;object&gt;.
        /// </summary>
        private ICommand _continueCommand;

        // ReSharper disable once InconsistentNaming
        private IReadOnlyList<BladderAssessmentQuestionViewModel> _questions;

        /// <summary>
        /// Holds the current state of the view
        /// </summary>
        private ViewPhase _currentViewPhase;

        // ReSharper disable once InconsistentNaming

        private int _assessmentVersion;

        // ReSharper disable once InconsistentNaming

        private string _assessmentCode;

        /// <summary>
        /// An enumeration of the possible view phases for this ViewModel
        /// </summary>
        public enum ViewPhase
        {
            /// <summary>
            /// The intro view is visible
            /// </summary>
            Intro,

            /// <summary>
            /// The assessment view is visible
            /// </summary>
            Assessment,

            /// <summary>
            /// The final view is visible
            /// </summary>
            Outro
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by Init, which has to run before InitialSetupAsync; it picks the API endpoint, the
        /// intro and outro content, the extra final page and whether screen-view events are
        /// tracked.
        /// </summary>
        public bool IsInitialAssessment { get; private set; }

        /// <summary>
        /// Callbacks for the view; every call uses ?. so any of them can be left unassigned.
        /// </summary>
        public Action CurrentQuestionChanged;

        public Action<ViewPhase> CurrentViewPhaseChanged;

        /// <summary>
        /// Takes whether the back button is visible and an optional handler; only InitialSetupAsync
        /// passes a handler (one that leaves the program), while every other call passes null.
        /// </summary>
        public Action<bool, EventHandler> UpdateBackVisibility;

        public Action<bool> UpdateCloseVisibility;

        /// <summary>
        /// Starts true and is cleared as the first step of InitialSetupAsync, before any await, so
        /// it reads false even if setup later fails.
        /// </summary>
        private bool _needsInitialSetup = true;

        public bool NeedsInitialSetup
        {
            get => _needsInitialSetup;
            private set
            {
                Set(ref _needsInitialSetup, value, nameof(NeedsInitialSetup));
            }
        }

        /// <summary>
        /// The setter raises CurrentQuestionChanged on every assignment, then tracks a screen view
        /// for the initial assessment using the current ProgressCount, so callers set ProgressCount
        /// first.
        /// </summary>
        public BladderAssessmentQuestionViewModel CurrentQuestion
        {
            get => _currentQuestion;
            set
            {
                Set(ref _currentQuestion, value, nameof(CurrentQuestion));
                CurrentQuestionChanged?.Invoke();
                // Step 1 is tracked when leaving the intro, so here only steps above 1 are
                // tracked; this is why the assignment during setup, with ProgressCount 1, sends
                // nothing.
                if (IsInitialAssessment && ProgressCount > 1)
                {
                    _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
                    {
                        {"name", "bladder initial assessment"},
                        {"step number", ProgressCount }
                    });
                }
            }
        }

        private GenderApplicability? _selectedAnatomy;

        private int _progressCount;

        public int ProgressCount
        {
            get => _progressCount;
            set => Set(ref _progressCount, value, nameof(ProgressCount));
        }

        private int _progressTotal;

        public int ProgressTotal
        {
            get => _progressTotal;
            set => Set(ref _progressTotal, value, nameof(ProgressTotal));
        }

        public ICommand ContinueCommand
        {
            get => _continueCommand;
            set
            {
                Set(ref _continueCommand, value, nameof(ContinueCommand));
            }
        }

        /// <summary>
        /// CurrentViewPhaseChanged fires on every assignment with the new phase, including the
        /// Intro set in the constructor.
        /// </summary>
        public ViewPhase CurrentViewPhase
        {
            get => _currentViewPhase;
            set
            {
                Set(ref _currentViewPhase, value, nameof(CurrentViewPhase));
                CurrentViewPhaseChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Set from the anatomical preference answer in the initial assessment, or from user
        /// settings in the follow-up; used to clear answers meant for the other anatomy.
        /// </summary>
        public GenderApplicability? SelectedAnatomy
        {
            get => _selectedAnatomy;
            private set { Set(ref _selectedAnatomy, value, nameof(SelectedAnatomy)); }
        }

        /// <summary>
        /// Starts true, so the command stays disabled until InitialSetupAsync finishes loading
        /// questions.
        /// </summary>
        private bool _isContinueExecuting = true;

        /// <summary>
        /// If the command is able to execute.
        /// </summary>
        public bool IsContinueExecuting
        {
            get => _isContinueExecuting;
            set
            {
                // Refreshing can-execute after the change lets a bound button enable or disable
                // right away, because CanContinueExecute checks this flag first.
                Set(ref _isContinueExecuting, value, nameof(IsContinueExecuting));
                (ContinueCommand as AsyncCommand<object>)?.ChangeCanExecute();
            }
        }

        private string _welcomeSvg;

        public string WelcomeSvg
        {
            get => _welcomeSvg;
            set => Set(ref _welcomeSvg, value);
        }

        private IReadOnlyList<LocalizedTextComponent> _welcomeComponents;

        public IReadOnlyList<LocalizedTextComponent> WelcomeComponents
        {
            get => _welcomeComponents;
            set => Set(ref _welcomeComponents, value);
        }

        private string _finalSvg;

        public string FinalSvg
        {
            get => _finalSvg;
            set => Set(ref _finalSvg, value);
        }

        private IReadOnlyList<LocalizedTextComponent> _finalComponents;

        public IReadOnlyList<LocalizedTextComponent> FinalComponents
        {
            get => _finalComponents;
            set => Set(ref _finalComponents, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts in the Intro phase and builds the Continue command; nothing is loaded here, which
        /// is left to InitialSetupAsync.
        /// </summary>
        public BladderAssessmentViewModel(BranelinCloudAPI api, IDataCache dataCache, IPopupService popupService, IEventService eventService)
        {
            _api = api;
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;

            CurrentViewPhase = ViewPhase.Intro;

            ContinueCommand = new AsyncCommand<object>(ExecuteContinueCommandAsync, CanContinueExecute);
        }

        public void Init(bool isInitialAssessment)
        {
            IsInitialAssessment = isInitialAssessment;
        }

        /// <summary>
        /// Returns false while a Continue is running. Intro and Outro can always continue. In the
        /// assessment, yes/no questions can continue because the answer arrives as the command
        /// parameter, the final information page can continue, and any other question needs
        /// WasAnswered.
        /// </summary>
        private bool CanContinueExecute(object arg)
        {
            if (IsContinueExecuting) return false;

            switch (CurrentViewPhase)
            {
                case ViewPhase.Intro:
                case ViewPhase.Outro:
                    return true;
                case ViewPhase.Assessment:
                    if (CurrentQuestion?.Mode == SurveyQuestionType.RadioQuestion) return true;
                    if (_currentQuestion.BladderQuestionMode == BladderQuestionType.FinalInformation) return true;
                    return CurrentQuestion?.WasAnswered ?? false;
                default:
                    return true;
            }
        }

        private async Task ExecuteContinueCommandAsync(object parameter)
        {
            // Blocks re-entry through CanContinueExecute while the awaits below run; it is reset
            // at the end except on the Outro path.
            IsContinueExecuting = true;

            if (CurrentViewPhase == ViewPhase.Intro)
            {
                CurrentViewPhase = ViewPhase.Assessment;
                UpdateCloseVisibility?.Invoke(true);
                UpdateBackVisibility?.Invoke(false, null);
                if (IsInitialAssessment)
                {
                    _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
                    {
                        {"name", "bladder initial assessment"},
                        {"step number", 1 }
                    });
                }
            }
            else if (CurrentViewPhase == ViewPhase.Assessment)
            {
                // If it's a RadioQuestion, then the parameter is a bool, and if it's true, then select the first answer, otherwise select the second
                if (CurrentQuestion.Mode == SurveyQuestionType.RadioQuestion &&
                    parameter is bool answeredYes)
                {
                    // The first answer means yes and the second means no, so a yes/no question
                    // needs at least two answers.
                    if (answeredYes)
                    {
                        CurrentQuestion.BladderAssessmentAnswers[0].IsSelected = true;
                    }
                    else
                    {
                        CurrentQuestion.BladderAssessmentAnswers[1].IsSelected = true;
                    }
                }

                // Runs after the yes/no answer above has been applied, so a selection made through
                // the parameter counts here too.
                if (CurrentQuestion.Code == "Initial.AnatomicalPreference")
                {
                    var currentAnswer = CurrentQuestion.BladderAssessmentAnswers.FirstOrDefault(a => a.IsSelected);
                    // If the selected code matches neither value, SelectedAnatomy keeps its
                    // earlier value, and it falls back to Female only when it is still null.
                    if (currentAnswer?.Code == "Initial.Female")
                    {
                        SelectedAnatomy = GenderApplicability.Female;
                    }
                    if (currentAnswer?.Code == "Initial.Male")
                    {
                        SelectedAnatomy = GenderApplicability.Male;
                    }

                    if (SelectedAnatomy == null)
                    {
                        SelectedAnatomy = GenderApplicability.Female;
                    }

                    // Answers recorded for the other anatomy are cleared. For example, with Male
                    // chosen, an answered yes/no question marked Female loses its recorded answer,
                    // and any selected answer marked Female is deselected and its question marked
                    // unanswered. Common entries are never touched.
                    foreach (var question in _questions)
                    {
                        if (question.WasAnswered && question.Mode == SurveyQuestionType.RadioQuestion &&
                            question.GenderApplicability != GenderApplicability.Common && question.GenderApplicability != SelectedAnatomy)
                        {
                            question.WasAnswered = false;
                            question.RecordedBooleanAnswer = null;
                        }
                        if (question.BladderAssessmentAnswers != null)
                        {
                            foreach (var answer in question.BladderAssessmentAnswers)
                            {
                                if (answer.IsSelected && answer.GenderApplicability != GenderApplicability.Common && answer.GenderApplicability != SelectedAnatomy)
                                {
                                    answer.IsSelected = false;
                                    question.WasAnswered = false;
                                    question.RecordedBooleanAnswer = null;
                                }
                            }
                        }
                    }
                }



                // Moves ahead while questions remain; on the last question the assessment is saved
                // instead.
                if (_currentQuestionIndex < _questions.Count - 1)
                {
                    _currentQuestionIndex++;
                    // ProgressCount is one-based and set before CurrentQuestion so the setter
                    // tracks the new step number.
                    ProgressCount = _currentQuestionIndex + 1;
                    CurrentQuestion = _questions[_currentQuestionIndex];
                    UpdateBackVisibility?.Invoke(true, null);
                }
                else
                {
                    // Save the assessment.
                    await _popupService.ShowActivityPopup(forceOverride: false);

                    // Response01 to Response12 come from question indices 0 to 11; any questions
                    // after the twelfth are not sent.
                    UserBladderAssessment result = new UserBladderAssessment
                    {
                        Code = _assessmentCode,
                        Version = _assessmentVersion.ToString(),
                        Response01 = GetResponse(0),
                        Response02 = GetResponse(1),
                        Response03 = GetResponse(2),
                        Response04 = GetResponse(3),
                        Response05 = GetResponse(4),
                        Response06 = GetResponse(5),
                        Response07 = GetResponse(6),
                        Response08 = GetResponse(7),
                        Response09 = GetResponse(8),
                        Response10 = GetResponse(9),
                        Response11 = GetResponse(10),
                        Response12 = GetResponse(11)
                    };

                    // The response is used only in the follow-up branch to compare scores.
                    UserBladderAssessmentResponse assessmentResponse = await _api.SaveUserBladderAssessment(_dataCache.Token, result, IsInitialAssessment);

                    // Load the final SVG
                    // Load the course
                    if (IsInitialAssessment)
                    {
                        // Only the initial assessment fetches the education summary and stores its
                        // current and next course in the cache, creating the course container if
                        // none exists yet.
                        var educationSummary = await _api.GetEducationSummaryAsync(_dataCache.Token);

                        if (_dataCache.CurrentEducationCourse == null)
                        {
                            _dataCache.CurrentEducationCourse = new EducationCourseContainer();
                        }
                        _dataCache.CurrentEducationCourse.EducationCourse = educationSummary?.CurrentCourse;
                        _dataCache.NextEducationCourse = educationSummary?.NextCourse;

                        // If the summary or its course is null, the title is null and
                        // string.Format puts an empty string in the body.
                        var courseTitle = educationSummary?.CurrentCourse?.CourseTitle;
                        FinalSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.congrats.svg");

                        FinalComponents = new[]
                        {
                            new LocalizedTextComponent
                            {
                                Text = AppResources.BladderAssessment_Outro_Header,
                                Style = ParagraphStyle.LargeBlack,
                            },
                            new LocalizedTextComponent
                            {
                                Text = string.Format(CultureInfo.InvariantCulture, AppResources.BladderAssessment_Outro_Body, courseTitle),
                                Style = ParagraphStyle.DefaultBold,
                            }
                        };
                    }
                    else
                    {
                        FinalSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.complete_quiz.svg");

                        // Only a strictly higher new score chooses the six-part Worse text; an
                        // equal or lower score shows the two-part follow-up body.
                        if (assessmentResponse.AssessmentScore > assessmentResponse.PreviousAssessmentScore)
                        {
                            FinalComponents = new[]
                            {
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Header,
                                    Style = ParagraphStyle.LargeBlack,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body_Worse1,
                                    Style = ParagraphStyle.DefaultBold,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body_Worse2,
                                    Style = ParagraphStyle.RegularLightGray,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body_Worse3,
                                    Style = ParagraphStyle.LargestBold,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body_Worse4,
                                    Style = ParagraphStyle.RegularLightGray,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body_Worse5,
                                    Style = ParagraphStyle.LargestBold,
                                }
                            };
                        }
                        else
                        {
                            FinalComponents = new[]
                            {
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Header,
                                    Style = ParagraphStyle.LargeBlack,
                                },
                                new LocalizedTextComponent
                                {
                                    Text = AppResources.BladderAssessment_FollowUp_Outro_Body,
                                    Style = ParagraphStyle.DefaultBold,
                                }
                            };
                        }
                    }

                    



                    // The popup is hidden before switching to the outro, and the back and close
                    // buttons are hidden so the saved assessment cannot be reopened from here.
                    await _popupService.HideActivityPopup();

                    CurrentViewPhase = ViewPhase.Outro;
                    UpdateBackVisibility?.Invoke(false, null);
                    UpdateCloseVisibility?.Invoke(false);

                    assessmentResponse = null;
                }
            }
            else if (CurrentViewPhase == ViewPhase.Outro)
            {
                // Moves the bladder state machine on and returns without clearing
                // IsContinueExecuting, so the command stays disabled after it fires once.
                await AutoFacResolver.Resolve<BladderStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                return;
            }

            IsContinueExecuting = false;
        }

        /// <summary>
        /// Loads the intro content and questions, then enables Continue. Needs Init first, since
        /// IsInitialAssessment picks the branch and endpoint.
        /// </summary>
        public async Task InitialSetupAsync()
        {
            NeedsInitialSetup = false;

            // Load the Back visibility
            UpdateBackVisibility?.Invoke(true, async (s, e) =>
            {
                // Close the program.
                _dataCache.CurrentProgram = BranelinProgram.None;
                _dataCache.BladderLaunchScreens = null;
                // Going back from the intro clears the current program and the launch screens,
                // then sends the app state machine to the Launchpad.
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.Launchpad);
            });
            await _popupService.ShowActivityPopup(forceOverride: false);

            // Load all the information from the API, and transition to the first question

            BladderAssessmentModel model;
            ErrorMessage error;

            // The initial assessment uses its own intro graphic and text and endpoint; the
            // follow-up also reads the stored anatomical preference.
            if (IsInitialAssessment)
            {
                WelcomeSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Checklist.svg");
                WelcomeComponents = new[]
                {
                    new LocalizedTextComponent
                    {
                        Text = AppResources.BladderAssessment_Intro_Header,
                        Style = ParagraphStyle.LargeBlack,
                    },
                    new LocalizedTextComponent
                    {
                        Text = AppResources.BladderAssessment_Intro_Body,
                        Style = ParagraphStyle.DefaultBold,
                    }
                };

                (model, error) = await _api.GetInitialBladderAssessmentAsync(_dataCache.Token);
            }
            else
            {
                WelcomeSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.Gauge.svg");
                WelcomeComponents = new[]
                {
                    new LocalizedTextComponent
                    {
                        Text = AppResources.BladderAssessment_FollowUp_Header,
                        Style = ParagraphStyle.LargeBlack,
                    },
                    new LocalizedTextComponent
                    {
                        Text = AppResources.BladderAssessment_FollowUp_Body,
                        Style = ParagraphStyle.DefaultBold,
                    }
                };
                (model, error) = await _api.GetFollowUpBladderAssessmentAsync(_dataCache.Token);

                // Determine the current anatomical state
                var userSettings = await _api.GetUserSettings(_dataCache.Token);
                // Missing settings or a missing preference count as Rather_not_say, which maps to
                // Female below; only Male maps to Male.
                var currentPreference = userSettings?.BladderAnatomicalPreference ?? BranelinCloudAPI.Gender.Rather_not_say;

                SelectedAnatomy = currentPreference == BranelinCloudAPI.Gender.Male ? GenderApplicability.Male : GenderApplicability.Female;
            }

            // On any load failure the user sees an error, the program is cleared and the app
            // returns to login; IsContinueExecuting stays true, so Continue remains disabled.
            if (error != null || model == null)
            {
                await _popupService.HideActivityPopup();
                await _popupService.DisplayMessage(AppResources.LoginView_ErrorAPITitle, AppResources.LoginView_ErrorAPIBody,
                    cancelButton: AppResources.LoginView_ErrorLoginCancelButton);

                _dataCache.CurrentProgram = BranelinProgram.None;
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin);

                return;
            }

            // Kept for the save, where the version is sent as a string.
            _assessmentVersion = model.Version;
            _assessmentCode = model.Code;

            // Load the questions
            var questionViewModels = new List<BladderAssessmentQuestionViewModel>();
            // Each question gets a wrapper whose WasAnswered changes re-check whether Continue can
            // run.
            foreach (var question in model.BladderAssessmentQuestions)
            {
                var vm = new BladderAssessmentQuestionViewModel(question);
                vm.PropertyChanged += QuestionViewModelOnPropertyChanged;
                questionViewModels.Add(vm);
            }

            if (IsInitialAssessment)
            {
                // The initial assessment ends with an extra information page that
                // CanContinueExecute always lets through; it is counted in ProgressTotal.
                questionViewModels.Add(new BladderAssessmentQuestionViewModel(BladderQuestionType.FinalInformation, null, string.Empty, GenderApplicability.Common));
            }

            // An array snapshot, so both index paths see a fixed count.
            _questions = questionViewModels.ToArray();

            // ProgressCount is set to 1 before CurrentQuestion, so the setter sends no tracking
            // event; the intro transition reports step 1 itself.
            ProgressCount = 1;
            CurrentQuestion = _questions.First();
            ProgressTotal = _questions.Count;
            // Enables Continue only after the questions and content exist.
            IsContinueExecuting = false;

            await _popupService.HideActivityPopup();

        }

        /// <summary>
        /// Re-checks Continue whenever a question's answered state changes, so answering a non
        /// yes/no question enables the button.
        /// </summary>
        private void QuestionViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(BladderAssessmentQuestionViewModel.WasAnswered)))
            {
                (ContinueCommand as AsyncCommand<object>)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Steps back one question without checking the phase, and hides the back button on
        /// reaching the first question. At index 0 it does not move, it only keeps the button
        /// hidden.
        /// </summary>
        public override void OnBackClicked(object sender, EventArgs e)
        {
            if (_currentQuestionIndex > 0)
            {
                _currentQuestionIndex--;
                // Set before CurrentQuestion for the same tracking reason as when moving forward.
                ProgressCount = _currentQuestionIndex + 1;
                CurrentQuestion = _questions[_currentQuestionIndex];
            }

            if (_currentQuestionIndex == 0)
            {
                UpdateBackVisibility?.Invoke(false, null);
            }

            (ContinueCommand as AsyncCommand<object>)?.ChangeCanExecute();
        }

        /// <summary>
        /// Returns the code of the first selected answer for that question, or null when the index
        /// is past the end, the question has no answer list or nothing is selected. For example,
        /// with 10 questions, indices 10 and 11 both give null, so Response11 and Response12 are
        /// saved empty.
        /// </summary>
        private string GetResponse(int index)
        {
            if (_questions.Count <= index) return null;

            var answers = _questions[index].BladderAssessmentAnswers;
            return answers?.FirstOrDefault(a => a.IsSelected)?.Code;
        }

        #endregion
    }
}
