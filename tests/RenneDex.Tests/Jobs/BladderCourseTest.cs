using System;
using System.Linq;
using RenneDex.AndroidHost;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using RenneDex.Views.Bladder;
using Xunit;

namespace RenneDex.Tests.Jobs
{
    // The bladder program from the phone: the link to it opens the initial assessment for a new member; its answers
    // go to the server, which scores them; the bladder home then offers the first course, whose lessons and quiz the
    // member works through (one lesson of custom steps), retaking the quiz from the course hub, and the home shows the
    // progress they made; the course's challenge and its check-in two days later complete it, and its quiz is retaken from
    // the completed courses; the first-time instructions for the anatomy chosen come before a whole pelvic floor session, its
    // practice feedback and the bladder commitment, whose check-up two weeks later eases it; three days after the
    // assessment, a member yet to train is prompted to.
    [Collection(PhoneCollection.Name)]
    public class BladderCourseTest
    {
        private const string BladderLink = "https://my.balanceapp.example/InApp/deeplink?id=LaunchBladder";

        [Fact]
        public void AssessedMemberWorksThroughACourseAndItsChallengeCompletesIt()
        {
            var (phone, email) = SignInToBladder();

            TakeInitialAssessment(phone);

            var assessment = Assert.Single(Phone.Api.Store.FindByEmail(email).BladderAssessments);
            Assert.Equal((true, 1 + 2 + 0 + 1), (assessment.Initial, assessment.Score));   // Sometimes, Often, Never, bothered
            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());
            Assert.Contains("Hydration", phone.Screen());
            Assert.Contains("0% complete", phone.Screen());
            Assert.Contains("Resources talk to doctor", phone.Screen());
            phone.Tap("Education explore tips");
            Assert.Contains("Keep a bottle handy", phone.Screen());
            phone.Tap("#1");

            TakeLessonsAndQuiz(phone);
            Assert.Contains("9/10", phone.Screen());
            phone.Tap("Done");
            Assert.IsType<EducationCourseHubView>(ScreenReader.FrontPage());
            phone.Tap("Activity quiz");       // done: a tap retakes it
            Assert.IsType<QuizRetakePrimerView>(ScreenReader.FrontPage());
            phone.Tap("Try again");
            Assert.Contains("Step 1 of 10", phone.Screen());

            // The member opens the program again: three lessons and the quiz are four of the course's five parts.
            phone = ReopenBladder();
            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());
            Assert.Contains("80% complete", phone.Screen());
            phone.Tap("Hydration");
            phone.Tap("Activity challenge");
            phone.Tap("Yes");
            phone.Tap("Continue");
            phone.Tap("Done");
            Assert.Contains("Activity challenge post locked", phone.Screen());

            // Two days on (49 hours), the member opens the program again and checks in.
            phone.Wait(TimeSpan.FromHours(49));
            phone = ReopenBladder();
            phone.Tap("Hydration");
            phone.Tap("Activity challenge post");
            phone.Tap("Continue");
            phone.Tap("Check in better");
            phone.Tap("Continue");
            Assert.Contains("Great! Keep drinking steadily", phone.Screen());
            phone.Tap("Continue");

            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());
            Assert.Contains("Education all courses complete", phone.Screen());
            phone.Tap("Education view completed");
            Assert.IsType<CompletedCoursesView>(ScreenReader.FrontPage());
            Assert.Contains("Hydration", phone.Screen());


            // The back arrows: the completed courses to the bladder home, the home to the launchpad, as after the program's own tile.
            phone.Tap("#1");
            phone.Tap("#1");
            Assert.IsType<LaunchpadView>(ScreenReader.FrontPage());

            // Three days after the assessment, with no pelvic floor session yet, the program's tile opens a home that prompts to train.
            phone.Wait(TimeSpan.FromDays(1));
            phone.Tap("Continue");
            Assert.Contains("Education training prompt", phone.Screen());

            // A course redone from the completed ones: its quiz is retaken under the course's own title.
            foreach (var step in new[] { "Education view completed", "Hydration", "Activities", "Activity quiz", "Try again" })
            {
                phone.Tap(step);
            }
            Assert.Contains("HydrationEducation quiz", phone.Screen());
            Assert.Contains("Step 1 of 10", phone.Screen());
        }

        [Fact]
        public void FirstTimeInstructionsForTheAnatomyChosenComeBeforeAWholePelvicFloorSession()
        {
            var (phone, email) = SignInToBladder();
            TakeInitialAssessment(phone, "Male");
            phone.Tap("Training");
            phone.Tap("Training tab start");
            Assert.IsType<FirstTrainingInstructionsView>(ScreenReader.FrontPage());
            phone.Tap("Continue");
            Assert.Contains("First time instructions step 1 male", phone.Screen());
            for (var step = 1; step < 5; step++)
            {
                phone.Tap("Continue");
            }
            Assert.Contains("First time instructions step 5", phone.Screen());
            phone.Tap("Yes");                 // felt the pelvic floor
            phone.Tap("Continue");
            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());

            phone.Tap("Training tab start");
            Assert.IsType<PelvicTrainingPrimerView>(ScreenReader.FrontPage());

            // Ten squeezes: each animation up and down runs on the phone's clock, the holds between them on real time.
            phone.Tap("Continue");
            phone.Tap("Begin");
            for (var wait = 0; wait < 120 && ScreenReader.FrontPage() is PelvicTrainingView; wait++)
            {
                phone.Wait(TimeSpan.FromSeconds(1));
            }
            Assert.IsType<RenneDex.Views.Onboarding.PracticeFeedbackView>(ScreenReader.FrontPage());
            phone.Tap("Continue");            // just right
            phone.Tap("Continue");            // got it
            Assert.IsType<BladderCommitmentView>(ScreenReader.FrontPage());
            phone.Tap("#3");                  // Fast track
            phone.Tap("Continue");
            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());
            Assert.Contains("My commitments", phone.Screen());

            var user = Phone.Api.Store.FindByEmail(email);
            Assert.Single(Assert.Single(user.Sessions, s => s.Program == "Bladder").Feedback);
            Assert.Equal(5, user.SettingInt("BladderTrainingCommitment"));

            // Two weeks without training: the program's tile opens the commitment's check-up, whose Yes eases it.
            phone.Tap("#1");
            phone.Wait(TimeSpan.FromDays(14));
            phone.Tap("Continue");
            Assert.IsType<RenneDex.Views.Training.CommitmentStatusUpdateView>(ScreenReader.FrontPage());
            phone.Tap("Yes");
            Assert.IsType<BladderHomeView>(ScreenReader.FrontPage());
            Assert.Contains("Keep it steady", phone.Screen());
            Assert.Equal(3, user.SettingInt("BladderTrainingCommitment"));
            phone.Tap("Edit link");
            Assert.IsType<BladderCommitmentView>(ScreenReader.FrontPage());
        }

        // A member with an account (gender given, terms accepted) signs in on a fresh phone through the link to the
        // bladder program.
        private static (PhoneSession, string) SignInToBladder()
        {
            var email = $"bo.{Guid.NewGuid():N}@example.com";
            Phone.Register(email, "Secret-123", onboarded: true);
            Phone.Fresh();
            var phone = PhoneSession.Start(port: 0, deepLink: BladderLink);
            Phone.SignIn(phone, email, "Secret-123");
            TapThrough(phone, "Next", "Next", "Done", "Next");   // the intro, the highlights and the welcome come first
            return (phone, email);
        }

        // The member opens the program again by its link on the same phone, signed in from before.
        private static PhoneSession ReopenBladder()
        {
            Phone.Fresh(Environment.GetEnvironmentVariable(Android.App.Application.DataFolderSetting));
            var phone = PhoneSession.Start(port: 0, deepLink: BladderLink);
            TapThrough(phone, "Next", "Next", "Next");           // the intro and the welcome again; the highlights were seen
            return phone;
        }

        // The link is followed once the rest of the sign-in has brought the app to the launchpad.
        private static void TapThrough(PhoneSession phone, params string[] steps)
        {
            foreach (var step in steps)
            {
                phone.Tap(step);
            }
        }

        private static void TakeInitialAssessment(PhoneSession phone, string anatomy = "Female")
        {
            Assert.IsType<BladderAssessmentView>(ScreenReader.FrontPage());
            phone.Tap("Continue");
            foreach (var answer in new[] { anatomy, "Sometimes", "Often", "Never" })
            {
                phone.Tap(answer);
                phone.Tap("Continue");
            }
            phone.Tap("No");                  // a yes/no question: no, bladder worries get in the way
            phone.Tap("Continue");            // the last page of the assessment sends it
            phone.Tap("Continue");            // and its outro leads to the bladder home
        }

        // The course on the home: its three lessons, step by step (the last of custom steps), then its quiz, with one answer wrong.
        private static void TakeLessonsAndQuiz(PhoneSession phone)
        {
            phone.Tap("Hydration");
            phone.Tap("Activities");          // the quiz stays locked until the lessons are done: none of it answered
            Assert.Contains("Activity quiz description: 0 10", phone.Screen());
            phone.Tap("Lessons");
            phone.Tap("Why water matters");
            Assert.Contains("Step 1 of 2", phone.Screen());
            phone.Tap("Continue");
            phone.Tap("Done");
            phone.Tap("Timing your drinks");
            phone.Tap("Continue");
            phone.Tap("Done");
            phone.Tap("Check yourself");
            Assert.Contains("Urine check", phone.Screen());
            phone.Tap("Continue");
            phone.Tap("Coffee");              // irritants: not all of them
            phone.Tap("Submit");
            Assert.Contains("Not quite", phone.Screen());
            phone.Tap("Continue");
            phone.Tap("Improve sleep check option 2");
            phone.Tap("Done");
            Assert.Contains("Improve sleep great", phone.Screen());
            phone.Tap("Done");
            phone.Tap("Activity quiz");
            phone.Tap("Continue");
            var answers = new[]
            {
                "Six to eight", "Drinking too much", "In the two hours before bed", "Water", "Before late afternoon",
                "No, a late sign", "A bottle within reach", "Make it dark and strong", "No, it can irritate the bladder", "Evenly through the day"
            };
            foreach (var answer in answers)
            {
                phone.Tap(answer);
                phone.Tap("Submit");
                phone.Tap(answer == answers.Last() ? "Done" : "Next");
            }
        }
    }
}
