/*
 * Builds the passive machine for the new-user introduction. From InitialState, NextState enters
 * Home, which acts as the hub for SetReminder and HealthSurvey, and a further NextState from Home
 * reaches IntroComplete. HealthSurvey runs the STEADIPlusStateMachine as the inherited SubMachine,
 * starting it on entry and stopping it on exit. Only InitialState, Home and IntroComplete raise
 * events; SetReminder and HealthSurvey give no entry notice.
 */
using System;
using Appccelerate.StateMachine;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using AsyncMachine = Appccelerate.StateMachine.AsyncMachine;

namespace RenneDex.StateMachine
{
    public class NewUserIntroStateMachine : BaseStateMachine
    {
        public enum NewUserIntroStates
        {
            Home,
            SetReminder,
            HealthSurvey,
            IntroComplete,
            Done
        }

        public enum NewUserIntroStateEvents
        {
            StartReminder,
            StartHealthSurvey,
            GoHome
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnHomeState;
        public event EventHandler OnIntroCompleteState;

        public NewUserIntroStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();
            // Resolved once while this machine is built, so every visit to HealthSurvey reuses the
            // same instance.
            var steadiPlusStateMachine = AutoFacResolver.Resolve<STEADIPlusStateMachine>();

            builder.DefineHierarchyOn(State.InitialState).WithHistoryType(HistoryType.None);

            builder.In(State.InitialState)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null)))
                .On(StateEvent.NextState).Goto(NewUserIntroStates.Home);
                
            builder.In(NewUserIntroStates.Home)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnHomeState?.Invoke(this, null)))
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.NextState).Goto(NewUserIntroStates.IntroComplete)
                .On(NewUserIntroStateEvents.GoHome).Goto(NewUserIntroStates.Home)
                .On(NewUserIntroStateEvents.StartReminder).Goto(NewUserIntroStates.SetReminder)
                .On(NewUserIntroStateEvents.StartHealthSurvey).Goto(NewUserIntroStates.HealthSurvey);
            
            builder.In(NewUserIntroStates.SetReminder)
                .On(StateEvent.InitialState).Goto(State.InitialState)
                .On(StateEvent.PreviousState).Goto(NewUserIntroStates.Home)
                .On(StateEvent.NextState).Goto(NewUserIntroStates.Home);
                
            builder.In(NewUserIntroStates.HealthSurvey)
                .ExecuteOnEntry(() =>
                {
                    SubMachine = steadiPlusStateMachine;
                    SubMachine.StartMachine();
                })
                .ExecuteOnExit(() => SubMachine.StopMachine())
                .On(StateEvent.PreviousState).Goto(NewUserIntroStates.Home)
                .On(StateEvent.NextState).Goto(NewUserIntroStates.Home);
            
            builder.In(NewUserIntroStates.IntroComplete)
                .ExecuteOnEntry(() => xamarin.BeginInvokeOnMainThread(() => OnIntroCompleteState?.Invoke(this, null)))
                .ExecuteOnEntry(() => NextStateMachine())
                .On(StateEvent.InitialState).Goto(State.InitialState);

            builder.WithInitialState(State.InitialState);

            var stateMachineDef = builder.Build();
            SubMachineStates = stateMachineDef.CreatePassiveStateMachine("NewUserIntroStates");
        }
    }
}
