using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json.Linq;
using RenneDex.CloudApi;
using RenneDex.Droid;
using RenneDex.ViewModels;
using RenneDex.Views;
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
        // user allowed notifications. Given a data folder, the app's files and settings live there.
        public static Application Fresh(string dataFolder = null)
        {
            Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
            var app = Application.Reset(dataFolder);
            app.GrantedPermissions.Add(Android.Manifest.Permission.PostNotifications);
            app.NotificationManager.CreateNotificationChannel(new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High));
            return app;
        }

        // The API stand-in, started once for the test run on a free port, and the phone's network pointed at it.
        private static readonly Lazy<CloudApiServer> server = new Lazy<CloudApiServer>(() =>
        {
            var started = Task.Run(() => CloudApiServer.StartAsync(0)).GetAwaiter().GetResult();
            FlurlLoopback.Redirect(started.Port);
            return started;
        });

        public static CloudApiServer Api => server.Value;

        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "RenneDex.Tests", Guid.NewGuid().ToString("N"));

        public static Xamarin.Forms.Page CurrentPage => Xamarin.Forms.Application.Current?.MainPage?.Navigation.NavigationStack.LastOrDefault();

        // Lets the phone run (main loop, timers, the server's answers) until the condition holds or 30 s pass.
        public static void RunUntil(Func<bool> done)
        {
            var limit = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && limit.Elapsed < TimeSpan.FromSeconds(30))
            {
                Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(100));
                Thread.Sleep(25);
            }
        }

        // The OS starts the launcher activity; the app runs until it shows a page of the type given.
        public static MainActivity Launch<TPage>()
        {
            var activity = Activity.Launch<MainActivity>(new Intent(Intent.ActionMain));
            RunUntil(() => CurrentPage is TPage);
            return activity;
        }

        // The user signs in on the sign-in screen (e-mail, Next, password, Next); the app runs its sign-in flow until it
        // leaves the blank page it shows meanwhile.
        public static void SignIn(string email, string password)
        {
            var welcome = (WelcomeToBranelinViewModel)CurrentPage.BindingContext;
            RunUntil(() => welcome.Locations.Count > 0);
            welcome.EmailText = email;
            welcome.NextCommand.Execute(null);
            RunUntil(() => welcome.PasswordInputVisible);
            welcome.PasswordText = password;
            welcome.NextCommand.Execute(null);
            RunUntil(() => !(CurrentPage is WelcomeToBranelinView || CurrentPage is BlankBackgroundView));
        }

        // An account on the API stand-in, made through its routes as a company's member makes one (eligibility by
        // company, activation, password), with the user settings given.
        public static void Register(string email, string password, string userSettingsJson = null) => Task.Run(async () =>
        {
            using var http = new HttpClient { BaseAddress = new Uri(Api.BaseAddress) };
            var check = await http.PutAsync($"EligibilityFlow/EligibilityCheck?email={email}&firstName=Ann&lastName=Lee&dateOfBirth=1950-01-01&companyName=northwind-health", null);
            var reference = (string)JObject.Parse(await check.Content.ReadAsStringAsync())["reference"];
            var token = (string)JObject.Parse(await http.GetStringAsync($"User/token?pin={reference}"))["access_token"];
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            (await http.PostAsync($"Me?updateUserAccountRequest.password={password}&updateUserAccountRequest.confirmPassword={password}", null)).EnsureSuccessStatusCode();
            if (userSettingsJson != null)
            {
                (await http.PutAsync("Me/Settings", new StringContent(userSettingsJson, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
        }).GetAwaiter().GetResult();
    }
}
