using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Newtonsoft.Json.Linq;
using RenneDex.AndroidHost;
using RenneDex.CloudApi;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The Android head's tests share the one phone the stand-in plays, so they run one at a time.
    [CollectionDefinition(Name)]
    public class PhoneCollection
    {
        public const string Name = "Phone";
    }

    public static class Phone
    {
        // A freshly set-up Android 13 phone on which the app was started once before: its channel exists and the
        // user allowed notifications. Its data folder is a new one, unless one is given (the same phone started again).
        public static Application Fresh(string dataFolder = null)
        {
            Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
            var app = Application.Reset(dataFolder ?? Path.Combine(Path.GetTempPath(), "RenneDex.Tests", Guid.NewGuid().ToString("N")));
            app.GrantedPermissions.Add(Android.Manifest.Permission.PostNotifications);
            app.NotificationManager.CreateNotificationChannel(new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High));
            return app;
        }

        // The user signs in on the welcome screen: the username, Login, then the password (the keyboard's done key signs in).
        public static void SignIn(PhoneSession phone, string email, string password)
        {
            phone.Type("Branelin username", email);
            phone.Tap("Login");
            phone.Type("Password", password);
        }

        // The API stand-in, started once for the test run on a free port, with the phone's network pointed at it.
        public static CloudApiServer Api => PhoneSession.StartServer(0);

        // An account on the API stand-in, made through its routes as a company's member makes one (eligibility by
        // company, activation, password), with the user settings given; onboarded: also what the registration forms post (gender, terms accepted).
        public static void Register(string email, string password, string userSettingsJson = null, bool onboarded = false) => Task.Run(async () =>
        {
            using var http = new HttpClient { BaseAddress = new Uri(Api.BaseAddress) };
            var check = await http.PutAsync($"EligibilityFlow/EligibilityCheck?email={email}&firstName=Ann&lastName=Lee&dateOfBirth=1950-01-01&companyName=northwind-health", null);
            var reference = (string)JObject.Parse(await check.Content.ReadAsStringAsync())["reference"];
            var token = (string)JObject.Parse(await http.GetStringAsync($"User/token?pin={reference}"))["access_token"];
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            (await http.PostAsync($"Me?updateUserAccountRequest.password={password}&updateUserAccountRequest.confirmPassword={password}", null)).EnsureSuccessStatusCode();
            if (onboarded)
            {
                (await http.PostAsync("Me", new StringContent(@"{ ""gender"": 2 }", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                (await http.PostAsync("TermsAndConditions/AcceptLatest", null)).EnsureSuccessStatusCode();
            }

            if (userSettingsJson != null)
            {
                (await http.PutAsync("Me/Settings", new StringContent(userSettingsJson, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
        }).GetAwaiter().GetResult();
    }
}
