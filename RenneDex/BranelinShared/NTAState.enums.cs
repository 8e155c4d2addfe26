/*
 * Two enums nested in a static class: State lists the app's screens and modes, grouped by
 * comments, and StateEvent lists the events that can be raised, ending with Invalid.
 */
namespace RenneDex.BranelinShared
{
    public static class NTAStateEnums
    {
        public enum State
        {
            InitialState,
            // Launch and authentication.
            Login,
            FLEP,
            Coach,
            LoginBlurb,
            BalanceAssessment,

            // Home
            HomeStandard,
            HomeSimple,
            Refresh,
            Settings,
            Training,
            PDEF,
            EHPDEF,

            // Custom
            HomeDay0,
            TrainingIntro,
            IntroOptions,
            SessionFeedbackPainOnly,
            /// <summary>
            /// The explicit 19 leaves 17 and 18 unnamed, and the members after it become 20 to 22.
            /// Adding more than two members above this line would give a second member the value
            /// 19.
            /// </summary>
            Launchpad = 19,
            IntroToBranelin,
            LaunchPadSettings,
            BalanceTrainingSettings
        }

        /// <summary>
        /// These members are numbered 0 to 22 in order, so the numbers don't match State's.
        /// Settings is 4 here but 9 in State, so casting one enum to the other pairs different
        /// names.
        /// </summary>
        public enum StateEvent
        {
            InitialState,
            PreviousState,
            NextState,
            ReLogin,
            Settings,
            HomeStandard,
            HomeSimple,
            Training,
            PDEF,
            EHPDEF,
            Coach,
            NextStateMachine,
            Tutorial,
            HomeDay0,
            TrainingIntro,
            IntroOptions,
            SessionFeedbackPainOnly,
            Launchpad,
            IntroToBranelin,
            LaunchpadSettings,
            BalanceTrainingSettings,
            BladderTrainingSettings,
            Invalid
        }
    }
}
