using System;
using System.Linq;
using System.Threading;
using RenneDex.AndroidHost;
using RenneDex.BranelinShared;
using RenneDex.CloudApi;
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using RenneDex.Views.Menu;
using RenneDex.Views.Training.Onboarding;
using Xamarin.Forms;
using Xunit;

namespace RenneDex.Tests.Jobs
{
    // Issue 11's jobs run on the app's own screens against the API stand-in: sign-up (pre-registered member and
    // company paths), sign-in with a wrong then the right password, then log out and another account, forgot password,
    // account deletion.
    [Collection(PhoneCollection.Name)]
    public class AccountJobsTest
    {
        private static PhoneSession NewPhone()
        {
            _ = Phone.Api;
            Phone.Fresh();
            return PhoneSession.Start(port: 0);
        }

        private static UserRecord Account(string email, string password)
        {
            var user = new UserRecord
            {
                Id = Guid.NewGuid(), Email = email, Password = password, FirstName = "Lee", LastName = "Known", Gender = 2,
                DateOfBirth = new DateTime(1950, 1, 1), CompanyName = "northwind-health", TandCAccepted = true, ContactConfirmed = true
            };
            Phone.Api.Store.Users.Add(user);
            return user;
        }

        private static void FinishRegistration(PhoneSession phone, bool reminders = true)
        {
            phone.Pick("Registration gender*", "Female");
            phone.Pick("Registration referral*", "My doctor");
            phone.Tap("Registration continue");
            Assert.DoesNotContain("{0}", phone.Screen());
            phone.Tap("Registration begin");
            phone.Tap(reminders ? "Yes" : "No");
            if (reminders)
            {
                phone.Tap("Save");
            }
        }

        [Fact]
        public void PreRegisteredMemberSignsUpAndIsSignedIn()
        {
            var phone = NewPhone();

            // A slip in the address, corrected on the confirm screen; then no reminders.
            phone.Type("Branelin username", "pat.membr@example.com");
            phone.Tap("Login");
            phone.Type("Confirm email email", "pat.member@example.com");
            phone.Tap("Confirm email next");
            Assert.IsType<RenneDex.Views.Registration.GeneralInfoView>(ScreenReader.FrontPage());
            FinishRegistration(phone, reminders: false);

            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());
            Assert.Null(Phone.Api.Store.FindByEmail("pat.membr@example.com"));
            var user = Phone.Api.Store.FindByEmail("pat.member@example.com");
            Assert.True(user.TandCAccepted);
            Assert.Equal(1, user.Gender);
        }

        [Fact]
        public void NewUserSignsUpThroughTheirCompany()
        {
            var phone = NewPhone();

            phone.Type("Branelin username", "sam.new@example.com");
            phone.Tap("Login");
            phone.Tap("Confirm email next");
            phone.Type("First name 2*", "Sam");
            phone.Type("Last name 2*", "New");
            phone.Type("Zip code 2*", "10001");
            phone.Pick("Date of birth*", "1960-03-02");
            phone.Tap("Registration continue");
            phone.Tap("Northwind Health");
            phone.Tap("Registration continue");
            FinishRegistration(phone);

            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());
            Assert.Equal("northwind-health", Phone.Api.Store.FindByEmail("sam.new@example.com").CompanyName);
        }

        [Fact]
        public void WrongPasswordIsRefusedThenTheRightOneSignsIn()
        {
            Account("lee.signin@example.com", "Secret123!").TandCAccepted = false;
            var cal = Account("cal.signin@example.com", "Secret123!");
            cal.TandCAccepted = false;
            var phone = NewPhone();

            Phone.SignIn(phone, "lee.signin@example.com", "wrong-one");
            Assert.Contains("We could not authenticate", phone.Screen());

            phone.Tap("Cancel");
            phone.Tap("Login");
            phone.Type("Password", "Secret123!");
            phone.Tap("I Agree...");

            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());

            // Log out from the launchpad's menu: Login asks for the password again, and the next account gets its own terms.
            foreach (var text in new[] { "Next", "Next", "Done", "Next", "#1", "Logout", "Login" })
            {
                phone.Tap(text);
            }
            Assert.Contains("Forgot password", phone.Screen());
            phone.Tap("#1");   // the back arrow, to the username
            Phone.SignIn(phone, cal.Email, "Secret123!");
            Assert.IsType<TandCView>(ScreenReader.FrontPage());
            Assert.Equal(cal.Email, AutoFacResolver.Resolve<IDataCache>().Me.Account.Email);
        }

        [Fact]
        public void ForgottenPasswordIsResetWithTheMailedCode()
        {
            var user = Account("lee.forgot@example.com", "Secret123!");
            var phone = NewPhone();
            phone.Type("Branelin username", user.Email);
            phone.Tap("Login");

            phone.Tap("Forgot password");
            phone.Tap("Request");
            phone.Type("Forgot pass request", user.Email);
            phone.Tap("OK");
            phone.Tap("OK");
            var code = Phone.Api.Store.SignInCodes.Single(c => c.Value == user.Id).Key;
            phone.Type("6 digit verification code", code);
            phone.Type("Your password", "NewSecret9!");
            phone.Type("Your password, again", "NewSecret9!");
            phone.Tap("Save password");

            Assert.Equal("NewSecret9!", user.Password);
            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());

            // A code mailed as a link to the other site opens the new-password screen on a phone where no one is signed in.
            phone = NewPhone();
            new System.Net.Http.HttpClient().GetAsync($"{Phone.Api.BaseAddress}Auth/PasswordResetRequest?email={user.Email}").Wait();
            code = Phone.Api.Store.SignInCodes.Single(c => c.Value == user.Id).Key;
            phone.OpenLink($"https://mail.appsite.example/InApp/authcode?id={code}");
            Assert.IsType<ResetPasswordView>(ScreenReader.FrontPage());
        }

        [Fact]
        public void AccountIsDeletedFromTheMenu()
        {
            var user = Account("lee.delete@example.com", "Secret123!");
            var phone = NewPhone();
            Android.App.Application.Instance.GrantedPermissions.Clear();
            Phone.SignIn(phone, user.Email, "Secret123!");
            phone.Tap("Next");
            phone.Tap("Next");
            phone.Tap("Done");
            phone.Tap("Next");
            Assert.IsType<LaunchpadView>(ScreenReader.FrontPage());

            // What the launchpad's gear icon does (the host can't tap an icon yet).
            Looper(AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.LaunchpadSettings));
            phone.Settle();

            // The first visit to the notifications asks for the permission; allowed, General turns on (the host can't
            // toggle an unlabelled switch yet).
            phone.Tap("Notifications bar");
            Assert.DoesNotContain("Settings required", phone.Screen());
            ScreenReader.Read().Select(i => i.Element).OfType<Switch>().Single().IsToggled = true;
            phone.Settle();
            Assert.Contains("Subscribed", user.SubscriptionGroups.ToString());
            phone.Tap("#1");   // the title's back arrow

            phone.Tap("Settings account");
            phone.Tap("Settings account");
            phone.Type("DELETE", "DELETE");
            phone.Tap("Account delete delete");

            Assert.IsType<AccountDeletionConfirmedView>(ScreenReader.FrontPage());
            Assert.Null(Phone.Api.Store.FindByEmail(user.Email));
        }

        private static void Looper(System.Threading.Tasks.Task task) => Android.OS.Looper.MainLooper.RunUntil(task);
    }
}
