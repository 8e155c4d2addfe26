/*
 * Routes an externally started registration into one of several entry points, then on to a
 * congratulations step and a hand-off to login. The initial state raises no event of its own. The
 * caller picks the path by firing UserIdentified, ConfirmDateOfBirth, ConfirmEmail or NextState.
 * ConfirmDateOfBirth, ConfirmEmail, GenerateUserPassword and Congrats each raise their event on
 * entry, on the UI main thread, for the matching page. Reaching Done starts the resolved
 * LoginStateMachine, and every state apart from the initial one accepts InitialState to reset.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine.Registration
{
    public class ExternalRegistrationStateMachine : BaseStateMachine
    {
        public event EventHandler OnGeneratePasswordState;
        public event EventHandler OnConfirmDateOfBirthState;
        public event EventHandler OnConfirmEmailState;
        public event EventHandler OnCongratsState;

        /// <summary>
        /// Private, so outside code cannot name states and can only steer the machine by firing
        /// events.
        /// </summary>
        private enum RegistrationState
        {
            ConfirmDateOfBirth,
            ConfirmEmail,
            GenerateUserPassword,
            Congrats,
            Done
        }

        /// <summary>
        /// These values share names with RegistrationState members but belong to a separate enum
        /// type, so the ConfirmDateOfBirth event and the ConfirmDateOfBirth state are distinct
        /// keys.
        /// </summary>
        public enum RegistrationStateEvent
        {
            ConfirmDateOfBirth,
            ConfirmEmail,
            UserIdentified
        }

        public ExternalRegistrationStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            var builder = new StateMachineDefinitionBuilder<IComparable, IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // NextState from the start skips confirmations and password generation and goes
            // straight to Congrats. With UserIdentified instead, the path runs to
            // GenerateUserPassword, then NextState to Congrats, then NextState to Done.
            builder.In(NTAStateEnums.State.InitialState)
                .On(RegistrationStateEvent.UserIdentified)
                .Goto(RegistrationState.GenerateUserPassword)
                .On(RegistrationStateEvent.ConfirmDateOfBirth)
                .Goto(RegistrationState.ConfirmDateOfBirth)
                .On(RegistrationStateEvent.ConfirmEmail)
                .Goto(RegistrationState.ConfirmEmail)
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(RegistrationState.Congrats);

            // Confirm Date of Birth

            builder.In(RegistrationState.ConfirmDateOfBirth)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnConfirmDateOfBirthState?.Invoke(this, null));
                })
                .On(RegistrationStateEvent.UserIdentified)
                .Goto(RegistrationState.GenerateUserPassword)
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);

            // Confirm Email

            builder.In(RegistrationState.ConfirmEmail)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => this.OnConfirmEmailState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.NextState)                
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);           

            // Generate Password

            builder.In(RegistrationState.GenerateUserPassword)
                .ExecuteOnEntry(() =>
                {
                    // Reached either directly from InitialState or after ConfirmDateOfBirth via
                    // UserIdentified.
                    xamarin.BeginInvokeOnMainThread(() => this.OnGeneratePasswordState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(RegistrationState.Congrats)
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);

            // Congratulations     

            builder.In(RegistrationState.Congrats)
                .ExecuteOnEntry(() => { xamarin.BeginInvokeOnMainThread(() => this.OnCongratsState?.Invoke(this, null)); })
                .On(NTAStateEnums.StateEvent.NextState)
                .Goto(RegistrationState.Done)
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);

            // Done raises no event. Its entry action resolves LoginStateMachine from the container
            // on the main thread and starts it, handing control to the login flow.
            builder.In(RegistrationState.Done)
                .ExecuteOnEntry(() => 
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        AutoFacResolver.Resolve<LoginStateMachine>().StartMachine();
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState)
                .Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            // The passive machine is stored in the inherited SubMachineStates property under the
            // name ExternalRegistrationStates.
            SubMachineStates = definition.CreatePassiveStateMachine("ExternalRegistrationStates");
        }

       
    }
}
