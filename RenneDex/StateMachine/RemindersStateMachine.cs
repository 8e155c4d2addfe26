/*
 * Runs the reminders flow as a passive state machine, in which the _isOnboarding flag both steers
 * the transitions and tells subscribers which path they are on. Entering through ReminderPrimer
 * sets the flag, so DailyReminders then moves back to the primer or on to Done. Entering through
 * DailyReminder or NotificationSetting clears it, so DailyReminders sends control to
 * NotificationSetting instead. Entry handlers are raised through the device's
 * BeginInvokeOnMainThread, and DailyReminders and Done pass the flag as their argument.
 */
using System;
using System.Globalization;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.StateMachine.RemindersStateMachine;

namespace RenneDex.StateMachine
{
    public class RemindersStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Set only by transition actions and never reset by InitialState, so a plain NextState
        /// from InitialState reaches DailyReminders with whatever value the previous run left
        /// behind.
        /// </summary>
        private bool _isOnboarding;

        public RemindersStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // Falls back to en-US only when no culture has been set, and leaves an existing choice
            // untouched.
            if (Strings.AppResources.Culture == null)
                Strings.AppResources.Culture = new CultureInfo("en-US");

            StateMachineDefinitionBuilder<IComparable, IComparable> builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // Initial Handler
            builder.In(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(RemindersStateEvent.ReminderPrimer).Goto(RemindersState.RemindersPrimer).Execute(() => { _isOnboarding = true; })
                .On(RemindersStateEvent.DailyReminder).Goto(RemindersState.DailyReminders).Execute(() => { _isOnboarding = false; })
                .On(RemindersStateEvent.NotificationSetting).Goto(RemindersState.NotificationSetting).Execute(() => { _isOnboarding = false; })
                .On(NTAStateEnums.StateEvent.NextState).Goto(RemindersState.DailyReminders);

            // Firing ReminderPrimer again here is a self-transition, so the entry action runs and
            // raises OnRemindersPrimer again.
            builder.In(RemindersState.RemindersPrimer)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnRemindersPrimer?.Invoke(this, null); }); })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(RemindersState.DailyReminders)
                .On(RemindersStateEvent.ReminderPrimer).Goto(RemindersState.RemindersPrimer).Execute(() => { _isOnboarding = true; })
                .On(RemindersStateEvent.Done).Goto(RemindersState.Done);

            // With the flag set, the path ReminderPrimer, NextState, NextState ends in Done, and
            // both OnDailyReminders and OnDoneState receive true. With the flag clear,
            // NotificationSetting then NextState reaches this state with false, another NextState
            // goes back to NotificationSetting, and PreviousState from there ends in Done with
            // false. The flag is already set when this state is entered, because transition
            // actions run before the target's entry action.
            builder.In(RemindersState.DailyReminders)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnDailyReminders?.Invoke(this, _isOnboarding); }); })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState).If(() => _isOnboarding).Goto(RemindersState.RemindersPrimer).Otherwise().Goto(RemindersState.NotificationSetting)
                .On(NTAStateEnums.StateEvent.NextState).If(() => _isOnboarding).Goto(RemindersState.Done).Otherwise().Goto(RemindersState.NotificationSetting)
                .On(RemindersStateEvent.Done).If(() => _isOnboarding).Goto(RemindersState.Done).Otherwise().Goto(RemindersState.NotificationSetting);

            // From this screen, PreviousState is the way to Done, and NextState clears the flag
            // before entering DailyReminders again.
            builder.In(RemindersState.NotificationSetting)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnNotificationSetting?.Invoke(this, null); }); })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.PreviousState).Goto(RemindersState.Done)
                .On(NTAStateEnums.StateEvent.NextState).Goto(RemindersState.DailyReminders).Execute(() => { _isOnboarding = false; });

            builder.In(RemindersState.Done)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => { OnDoneState?.Invoke(this, _isOnboarding); }); })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);
                

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            SubMachineStates = definition.CreatePassiveStateMachine("NewInstallStates");
        }

        public enum RemindersState
        {
            RemindersPrimer,
            DailyReminders,
            NotificationSetting,
            Done
        };

        public enum RemindersStateEvent
        {
            ReminderPrimer,
            DailyReminder,
            NotificationSetting,
            Done
        };


        public event AsyncEventHandler OnNotificationSetting, OnRemindersPrimer;

        /// <summary>
        /// Both handlers receive _isOnboarding as it reads when the dispatched callback runs, not
        /// the value it had when the state was entered.
        /// </summary>
        public event AsyncEventHandlerParams OnDailyReminders, OnDoneState;

    }
}
