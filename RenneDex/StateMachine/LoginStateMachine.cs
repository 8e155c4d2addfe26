using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.AsyncSyntax;
using RenneDex.StateMachine.Registration;
using RenneDex.Services;
using RenneDex.BranelinShared;

namespace RenneDex.StateMachine
{
    public class LoginStateMachine : BaseStateMachine
    {
        // Login state is the top level state machine within the actual app
        // seems to be mostly geared toward user creation & keeping the user logged in
        // all the different states for the state machine are here
        // note that it appears that some base elements are derived from ForgotPassStateMachine (e.g. "Password") & RegistrationStateMachine (e.g. "QuickRegister" when a user has been registered externally)
        // key decision points (within StateMachineDefinitionBuilder) are: LoginFailure or SuccessfulLogin
        public enum LoginState
        {
            BranchStateMachine,
            Welcome,
            UserRegisteredExternally,
            ForgotPassword,
            Password,
            LogUserIn,
            SuccessfulLogin,
            ResetPassword,
            DualTasks,
            CheckNewInstall,
            TandC,
            UpdateStateMachine,
            NextStateMachine,
            Done
        }

        public enum LoginStateEvent
        {
            LoginUser,
            QuickRegister,
            SuccessfulLogin,
            LoginFailure,
            ApiFailure,
            ReAttemptLogin,
            RequirePassword,
            ForgotPassword,
            ResetPass,
            TandCEvent,
            NextStateMachine,
            Done,
            RefreshMe,
            ActivateUser,
            NewInstall,
        }

        public event EventHandler OnInitialState;
        public event EventHandler OnBranchStateMachine; 
        public event EventHandler OnEmail;
        public event EventHandler OnPassword;
        public event EventHandler OnLogUserIn;
        public event EventHandler OnSuccessfulLogin;
        public event EventHandler OnDualTasks;
        public event EventHandler OnCheckNewInstall;
        public event EventHandler OnTandCState;
        public event EventHandler OnUpdateStateMachine;
        public event EventHandler OnNextStateMachine;
        public event EventHandler OnDoneState;
        public event EventHandler OnLocation;
        public event EventHandler OnCheckins;
        public event EventHandler OnMicroEval;

        public LoginStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // set up all our various sub-machines
            var forgotPassStateMachine = AutoFacResolver.Resolve<ForgotPassStateMachine>();
            var resetPassStateMachine = AutoFacResolver.Resolve<ResetPassStateMachine>();
            var tandCStateMachine = AutoFacResolver.Resolve<TandCStateMachine>();
            var externalRegStateMachine = AutoFacResolver.Resolve<ExternalRegistrationStateMachine>();

            var stateMachineDefBuilder = new StateMachineDefinitionBuilder<IComparable, IComparable>();
            
            // define the login push state machine
            stateMachineDefBuilder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                                  .WithHistoryType(HistoryType.None);
            
            // the inital state is part of a larger state machine
            stateMachineDefBuilder.In(NTAStateEnums.State.InitialState)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnInitialState?.Invoke(this, null);
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.BranchStateMachine);

            stateMachineDefBuilder.In(LoginState.BranchStateMachine)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnBranchStateMachine?.Invoke(this, null);
                                      });
                                  })
                                  .On(LoginStateEvent.RefreshMe)
                                  .Goto(LoginState.SuccessfulLogin)

                                  .On(LoginStateEvent.ApiFailure)
                                  .Execute(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(PreviousStateMachine);  // Finish off the parent transition
                                  })

                                  .On(LoginStateEvent.LoginFailure)
                                  .Goto(LoginState.Welcome)                   // Instead of Email
                                  .On(NTAStateEnums.StateEvent.NextState)     // Check if user is registered or not
                                  .Goto(LoginState.Welcome)
                                  .On(LoginStateEvent.NextStateMachine)
                                  .Goto(LoginState.NextStateMachine);

            // the email screen is part of a larger login state machine & also part of a smaller registration state machine
            stateMachineDefBuilder.In(LoginState.Welcome)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnEmail?.Invoke(this, null);
                                      });
                                  })

                                  .On(LoginStateEvent.ActivateUser)             // Info from Login API is that the user still doesn't exist
                                  .Execute(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(PreviousStateMachine);  // Finish off the parent transition    
                                  })

                                  .On(LoginStateEvent.QuickRegister)            // Info from Login API is that the User Email Is A Service User
                                  .Goto(LoginState.UserRegisteredExternally)    // Decide first what the external credential is

                                  .On(LoginStateEvent.LoginUser)                // Info from Login API is that user should login with email & pass
                                  .Goto(LoginState.LogUserIn)

                                  .On(LoginStateEvent.SuccessfulLogin)          // Got the API_Key
                                  .Goto(LoginState.SuccessfulLogin)

                                  .On(LoginStateEvent.LoginFailure)             // Failed LoginUserIn call
                                  .Goto(LoginState.Welcome)

                                  .On(LoginStateEvent.ForgotPassword)           // Just wants to reset their password
                                  .Goto(LoginState.ForgotPassword)

                                  .On(NTAStateEnums.StateEvent.PreviousState)   // Did not have to require login or registration, so go to previous state
                                  .Execute(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(PreviousStateMachine);  // Finish off the parent transition
                                  })

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.Password)

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            // the user registered externally state machine
            stateMachineDefBuilder.In(LoginState.UserRegisteredExternally)
                                  .ExecuteOnEntry<ExternalRegistrationStateMachine.RegistrationStateEvent?>((ExternalRegistrationStateMachine.RegistrationStateEvent? sendEvent) =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          SubMachine = externalRegStateMachine;
                                          SubMachine.StartMachine(sendEvent);   // send in a starting event
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)

                                  .On(LoginStateEvent.ActivateUser)         // Info from Login API is that the user still doesn't exist
                                  .Execute(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(PreviousStateMachine);  // Finish off the parent transition
                                  })

                                  .On(LoginStateEvent.QuickRegister)        // A corrected email is a Service User
                                  .Goto(LoginState.UserRegisteredExternally)

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.Password);               // Done registering, go login

            // login user state machine
            stateMachineDefBuilder.In(LoginState.LogUserIn)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnLogUserIn?.Invoke(this, null);
                                      });
                                  })

                                  .On(LoginStateEvent.SuccessfulLogin)  // Got the API_Key
                                  .Goto(LoginState.SuccessfulLogin)

                                  .On(LoginStateEvent.ReAttemptLogin)   // Needed a pass, or had network failure try again
                                  .Goto(LoginState.LogUserIn)

                                  .On(LoginStateEvent.ApiFailure)       // SERIOUS ERROR
                                  .Execute(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(PreviousStateMachine);  // Finish off the parent transition
                                  })

                                  .On(LoginStateEvent.LoginFailure)
                                  .Goto(LoginState.Welcome)

                                  .On(LoginStateEvent.RequirePassword)
                                  .Goto(LoginState.Password)

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            // the login password state machine
            stateMachineDefBuilder.In(LoginState.Password)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnPassword?.Invoke(this, null);
                                      });
                                  })
                                  .On(LoginStateEvent.LoginUser)
                                  .Goto(LoginState.LogUserIn)

                                  .On(LoginStateEvent.SuccessfulLogin)
                                  .Goto(LoginState.SuccessfulLogin)

                                  .On(LoginStateEvent.LoginFailure)
                                  .Goto(LoginState.Welcome)

                                  .On(LoginStateEvent.ForgotPassword)
                                  .Goto(LoginState.ForgotPassword)

                                  .On(NTAStateEnums.StateEvent.PreviousState)
                                  .Goto(LoginState.Welcome)

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.LogUserIn)

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            // successful login state machine
            stateMachineDefBuilder.In(LoginState.SuccessfulLogin)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnSuccessfulLogin?.Invoke(this, null);
                                      });
                                  })

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)

                                  .On(LoginStateEvent.ResetPass)
                                  .Goto(LoginState.ResetPassword)

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.DualTasks);

            // forgot password state machine -- used if the user has previously registered with BranelinAPI
            stateMachineDefBuilder.In(LoginState.ForgotPassword)
                                  .ExecuteOnEntry(() =>
                                  {
                                      SubMachine = forgotPassStateMachine;
                                      SubMachine.StartMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  })

                                  .On(LoginStateEvent.ResetPass)
                                  .Goto(LoginState.ResetPassword)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.Welcome)
                                  .Execute(() =>
                                    {
                                        SubMachine.StopMachine();
                                    });

            // reset password state machine -- used if the user has entered their registration code from BranelinAPI
            stateMachineDefBuilder.In(LoginState.ResetPassword)
                                  .ExecuteOnEntry(() =>
                                  {
                                      SubMachine = resetPassStateMachine;
                                      SubMachine.StartMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.Welcome)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  });

            // this replaces the onboarding state machine -- which was essentially just a FlipView
            stateMachineDefBuilder.In(LoginState.DualTasks)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnDualTasks?.Invoke(this, null);
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.CheckNewInstall);

            // here we're going to check for new install info and/or check-in date-time info to update appSetting properties
            stateMachineDefBuilder.In(LoginState.CheckNewInstall)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnCheckNewInstall?.Invoke(this, null);
                                      });
                                  })

                                  .On(LoginStateEvent.TandCEvent)
                                  .Goto(LoginState.TandC)

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.UpdateStateMachine);

            // if a new terms and conditions was issued, then we'll display a screen allowing the user to opt in/out
            stateMachineDefBuilder.In(LoginState.TandC)
                                  .ExecuteOnEntry(() =>
                                  {
                                      OnTandCState?.Invoke(this, null);
                                      SubMachine = tandCStateMachine;
                                      SubMachine.StartMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.ReLogin)
                                  .Goto(LoginState.Welcome)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  })

                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(LoginState.CheckNewInstall)
                                  .Execute(() =>
                                  {
                                      SubMachine.StopMachine();
                                  });

            // here we're going to check for updates & update the state machine dependent on the version of the app that was just downloaded
            stateMachineDefBuilder.In(LoginState.UpdateStateMachine)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnUpdateStateMachine?.Invoke(this, null);
                                      });
                                  })

                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState)

                                  .On(LoginStateEvent.Done)
                                  .Goto(LoginState.Done)

                                  .On(LoginStateEvent.RefreshMe)
                                  .Goto(LoginState.UpdateStateMachine)

                                  .On(NTAStateEnums.StateEvent.ReLogin)
                                  .Goto(LoginState.Welcome)

                                  .On(NTAStateEnums.StateEvent.NextState)

                                  .On(NTAStateEnums.StateEvent.NextStateMachine)    // we're done with the login, go to our next machine
                                  .Goto(LoginState.NextStateMachine);

            // the next state machine has the ability to override the next state machine process
            stateMachineDefBuilder.In(LoginState.NextStateMachine)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnNextStateMachine?.Invoke(this, null);
                                      });

                                      NextStateMachine();
                                  })
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            // done is just to set the state machine on a new start
            stateMachineDefBuilder.In(LoginState.Done)
                                  .ExecuteOnEntry(() =>
                                  {
                                      xamarin.BeginInvokeOnMainThread(() =>
                                      {
                                          OnDoneState?.Invoke(this, null);
                                      });
                                  })
                                  .On(NTAStateEnums.StateEvent.NextState)
                                  .Goto(NTAStateEnums.State.InitialState)
                                  .On(NTAStateEnums.StateEvent.InitialState)
                                  .Goto(NTAStateEnums.State.InitialState);

            stateMachineDefBuilder.WithInitialState(NTAStateEnums.State.InitialState);
            var stateMachineDefinition = stateMachineDefBuilder.Build();
            
            // create the passive state machine -- which implements all the states
            SubMachineStates = stateMachineDefinition.CreatePassiveStateMachine($"{nameof(LoginStateMachine)}");
        }
    }
}
