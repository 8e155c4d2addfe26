/*
 * Runs a fall-risk questionnaire of 12 or 15 numbered questions plus sub-questions, driven by a
 * state machine that raises one event per question state. Each event handler slides the current
 * page out, loads the question's title, texts, answer-button flags and index, then slides it back
 * in. The answer commands first record the answer through SaveResults, which reads the index and
 * sub-question number that the last handler set, and then fire the next state event. When the
 * machine reaches the post-results state, the collected Steadi object is sent to the cloud API,
 * the answers are sent as an analytics event, and the cloud result is handed back to the
 * sub-machine.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// View model that binds one question page at a time; it holds the shared answer state between
    /// the state-machine events and the command handlers, and unhooks those events in Dispose.
    /// </summary>
    public class STEADIViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Source of every question event and the target of every command's Fire call; it stays
        /// null when the constructor receives null.
        /// </summary>
        readonly STEADIStateMachine steadiStateMachine;

        /// <summary>
        /// Slide direction for the page animation; each question handler resets it to true and sets
        /// it to false only when the previous page was a later question, so moving back animates
        /// the other way.
        /// </summary>
        private bool rightToLeft = true;

        /// <summary>
        /// Set by the current question's handler and read by YesCommand: true on questions 1, 3 and
        /// 13, so a Yes there opens a follow-up instead of moving on.
        /// </summary>
        bool haveSubQuestion = false;
        /// <summary>
        /// Selects which response field SaveResults fills within one question index: 0 for the main
        /// question, 1 for the first follow-up (1a, 3a, 13a), 2 for the second (13b).
        /// </summary>
        int subQuestionNumber = 0;
        /// <summary>
        /// Number of the question last shown, used only to choose the slide direction; follow-up
        /// pages store their parent's number, so 3a records 3 and 13a or 13b records 13.
        /// </summary>
        int previousQuestion = 0;

        /// <summary>
        /// Accumulates every answer given; SaveResults fills its response fields, and the
        /// post-results handler adds the user id and time before sending it.
        /// </summary>
        readonly Steadi results;

        #region Public Commands

        /// <summary>
        /// Records a Yes for the current page; on a page with a follow-up it fires SubQuestion
        /// instead of NextState. Example: Yes on question 3 saves Response03 = true, then the
        /// SubQuestion event leads to the 3a handler.
        /// </summary>
        public ICommand YesCommand => new Command(
       (() =>
       {
           SaveResults(Steadi.SteadiResponseType.Yes);
           // SaveResults must run before Fire, because the next handler changes QuestionIndex and
           // subQuestionNumber, and the answer would then be written to the wrong field.
           if (haveSubQuestion)
           {
               steadiStateMachine.SubMachineStates.Fire(STEADIStateMachine.STEADIStateEvent.SubQuestion);
           }
           else
           {
               steadiStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
           }
       }));

        /// <summary>
        /// Records No and always moves to the next state, so a No on question 1, 3 or 13 skips its
        /// follow-up.
        /// </summary>
        public ICommand NoCommand => new Command(
            (() =>
            {
                SaveResults(Steadi.SteadiResponseType.No);
                steadiStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }));

        /// <summary>
        /// Only reachable while DontHaveVisible is true, which is set only on question 13;
        /// SaveResults stores the enum value there.
        /// </summary>
        public ICommand DontHaveCommand => new Command(
            (() =>
            {
                SaveResults(Steadi.SteadiResponseType.DontHave);
                steadiStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }));

        /// <summary>
        /// NotSure is offered only where NotSureVisible is true (13a, 13b and 14); those indexes
        /// store the full enum, not a bool.
        /// </summary>
        public ICommand NotSureCommand => new Command(
            (() =>
            {
                SaveResults(Steadi.SteadiResponseType.NotSure);
                steadiStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }));

#endregion

        #region Public Properties

        string questionText;
        public String QuestionText { get => questionText; set => Set(ref questionText, value); }

        string explanationText;
        public String ExplanationText { get => explanationText; set => Set(ref explanationText, value); }

        int questionCount;
        /// <summary>
        /// Total shown in every page title; set once in the constructor to 15 or 12 from the
        /// feature flag.
        /// </summary>
        public int QuestionCount { get => questionCount; set => Set(ref questionCount, value); }

        int questionIndex;
        /// <summary>
        /// Zero-based question position: question 5 uses index 4. Follow-ups share their parent's
        /// index, so SaveResults tells them apart by subQuestionNumber.
        /// </summary>
        public int QuestionIndex { get => questionIndex; set => Set(ref questionIndex, value); }

        bool hasExplanation;
        /// <summary>
        /// Controls whether the explanation area is shown; set true by the constructor and by each
        /// handler except 3a, which sets it false.
        /// </summary>
        public Boolean HasExplanation { get => hasExplanation; set => Set(ref hasExplanation, value); }

        public string ExplanationTitle => AppResources.STEADI_ExplanationTitle;

        public string YesButton => AppResources.STEADI_YES;

        public string NoButton => AppResources.STEADI_NO;

        public string DontHaveButton => AppResources.STEADI_DONTHAVE;

        public string NotSureButton => AppResources.STEADI_NOTSURE;

        bool dontHaveVisible;
        /// <summary>
        /// Together with NotSureVisible this decides the layout: HasTwoAnswers and HasThreeAnswers
        /// are recomputed from the two flags in every handler, so exactly one of them is true.
        /// </summary>
        public bool DontHaveVisible { get => dontHaveVisible; set => Set(ref dontHaveVisible, value); }

        bool notSureVisible;
        public bool NotSureVisible { get => notSureVisible; set => Set(ref notSureVisible, value); }

        bool hasTwoAnswers;
        public bool HasTwoAnswers { get => hasTwoAnswers; set => Set(ref hasTwoAnswers, value); }

        bool hasThreeAnswers;
        public bool HasThreeAnswers { get => hasThreeAnswers; set => Set(ref hasThreeAnswers, value); }

        /// <summary>
        /// Analytics properties keyed by response field name; values are bools for questions 1 to
        /// 12 and enum names for 13 to 15. It is sent whole when the results are posted.
        /// </summary>
        readonly Dictionary<string, object> cleverTapInfo = new Dictionary<string, object>();
        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes one handler to each question event and to the post-results event; the same
        /// list is unsubscribed in Dispose(bool), so adding an event here needs a matching removal
        /// there.
        /// </summary>
        public STEADIViewModel(STEADIStateMachine stateMachine, Services.BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            // When stateMachine is null, no events are hooked and steadiStateMachine stays null,
            // which Dispose(bool) checks before unhooking.
            if (stateMachine != null)
            {
                stateMachine.OnQ1State += StateMachine_OnQ1State;
                stateMachine.OnQ1bState += StateMachine_OnQ1bState;
                stateMachine.OnQ2State += StateMachine_OnQ2State;
                stateMachine.OnQ3State += StateMachine_OnQ3State;
                stateMachine.OnQ3bState += StateMachine_OnQ3bState;
                stateMachine.OnQ4State += StateMachine_OnQ4State;
                stateMachine.OnQ5State += StateMachine_OnQ5State;
                stateMachine.OnQ6State += StateMachine_OnQ6State;
                stateMachine.OnQ7State += StateMachine_OnQ7State;
                stateMachine.OnQ8State += StateMachine_OnQ8State;
                stateMachine.OnQ9State += StateMachine_OnQ9State;
                stateMachine.OnQ10State += StateMachine_OnQ10State;
                stateMachine.OnQ11State += StateMachine_OnQ11State;
                stateMachine.OnQ12State += StateMachine_OnQ12State;
                stateMachine.OnQ13State += StateMachine_OnQ13State;
                stateMachine.OnQ13bState += StateMachine_OnQ13bState;
                stateMachine.OnQ13cState += StateMachine_OnQ13cState;
                stateMachine.OnQ14State += StateMachine_OnQ14State;
                stateMachine.OnQ15State += StateMachine_OnQ15State;
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;

                steadiStateMachine = stateMachine;
            }

            // The flag only changes the displayed total; the handlers for questions 13 to 15 use
            // the same count and do not check the flag themselves.
            if (FeatureFlagsStore.IsShowAdditionalSTEADIQuestions())
            {
                QuestionCount = 15;
            }
            else
            {
                QuestionCount = 12;
            }

            // Default before the first question event arrives; each handler then sets its own
            // value.
            HasExplanation = true;

            // A new Steadi per view model, so answers never carry over from another run of the
            // questionnaire.
            results = new Steadi();
        }
        #endregion

        #region State Machine Events

        /// <summary>
        /// First page: unlike the other handlers it is synchronous and plays no slide animation,
        /// and it resets previousQuestion to 0 so the direction checks start fresh.
        /// </summary>
        void StateMachine_OnQ1State(object sender, EventArgs e)
        {
            // The question label is passed as a string so follow-ups can show "1a" or "13b";
            // QuestionCount fills the second placeholder, e.g. "1" and 15.
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "1", QuestionCount));

            DontHaveVisible = false;
            NotSureVisible = false;

            previousQuestion = 0;
            QuestionIndex = 0;
            // Question 1 has a follow-up, so a Yes here leads to the 1a page.
            haveSubQuestion = true;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q1;
            ExplanationText = AppResources.STEADI_Why1;

            DontHaveVisible = false;
            NotSureVisible = false;
            // Both extra buttons are hidden here, so HasTwoAnswers becomes true and
            // HasThreeAnswers false.
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
        }

        /// <summary>
        /// Follow-up 1a, reached by Yes on question 1. It keeps QuestionIndex 0 and sets
        /// subQuestionNumber 1, so its answer goes to Response01B instead of overwriting
        /// Response01.
        /// </summary>
        async void StateMachine_OnQ1bState(object sender, EventArgs e)
        {
            DontHaveVisible = false;
            NotSureVisible = false;

            rightToLeft = true;
            // Coming back from question 2 makes this a backward move, so the slide is reversed.
            if (previousQuestion == 2)
            {
                rightToLeft = false;
            }

            previousQuestion = 1;

            // The page slides out before any text changes and slides in after all of it is set, so
            // the old question is never shown with the new texts; ConfigureAwait(true) resumes on
            // the captured context so the bound properties are set there.
            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "1a", QuestionCount));
            QuestionIndex = 0;
            // No further follow-up, so Yes on 1a moves on with NextState.
            haveSubQuestion = false;
            subQuestionNumber = 1;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q1b;
            ExplanationText = AppResources.STEADI_Why1b;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 2 is reached from question 1 on No or from 1a, and backward from question 3.
        /// </summary>
        async void StateMachine_OnQ2State(object sender, EventArgs e)
        {
            rightToLeft = true;
            // Only a return from question 3 reverses the slide; arriving from 1 or 1a (both stored
            // as 1) slides forward.
            if (previousQuestion == 3)
            {
                rightToLeft = false;
            }
            previousQuestion = 2;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "2", QuestionCount));
            QuestionIndex = 1;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q2;
            ExplanationText = AppResources.STEADI_Why2;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 3 carries follow-up 3a; previousQuestion 3 here means the user came back from
        /// 3a, and 4 means back from question 4.
        /// </summary>
        async void StateMachine_OnQ3State(object sender, EventArgs e)
        {
            rightToLeft = true;
            // Both cases are backward moves: 3a stores previousQuestion 3, and question 4 stores
            // 4.
            if ((previousQuestion == 3) ||
                (previousQuestion == 4))
            {
                rightToLeft = false;
            }
            previousQuestion = 3;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "3", QuestionCount));
            QuestionIndex = 2;
            // Enables the Yes path to 3a for this page.
            haveSubQuestion = true;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q3;
            ExplanationText = AppResources.STEADI_Why3;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Follow-up 3a keeps QuestionIndex 2 with subQuestionNumber 1, so SaveResults writes
        /// Response03B.
        /// </summary>
        async void StateMachine_OnQ3bState(object sender, EventArgs e)
        {
            rightToLeft = true;

            //from page 4
            if (previousQuestion == 4)
            {
                rightToLeft = false;
            }
            // Stores 3 rather than a separate value, so both question 3 and question 4 treat a
            // return from 3a like a return from 3.
            previousQuestion = 3;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "3a", QuestionCount));
            QuestionIndex = 2;
            haveSubQuestion = false;
            subQuestionNumber = 1;
            // The only page that hides the explanation area, although ExplanationText is still set
            // below.
            HasExplanation = false;
            QuestionText = AppResources.STEADI_Q3b;
            ExplanationText = AppResources.STEADI_Why3b;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// From here through question 12 the handlers follow one pattern: reverse the slide only
        /// when arriving from the next question, then load the two-answer page for that number.
        /// </summary>
        async void StateMachine_OnQ4State(object sender, EventArgs e)
        {
            rightToLeft = true;
            // Example: going back from question 5 leaves previousQuestion at 5, so rightToLeft
            // becomes false; arriving from question 3 or 3a (stored as 3) keeps it true.
            if (previousQuestion == 5)
            {
                rightToLeft = false;
            }
            previousQuestion = 4;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "4", QuestionCount));
            // Index 3 maps to Response04 in SaveResults; the index and the title number must stay
            // one apart.
            QuestionIndex = 3;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q4;
            ExplanationText = AppResources.STEADI_Why4;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 5, index 4, saved as Response05.
        /// </summary>
        async void StateMachine_OnQ5State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 6)
            {
                rightToLeft = false;
            }
            previousQuestion = 5;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "5", QuestionCount));
            QuestionIndex = 4;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q5;
            ExplanationText = AppResources.STEADI_Why5;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 6, index 5, saved as Response06.
        /// </summary>
        async void StateMachine_OnQ6State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 7)
            {
                rightToLeft = false;
            }
            previousQuestion = 6;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "6", QuestionCount));
            QuestionIndex = 5;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q6;
            ExplanationText = AppResources.STEADI_Why6;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 7, index 6, saved as Response07.
        /// </summary>
        async void StateMachine_OnQ7State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 8)
            {
                rightToLeft = false;
            }
            previousQuestion = 7;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "7", QuestionCount));
            QuestionIndex = 6;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q7;
            ExplanationText = AppResources.STEADI_Why7;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 8, index 7, saved as Response08.
        /// </summary>
        async void StateMachine_OnQ8State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 9)
            {
                rightToLeft = false;
            }
            previousQuestion = 8;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "8", QuestionCount));
            QuestionIndex = 7;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q8;
            ExplanationText = AppResources.STEADI_Why8;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 9, index 8, saved as Response09.
        /// </summary>
        async void StateMachine_OnQ9State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 10)
            {
                rightToLeft = false;
            }
            previousQuestion = 9;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "9", QuestionCount));
            QuestionIndex = 8;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q9;
            ExplanationText = AppResources.STEADI_Why9;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 10, index 9, saved as Response10.
        /// </summary>
        async void StateMachine_OnQ10State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 11)
            {
                rightToLeft = false;
            }
            previousQuestion = 10;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "10", QuestionCount));
            QuestionIndex = 9;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q10;
            ExplanationText = AppResources.STEADI_Why10;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }



        /// <summary>
        /// Question 11, index 10, saved as Response11.
        /// </summary>
        async void StateMachine_OnQ11State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 12)
            {
                rightToLeft = false;
            }
            previousQuestion = 11;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "11", QuestionCount));
            QuestionIndex = 10;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q11;
            ExplanationText = AppResources.STEADI_Why11;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 12, index 11, is the last question whose answer is stored as a bool.
        /// </summary>
        async void StateMachine_OnQ12State(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 13)
            {
                rightToLeft = false;
            }
            previousQuestion = 12;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "12", QuestionCount));
            QuestionIndex = 11;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q12;
            ExplanationText = AppResources.STEADI_Why12;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 13 starts the group whose answers keep the full response enum; it has
        /// follow-ups 13a and 13b and shows a third button.
        /// </summary>
        async void StateMachine_OnQ13State(object sender, EventArgs e)
        {
            rightToLeft = true;
            // 14 means back from question 14; 13 means back from either follow-up, since both
            // store previousQuestion 13.
            if (previousQuestion == 14 ||
                previousQuestion == 13)
            {
                rightToLeft = false;
            }
            previousQuestion = 13;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "13", QuestionCount));
            QuestionIndex = 12;
            // A Yes here fires SubQuestion, which leads to the 13a page.
            haveSubQuestion = true;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q13;
            ExplanationText = AppResources.STEADI_Why13;
            // Shows the DontHave button, so the page switches to the three-answer layout.
            DontHaveVisible = true;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Follow-up 13a, shown with title "13a", stays on index 12 with subQuestionNumber 1, so
        /// its answer goes to Response13B.
        /// </summary>
        async void StateMachine_OnQ13bState(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 14)
            {
                rightToLeft = false;
            }
            // Stored as 13 so question 13 and question 14 both treat a return from here like a
            // return from 13.
            previousQuestion = 13;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "13a", QuestionCount));
            QuestionIndex = 12;
            haveSubQuestion = false;
            subQuestionNumber = 1;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q13b;
            ExplanationText = AppResources.STEADI_Why13b;
            DontHaveVisible = false;
            // Shows NotSure as the third answer, while DontHave is hidden again.
            NotSureVisible = true;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Second follow-up, titled "13b", uses subQuestionNumber 2 so SaveResults writes
        /// Response13C; haveSubQuestion is false here, so Yes moves on with NextState.
        /// </summary>
        async void StateMachine_OnQ13cState(object sender, EventArgs e)
        {
            rightToLeft = true;
            if (previousQuestion == 14)
            {
                rightToLeft = false;
            }
            previousQuestion = 13;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "13b", QuestionCount));
            QuestionIndex = 12;
            haveSubQuestion = false;
            subQuestionNumber = 2;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q13c;
            ExplanationText = AppResources.STEADI_Why13c;
            DontHaveVisible = false;
            NotSureVisible = true;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 14, index 13, offers NotSure and stores the enum in Response14.
        /// </summary>
        async void StateMachine_OnQ14State(object sender, EventArgs e)
        {
            rightToLeft = true;
            // Only a return from question 15 reverses the slide.
            if (previousQuestion == 15)
            {
                rightToLeft = false;
            }
            previousQuestion = 14;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "14", QuestionCount));
            QuestionIndex = 13;
            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q14;
            ExplanationText = AppResources.STEADI_Why14;
            DontHaveVisible = false;
            NotSureVisible = true;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);
        }

        /// <summary>
        /// Question 15, index 14: the final question when the flag allows 15; it has no later page
        /// to return from, so the slide always runs in the default direction.
        /// </summary>
        async void StateMachine_OnQ15State(object sender, EventArgs e)
        {
            rightToLeft = true;

            previousQuestion = 15;

            await SlideAsync(true, rightToLeft).ConfigureAwait(true);
            SetPageTitle.Invoke(string.Format(AppResources.STEADI_Title, "15", QuestionCount));
            QuestionIndex = 14;

            haveSubQuestion = false;
            subQuestionNumber = 0;
            HasExplanation = true;
            QuestionText = AppResources.STEADI_Q15;
            ExplanationText = AppResources.STEADI_Why15;
            DontHaveVisible = false;
            NotSureVisible = false;
            HasTwoAnswers = !(DontHaveVisible || NotSureVisible);
            HasThreeAnswers = DontHaveVisible || NotSureVisible;
            await SlideAsync(false, rightToLeft).ConfigureAwait(true);

        }

        /// <summary>
        /// Runs when the state machine reaches the post-results state after the last answer; it
        /// shows a blocking activity popup, completes and sends the results, logs them, and passes
        /// the cloud result on.
        /// </summary>
        async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            PopupServices.ShowActivityPopup(AppResources.STEADI_Saving, false, true);
            // Guid.Parse throws a FormatException if the stored id is not a valid GUID, which
            // would stop this handler before anything is sent.
            results.UserId = Guid.Parse(DataService.Me.Id);
            // Local device time, not UTC.
            results.TestTime = DateTime.Now;

            // ConfigureAwait(true) keeps the rest of the handler on the captured context, where
            // the popups and the state machine are used.
            var steadiResults = await _cloudApi
                .PostSTEADIAsync(results,
                    DataService.Token).ConfigureAwait(true);

            // Sends the same answer dictionary that SaveResults built, so it holds only the last
            // answer given for each field.
            var cleverTap = DependencyService.Get<ICleverTapService>();
            cleverTap.TrackEvent("STEADI Done", cleverTapInfo);

            // The popup is hidden before ProcessCloudResult so that anything it shows is not
            // covered by the activity popup.
            PopupServices.HideActivityPopup();
            // Passes the popup services, the cloud response and the sub-machine on so the next
            // step can be chosen from the result.
            await ProcessCloudResult(PopupServices, steadiResults, steadiStateMachine.SubMachineStates).ConfigureAwait(true);
        }
        #endregion

        /// <summary>
        /// Writes one answer into results and into cleverTapInfo, choosing the field from
        /// QuestionIndex and subQuestionNumber as left by the last question handler. An index
        /// outside 0 to 14 matches no case and stores nothing.
        /// </summary>
        void SaveResults(Steadi.SteadiResponseType answer)
        {
            // For indexes 0 to 11 only Yes counts as true; No and any other value become false.
            bool response = answer == Steadi.SteadiResponseType.Yes;
            switch (QuestionIndex)
            {
                case 0:
                    // Example: after Yes on question 1 the 1a handler sets subQuestionNumber 1, so
                    // the next answer goes to Response01B; on question 1 itself it is 0 and goes
                    // to Response01.
                    if (subQuestionNumber == 1)
                    {
                        results.Response01B = response;
                        // Dictionary.Add throws if the key exists, so the old entry is removed
                        // first; answering a question again after moving back replaces the earlier
                        // value instead of failing.
                        cleverTapInfo.Remove(nameof(results.Response01B));
                        cleverTapInfo.Add(nameof(results.Response01B), response);
                    }
                    else
                    {
                        results.Response01 = response;
                        cleverTapInfo.Remove(nameof(results.Response01));
                        cleverTapInfo.Add(nameof(results.Response01), response);
                    }
                    break;
                case 1:
                    results.Response02 = response;
                    cleverTapInfo.Remove(nameof(results.Response02));
                    cleverTapInfo.Add(nameof(results.Response02), response);
                    break;
                case 2:
                    if (subQuestionNumber == 1)
                    {
                        results.Response03B = response;
                        cleverTapInfo.Remove(nameof(results.Response03B));
                        cleverTapInfo.Add(nameof(results.Response03B), response);
                    }
                    else
                    {
                        results.Response03 = response;
                        cleverTapInfo.Remove(nameof(results.Response03));
                        cleverTapInfo.Add(nameof(results.Response03), response);
                    }
                    break;
                case 3:
                    results.Response04 = response;
                    cleverTapInfo.Remove(nameof(results.Response04));
                    cleverTapInfo.Add(nameof(results.Response04), response);
                    break;
                case 4:
                    results.Response05 = response;
                    cleverTapInfo.Remove(nameof(results.Response05));
                    cleverTapInfo.Add(nameof(results.Response05), response);
                    break;
                case 5:
                    results.Response06 = response;
                    cleverTapInfo.Remove(nameof(results.Response06));
                    cleverTapInfo.Add(nameof(results.Response06), response);
                    break;
                case 6:
                    results.Response07 = response;
                    cleverTapInfo.Remove(nameof(results.Response07));
                    cleverTapInfo.Add(nameof(results.Response07), response);
                    break;
                case 7:
                    results.Response08 = response;
                    cleverTapInfo.Remove(nameof(results.Response08));
                    cleverTapInfo.Add(nameof(results.Response08), response);
                    break;
                case 8:
                    results.Response09 = response;
                    cleverTapInfo.Remove(nameof(results.Response09));
                    cleverTapInfo.Add(nameof(results.Response09), response);
                    break;
                case 9:
                    results.Response10 = response;
                    cleverTapInfo.Remove(nameof(results.Response10));
                    cleverTapInfo.Add(nameof(results.Response10), response);
                    break;
                case 10:
                    results.Response11 = response;
                    cleverTapInfo.Remove(nameof(results.Response11));
                    cleverTapInfo.Add(nameof(results.Response11), response);
                    break;
                case 11:
                    results.Response12 = response;
                    cleverTapInfo.Remove(nameof(results.Response12));
                    cleverTapInfo.Add(nameof(results.Response12), response);
                    break;

                // Indexes 12 to 14 store the full enum, because these pages can show DontHave or
                // NotSure.
                case 12:
                    if (subQuestionNumber == 1)
                    {
                        // Analytics get answer.ToString(), the enum member name, so these values
                        // are strings while the earlier ones are bools.
                        results.Response13B = answer;
                        cleverTapInfo.Remove(nameof(results.Response13B));
                        cleverTapInfo.Add(nameof(results.Response13B), answer.ToString());
                    }
                    else if (subQuestionNumber == 2)
                    {
                        results.Response13C = answer;
                        cleverTapInfo.Remove(nameof(results.Response13C));
                        cleverTapInfo.Add(nameof(results.Response13C), answer.ToString());
                    }
                    else
                    {
                        results.Response13 = answer;
                        cleverTapInfo.Remove(nameof(results.Response13));
                        cleverTapInfo.Add(nameof(results.Response13), answer.ToString());
                    }
                    break;
                // Question 14 is a single page, so subQuestionNumber is not checked.
                case 13:
                    results.Response14 = answer;
                    cleverTapInfo.Remove(nameof(results.Response14));
                    cleverTapInfo.Add(nameof(results.Response14), answer.ToString());
                    break;
                // Question 15 also has only two buttons but still stores the enum, like the other
                // indexes from 12 on.
                case 14:
                    results.Response15 = answer;
                    cleverTapInfo.Remove(nameof(results.Response15));
                    cleverTapInfo.Add(nameof(results.Response15), answer.ToString());
                    break;
            }
        }


        #region IDisposable
        /// <summary>
        /// Standard dispose pattern: releases the event subscriptions and skips finalization; the
        /// class declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removing the handlers stops the state machine from holding a reference to this view
        /// model and from calling it after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The same null check as in the constructor, since with no state machine nothing was
            // subscribed.
            if (disposing && steadiStateMachine != null)
            {
                steadiStateMachine.OnQ1State -= StateMachine_OnQ1State;
                steadiStateMachine.OnQ1bState -= StateMachine_OnQ1bState;
                steadiStateMachine.OnQ2State -= StateMachine_OnQ2State;
                steadiStateMachine.OnQ3State -= StateMachine_OnQ3State;
                steadiStateMachine.OnQ3bState -= StateMachine_OnQ3bState;
                steadiStateMachine.OnQ4State -= StateMachine_OnQ4State;
                steadiStateMachine.OnQ5State -= StateMachine_OnQ5State;
                steadiStateMachine.OnQ6State -= StateMachine_OnQ6State;
                steadiStateMachine.OnQ7State -= StateMachine_OnQ7State;
                steadiStateMachine.OnQ8State -= StateMachine_OnQ8State;
                steadiStateMachine.OnQ9State -= StateMachine_OnQ9State;
                steadiStateMachine.OnQ10State -= StateMachine_OnQ10State;
                steadiStateMachine.OnQ11State -= StateMachine_OnQ11State;
                steadiStateMachine.OnQ12State -= StateMachine_OnQ12State;
                steadiStateMachine.OnQ13State -= StateMachine_OnQ13State;
                steadiStateMachine.OnQ13bState -= StateMachine_OnQ13bState;
                steadiStateMachine.OnQ13cState -= StateMachine_OnQ13cState;
                steadiStateMachine.OnQ14State -= StateMachine_OnQ14State;
                steadiStateMachine.OnQ15State -= StateMachine_OnQ15State;
                steadiStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
            }
        }
        #endregion
    }
}
