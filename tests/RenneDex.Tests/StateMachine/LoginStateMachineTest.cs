using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using RenneDex.StateMachine;
using RenneDex.Tests.Droid;
using Xunit;
using static RenneDex.BranelinShared.NTAStateEnums;
using static RenneDex.StateMachine.LoginStateMachine;

namespace RenneDex.Tests.StateMachine
{
    // The sign-in flow's machine as the app builds and starts it: the screens it raises follow the events fired.
    [Collection(PhoneCollection.Name)]
    public class LoginStateMachineTest
    {
        [Fact]
        public void SignInFlowRaisesItsScreensInOrderAndAFailingActionThrows()
        {
            Phone.Fresh();
            Xamarin.Forms.Forms.Init(Activity.Launch<Activity>(), null);
            new AutoFacBootstrap().Init();
            var login = AutoFacResolver.Resolve<LoginStateMachine>();
            var raised = new List<string>();
            var tandCFails = false;
            login.OnInitialState += (s, e) => raised.Add("Initial");
            login.OnBranchStateMachine += (s, e) => raised.Add("Branch");
            login.OnEmail += (s, e) => raised.Add("Welcome");
            login.OnLogUserIn += (s, e) => raised.Add("LogUserIn");
            login.OnSuccessfulLogin += (s, e) => raised.Add("SuccessfulLogin");
            login.OnDualTasks += (s, e) => raised.Add("DualTasks");
            login.OnCheckNewInstall += (s, e) => raised.Add("CheckNewInstall");
            login.OnTandCState += (s, e) =>
            {
                // Raised from inside the entry action: the event fired here waits until the entry is done.
                raised.Add("TandC");
                if (tandCFails)
                {
                    throw new InvalidOperationException("no terms");
                }
                _ = login.SubMachineStates.Fire(StateEvent.NextState);
            };
            void Fire(IComparable e) => Looper.MainLooper.RunUntil(login.SubMachineStates.Fire(e));

            login.StartMachine();   // InitialState (not declared there), NextState, then Start
            Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(10));
            Fire(StateEvent.NextState);
            Fire(LoginStateEvent.RefreshMe);        // not declared in Welcome: nothing happens
            Fire(LoginStateEvent.LoginUser);
            Fire(LoginStateEvent.ReAttemptLogin);   // LogUserIn to itself: left and entered again
            Fire(LoginStateEvent.SuccessfulLogin);
            Fire(StateEvent.NextState);
            Fire(StateEvent.NextState);
            Fire(LoginStateEvent.TandCEvent);

            Assert.Equal(new[] { "Initial", "Branch", "Welcome", "LogUserIn", "LogUserIn", "SuccessfulLogin", "DualTasks",
                                 "CheckNewInstall", "TandC", "CheckNewInstall" }, raised);

            tandCFails = true;
            var error = Assert.Throws<Exception>(() => Fire(LoginStateEvent.TandCEvent));
            Assert.Equal("Exception: CheckNewInstall:TandCEvent:", error.Message);
        }
    }
}
