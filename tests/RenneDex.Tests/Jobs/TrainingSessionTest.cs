using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RenneDex.AndroidHost;
using RenneDex.DataAccess.Enums;
using RenneDex.Repositories;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using RenneDex.Views.DualTaskViews;
using RenneDex.Views.Onboarding;
using RenneDex.Views.STEADIPlus;
using RenneDex.Views.Training;
using RenneDex.Views.Training.Checkins.SitToStand;
using RenneDex.Views.Training.Onboarding;
using Xunit;

namespace RenneDex.Tests.Jobs
{
    // Balance training from the phone: a new member takes the balance assessment, reads how it works in the intro and
    // does the first day's session as its practice round: a check-in, two games picked by category (a quiz, the digit
    // memory game), a single-screen exercise and a survey, each posted to the server; then the full session (the game
    // the practice round unlocked offered, name-the-sport played); the feedback after it closes the session, a commitment
    // is made, and the home then shows the level the feedback raised, the day's sessions done and the check-in's record.
    // Two weeks on, the commitment's check-up is answered and the home offers training day 2.
    // The exercises run on their own timers, as on a phone.
    [Collection(PhoneCollection.Name)]
    public class TrainingSessionTest
    {
        [Fact]
        public void FirstSessionOfSeveralExercisesAndItsFeedbackShowOnTheHome()
        {
            var email = $"tr.{Guid.NewGuid():N}@example.com";
            Phone.Register(email, "Secret-123", onboarded: true);
            Phone.Fresh();
            // The member comes through the link to the balance program, which opens it as its tile on the launchpad would.
            var phone = PhoneSession.Start(port: 0, deepLink: "https://my.balanceapp.example/InApp/deeplink?id=LaunchBalance");
            Phone.SignIn(phone, email, "Secret-123");
            foreach (var step in new[] { "Next", "Next", "Done", "Next", "Continue" })
            {
                phone.Tap(step);
            }
            for (var question = 0; question < 11; question++)
            {
                phone.Tap("No");
            }
            phone.Tap("Q 13 a 1");
            phone.Tap("Continue");
            phone.Tap("Next");            // the plan: level 1
            Assert.IsType<IntroToBranelinView>(ScreenReader.FrontPage());
            phone.Tap("Start");           // how it works, its three pages, then the practice round
            foreach (var page in new[] { "Page 1", "Page 2", "Page 3", "Start" })
            {
                phone.Tap(page);
            }
            phone.Tap("Next");            // let's begin
            phone.Tap("Ok");              // the sit-to-stand check-in, for its 30 s
            phone.Tap("Next");
            phone.Tap("Start");
            PlayUntil<SitToStandEntryView>(phone);
            phone.Type("Entry instructions", "12");
            phone.Tap("Entry continue");
            Assert.Contains("12 stands", phone.Screen());
            phone.Tap("Checkin progress next");
            phone.Tap("Next");

            Assert.IsType<CategoryView>(ScreenReader.FrontPage());
            // category, game, its preview, and the digit game's tutorial
            foreach (var taps in new[] { new[] { "Trivia", "Quick math", "Next" }, new[] { "Memory", "Digits", "Next", "Game start" } })
            {
                phone.Tap(taps[0]);
                // game scarcity: games not played yet read New; Simon stays locked until a session is completed
                Assert.Contains(taps[0] == "Memory" ? "Locked" : "Game picker new", phone.Screen());
                foreach (var tap in taps.Skip(1))
                {
                    phone.Tap(tap);
                }
                PlayUntil<ExerciseCompleteView>(phone);
                Assert.Contains(taps[1], phone.Screen());
                phone.Tap("Next exercise");
            }
            phone.Tap("Next");            // march in place
            Assert.IsType<SingleScreenView>(ScreenReader.FrontPage());
            PlayUntil<STEADIPlusIntroView>(phone);
            phone.Tap("Next");
            for (var question = 0; question < 3; question++)
            {
                phone.Tap("No");
            }
            phone.Tap("Next");
            phone.Tap("Next");            // well done
            Assert.IsType<Day1CompleteView>(ScreenReader.FrontPage());

            // the full session: the practice round, closed as quit, counts as completed, so Simon is unlocked;
            // name-the-sport is played in its stead
            phone.Tap("Full session");
            phone.Tap("Next");            // welcome back
            foreach (var tap in new[] { "Trivia", "Quick math", "Next" })
            {
                phone.Tap(tap);
            }
            PlayUntil<ExerciseCompleteView>(phone);
            phone.Tap("Next exercise");
            if (ScreenReader.FrontPage() is BlurbPopupView)
            {
                phone.Tap("Next");        // a new high score, when the quiz went better than in the practice round
            }
            phone.Tap("Memory");
            Assert.Contains("Simon", phone.Screen());
            Assert.DoesNotContain("Locked", phone.Screen());
            foreach (var tap in new[] { "#1", "Images", "Name the sport", "Next" })
            {
                phone.Tap(tap);
            }
            PlayUntil<ExerciseCompleteView>(phone);
            phone.Tap("Next exercise");
            phone.Tap("Next");            // march in place
            PlayUntil<BlurbPopupView>(phone);
            phone.Tap("Next");            // well done
            // the level the feedback offers is accepted; the pain is one knee's, its spots shown once its
            // area is ticked
            foreach (var tap in new[] { "Too Easy", "Yes", "Next", "Mild" })
            {
                phone.Tap(tap);
            }
            Assert.DoesNotContain("Left knee", phone.Screen());
            foreach (var tap in new[] { "Pain picker legs", "Pain picker knee", "Left knee", "Pain picker ok", "Pain picker ok" })
            {
                phone.Tap(tap);
            }
            foreach (var tap in new[] { "Next", "Next", "Continue", "Save" })
            {
                phone.Tap(tap);           // thanks, the celebration, then the recommended commitment
            }
            Assert.IsType<Branelin9HomeScreenView>(ScreenReader.FrontPage());
            // the home is built once the session is closed: the accepted level, and the day's two sessions done
            Assert.Contains("[Level 2]", phone.Screen());
            Assert.Contains("Done for today", phone.Screen());
            phone.Tap("Progress");
            Assert.Contains("Personal record\n  12", phone.Screen());
            // The countdown setting from the home's menu: its radio option runs the page's command too.
            phone.Tap("#1");
            phone.Tap("Settings countdown");
            phone.Tap("3");
            Assert.Contains("Countdown selected: 3", phone.Screen());

            var user = Phone.Api.Store.FindByEmail(email);
            var sessions = user.Sessions.Where(s => s.Program == "Balance" && s.Session.Exercises.Count > 0).ToList();
            Assert.Equal(new ClosureDisposition?[] { ClosureDisposition.Quit, ClosureDisposition.TrainingComplete }, sessions.Select(s => s.Session.ClosureDisposition));
            Assert.Equal(new[] { "mathTrivia_2", "game_digit", "SS_march", "mathTrivia_2", "image_nameTheSport", "SS_march" },
                         sessions.SelectMany(s => s.Session.Exercises).Select(e => e.CognitiveCode));
            Assert.Equal("ME_001_X", Assert.Single(user.CheckIns).CheckInCode);
            Assert.Single(user.Surveys);
            Assert.True(Assert.Single(sessions[1].Feedback).PainFeedback.PainKneeLeft);
            // the previews fetched the exercises' animations the phone lacked and kept them, frames of path data
            var animation = Task.Run(() => AutoFacResolver.Resolve<BranelinRepository>().GetAnimationAsync("BAL_002")).GetAwaiter().GetResult();
            Assert.StartsWith("[\"M", animation?.Animation);

            // two weeks on, the weekly check-up names the commitment and the lighter one it proposes; the
            // answer shows on the home at once, which offers training day 2's Train
            phone.EndProcess();
            phone.Wait(TimeSpan.FromDays(14));
            phone.TapAppIcon();
            phone.Tap("Next");            // this week's summary
            Assert.Matches("Keep it steady(.|\n)*Take it easy", phone.Screen());
            phone.Tap("Yes");
            Assert.IsType<Branelin9HomeScreenView>(ScreenReader.FrontPage());
            Assert.Contains("Take it easy", phone.Screen());
            Assert.DoesNotContain("Keep it steady", phone.Screen());
            Assert.Contains("[Train]", phone.Screen());
        }

        // Lets the exercise run on its timer until the page comes; once the time is up, it answers what the game still
        // asks (the first answer or blank square shown) or goes on.
        private static void PlayUntil<TPage>(PhoneSession phone)
        {
            var clock = Stopwatch.StartNew();
            while (!(ScreenReader.FrontPage() is TPage) && clock.Elapsed < TimeSpan.FromMinutes(1))
            {
                var screen = phone.Screen();
                var answer = Regex.Match(screen, @"^  \[(?<a>#\d+)\] \[\] at row |^  \[(?!Stop\])(?<a>[^#\]]+)\]$", RegexOptions.Multiline);
                if (answer.Success && screen.Contains(":0\n"))
                {
                    phone.Tap(answer.Groups["a"].Value);
                }
                Thread.Sleep(500);
                phone.Wait(TimeSpan.Zero);
            }
            Assert.IsType<TPage>(ScreenReader.FrontPage());
        }
    }
}
