using RenneDex.AndroidHost;
using RenneDex.Views;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The OS starts the launcher activity: MainActivity builds the container, starts Forms and loads the app, whose
    // start-up flow checks the app's version with the API and lands on the sign-in screen.
    [Collection(PhoneCollection.Name)]
    public class StartTest
    {
        [Fact]
        public void LauncherShowsTheSignInScreen()
        {
            Phone.Fresh();

            var phone = PhoneSession.Start(port: 0);

            Assert.IsType<WelcomeToBranelinView>(ScreenReader.FrontPage());
            Assert.Contains("[Login]", phone.Screen());
        }
    }
}
