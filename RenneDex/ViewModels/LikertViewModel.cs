/*
 * Drives a check-in survey screen as a set of handlers for a survey state machine, updating
 * bindable text, layout and radio state when the machine enters its intro, question, post-results
 * and done states. The Next and Not today commands fire events back into that machine, so control
 * passes from command to machine to handler. Answers are collected in a dictionary keyed by
 * question number, filled by SaveResults on each Next and read when results are posted.
 * CurrentQuestion is the shared cursor: the intro sets it to -1, Next advances it, and the
 * question handler uses it to pick the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DeviceInterface;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.ViewModels
{
    public class LikertViewModel : TrainingCognitiveViewModel, IDisposable
    {
        /// <summary>
        /// Tracks which of the five options is selected; None means no choice yet, and SaveResults
        /// scores it 0, the same as Neutral.
        /// </summary>
        enum CurrentRadio
        {
            None,
            StronglyAgree,
            MostlyAgree,
            Neutral,
            MostlyDisagree,
            StronglyDisagree
        }

        private readonly LikertStateMachine likertStateMachine;
        private readonly IDebugService _debugService;
        /// <summary>
        /// Answer scores keyed Answer01, Answer02 and so on, from +2 to -2; it is created in the
        /// intro handler only when survey questions exist.
        /// </summary>
        private Dictionary<string, int> surveyAnswerSet;
        /// <summary>
        /// Set only by the Not today command and sent as IsSkipped when results are posted; nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool userSkippedCheckin;

        SVGControl svgControl;
        public SVGControl SVGControl { get => svgControl; set => Set(ref svgControl, value); }

        string introText;
        public string IntroText { get => introText; set => Set(ref introText, value); }

        string questionText;
        public string QuestionText { get => questionText; set => Set(ref questionText, value); }

        /// <summary>
        /// Zero-based index of the question on screen, -1 during the intro; it raises no change
        /// notification, so the question handler copies it into QuestionIndex for binding.
        /// </summary>
        public int CurrentQuestion { get; set; }

        int questionCount;
        public int QuestionCount { get => questionCount; set => Set(ref questionCount, value); }

        int questionIndex;
        public int QuestionIndex { get => questionIndex; set => Set(ref questionIndex, value); }

        string notTodayButtonText;
        public string NotTodayButtonText { get => notTodayButtonText; set => Set(ref notTodayButtonText, value); }

        int nextButtonColumn;
        public int NextButtonColumn { get => nextButtonColumn; set => Set(ref nextButtonColumn, value); }

        int nextButtonColumnSpan = 2;
        public int NextButtonColumnSpan
        {
            get => nextButtonColumnSpan;
            set => Set(ref nextButtonColumnSpan, value);
        }
        Style nextButtonStyle;
        public Style NextButtonStyle { get => nextButtonStyle; set => Set(ref nextButtonStyle, value); }

        bool showNotTodayButton;
        public bool ShowNotTodayButton { get => showNotTodayButton; set => Set(ref showNotTodayButton, value); }

        public string StronglyAgree => AppResources.Likert_StronglyAgree;
        public string MostlyAgree => AppResources.Likert_MostlyAgree;
        public string Neutral => AppResources.Likert_Neutral;
        public string MostlyDisagree => AppResources.Likert_MostlyDisagree;
        public string StronglyDisagree => AppResources.Likert_StronglyDisagree;

        string nextButtonText;
        public string NextButtonText { get => nextButtonText; set => Set(ref nextButtonText, value); }

        bool nextEnabled;
        public bool NextEnabled
        {
            get => nextEnabled;
            set => Set(ref nextEnabled, value);
        }

        /// <summary>
        /// Shared guard for the five option setters below; only ClearSelections resets it to None.
        /// </summary>
        private CurrentRadio currentlySelected;

        bool stronglyAgreeChecked = false;
        /// <summary>
        /// All five option setters work the same way: a setter ignores any write while its own
        /// option is the selected one, so writing false to the selected radio does not clear it.
        /// Writing true records the option, then clears the other four, whose guards let the write
        /// through because currentlySelected already names the new option, and enables Next.
        /// </summary>
        public bool StronglyAgreeChecked
        {
            get => stronglyAgreeChecked;
            set
            {
                if (currentlySelected != CurrentRadio.StronglyAgree)
                {
                    Set(ref stronglyAgreeChecked, value);
                    if (value)
                    {
                        currentlySelected = CurrentRadio.StronglyAgree;
                        MostlyAgreeChecked = false;
                        NeutralChecked = false;
                        MostlyDisagreeChecked = false;
                        StronglyDisagreeChecked = false;
                        NextEnabled = true;
                    }
                }
            }
        }

        bool mostlyAgreeChecked = false;
        public bool MostlyAgreeChecked
        {
            get => mostlyAgreeChecked;
            set
            {
                if (currentlySelected != CurrentRadio.MostlyAgree)
                {
                    Set(ref mostlyAgreeChecked, value);
                    if (value)
                    {
                        currentlySelected = CurrentRadio.MostlyAgree;
                        StronglyAgreeChecked = false;
                        NeutralChecked = false;
                        MostlyDisagreeChecked = false;
                        StronglyDisagreeChecked = false;
                        NextEnabled = true;
                    }
                }
            }
        }

        bool neutralChecked = false;
        public bool NeutralChecked
        {
            get => neutralChecked;
            set
            {
                if (currentlySelected != CurrentRadio.Neutral)
                {
                    Set(ref neutralChecked, value);
                    if (value)
                    {
                        currentlySelected = CurrentRadio.Neutral;
                        StronglyAgreeChecked = false;
                        MostlyAgreeChecked = false;
                        MostlyDisagreeChecked = false;
                        StronglyDisagreeChecked = false;
                        NextEnabled = true;
                    }
                }
            }
        }

        bool mostlyDisagreeChecked = false;
        public bool MostlyDisagreeChecked
        {
            get => mostlyDisagreeChecked;
            set
            {
                if (currentlySelected != CurrentRadio.MostlyDisagree)
                {
                    Set(ref mostlyDisagreeChecked, value);
                    if (value)
                    {
                        currentlySelected = CurrentRadio.MostlyDisagree;
                        StronglyAgreeChecked = false;
                        MostlyAgreeChecked = false;
                        NeutralChecked = false;
                        StronglyDisagreeChecked = false;
                        NextEnabled = true;
                    }
                }
            }
        }

        bool stronglyDisagreeChecked = false;
        public bool StronglyDisagreeChecked
        {
            get => stronglyDisagreeChecked;
            set
            {
                if (currentlySelected != CurrentRadio.StronglyDisagree)
                {
                    Set(ref stronglyDisagreeChecked, value);
                    if (value)
                    {
                        currentlySelected = CurrentRadio.StronglyDisagree;
                        StronglyAgreeChecked = false;
                        MostlyAgreeChecked = false;
                        NeutralChecked = false;
                        MostlyDisagreeChecked = false;
                        NextEnabled = true;
                    }
                }
            }
        }

        private bool _isExecuting;
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                // Stores the flag, then asks both commands to re-query CanExecute, which returns
                // false while a transition is running.
                _isExecuting = value;
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
                (NotTodayCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public ICommand NotTodayCommand
        {
            get
            {
                return new AsyncCommand(async () =>
                {
                    IsExecuting = true;
                    // Recorded before firing Skip so the post-results handler can report the
                    // check-in as skipped; no answer is saved for the question on screen.
                    userSkippedCheckin = true;
                    await likertStateMachine.SubMachineStates.Fire(LikertStateMachine.LikertStateEvent.Skip);
                    IsExecuting = false;
                },
                () =>
                {
                    return !IsExecuting;
                });

            }
        }

        private ICommand nextCommand;
        public ICommand NextCommand
        {
            get
            {
                return nextCommand ?? (nextCommand = new AsyncCommand(async () =>
                {
                    IsExecuting = true;
                    // Saved before the increment because the key is built from CurrentQuestion: on
                    // index 2 with Mostly agree chosen this stores Answer03 = 1.
                    SaveResults();
                    CurrentQuestion++;
                    // From the intro CurrentQuestion goes from -1 to 0, so NextState is fired to
                    // leave the intro; with 5 questions, leaving index 4 makes it 5, which also
                    // fires NextState; any other index fires NextQuestion.
                    if (CurrentQuestion == 0 || CurrentQuestion >= _dataCache.LikertSurveyQuestions.Questions.Count)
                    {
                        await likertStateMachine.SubMachineStates.Fire(StateEvent.NextState);

                    }
                    else
                    {
                        await likertStateMachine.SubMachineStates.Fire(LikertStateMachine.LikertStateEvent.NextQuestion);
                    }
                    // Cleared after the transition so the following question starts with no option
                    // chosen and Next disabled.
                    ClearSelections();
                    IsExecuting = false;
                },
                () =>
                {
                    return !IsExecuting;
                }));
            }
        }

        public LikertViewModel(
            LikertStateMachine stateMachine,
            IDataCache dataCache,
            IDebugService debugService,
            IEventService eventService,
            BranelinCloudAPI branelinCloudApi,
            IPopupService popupService,
            ISoundService soundService)
        : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            _debugService = debugService;
            // Handlers are attached and the machine kept only when one is supplied; otherwise the
            // field stays null.
            if (stateMachine != null)
            {
                stateMachine.OnIntroState += StateMachine_OnIntroState;
                stateMachine.OnLikert += StateMachine_OnLikertState;
                stateMachine.OnPostResults += StateMachine_OnPostResults;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                this.likertStateMachine = stateMachine;
            }

        }

        private void StateMachine_OnIntroState(object sender, EventArgs e)
        {
            // Resets the buttons to the intro layout: Next gets the PrimaryButton style at column
            // 2, spanning two columns, and the Not today button is shown.
            Application.Current.Resources.TryGetValue("PrimaryButton", out var buttonStyle);
            NotTodayButtonText = AppResources.Checkin_NotToday;
            ShowNotTodayButton = true;
            NextButtonStyle = (Style)buttonStyle;
            NextButtonColumn = 2;
            NextButtonColumnSpan = 2;
            NextButtonText = AppResources.Checkin_Ok;
            // Without survey questions the survey is bypassed and the outer session machine is
            // advanced instead.
            if (_dataCache.LikertSurveyQuestions != null)
            {
                surveyAnswerSet = new Dictionary<string, int>();
                _soundService.PlaySound("BranelinMoment.mp3");
                SVGServices.LoadImageFromFile(
                    svgControl,
                    "RenneDex.Graphics.TrendLine2020.svg",
                    (Color)Application.Current.Resources["branelin_blue"]);
                // Each [RET] marker becomes a blank line, and the survey intro text is then passed
                // as the first format argument.
                var introString = AppResources.Checkin_IntroText.Replace("[RET]", "\r\n\r\n");
                IntroText = string.Format(CultureInfo.CurrentCulture, introString, AppResources.Likert_Intro);
                // Set to -1 so that the first Next brings it to 0; see NextCommand.
                this.CurrentQuestion = -1;
                surveyAnswerSet.Clear();
            }
            else
            {
                var branelinSM = AutoFacResolver.Resolve<BranelinStateMachine>();
                branelinSM.Branelin.Fire(StateEvent.NextState);
            }
        }

        private void StateMachine_OnLikertState(object sender, EventArgs e)
        {
            // Entering the first question drops anything stored earlier, including the Answer00
            // entry that SaveResults writes when Next is pressed on the intro with CurrentQuestion
            // at -1.
            if (this.CurrentQuestion == 0) // reset
            {
                surveyAnswerSet.Clear();
            }
            if (this._dataCache.LikertSurveyQuestions != null)
            {
                this.QuestionCount = _dataCache.LikertSurveyQuestions.Questions.Count;
            }
            // QuestionIndex is zero-based like CurrentQuestion, so the first question shows as 0
            // out of QuestionCount.
            this.QuestionIndex = this.CurrentQuestion;
            this.QuestionText = this._dataCache.LikertSurveyQuestions.Questions[this.CurrentQuestion].Text;
        }

        private async void StateMachine_OnPostResults(object sender, EventArgs e)
        {
            // The activity popup stays up from here until the post and the session bookkeeping are
            // done.
            await _popupService.ShowActivityPopup();
            BranelinSessionSurvey branelinSessionSurvey = new BranelinSessionSurvey()
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty,
                ActivityAt = DateTimeOffset.Now,
                IsSkipped = this.userSkippedCheckin,
                SurveyCode = _dataCache.CurrentExercise.ExerciseCode,
                SurveyId = _dataCache.LikertSurveyQuestions.Id,
                TerminationCode = CurrentTriviaStats.TerminationCode,
                UserId = _dataCache.Me?.GuidId ?? Guid.Empty,
            };
            // If loading the answers throws InvalidOperationException, the error is logged and the
            // survey is still posted.
            try
            {
                branelinSessionSurvey.LoadAnswers(surveyAnswerSet);
            }
            catch (InvalidOperationException ioe)
            {
                _debugService.TrackError(ioe);
            }
            var partResponse = await _cloudApi.PostSurveyAsync(_dataCache.Token, branelinSessionSurvey);
            // The session part is advanced whether or not the post returned a response.
            NextSessionPart();
            // A null response leaves both upcoming blurb fields null.
            _dataCache.UpcomingBlurbs = partResponse?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = partResponse?.BlurbIcon;

            await _popupService.HideActivityPopup();
            // The sub-machine is advanced only after the popup has been hidden.
            await likertStateMachine.SubMachineStates.Fire(StateEvent.NextState);
        }

        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // Finishing the survey hands control to the category state machine, resolved from the
            // container at the time of the call.
            var categorySM = AutoFacResolver.Resolve<CategoryStateMachine>();
            await categorySM.SubMachineStates.Fire(StateEvent.NextState);
        }

        private void SaveResults()
        {
            // Any selection outside the five options, including None, keeps 0 and so scores like
            // Neutral.
            int val = 0;
            // D2 pads the one-based number to two digits: index 0 gives Answer01 and index 9 gives
            // Answer10.
            var key = string.Format(CultureInfo.InvariantCulture, "Answer{0:D2}", CurrentQuestion + 1);
            switch (currentlySelected)
            {
                case CurrentRadio.StronglyAgree:
                    val = 2;
                    break;
                case CurrentRadio.MostlyAgree:
                    val = 1;
                    break;
                case CurrentRadio.Neutral:
                    val = 0;
                    break;
                case CurrentRadio.MostlyDisagree:
                    val = -1;
                    break;
                case CurrentRadio.StronglyDisagree:
                    val = -2;
                    break;
            }
            // Removing before Add stops Add from throwing on a repeated key, so the latest answer
            // for a question wins.
            if (surveyAnswerSet.ContainsKey(key))
            {
                surveyAnswerSet.Remove(key);
            }
            surveyAnswerSet.Add(key, val);
        }

        private void ClearSelections()
        {
            // currentlySelected must be reset first, because while it names an option that
            // option's setter ignores the write of false.
            this.currentlySelected = CurrentRadio.None;
            StronglyAgreeChecked = false;
            MostlyAgreeChecked = false;
            NeutralChecked = false;
            MostlyDisagreeChecked = false;
            StronglyDisagreeChecked = false;
            NextEnabled = false;
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the four handlers attached in the constructor, so the machine's events no
        /// longer reach this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && likertStateMachine != null)
            {
                likertStateMachine.OnIntroState -= StateMachine_OnIntroState;
                likertStateMachine.OnLikert -= StateMachine_OnLikertState;
                likertStateMachine.OnPostResults -= StateMachine_OnPostResults;
                likertStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }


        #endregion
    }
}
