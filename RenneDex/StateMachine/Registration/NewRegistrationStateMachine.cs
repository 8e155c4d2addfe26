/*
 * Drives new-member registration as an Appccelerate passive state machine in which entering each
 * state raises one event for the screens to handle. Screens move the flow by firing the shared
 * NextState, PreviousState and InitialState events or a NewRegistrationStateEvent. Where a step
 * can be reached from several places, the public PreviousState field picks where PreviousState
 * goes back to. Every entry action posts its work to the main thread through the injected
 * IXamarinFormsDevice, so the machine does not wait for handlers. Done hands control to the login
 * machine, and the path through FinalCongratsState first runs the reminders machine in Reminder.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.ViewModels;

namespace RenneDex.StateMachine.Registration
{
    public class NewRegistrationStateMachine : BaseStateMachine
    {
        /// <summary>
        /// Resolved once here, so every entry into Done restarts this same login machine instance.
        /// </summary>
        private readonly LoginStateMachine loginStateMachine;
        /// <summary>
        /// Only the PreviousState guards of LanguageState and GeneralInfoState read this. When it
        /// is null, each If guard compares null with 0, which is false, so the Otherwise target is
        /// taken.
        /// </summary>
        public IComparable PreviousState;

        /// <summary>
        /// Builds the whole transition table in one pass and stores the resulting machine in
        /// SubMachineStates. Nothing runs until that machine is started and fired.
        /// </summary>
        public NewRegistrationStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            loginStateMachine = AutoFacResolver.Resolve<LoginStateMachine>();

            StateMachineDefinitionBuilder<IComparable, IComparable> builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            // Sets InitialState's history type to None; no substates are added to it here.
            builder.DefineHierarchyOn(BranelinShared.NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // NextState starts the normal path at the compatibility check. The other four events
            // jump ahead, for example GetInfoFromQuickRegister straight to the password step, and
            // StreamLineFailedEvent to the long form.
            builder.In(BranelinShared.NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    // Posted to the main thread like every handler below. The transition completes
                    // before the posted handler runs.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(NewRegistrationStateEvent.OopsCantFindYou).Goto(NewRegistrationState.SupportState)
                .On(NewRegistrationStateEvent.ActivateUserEvent).Goto(NewRegistrationState.LongFormState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.CheckCompatState)
                .On(NewRegistrationStateEvent.StreamLineFailedEvent).Goto(NewRegistrationState.LongFormState)
                .On(NewRegistrationStateEvent.GetInfoFromQuickRegister).Goto(NewRegistrationState.NewUserPasswordState);

            // ReCheckAppCompat is a self-transition: the state is exited and entered again, so
            // OnCheckCompatState is raised once more.
            builder.In(NewRegistrationState.CheckCompatState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnCheckCompatState?.Invoke(this, null);
                    });
                })
                .On(NewRegistrationStateEvent.ReCheckAppCompat).Goto(NewRegistrationState.CheckCompatState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.WelcomeState);

            // Three returning-user events and NextState skip registration and go to Done, which
            // starts login. Only ActivateUserEvent leads into the long form.
            builder.In(NewRegistrationState.WelcomeState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnWelcomeState?.Invoke(this, null);
                    });
                }).ExecuteOnExit(() =>
                {
                    // Runs on every exit from WelcomeState, whichever event caused it, and records
                    // WelcomeState in EventToPreviousState once the posted action runs.
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        EventToPreviousState = NewRegistrationState.WelcomeState;
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(NewRegistrationStateEvent.ReturningUserEvent).Goto(NewRegistrationState.Done)
                .On(NewRegistrationStateEvent.LogInReturningPressedEvent).Goto(NewRegistrationState.Done)
                .On(NewRegistrationStateEvent.AuthCodeUserEvent).Goto(NewRegistrationState.Done)
                .On(NewRegistrationStateEvent.ActivateUserEvent).Goto(NewRegistrationState.LongFormState)
                .Execute(() =>
                {
                    // Transition action of ActivateUserEvent. Appccelerate runs it after
                    // WelcomeState's exit action and before LongFormState's entry action, so its
                    // post is queued between those two.
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        // The handler is awaited only inside this posted lambda; the state machine
                        // has already moved on by then.
                        if (OnActivateUserState != null)
                            await OnActivateUserState.Invoke(this, null).ConfigureAwait(true);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.Done);

            // The long form's outcome events route to the ineligible, company-code or support
            // steps. NextState continues to the password step.
            builder.In(NewRegistrationState.LongFormState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnLongFormViewState != null)
                            await OnLongFormViewState.Invoke(this, null);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.WelcomeState)
                .Execute(() =>
                {
                    // Transition action of PreviousState from the long form. It clears the cached
                    // member synchronously, not on the main thread, before WelcomeState's entry
                    // action runs.
                    AutoFacResolver.Resolve<IDataCache>().Me = null;
                })
                .On(NewRegistrationStateEvent.NotEligibleWithReasonEvent).Goto(NewRegistrationState.UserNotEligibleState)
                .On(NewRegistrationStateEvent.MultipleEligibleCompaniesFoundEvent).Goto(NewRegistrationState.CompanyCodeState)
                .On(NewRegistrationStateEvent.NoCompaniesFoundEvent).Goto(NewRegistrationState.SupportState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.NewUserPasswordState);

            // Reached when several eligible companies are reported. CompanyCodeNotFoundEvent sends
            // the member to support, and NextState joins the long form's path at the password
            // step.
            builder.In(NewRegistrationState.CompanyCodeState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnCompanyCodeViewState != null)
                            await OnCompanyCodeViewState.Invoke(this, null).ConfigureAwait(true);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.LongFormState)
                .On(NewRegistrationStateEvent.CompanyCodeNotFoundEvent).Goto(NewRegistrationState.SupportState)
                .On(NewRegistrationStateEvent.NotEligibleWithReasonEvent).Goto(NewRegistrationState.UserNotEligibleState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.NewUserPasswordState);

            // Entered only from NewUserPasswordState when the multi-language flag is on. Example:
            // with PreviousState holding CompanyCodeState, the first guard is false and the second
            // true, so PreviousState goes back to CompanyCodeState. With PreviousState null, both
            // guards fail and Otherwise goes to WelcomeState.
            builder.In(NewRegistrationState.LanguageState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnLanguageSelectViewState != null)
                            await OnLanguageSelectViewState.Invoke(this, null);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).If(() => PreviousState?.CompareTo(NewRegistrationState.LongFormState) == 0).Goto(NewRegistrationState.LongFormState)
                .If(() => PreviousState?.CompareTo(NewRegistrationState.CompanyCodeState) == 0).Goto(NewRegistrationState.CompanyCodeState)
                .Otherwise().Goto(NewRegistrationState.WelcomeState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.GeneralInfoState);

            // Goes back to LanguageState, CompanyCodeState or otherwise the long form, using the
            // same PreviousState test. NextState goes straight to SaveUserDataState unless
            // RequiredPrivacyPolicyStateEvent first sends the flow through the privacy and
            // agreement steps. No InitialState transition is defined here.
            builder.In(NewRegistrationState.GeneralInfoState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnGeneralInfoViewState != null)
                            await OnGeneralInfoViewState.Invoke(this, null);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).If(() => PreviousState?.CompareTo(NewRegistrationState.LanguageState) == 0).Goto(NewRegistrationState.LanguageState)
                    .If(() => PreviousState?.CompareTo(NewRegistrationState.CompanyCodeState) == 0).Goto(NewRegistrationState.CompanyCodeState)
                .Otherwise().Goto(NewRegistrationState.LongFormState)
                .On(NewRegistrationStateEvent.RequiredPrivacyPolicyStateEvent).Goto(NewRegistrationState.PrivacyPolicyState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.SaveUserDataState);

            // PreviousState returns to GeneralInfoState and NextState moves on to the agreement
            // links. From there the flow rejoins at SaveUserDataState.
            builder.In(NewRegistrationState.PrivacyPolicyState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnPrivacyPolicyViewState != null)
                            await OnPrivacyPolicyViewState.Invoke(this, null);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.GeneralInfoState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.AgreementLinksState);

            // Also reachable directly from the password step by AgreementLinksStateEvent.
            // PreviousState still goes to PrivacyPolicyState whichever way the state was entered.
            builder.In(NewRegistrationState.AgreementLinksState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnAgreementLinksViewState != null)
                            await OnAgreementLinksViewState.Invoke(this, null);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.PrivacyPolicyState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.SaveUserDataState);

            // The typed entry action receives the argument fired with the event that entered the
            // state and passes it to OnNotEligibleViewState. OnNotEligibleState is raised only
            // after that handler completes.
            builder.In(NewRegistrationState.UserNotEligibleState).ExecuteOnEntry<object>((rejectReason) =>
            {
                xamarin.BeginInvokeOnMainThread(async () =>
                {
                    if (OnNotEligibleViewState != null)
                        await OnNotEligibleViewState.Invoke(this, rejectReason).ConfigureAwait(true);

                    OnNotEligibleState?.Invoke(this, null);
                });
            })
            .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
            .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.LongFormState)
            .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
            .Execute(() =>
            {
                // NextState goes to InitialState, and this action then fires NextState again from
                // the main thread. The path is UserNotEligibleState, then InitialState (raising
                // OnInitialState), then CheckCompatState.
                xamarin.BeginInvokeOnMainThread(() =>
                {
                    SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                });
            });

            // As in the ineligible step, the entry argument is forwarded to the handler. NextState
            // moves on to the second support page.
            builder.In(NewRegistrationState.SupportState).ExecuteOnEntry<object>((args) =>
            {
                xamarin.BeginInvokeOnMainThread(async () =>
                {
                    if (OnSupportViewState != null)
                        await OnSupportViewState.Invoke(this, args).ConfigureAwait(true);
                });
            })
            .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
            .On(BranelinShared.NTAStateEnums.StateEvent.PreviousState).Goto(NewRegistrationState.LongFormState)
            .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.Support2State);

            builder.In(NewRegistrationState.Support2State).ExecuteOnEntry(() =>
            {
                xamarin.BeginInvokeOnMainThread(async () =>
                {
                    if (OnSupportView2State != null)
                        await OnSupportView2State.Invoke(this, null).ConfigureAwait(true);
                });
            })
            .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
            .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
            .Execute(() =>
            {
                // Same restart as in UserNotEligibleState: the flow enters InitialState, then the
                // posted NextState takes it to CheckCompatState.
                xamarin.BeginInvokeOnMainThread(() =>
                {
                    SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                });
            });

            // The NextState guard reads FeatureFlagsStore.IsMultiLanguageEnabled each time the
            // event is fired. True goes to LanguageState and false to GeneralInfoState.
            // ExistingUserEvent leaves registration for Done.
            builder.In(NewRegistrationState.NewUserPasswordState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnPasswordViewState != null)
                            await OnPasswordViewState.Invoke(this, null).ConfigureAwait(true);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(NewRegistrationStateEvent.AgreementLinksStateEvent).Goto(NewRegistrationState.AgreementLinksState)
                .On(NewRegistrationStateEvent.ExistingUserEvent).Goto(NewRegistrationState.Done)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).If(() => FeatureFlagsStore.IsMultiLanguageEnabled).Goto(NewRegistrationState.LanguageState)
                    .Otherwise().Goto(NewRegistrationState.GeneralInfoState);

            // SkipFinalCongrats goes straight to Done and so also bypasses Reminder. NextState
            // goes on to the congratulations page and then Reminder.
            builder.In(NewRegistrationState.SaveUserDataState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnSaveUserState != null)
                            await OnSaveUserState.Invoke(this, null).ConfigureAwait(true);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(NewRegistrationStateEvent.SkipFinalCongrats).Goto(NewRegistrationState.Done)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.FinalCongratsState);

            builder.In(NewRegistrationState.FinalCongratsState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnFinalCongratsViewState != null)
                            await OnFinalCongratsViewState.Invoke(this, null).ConfigureAwait(true);
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState)
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.Reminder);

            builder.In(NewRegistrationState.Reminder)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // A new reminders machine is resolved on each entry, kept in SubMachine,
                        // and started with ReminderPrimer.
                        SubMachine = AutoFacResolver.Resolve<RemindersStateMachine>();
                        SubMachine.StartMachine(RemindersStateMachine.RemindersStateEvent.ReminderPrimer, null);
                    });
                })
                .ExecuteOnExit(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        // Stops whatever SubMachine holds when this posted action runs. The exit's
                        // post is queued before Done's entry reassigns SubMachine, so this relies
                        // on posted actions running in order.
                        SubMachine.StopMachine();
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.NextState).Goto(NewRegistrationState.Done)
                ;
            // Done is left only by the InitialState event. Its entry starts the login machine from
            // the constructor with no event or argument.
            builder.In(NewRegistrationState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        SubMachine = loginStateMachine;
                        SubMachine.StartMachine(null, null);
                    });
                })
                .ExecuteOnExit(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        SubMachine.StopMachine();
                    });
                })
                .On(BranelinShared.NTAStateEnums.StateEvent.InitialState).Goto(BranelinShared.NTAStateEnums.State.InitialState);

            builder.WithInitialState(BranelinShared.NTAStateEnums.State.InitialState);
            StateMachineDefinition<IComparable, IComparable> machineDefinition = builder.Build();

            // On a passive machine, Fire runs transitions on the caller's thread. Events fired
            // while a transition is executing are queued until it finishes.
            SubMachineStates = machineDefinition.CreatePassiveStateMachine("NewRegistrationStates");
        }
        /// <summary>
        /// Plain handlers raised with null event args. The async handlers below are awaited inside
        /// the posted actions, also with null args.
        /// </summary>
        public event EventHandler OnInitialState;
        public event EventHandler OnCheckCompatState;
        public event EventHandler OnWelcomeState;
        public event AsyncEventHandler OnActivateUserState;
        public event AsyncEventHandler OnCompanyCodeViewState;
        /// <summary>
        /// Receives the argument fired with the event that entered UserNotEligibleState;
        /// OnSupportViewState does the same for SupportState.
        /// </summary>
        public event AsyncEventHandlerParams OnNotEligibleViewState;
        public event EventHandler OnNotEligibleState;
        public event AsyncEventHandler OnPasswordViewState;
        public event AsyncEventHandler OnSaveUserState;
        public event AsyncEventHandlerParams OnSupportViewState;
        public event AsyncEventHandler OnSupportView2State;
        public event AsyncEventHandler OnFinalCongratsViewState;
        public event AsyncEventHandler OnLongFormViewState;
        public event AsyncEventHandler OnLanguageSelectViewState;
        public event AsyncEventHandler OnGeneralInfoViewState;
        public event AsyncEventHandler OnPrivacyPolicyViewState;
        public event AsyncEventHandler OnAgreementLinksViewState;
        public event EventHandler OnNewUserEmailState;
        public event EventHandler OnNewUserReferralState;
        public event EventHandler OnNewUserLocationState;

        /// <summary>
        /// Registration states. The entry state is InitialState from the shared NTAStateEnums.State
        /// enum, not from this enum.
        /// </summary>
        public enum NewRegistrationState
        {
            CheckCompatState,
            WelcomeState,
            LongFormState,
            LanguageState,
            CompanyCodeState,
            UserNotEligibleState,
            NewUserPasswordState,
            GeneralInfoState,
            PrivacyPolicyState,
            AgreementLinksState,
            SaveUserDataState,
            SupportState,
            Support2State,
            FinalCongratsState,
            Done,
            Reminder
        }

        /// <summary>
        /// Registration-specific events. NextState, PreviousState and InitialState come from the
        /// shared StateEvent enum instead.
        /// </summary>
        public enum NewRegistrationStateEvent
        {
            ReCheckAppCompat,
            ReturningUserEvent,
            LogInReturningPressedEvent,
            ExistingUserEvent,
            AuthCodeUserEvent,
            ActivateUserEvent,
            NoCompaniesFoundEvent,
            MultipleEligibleCompaniesFoundEvent,
            CompanyCodeNotFoundEvent,
            NotEligibleWithReasonEvent,
            SkipFinalCongrats,
            OopsCantFindYou,
            StreamLineFailedEvent,
            RequiredPrivacyPolicyStateEvent,
            AgreementLinksStateEvent,
            GetInfoFromQuickRegister,
            TandCEvent,
            ZipNotFoundEvent,
            Zip1PrgFoundEvent,
            ZipNPrgFoundEvent,
            CompanyCodeRequiredEvent
        }
    }
}
