/*
 * Steps a user through one education course. The parts are an entry hub, an overview with lessons
 * and activities tabs, lessons, a quiz reached through a primer or retake primer, a skippable
 * challenge, and a check-in. Each state's entry action posts its own page event to the UI thread.
 * Depending on the state, that event carries Course, CheckInResponse, the quiz fired with the
 * entering event, or the _redoingCourse flag. Most paths lead back to CourseEntryState through
 * StateEvent.NextState or PreviousState. The hub or the overview can end in Done, and
 * StateEvent.InitialState resets from every other state.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using Xamarin.Forms;

namespace RenneDex.StateMachine
{
    public class BladderCourseWorkStateMachine : BaseStateMachine
    {
        //================================================================
        //--- State & Event Enums
        //================================================================
        #region State And Event Enums

        private enum BladderCourseWorkState
        {
            /// <summary>
            /// Hub state: every start or redo enters here, and lessons, quizzes and challenge
            /// endings return here. From here the caller fires an overview tab event or
            /// CourseComplete.
            /// </summary>
            CourseEntryState,
            /// <summary>
            /// Course overview. TabIndex tells the page which tab to open.
            /// </summary>
            BladderCourseWorkState,
            LessonState,
            QuizPrimer,
            /// <summary>
            /// Reached only from the overview. Like QuizPrimer, it leads on to Quiz.
            /// </summary>
            QuizRetakePrimer,
            Quiz,
            /// <summary>
            /// The Quiz event loops back to Quiz from here, so the quiz can be retaken without
            /// passing a primer again.
            /// </summary>
            QuizComplete,
            ChallengePrimer,
            Challenge,
            /// <summary>
            /// Reached from ChallengePrimer via SkipChallenge. It bypasses Challenge and CheckIn
            /// entirely.
            /// </summary>
            ChallengeSkipped,
            CheckInPrimer,
            CheckIn,
            ChallengeComplete,
            /// <summary>
            /// Terminal state: only StateEvent.InitialState leaves it.
            /// </summary>
            Done
        }

        /// <summary>
        /// Course-specific triggers. Forward, back and reset moves use the shared StateEvent values
        /// instead.
        /// </summary>
        public enum BladderCourseWorkEvent
        {
            LessonsOverview,
            ActivitiesOverview,
            Lesson,
            QuizPrimer,
            QuizRetakePrimer,
            Quiz,
            ChallengePrimer,
            SkipChallenge,
            CheckInPrimer,
            /// <summary>
            /// Accepted only in CourseEntryState, where it jumps straight to Done.
            /// </summary>
            CourseComplete,
            /// <summary>
            /// Accepted only in the initial state. It starts the course with _redoingCourse set to
            /// true.
            /// </summary>
            RedoCourse,
            // The course's lessons: the overview of them.
            Lessons = LessonsOverview
        }

        #endregion

        //================================================================
        //--- Page Context
        //================================================================
        #region Page Context

        public EducationCourse Course { get; set; }
        /// <summary>
        /// Passed to OnChallengeCompleteState. It is read when that handler runs on the UI thread,
        /// so it must hold the check-in result by then.
        /// </summary>
        public CheckInResponse CheckInResponse { get; set; }
        /// <summary>
        /// 0 selects the lessons tab and 1 the activities tab. It is set only by transition
        /// actions, just before BladderCourseWorkState is entered.
        /// </summary>
        public int TabIndex { get; private set; }

        #endregion

        /// <summary>
        /// Only builds the definition and creates the machine. No state is entered and no event is
        /// raised here.
        /// </summary>
        public BladderCourseWorkStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new StateMachineDefinitionBuilder<System.IComparable,System.IComparable>();
            
            //================================================================
            //--- Subscribe As Events
            //================================================================
            #region Subscribe As Events

            builder
                .DefineHierarchyOn(State.InitialState)
                    .WithHistoryType(HistoryType.None);

            // Entering the initial state raises OnInitialState with no argument. Both exits lead
            // to CourseEntryState and differ only in the value stored in _redoingCourse, which
            // CourseEntryState's entry action reports. For example, RedoCourse yields
            // OnCourseEntryState(true) and NextState yields false.
            builder
                .In(State.InitialState)
                    .ExecuteOnEntry(() =>
                    {
                        xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null));
                    })

                    .On(BladderCourseWorkEvent.RedoCourse)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    .Execute(() => { _redoingCourse = true; })
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    .Execute(() => { _redoingCourse = false; });
                
            // The transition action runs before the overview's entry action, so LessonsOverview
            // (or its alias Lessons) opens tab 0 and ActivitiesOverview opens tab 1.
            builder
                .In(BladderCourseWorkState.CourseEntryState)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnCourseEntryState?.Invoke(this, _redoingCourse)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(BladderCourseWorkEvent.LessonsOverview)
                    .Goto(BladderCourseWorkState.BladderCourseWorkState)
                    .Execute(() => { TabIndex = 0; })
                    
                    .On(BladderCourseWorkEvent.ActivitiesOverview)
                    .Goto(BladderCourseWorkState.BladderCourseWorkState)
                    .Execute(() => { TabIndex = 1; })
                
                    .On(BladderCourseWorkEvent.CourseComplete)
                    .Goto(BladderCourseWorkState.Done);
                
            // The overview branches to each activity. NextState ends the course from here without
            // passing CourseEntryState. The entry handler receives Course as it stands when the UI
            // thread runs it.
            builder
                .In(BladderCourseWorkState.BladderCourseWorkState)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnBladderCourseWorkState?.Invoke(this, Course)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(BladderCourseWorkEvent.Lesson)
                    .Goto(BladderCourseWorkState.LessonState)
                    
                    .On(BladderCourseWorkEvent.QuizPrimer)
                    .Goto(BladderCourseWorkState.QuizPrimer)
                    
                    .On(BladderCourseWorkEvent.QuizRetakePrimer)
                    .Goto(BladderCourseWorkState.QuizRetakePrimer)
                    
                    .On(BladderCourseWorkEvent.ChallengePrimer)
                    .Goto(BladderCourseWorkState.ChallengePrimer)
                    
                    .On(BladderCourseWorkEvent.CheckInPrimer)
                    .Goto(BladderCourseWorkState.CheckInPrimer)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.Done);
            
            // Both back and forward return to the hub, not to the overview, and leave
            // _redoingCourse unchanged.
            builder
                .In(BladderCourseWorkState.LessonState)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnLessonState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState);
            
            builder
                .In(BladderCourseWorkState.QuizPrimer)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnQuizPrimerState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.Quiz);
            
            // Same transitions as QuizPrimer. Only the page event raised on entry differs.
            builder
                .In(BladderCourseWorkState.QuizRetakePrimer)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnQuizRetakePrimerState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)

                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.Quiz);
            
            // The quiz result travels as the argument of the NextState event fired here, and
            // QuizComplete's entry action receives it.
            builder
                .In(BladderCourseWorkState.Quiz)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnQuizState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.QuizComplete);
            
            // ExecuteOnEntry<UserEducationQuiz> hands the triggering event's argument to
            // OnQuizCompleteState. The Quiz event starts another attempt, while back and forward
            // both go to the hub.
            builder
                .In(BladderCourseWorkState.QuizComplete)
                    .ExecuteOnEntry<UserEducationQuiz>(quiz => { xamarin.BeginInvokeOnMainThread(() => OnQuizCompleteState?.Invoke(this, quiz)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(BladderCourseWorkEvent.Quiz)
                    .Goto(BladderCourseWorkState.Quiz);
            
            // From the primer the user can take the challenge with NextState or skip it with
            // SkipChallenge. The handler receives Course.
            builder
                .In(BladderCourseWorkState.ChallengePrimer)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnChallengePrimerState?.Invoke(this, Course)); })
                
                .On(StateEvent.InitialState)
                .Goto(State.InitialState)
                
                .On(StateEvent.PreviousState)
                .Goto(BladderCourseWorkState.CourseEntryState)
                
                .On(StateEvent.NextState)
                .Goto(BladderCourseWorkState.Challenge)
                
                .On(BladderCourseWorkEvent.SkipChallenge)
                .Goto(BladderCourseWorkState.ChallengeSkipped);
            
            // Has no PreviousState transition. NextState returns to the hub, and
            // ActivitiesOverview reopens the overview on tab 1.
            builder
                .In(BladderCourseWorkState.Challenge)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnChallengeState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(BladderCourseWorkEvent.ActivitiesOverview)
                    .Goto(BladderCourseWorkState.BladderCourseWorkState)
                    .Execute(() => { TabIndex = 1; });
            
            // Forward goes to CheckIn. ActivitiesOverview returns to the overview on its
            // activities tab.
            builder
                .In(BladderCourseWorkState.CheckInPrimer)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnCheckInPrimerState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CheckIn)
                    .Execute(() =>
                    {
                    })
                    
                    .On(BladderCourseWorkEvent.ActivitiesOverview)
                    .Goto(BladderCourseWorkState.BladderCourseWorkState)
                    .Execute(() => { TabIndex = 1; });
            
            // Entry passes Course to the check-in page. NextState leads to ChallengeComplete,
            // whose handler shows whatever CheckInResponse holds when it runs.
            builder
                .In(BladderCourseWorkState.CheckIn)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnCheckInState?.Invoke(this, Course)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.PreviousState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.ChallengeComplete)
                    
                    .On(BladderCourseWorkEvent.ActivitiesOverview)
                    .Goto(BladderCourseWorkState.BladderCourseWorkState)
                    .Execute(() => { TabIndex = 1; });
            
            // Both challenge endings clear _redoingCourse on the way back to the hub, so the next
            // OnCourseEntryState reports false.
            builder
                .In(BladderCourseWorkState.ChallengeComplete)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnChallengeCompleteState?.Invoke(this, CheckInResponse)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    .Execute(() => { _redoingCourse = false; });
            
            // Same exit as ChallengeComplete, but no check-in result is passed on entry.
            builder
                .In(BladderCourseWorkState.ChallengeSkipped)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnChallengeSkippedState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState)
                    
                    .On(StateEvent.NextState)
                    .Goto(BladderCourseWorkState.CourseEntryState)
                    .Execute(() => { _redoingCourse = false; });
            
            // Only a reset to the initial state leaves Done. The hub is reached again only through
            // that state.
            builder
                .In(BladderCourseWorkState.Done)
                    .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)); })
                    
                    .On(StateEvent.InitialState)
                    .Goto(State.InitialState);
            
            #endregion
            
            //================================================================
            //--- Set Initial State
            //================================================================
            #region Set Initial State

            builder.WithInitialState(State.InitialState);

            #endregion
            
            var definition = builder.Build();
            // A passive machine handles fired events on the calling thread. The string is the
            // machine's name.
            SubMachineStates = definition.CreatePassiveStateMachine("BladderCourseWorkStates");
        }
        //================================================================
        //--- Event Handlers
        //================================================================
        #region Page State Events

        public event EventHandler OnInitialState;
        /// <summary>
        /// The argument is _redoingCourse as read when the UI-thread handler runs. It is true after
        /// RedoCourse and false after NextState from the initial state or a challenge ending. Other
        /// returns to the hub keep the previous value.
        /// </summary>
        public event EventHandler<Boolean> OnCourseEntryState;
            
        public event EventHandler<EducationCourse> OnBladderCourseWorkState;
        public event EventHandler OnLessonState;
        public event EventHandler OnQuizPrimerState;
        public event EventHandler OnQuizRetakePrimerState;
        public event EventHandler OnQuizState;
        /// <summary>
        /// Carries the argument fired with the event that entered QuizComplete.
        /// </summary>
        public event EventHandler<UserEducationQuiz> OnQuizCompleteState;
        public event EventHandler<EducationCourse> OnChallengePrimerState;
        public event EventHandler OnChallengeState;
        public event EventHandler OnCheckInPrimerState;
        public event EventHandler<EducationCourse> OnCheckInState;
        public event EventHandler OnChallengeSkippedState;
        public event EventHandler<CheckInResponse> OnChallengeCompleteState;
        public event EventHandler OnDoneState;
            
        #endregion

        /// <summary>
        /// Written only by transition actions and read only by CourseEntryState's entry action.
        /// </summary>
        private bool _redoingCourse;
    }
}
