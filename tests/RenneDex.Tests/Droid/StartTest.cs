using RenneDex.AndroidHost;
using RenneDex.AppTracking;
using RenneDex.DeviceInterface;
using RenneDex.Views;
using Xamarin.Forms;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The OS starts the launcher activity: MainActivity builds the container, starts Forms and loads the app, whose
    // start-up flow checks the app's version with the API and lands on the sign-in screen. Each service RenneDex fetches
    // through DependencyService then has the head's implementation.
    [Collection(PhoneCollection.Name)]
    public class StartTest
    {
        [Fact]
        public void LauncherShowsTheSignInScreenWithThePlatformServicesRegistered()
        {
            Phone.Fresh();

            var phone = PhoneSession.Start(port: 0);

            Assert.IsType<WelcomeToBranelinView>(ScreenReader.FrontPage());
            Assert.Contains("[Login]", phone.Screen());
            var fetched = new[]
            {
                typeof(ICleverTapService), typeof(INotificationPermissionService), typeof(IDebugService), typeof(IDeviceSound),
                typeof(ILocalNotifications), typeof(Plugin.LocalNotifications.Abstractions.ILocalNotifications), typeof(ILocaleService),
                typeof(IQuitService), typeof(IRudderStackService), typeof(ISoundService), typeof(IStatusBar)
            };
            Assert.All(fetched, type => Assert.NotNull(typeof(DependencyService).GetMethod(nameof(DependencyService.Get))
                .MakeGenericMethod(type).Invoke(null, new object[] { DependencyFetchTarget.GlobalInstance })));
        }
    }
}
