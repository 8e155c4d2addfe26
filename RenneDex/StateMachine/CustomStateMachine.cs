/*
 * Builds the app's top-level screen-flow machine. Each top-level state gets entry and exit actions
 * that hand control to a child state machine, and the builder also gets the transitions between
 * top-level states. Most children are resolved once and shared, so several states drive the same
 * instance. The shared SubMachine slot holds whichever child the current state last assigned, and
 * exit actions stop it. EventToPreviousState is written on exit from several states and read by
 * the Training guard to choose where PreviousState leads. The finished definition becomes the
 * passive machine held in Branelin.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.StateMachine
{
    public class CustomStateMachine: BaseStateMachine
    {
        /// <summary>
        /// Outer passive machine created at the end of the constructor; it stays null when no
        /// builder is passed in, and the Launchpad entry action checks for that before firing on
        /// it.
        /// </summary>
        public AsyncPassiveStateMachine<IComparable, IComparable> Branelin { get; set; }
        
        public CustomStateMachine(IXamarinFormsDevice xamarin, StateMachineDefinitionBuilder<IComparable,IComparable> customBuilder, IDataCache dataCache): base(xamarin)
        {
            // With a null builder nothing is configured and the constructor returns early, so
            // Branelin is never created.
            if (customBuilder != null)
            {
                // These children are resolved once here and captured by the entry lambdas, so
                // every entry into a state reuses the same instance; Training is the exception and
                // resolves its child on each entry.
                var registrationStateMachine = AutoFacResolver.Resolve<NewRegistrationStateMachine>();
                var blurbStateMachine = AutoFacResolver.Resolve<LoginBlurbStateMachine>();
                var launchpadStateMachine = AutoFacResolver.Resolve<LaunchpadStateMachine>();
                var introToBranelinStateMachine = AutoFacResolver.Resolve<IntroToBranelinStateMachine>();
                var homeScreenStateMachine = AutoFacResolver.Resolve<HomeScreenStateMachine>();
                var pdefStateMachine = AutoFacResolver.Resolve<PDEFStateMachine>();
                var mainMenuStateMachine = AutoFacResolver.Resolve<MainMenuStateMachine>();
                var refreshStateMachine = AutoFacResolver.Resolve<RefreshStateMachine>();

                // Login and FLEP both drive the registration child: each entry assigns and starts
                // it, and each exit stops it through SubMachine.
                customBuilder.In(State.Login)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = registrationStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); });
                
                customBuilder.In(State.FLEP)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = registrationStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); });
                
                customBuilder.In(State.LoginBlurb)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = blurbStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); });

                customBuilder.In(State.Launchpad)
                    .ExecuteOnEntry(() =>
                    {
                        // For the MBT program the launchpad child is not started; instead
                        // NextState is fired on the outer machine from inside this entry action,
                        // and a passive machine queues that event and handles it after the current
                        // transition finishes. For any other program the launchpad child is
                        // started.
                        if(AutoFacResolver.Resolve<IDataCache>().CurrentProgram == DataAccess.Enums.BranelinProgram.MBT && (Branelin != null))
                        {
                            Branelin.Fire(StateEvent.NextState);
                        }
                        else
                        {
                            SubMachine = launchpadStateMachine;
                            SubMachine.StartMachine();
                        }
                    })
                    .ExecuteOnExit(() =>
                    {
                        // Recorded on the way out so a later state can tell where it came from;
                        // Training's PreviousState guard reads this value.
                        EventToPreviousState = StateEvent.Launchpad;
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.Launchpad)
                    .Goto(State.Launchpad)
                    .Execute(() =>
                    {
                        // Firing Launchpad while in Launchpad is a self-transition. The state is
                        // exited, this action clears the program, and then the state is entered
                        // again. On re-entry the check above sees NO_Program and starts the
                        // launchpad child rather than firing NextState.
                        AutoFacResolver.Resolve<IDataCache>().CurrentProgram = DataAccess.Enums.BranelinProgram.NO_Program;
                    });
                
                customBuilder.In(State.BalanceAssessment)
                    .ExecuteOnEntry(async () =>
                    {
                        // Only awaits navigation; no child machine is started here, and the state
                        // registers no exit action.
                        await AutoFacResolver.Resolve<App>().NavigateToBalanceAssessment();
                    });
                
                customBuilder.In(State.IntroToBranelin)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = introToBranelinStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        EventToPreviousState = StateEvent.IntroToBranelin;
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.PreviousState)
                    .Goto(State.Launchpad)
                    .Execute(() =>
                    {
                        // Going back from the intro returns to Launchpad with the program cleared,
                        // so Launchpad's entry starts its child instead of firing NextState.
                        AutoFacResolver.Resolve<IDataCache>().CurrentProgram = DataAccess.Enums.BranelinProgram.NO_Program;
                    });

                customBuilder.In(State.HomeStandard)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = homeScreenStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        EventToPreviousState = StateEvent.HomeStandard;
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.PreviousState)
                    .Goto(State.LoginBlurb)
                    .On(StateEvent.Launchpad)
                    .Goto(State.Launchpad)
                    .Execute(() =>
                    {
                        // This action belongs only to the Launchpad transition; PreviousState from
                        // the home screen goes to LoginBlurb with no action.
                        AutoFacResolver.Resolve<IDataCache>().CurrentProgram = DataAccess.Enums.BranelinProgram.NO_Program;
                    });
                
                customBuilder.In(State.Training)
                    .ExecuteOnEntry(() =>
                    {
                        // Resolved on every entry rather than captured once, so each visit to
                        // Training starts whatever instance the container returns at that moment.
                        SubMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        // Guards are evaluated before exit actions, so this write does not affect
                        // the PreviousState guard below. The guard still sees the value left by
                        // the state exited before Training. Example: IntroToBranelin → Training
                        // leaves IntroToBranelin, so PreviousState returns there. Coming from
                        // HomeStandard, or with the value still null (the null comparison is not
                        // 0), PreviousState goes to HomeStandard.
                        EventToPreviousState = StateEvent.Training;
                        SubMachine.StopMachine();
                    })
                    .On(StateEvent.PreviousState)
                    .If(() => EventToPreviousState?.CompareTo(StateEvent.IntroToBranelin) == 0)
                    .Goto(State.IntroToBranelin)
                    .Otherwise()
                    .Goto(State.HomeStandard);
                
                customBuilder.In(State.PDEF)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = pdefStateMachine;
                        // PDEF, EHPDEF and SessionFeedbackPainOnly all drive the same PDEF child;
                        // each sets CurrentPDEFType before StartMachine so the type is already in
                        // place when the child starts.
                        pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.PDEF;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        EventToPreviousState = StateEvent.PDEF;
                        SubMachine.StopMachine();
                    });
                
                customBuilder.In(State.EHPDEF)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = pdefStateMachine;
                        pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.EHPDEF;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        EventToPreviousState = StateEvent.EHPDEF;
                        SubMachine.StopMachine();
                    });
                
                customBuilder.In(State.SessionFeedbackPainOnly)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = pdefStateMachine;
                        pdefStateMachine.CurrentPDEFType = PDEFStateMachine.PDEFType.POnly;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() =>
                    {
                        EventToPreviousState = StateEvent.SessionFeedbackPainOnly;
                        SubMachine.StopMachine();
                    });
                
                customBuilder.In(State.Refresh)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = refreshStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); });
                
                customBuilder.In(State.Settings)
                    .ExecuteOnEntry(() =>
                    {
                        // The three settings states share the main-menu child and the same
                        // outgoing transitions. Settings starts it with no start event, while
                        // LaunchPadSettings and BalanceTrainingSettings pass their own
                        // MainMenuStateEvent.
                        SubMachine = mainMenuStateMachine;
                        SubMachine.StartMachine();
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); })
                    .On(StateEvent.ReLogin).Goto(State.Login).Execute(() => { dataCache.HaveNewStateMachine = false; })
                    .On(StateEvent.Coach).Goto(State.Coach)
                    .On(StateEvent.Launchpad).Goto(State.Launchpad)
                    .On(StateEvent.HomeStandard).Goto(State.HomeStandard)
                    .On(StateEvent.HomeDay0).Goto(State.HomeStandard)
                    .On(StateEvent.Training).Goto(State.Training)
                    .On(StateEvent.PDEF).Goto(State.PDEF)
                    .On(StateEvent.EHPDEF).Goto(State.EHPDEF);

                customBuilder.In(State.LaunchPadSettings)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = mainMenuStateMachine;
                        // In each settings state, ReLogin returns to Login and clears
                        // HaveNewStateMachine on the dataCache passed to the constructor, and
                        // HomeDay0 is routed to HomeStandard.
                        SubMachine.StartMachine(MainMenuStateMachine.MainMenuStateEvent.LaunchpadSettings);
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); })
                    .On(StateEvent.ReLogin).Goto(State.Login).Execute(() => { dataCache.HaveNewStateMachine = false; })
                    .On(StateEvent.Coach).Goto(State.Coach)
                    .On(StateEvent.Launchpad).Goto(State.Launchpad)
                    .On(StateEvent.HomeStandard).Goto(State.HomeStandard)
                    .On(StateEvent.HomeDay0).Goto(State.HomeStandard)
                    .On(StateEvent.Training).Goto(State.Training)
                    .On(StateEvent.PDEF).Goto(State.PDEF)
                    .On(StateEvent.EHPDEF).Goto(State.EHPDEF);

                customBuilder.In(State.BalanceTrainingSettings)
                    .ExecuteOnEntry(() =>
                    {
                        SubMachine = mainMenuStateMachine;
                        SubMachine.StartMachine(MainMenuStateMachine.MainMenuStateEvent.BalanceTrainingSettings);
                    })
                    .ExecuteOnExit(() => { SubMachine.StopMachine(); })
                    .On(StateEvent.ReLogin).Goto(State.Login).Execute(() => { dataCache.HaveNewStateMachine = false; })
                    .On(StateEvent.Coach).Goto(State.Coach)
                    .On(StateEvent.Launchpad).Goto(State.Launchpad)
                    .On(StateEvent.HomeStandard).Goto(State.HomeStandard)
                    .On(StateEvent.HomeDay0).Goto(State.HomeStandard)
                    .On(StateEvent.Training).Goto(State.Training)
                    .On(StateEvent.PDEF).Goto(State.PDEF)
                    .On(StateEvent.EHPDEF).Goto(State.EHPDEF);
            }
            else
            {
                return;
            }

            
            // Building happens only after every state is configured; the resulting passive machine
            // is created but not started here, so events fired on it wait until it is started.
            customBuilder.WithInitialState(State.InitialState);
            
            var stateMachineDefinition =customBuilder.Build();
            
            Branelin = stateMachineDefinition.CreatePassiveStateMachine("StateMachineFromBacked");
        }
    }
}
