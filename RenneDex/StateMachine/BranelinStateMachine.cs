/*
 * Builds and starts the app's top-level flow machine with Appccelerate, moving from Login through
 * FLEP, LoginBlurb, BalanceAssessment and HomeStandard into Training, the PDEF variants and
 * Settings. Most states hand their work to a child machine resolved once in the constructor: on
 * entry the state stores it in the shared SubMachine property and starts it, and on exit it stops
 * whatever SubMachine then holds. Several exits also record EventToPreviousState, naming the event
 * that leads back to the state being left. The machine is passive, so a transition runs only when
 * a caller fires an event on Branelin.
 */
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.StateMachine.Registration;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine
{
    /// <summary>
    /// Top-level flow controller whose states are mostly thin wrappers that switch which child
    /// state machine is active.
    /// </summary>
    public class BranelinStateMachine : BaseStateMachine
    {

        /// <summary>
        /// The child machines are resolved once and reused on every entry, so one instance can
        /// serve several states: this one serves Login and FLEP, categoryStateMachine serves
        /// Training and TrainingIntro, and pdefStateMachine serves PDEF, EHPDEF and
        /// SessionFeedbackPainOnly.
        /// </summary>
        private readonly NewRegistrationStateMachine newRegistrationStateMachine;
        private readonly LoginBlurbStateMachine blurbStateMachine;
        private readonly HomeScreenStateMachine homeScreenStateMachine;
        private readonly CategoryStateMachine categoryStateMachine;
        private readonly PDEFStateMachine pdefStateMachine;
        private readonly MainMenuStateMachine mainMenuStateMachine;

        /// <summary>
        /// Set in the constructor and already started, so callers can fire events on it as soon as
        /// construction returns.
        /// </summary>
        public Appccelerate.StateMachine.AsyncPassiveStateMachine<IComparable, IComparable> Branelin { get; set; }
        public BranelinStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // The children come from AutoFacResolver rather than from constructor parameters, so
            // each must be registered with the container before this constructor runs.
            newRegistrationStateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
            blurbStateMachine = AutoFacResolver.Resolve<LoginBlurbStateMachine>();
            homeScreenStateMachine = AutoFacResolver.Resolve<HomeScreenStateMachine>();
            categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            pdefStateMachine = AutoFacResolver.Resolve<PDEFStateMachine>();
            mainMenuStateMachine = AutoFacResolver.Resolve<MainMenuStateMachine>();

            // Both states and events are typed as IComparable, so values from different enums,
            // such as NTAStateEnums and the child machines' own enums, can share one definition.
            var stateDefinition = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // If State Machine had the same initial state, we would always end up there
            // The DefineHierarchyOn(InitialState) will allow us to restart the state machine without trying to transition TO the initial state
            stateDefinition.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);

            // Once started, the machine stays in InitialState until a NextState event moves it to
            // Login.
            stateDefinition.In(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.Login);

          
            //
            // Login
            //
            stateDefinition.In(NTAStateEnums.State.Login)
                            .ExecuteOnEntry(() =>
                            {
                                // SubMachine is assigned before StartMachine so that the exit
                                // action later stops this same instance.
                                SubMachine = newRegistrationStateMachine;
                                SubMachine.StartMachine();
                            })
                            .ExecuteOnExit(() =>
                            {
                                // Both PreviousState and ReLogin go back to Login itself, which
                                // runs this exit action and then the entry action again, so the
                                // registration child is stopped and restarted.
                                SubMachine.StopMachine();
                            })
                            .On(NTAStateEnums.StateEvent.PreviousState).Goto(NTAStateEnums.State.Login)
                            .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login)
                            .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.FLEP);

            //
            // FLEP
            //
            stateDefinition.In(NTAStateEnums.State.FLEP)
                            .ExecuteOnEntry(() =>
                            {
                                // FLEP reuses the registration child. Going from Login to FLEP
                                // stops it in Login's exit and starts it again here.
                                SubMachine = newRegistrationStateMachine;
                                SubMachine.StartMachine();
                            })
                            .ExecuteOnExit(() =>
                            {
                                SubMachine.StopMachine();
                            })
                            .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.LoginBlurb)
                            .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);

            //
            // Blurb
            //
            stateDefinition.In(NTAStateEnums.State.LoginBlurb)
                            .ExecuteOnEntry(() =>
                            {
                                // NextState from here leads to BalanceAssessment, which has no
                                // child machine of its own.
                                SubMachine = blurbStateMachine;
                                SubMachine.StartMachine();
                            })
                            .ExecuteOnExit(() =>
                            {
                                SubMachine.StopMachine();
                            })
                            .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.BalanceAssessment)
                            .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);
            //
            // Balance Assessment
            // 
            stateDefinition.In(NTAStateEnums.State.BalanceAssessment)
                           .ExecuteOnEntry(async () =>
                           {
                               // This entry navigates to a page through App and never assigns
                               // SubMachine, and the state has no exit action. SubMachine
                               // therefore keeps pointing at the blurb child that LoginBlurb's
                               // exit already stopped.
                               await AutoFacResolver.Resolve<App>().NavigateToBalanceAssessment();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.HomeStandard)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);

           //
           // HomeStandard
           // 
           stateDefinition.In(NTAStateEnums.State.HomeStandard)
                          .ExecuteOnEntry(() =>
                          {
                              // Starts the home-screen child. NextState leads on to Training.
                              SubMachine = homeScreenStateMachine;
                              SubMachine.StartMachine();
                          })
                          .ExecuteOnExit(() =>
                          {
                              // Recorded before the child stops. Settings has a HomeStandard event
                              // transition that leads back to this state.
                              EventToPreviousState = NTAStateEnums.StateEvent.HomeStandard;
                              SubMachine.StopMachine();
                          })
                          .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.Training)
                          .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);

            //
            // Training
            //
            stateDefinition.In(NTAStateEnums.State.Training)
                           .ExecuteOnEntry(() =>
                           {
                               // Training and TrainingIntro both start the same category child.
                               // NextState from either one goes to EHPDEF.
                               SubMachine = categoryStateMachine;
                               SubMachine.StartMachine();
                           })
                           .ExecuteOnExit(() =>
                           {
                               // Settings has a Training event transition that leads back to this
                               // state.
                               EventToPreviousState = NTAStateEnums.StateEvent.Training;
                               SubMachine.StopMachine();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.EHPDEF)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);

            //
            // Training Intro
            //
            stateDefinition.In(NTAStateEnums.State.TrainingIntro)
                           .ExecuteOnEntry(() =>
                           {
                               SubMachine = categoryStateMachine;
                               SubMachine.StartMachine();
                           })
                           .ExecuteOnExit(() =>
                           {
                               // The TrainingIntro event is recorded here, but Settings defines no
                               // transition on that event.
                               EventToPreviousState = NTAStateEnums.StateEvent.TrainingIntro;
                               SubMachine.StopMachine();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.EHPDEF)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);
            //
            // PDEF
            //
            stateDefinition.In(NTAStateEnums.State.PDEF)
                           .ExecuteOnEntry(() =>
                           {
                               SubMachine = pdefStateMachine;
                               // The PDEF type is set before StartMachine so the shared child
                               // already knows which variant it is running when it starts. PDEF,
                               // EHPDEF and SessionFeedbackPainOnly differ only in this value and
                               // in the event they record on exit.
                               pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.PDEF;
                               SubMachine.StartMachine();
                           })
                           .ExecuteOnExit(() =>
                           {
                               // Settings has a PDEF event transition that leads back to this
                               // state.
                               EventToPreviousState = NTAStateEnums.StateEvent.PDEF;
                               SubMachine.StopMachine();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.HomeStandard)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);
            //
            // EHPDEF
            //
            stateDefinition.In(NTAStateEnums.State.EHPDEF)
                           .ExecuteOnEntry(() =>
                           {
                               SubMachine = pdefStateMachine;
                               // Training's NextState lands here. From any PDEF variant, NextState
                               // returns to HomeStandard.
                               pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.EHPDEF;
                               SubMachine.StartMachine();
                           })
                           .ExecuteOnExit(() =>
                           {
                               // Settings has an EHPDEF event transition that leads back to this
                               // state.
                               EventToPreviousState = NTAStateEnums.StateEvent.EHPDEF;
                               SubMachine.StopMachine();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.HomeStandard)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);

            //
            // SessionFeedbackPainOnly
            //
            stateDefinition.In(NTAStateEnums.State.SessionFeedbackPainOnly)
                           .ExecuteOnEntry(() =>
                           {
                               SubMachine = pdefStateMachine;
                               // Uses the same PDEF child with the POnly type.
                               pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.POnly;
                               SubMachine.StartMachine();
                           })
                           .ExecuteOnExit(() =>
                           {
                               // The SessionFeedbackPainOnly event is recorded here, but Settings
                               // defines no transition on that event.
                               EventToPreviousState = NTAStateEnums.StateEvent.SessionFeedbackPainOnly;
                               SubMachine.StopMachine();
                           })
                           .On(NTAStateEnums.StateEvent.NextState).Goto(NTAStateEnums.State.HomeStandard)
                           .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login);


            //
            // Main Menu
            //
            stateDefinition.In(NTAStateEnums.State.Settings)
                            .ExecuteOnEntry(() =>
                            {
                                // Settings has no NextState transition. It leaves only through the
                                // named events below, each of which matches a value recorded as
                                // EventToPreviousState. HomeDay0 and HomeStandard both lead to
                                // HomeStandard.
                                SubMachine = mainMenuStateMachine;
                                SubMachine.StartMachine();
                            })
                            .ExecuteOnExit(() =>
                            {
                                SubMachine.StopMachine();
                            })
                            .On(NTAStateEnums.StateEvent.ReLogin).Goto(NTAStateEnums.State.Login)
                            .On(NTAStateEnums.StateEvent.Coach).Goto(NTAStateEnums.State.Coach)
                            .On(NTAStateEnums.StateEvent.HomeStandard).Goto(NTAStateEnums.State.HomeStandard)
                            .On(NTAStateEnums.StateEvent.HomeDay0).Goto(NTAStateEnums.State.HomeStandard)
                            .On(NTAStateEnums.StateEvent.Training).Goto(NTAStateEnums.State.Training)
                            .On(NTAStateEnums.StateEvent.PDEF).Goto(NTAStateEnums.State.PDEF)
                            .On(NTAStateEnums.StateEvent.EHPDEF).Goto(NTAStateEnums.State.EHPDEF);

            // The machine's initial state is InitialState, which also serves as the hierarchy
            // root, so a restart does not need a transition into it.
            stateDefinition.WithInitialState(NTAStateEnums.State.InitialState);

            // Build turns the builder into a definition, from which the machine instance is
            // created.
            var stateMachineDefinition = stateDefinition.Build();

            // "StateMachine" is the name given to this machine instance.
            Branelin = stateMachineDefinition.CreatePassiveStateMachine("StateMachine");
            // Start enters InitialState. From then on, events fired on Branelin are processed on
            // the caller's thread of execution.
            Branelin.Start();

        }

    }
}
