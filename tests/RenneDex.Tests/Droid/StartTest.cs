using RenneDex.AppTracking;
using RenneDex.DeviceInterface;
using RenneDex.Views;
using Xamarin.Forms;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The OS starts the launcher activity: MainActivity builds the container, starts Forms and loads the app, whose
    // start-up flow checks the app's version with the API and lands on the sign-in screen.
    [Collection(PhoneCollection.Name)]
    public class StartTest
    {
        [Fact]
        public void LauncherShowsTheSignInScreenWithThePlatformServicesRegistered()
        {
            _ = Phone.Api;
            Phone.Fresh(Phone.NewDataFolder());

            Phone.Launch<WelcomeToBranelinView>();

            Assert.IsType<WelcomeToBranelinView>(Phone.CurrentPage);
            // Each service 001 fetches through DependencyService has the head's implementation.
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
