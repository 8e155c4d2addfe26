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
using RenneDex.Views.Login;
using RenneDex.Views.Menu;
using RenneDex.Views.Registration;
using RenneDex.Views.Training.Onboarding;
using Xamarin.Forms;
using Xunit;

namespace RenneDex.Tests.Jobs
{
    // These jobs run on the app's own screens against the API stand-in: sign-up (pre-registered member, company
    // and New Zealand paths; a preliminary member refused), sign-in with a wrong then the right password and new terms,
    // then log out and another account, forgot password, account deletion; the notifications left after a sign-up.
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

        // The language step (App.MultiLanguageEnabled is on), then the general info.
        private static void FinishRegistration(PhoneSession phone, bool reminders = true)
        {
            Assert.IsType<LanguageView>(ScreenReader.FrontPage());
            phone.Tap("Login");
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

        private static void LongForm(PhoneSession phone, string firstName, string lastName, string zipCode, string dateOfBirth)
        {
            phone.Type("First name 2*", firstName);
            phone.Type("Last name 2*", lastName);
            if (zipCode != null)
            {
                phone.Type("Zip code 2*", zipCode);
            }
            phone.Pick("Date of birth*", dateOfBirth);
            phone.Tap("Registration continue");
        }

        [Fact]
        public void PreRegisteredMemberSignsUpAndIsSignedIn()
        {
            // The first home's message links its tips in a second paragraph.
            var welcome = Phone.Api.Store.Seed.Blurbs["home_first"];
            var text = welcome.Text;
            welcome.Text = text + "\n\nRead the [tips](https://www.example.org/tips) first.";
            try
            {
                var phone = NewPhone();

                // A slip in the address, corrected on the confirm screen; then no reminders.
                phone.Type("Branelin username", "pat.membr@example.com");
                phone.Tap("Login");
                phone.Type("Confirm email email", "pat.member@example.com");
                phone.Tap("Confirm email next");
                FinishRegistration(phone, reminders: false);

                Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());
                Assert.Null(Phone.Api.Store.FindByEmail("pat.membr@example.com"));
                var user = Phone.Api.Store.FindByEmail("pat.member@example.com");
                Assert.True(user.TandCAccepted);
                Assert.Equal(1, user.Gender);

                // A tap on the message opens the tips.
                foreach (var tap in new[] { "Next", "Next", "Done", "tips" })
                {
                    phone.Tap(tap);
                }
                Assert.Contains("<web page https://www.example.org/tips>", phone.Screen());
            }
            finally
            {
                welcome.Text = text;
            }
        }

        [Fact]
        public void NewUserSignsUpThroughTheirCompany()
        {
            var phone = NewPhone();

            phone.Type("Branelin username", "sam.new@example.com");
            phone.Tap("Login");
            phone.Tap("Confirm email next");
            LongForm(phone, "Sam", "New", "10001", "1960-03-02");
            phone.Tap("Northwind Health");
            phone.Tap("Registration continue");
            FinishRegistration(phone);

            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());
            Assert.Equal("northwind-health", Phone.Api.Store.FindByEmail("sam.new@example.com").CompanyName);

            // After the sign-up's reminder step, the notifications from the menu are left by their back arrow.
            foreach (var text in new[] { "Next", "Next", "Done", "Next", "#1", "Notifications bar", "#1" })
            {
                phone.Tap(text);
            }
            Assert.IsType<MainMenuView>(ScreenReader.FrontPage());
        }

        // A member from another phone (seeded with a password) whose latest terms are not yet accepted is asked for them.
        [Fact]
        public void WrongPasswordIsRefusedThenTheRightOneSignsIn()
        {
            var cal = Account("cal.signin@example.com", "Secret123!");
            cal.TandCAccepted = false;
            var phone = NewPhone();

            Phone.SignIn(phone, "robin.returning@example.com", "wrong-one");
            Assert.Contains("We could not authenticate", phone.Screen());

            phone.Tap("Cancel");
            phone.Tap("Login");
            phone.Type("Password", "Steady-2024");
            Assert.IsType<TandCView>(ScreenReader.FrontPage());
            phone.Tap("I Agree...");

            Assert.IsType<Day1IntroView>(ScreenReader.FrontPage());
            Assert.True(Phone.Api.Store.FindByEmail("robin.returning@example.com").TandCAccepted);

            // Spanish from the menu: the app signs in again and speaks Spanish, until English is chosen again.
            foreach (var text in new[] { "Next", "Next", "Done", "Next", "#1", "Change language", "Spanish", "Guardar", "Aceptar", "Next" })
            {
                phone.Tap(text);
            }
            Assert.Contains("Bienvenido: Robin", phone.Screen());
            foreach (var text in new[] { "#1", "Cambiar idioma", "English", "Save", "Ok", "Next" })
            {
                phone.Tap(text);
            }
            Assert.Contains("Welcome: Robin", phone.Screen());

            // Log out from the launchpad's menu: Login asks for the password again, and the next account gets its own terms.
            foreach (var text in new[] { "#1", "Logout", "Login" })
            {
                phone.Tap(text);
            }
            Assert.Contains("Forgot password", phone.Screen());
            phone.Tap("#1");   // the back arrow, to the username
            Phone.SignIn(phone, cal.Email, "Secret123!");
            Assert.IsType<TandCView>(ScreenReader.FrontPage());
            Assert.Equal(cal.Email, AutoFacResolver.Resolve<IDataCache>().Me.Account.Email);
        }

        // A member matched by e-mail only confirms the date of birth; another one leads to the long form, where the
        // company serving the zip code refuses someone below its minimum age.
        [Fact]
        public void PreliminaryMemberGivingAnotherBirthDateIsSentToTheLongFormAndRefusedThere()
        {
            var phone = NewPhone();
            phone.Type("Branelin username", "casey.early@example.com");
            phone.Tap("Login");
            Assert.IsType<QuickRegDOBView>(ScreenReader.FrontPage());
            phone.Type("MM", "09");
            phone.Type("DD", "30");
            phone.Type("YYYY", "1949");

            Assert.IsType<RegistrationLongFormView>(ScreenReader.FrontPage());
            LongForm(phone, "Casey", "Early", "98101", "1990-05-05");

            Assert.IsType<NotEligibleView>(ScreenReader.FrontPage());
            Assert.Contains("aged 60 or over", phone.Screen());
        }

        // In New Zealand the long form names ACC, whose members review its privacy policy and agree to the terms.
        [Fact]
        public void NewZealanderSignsUpWithAccThroughItsPrivacyPolicy()
        {
            var phone = NewPhone();
            phone.Pick("Where are you located?", "New Zealand");
            phone.Type("Branelin username", "kiri.new@example.com");
            phone.Tap("Login");
            phone.Tap("Confirm email next");
            LongForm(phone, "Kiri", "New", null, "1955-02-03");   // no zip code in New Zealand
            phone.Tap("Login");
            phone.Pick("Registration gender*", "Female");
            phone.Pick("Ethnicity 2*", "Prefer not to say");
            phone.Pick("Registration referral*", "My physiotherapist");
            phone.Tap("Registration continue");
            Assert.IsType<PrivacyPolicyView>(ScreenReader.FrontPage());
            phone.Tap("Registration continue");
            Assert.IsType<AgreementLinksView>(ScreenReader.FrontPage());
            phone.Tap("I Agree...");

            Assert.IsType<FinalCongratsView>(ScreenReader.FrontPage());
            var user = Phone.Api.Store.FindByEmail("kiri.new@example.com");
            Assert.Equal(("ACC", true), (user.CompanyName, user.TandCAccepted));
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

            // Refused, the notifications say that the phone's settings are needed.
            phone.Permissions("deny");
            phone.Tap("Notifications bar");
            Assert.Contains("Settings required", phone.Screen());
            phone.Tap("#1");
            phone.Permissions("grant");

            // The next visit to the notifications asks for the permission again; allowed, General shows the server's general
            // push group (on), and turning it off updates that group alone (its unlabelled switch, by number).
            phone.Tap("Notifications bar");
            Assert.DoesNotContain("Settings required", phone.Screen());
            Assert.Contains("[#4] <switch on>", phone.Screen());
            phone.Tap("#4");
            Assert.Equal(new[] { "Unsubscribed", "Subscribed", "Unsubscribed" }, user.SubscriptionGroups.Select(g => (string)g["Status"]));
            phone.Tap("#1");   // the title's back arrow

            // The share popup closes with a tap beside it.
            phone.Tap("Send to a Friend!");
            phone.TapOutside();
            Assert.IsType<MainMenuView>(ScreenReader.FrontPage());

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
