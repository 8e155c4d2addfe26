/*
 * Drives a post-session feedback flow as a passive Appccelerate async state machine whose states
 * and events are IComparable, so shared NTAStateEnums values and this class's own enums can mix.
 * The constructor wires every state. Most entry actions queue a matching C# event onto the UI
 * thread through the Xamarin device, and subscribers then fire NextState, PreviousState or custom
 * events back. Some states hand control to child machines through the inherited SubMachine slot,
 * starting them on entry and stopping them on the way out. Two branches read shared data, the
 * session feedback and the data cache, and the KeepBlurbs flag carries across transitions into
 * PostBlurb.
 */
namespace RenneDex.StateMachine
{
    using System;

    using RenneDex.DataAccess.Services;
    using RenneDex.Services;
    using RenneDex.StateMachine.Feedback;
    using RenneDex.StateMachine.SessionFeedback;
    using BranelinShared;

    /// <summary>
    /// Builds only the transition table. It assigns the inherited SubMachineStates and SubMachine
    /// and calls the inherited NextStateMachine, which the base class defines.
    /// </summary>
    public class PDEFStateMachine : BaseStateMachine
    {
        // ***** Public Properties ************************************************************************************
        public bool KeepBlurbs;

        // ***** Public Enumerations **********************************************************************************
        public enum PDEFState
        {
            /// <summary>
            /// Every state except PainPicker and Reminder accepts InitialState and returns to the
            /// start, which raises OnInitialState again.
            /// </summary>
            Physical,
            /// <summary>
            /// Shown after Physical unless the rating is 5. Accept or Reject lead to their own
            /// states, while NextState skips both and goes straight to Pain; all three routes end
            /// in Pain.
            /// </summary>
            AdjustTrainingLevelPrompt,
            AdjustTrainingLevelAccept,
            AdjustTrainingLevelReject,
            Pain,
            PainPicker,
            FallsFree,
            ClarifyFall,
            FallMedical,
            PostResults,
            /// <summary>
            /// Reached from PostResults, straight from Physical through the PostBlurb event, or
            /// back from BalanceCommitment. The latter two set KeepBlurbs true as a transition
            /// action, which runs after the source's exit action and before PostBlurb's entry, so
            /// the entry reads true.
            /// </summary>
            PostBlurb,
            /// <summary>
            /// Entered from PostBlurb on NextState only when dataCache.NpsRequest is true at that
            /// moment; otherwise NextState goes straight to GrandCelebration.
            /// </summary>
            RequestReview,
            GrandCelebration,
            Reminder,
            BalanceCommitment,
            /// <summary>
            /// NextState in Done has no Goto, so it is an internal transition: Done is neither
            /// exited nor re-entered, OnDoneState is not raised again, and only NextStateMachine
            /// runs.
            /// </summary>
            Done
        }

        /// <summary>
        /// Custom triggers fired alongside the shared NTAStateEnums events. Only the states that
        /// declare one react to it; for example, Accept and Reject are handled only in
        /// AdjustTrainingLevelPrompt.
        /// </summary>
        public enum PDEFStateEvent
        {
            BodyPicker,
            RequestReview,
            Accept,
            Reject,
            Reminder,
            BalanceCommitment,
            PostBlurb
        }

        /// <summary>
        /// The flow variant handed to OnInitialState subscribers through CurrentPDEFType; the
        /// transition table itself does not branch on it.
        /// </summary>
        public enum PDEFType
        {
            POnly,
            PDEF,
            EHPDEF,
            Breathing
        }

        // ***** Public Events ****************************************************************************************
        public event EventHandler<PDEFType> OnInitialState;
        /// <summary>
        /// Entry notifications with null args, except OnInitialState and OnPostBlurbState. They are
        /// queued through BeginInvokeOnMainThread rather than called inline, so a transition does
        /// not wait on any handler, the async ones included.
        /// </summary>
        public event EventHandler OnPhysicalState;
        public event AsyncEventHandler OnAdjustTrainingLevelPromptState;
        public event AsyncEventHandler OnAdjustTrainingLevelAcceptState;
        public event AsyncEventHandler OnAdjustTrainingLevelRejectState;
        public event EventHandler OnPainState;
        public event EventHandler OnPainPickerState;
        public event EventHandler OnFallsFreeState;
        public event EventHandler OnClarifyFallState;
        public event EventHandler OnFallMedicalState;
        public event EventHandler OnPostResults;
        /// <summary>
        /// Its argument is KeepBlurbs as read when the queued delegate runs on the main thread, not
        /// when the transition fired.
        /// </summary>
        public event AsyncEventHandlerParams OnPostBlurbState;
        public event EventHandler OnGrandCelebrationState;
        public event EventHandler OnDoneState;

        // ***** Public Properties ************************************************************************************
        public PDEFType CurrentPDEFType { get; set; }

        // ***** Constructors *****************************************************************************************
        public PDEFStateMachine(IXamarinFormsDevice xamarin, IDataCache dataCache) : base(xamarin)
        {
            // These three children are resolved once and reused on every visit to their states.
            // The BalanceCommitment and Reminder children are resolved inside their own entry
            // actions instead.
            PainPickerStateMachine painPickerStateMachine = AutoFacResolver.Resolve<PainPickerStateMachine>();
            RequestReviewStateMachine requestReviewStateMachine = AutoFacResolver.Resolve<RequestReviewStateMachine>();
            CelebrationStateMachine celebrationStateMachine = AutoFacResolver.Resolve<CelebrationStateMachine>();

            // IComparable for both type parameters lets one builder take NTAStateEnums values and
            // the PDEF enums together.
            Appccelerate.StateMachine.AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable> builder = new();
            // History type None means entering InitialState does not resume a remembered
            // sub-state.
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                   .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

            // (_, Event.NextState, Physical)
            builder.In(NTAStateEnums.State.InitialState)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, CurrentPDEFType)))
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Physical);

            /// (Physical, Event.InitialState, InitialState)
            /// (Physical, Event.PostBlurb, PostBlurb)
            /// (Physical, Event.NextState, AdjustTrainingLevelPrompt) If PV_PhysicalSubjective != 5
            ///                           , Pain) Otherwise
            builder.In(PDEFState.Physical)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPhysicalState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(PDEFStateEvent.PostBlurb)
                   .Goto(PDEFState.PostBlurb)
                   .Execute(() => KeepBlurbs = true)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .If(() => {
                       // Read when NextState fires, not on entry to Physical. Exactly 5 goes
                       // straight to Pain; any other value, e.g. 4 or 0, shows the training-level
                       // prompt first.
                       return SessionFeedbackData.SessionFeedback.PhysicalSubjective != 5;
                   })
                   .Goto(PDEFState.AdjustTrainingLevelPrompt)
                   .Otherwise()
                   .Goto(PDEFState.Pain);

            /// (AdjustTrainingLevelPrompt, Event.InitialState, InitialState)
            /// (AdjustTrainingLevelPrompt, Event.PreviousState, Physical)
            /// (AdjustTrainingLevelPrompt, Event.NextState, Pain)
            /// (AdjustTrainingLevelPrompt, Event.Accept, AdjustTrainingLevelAccept)
            /// (AdjustTrainingLevelPrompt, Event.Reject, AdjustTrainingLevelReject)
            builder.In(PDEFState.AdjustTrainingLevelPrompt)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnAdjustTrainingLevelPromptState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.Physical)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Pain)
                   .On(PDEFStateEvent.Accept)
                   .Goto(PDEFState.AdjustTrainingLevelAccept)
                   .On(PDEFStateEvent.Reject)
                   .Goto(PDEFState.AdjustTrainingLevelReject);

            /// (AdjustTrainingLevelAccept, Event.InitialState, InitialState)
            /// (AdjustTrainingLevelAccept, Event.PreviousState, AdjustTrainingLevelPrompt)
            /// (AdjustTrainingLevelAccept, Event.NextState, Pain)
            builder.In(PDEFState.AdjustTrainingLevelAccept)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnAdjustTrainingLevelAcceptState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.AdjustTrainingLevelPrompt)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Pain);

            /// (AdjustTrainingLevelReject, Event.InitialState, InitialState)
            /// (AdjustTrainingLevelReject, Event.PreviousState, AdjustTrainingLevelPrompt)
            /// (AdjustTrainingLevelReject, Event.NextState, Pain)
            builder.In(PDEFState.AdjustTrainingLevelReject)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnAdjustTrainingLevelRejectState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.AdjustTrainingLevelPrompt)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Pain);

            /// (Pain, Event.InitialState, InitialState)
            /// (Pain, Event.PreviousState, Physical)
            /// (Pain, Event.NextState, FallsFree)
            /// (Pain, Event.BodyPicker, PainPicker)
            builder.In(PDEFState.Pain)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPainState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(PDEFStateEvent.BodyPicker)
                   .Goto(PDEFState.PainPicker)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.Physical)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.FallsFree);

            /// (PainPicker, Event.PreviousState, Pain)
            /// (PainPicker, Event.NextState, FallsFree)
            builder.In(PDEFState.PainPicker)
                   .ExecuteOnEntry(() => {
                       // Unlike the other states, this handler is called directly on the thread
                       // firing the event, not queued to the main thread, so it runs before the
                       // child starts.
                       OnPainPickerState?.Invoke(this, null);
                       // SubMachine is one shared slot. Assigning it here replaces the last stored
                       // child, so the StopMachine calls on the outgoing transitions act on the
                       // pain picker.
                       SubMachine = painPickerStateMachine;
                       // Stopping is done as a transition action on PreviousState and NextState
                       // rather than as an exit action, so any new transition out of PainPicker
                       // needs its own StopMachine.
                       SubMachine.StartMachine();
                   })
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.Pain)
                   .Execute(() => SubMachine.StopMachine())
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.FallsFree)
                   .Execute(() => SubMachine.StopMachine());

            /// (FallsFree, Event.InitialState, InitialState)
            /// (FallsFree, Event.PreviousState, Pain)
            /// (FallsFree, Event.NextState, ClarifyFall)
            builder.In(PDEFState.FallsFree)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnFallsFreeState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.Pain)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.ClarifyFall);

            /// (ClarifyFall, Event.InitialState, InitialState)
            /// (ClarifyFall, Event.PreviousState, FallsFree)
            /// (ClarifyFall, Event.NextState, FallMedical)
            builder.In(PDEFState.ClarifyFall)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnClarifyFallState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.FallsFree)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.FallMedical);

            /// (FallMedical, Event.InitialState, InitialState)
            /// (FallMedical, Event.PreviousState, ClarifyFall)
            /// (FallMedical, Event.NextState, PostResults)
            builder.In(PDEFState.FallMedical)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnFallMedicalState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.ClarifyFall)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.PostResults);

            /// (PostResults, Event.InitialState, InitialState)
            /// (PostResults, Event.PreviousState, FallsFree)
            /// (PostResults, Event.NextState, PostBlurb)
            builder.In(PDEFState.PostResults)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostResults?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.FallsFree)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.PostBlurb);

            /// (PostBlurb, Event.InitialState, InitialState)
            /// (PostBlurb, Event.BalanceCommitment, BalanceCommitment)
            /// (PostBlurb, Event.NextState, RequestReview) If NP_NPS_Request == true
            ///                            , GrandCelebration) Otherwise
            builder.In(PDEFState.PostBlurb)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnPostBlurbState?.Invoke(this, KeepBlurbs)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .If(() => dataCache.NpsRequest)
                   .Goto(PDEFState.RequestReview)
                   .Otherwise()
                   .Goto(PDEFState.GrandCelebration)
                   .On(PDEFStateEvent.BalanceCommitment)
                   .Goto(PDEFState.BalanceCommitment);

            /// (RequestReview, Event.InitialState, InitialState)
            /// (RequestReview, Event.NextState, GrandCelebration)
            builder.In(PDEFState.RequestReview)
                   .ExecuteOnEntry(() => {
                       // Started on entry and stopped by the exit action, which runs for both ways
                       // out, InitialState and NextState.
                       SubMachine = requestReviewStateMachine;
                       SubMachine.StartMachine();
                   })
                   .ExecuteOnExit(() => SubMachine.StopMachine())
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.GrandCelebration);

            /// (GrandCelebration, Event.InitialState, InitialState)
            /// (GrandCelebration, Event.NextState, Done)
            builder.In(PDEFState.GrandCelebration)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnGrandCelebrationState?.Invoke(this, null)))
                   .ExecuteOnEntry(() => {
                       // The two entry actions run in declaration order: first the UI event is
                       // queued, then the celebration child starts, only when ExercisesNotDone is
                       // false.
                       if (!dataCache.ExercisesNotDone)
                       {
                           // When the flag is true, SubMachine keeps whichever child was stored
                           // last, e.g. the stopped review machine after RequestReview.
                           SubMachine = celebrationStateMachine;
                           SubMachine.StartMachine();
                       }
                   })
                   .ExecuteOnExit(() => {
                       // Re-checks the same flag so that StopMachine pairs with the start made on
                       // entry.
                       if (!dataCache.ExercisesNotDone)
                       {
                           SubMachine.StopMachine();
                       }
                   })
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Done);

            /// (BalanceCommitment, Event.InitialState, InitialState)
            /// (BalanceCommitment, Event.PreviousState, PostBlurb)
            /// (BalanceCommitment, Event.NextState, Done)
            builder.In(PDEFState.BalanceCommitment)
                   .ExecuteOnEntry(() => {
                       // Resolved on each entry, then started with the OnboardingCommitment event
                       // rather than with the parameterless start the other children use.
                       SubMachine = AutoFacResolver.Resolve<BalanceCommitmentStateMachine>();
                       SubMachine.StartMachine(BalanceCommitmentStateMachine.BalanceCommitmentStateEvent.OnboardingCommitment);
                   })
                   .ExecuteOnExit(() => SubMachine.StopMachine())
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.PostBlurb)
                   .Execute(() => KeepBlurbs = true)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Done);

            /// (Reminder, Event.PreviousState, BalanceCommitment)
            /// (Reminder, Event.NextState, Done)
            builder.In(PDEFState.Reminder)
                   .ExecuteOnEntry(() => {
                       // Same pattern as BalanceCommitment: resolved on entry, started with
                       // ReminderPrimer, and stopped by the exit action.
                       SubMachine = AutoFacResolver.Resolve<RemindersStateMachine>();
                       SubMachine.StartMachine(RemindersStateMachine.RemindersStateEvent.ReminderPrimer);
                   })
                   .ExecuteOnExit(() => SubMachine.StopMachine())
                   .On(NTAStateEnums.StateEvent.PreviousState)
                   .Goto(PDEFState.BalanceCommitment)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Goto(PDEFState.Done);

            /// (Done, Event.InitialState, InitialState)
            /// (Done, Event.NextState, -) NextStateMachine, fired once OnDoneState has closed the session
            builder.In(PDEFState.Done)
                   .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null)))
                   .On(NTAStateEnums.StateEvent.InitialState)
                   .Goto(NTAStateEnums.State.InitialState)
                   .On(NTAStateEnums.StateEvent.NextState)
                   .Execute(() => NextStateMachine());

            // Once started, the machine sits in InitialState and raises OnInitialState with the
            // current CurrentPDEFType.
            builder.WithInitialState(NTAStateEnums.State.InitialState);

            // The passive machine built from this definition handles each fired event on the
            // caller; an event fired during a transition is queued and runs after it.
            Appccelerate.StateMachine.AsyncMachine.StateMachineDefinition<IComparable, IComparable> states = builder.Build();
            // Stored in the inherited SubMachineStates; the name identifies this machine in
            // Appccelerate's reporting.
            SubMachineStates = states.CreatePassiveStateMachine("PDEFStates");
        }
    }
}
