using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using RenneDex.Droid;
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
            _ = Phone.Api;
            Phone.Fresh();

            Activity.Launch<MainActivity>(new Intent(Intent.ActionMain));
            for (var i = 0; i < 40 && !(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is WelcomeToBranelinView); i++)
            {
                Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(100));
                Thread.Sleep(25);
            }

            Assert.IsType<WelcomeToBranelinView>(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Last());
        }
    }
}
