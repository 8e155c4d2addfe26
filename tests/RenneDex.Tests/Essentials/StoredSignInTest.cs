using System;
using Android.App;
using Android.OS;
using RenneDex.AndroidHost;
using RenneDex.DataAccess.Services;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using Xunit;

namespace RenneDex.Tests.Essentials
{
    // The sign-in kept by one start of the app is read back by the next: the app keeps the account, encrypted with a
    // key of its own, and the server it signed in at in the phone's SecureStorage, so the next start of the app on the
    // same phone signs in by itself, where a start on another phone shows the sign-in screen. Log out leaves it signed
    // out: the next start shows the sign-in screen and Login asks for the password.
    [Collection(PhoneCollection.Name)]
    public class StoredSignInTest
    {
        [Fact]
        public void NextStartSignsInWithTheAccountTheLastOneStored()
        {
            var email = $"bea.{Guid.NewGuid():N}@example.com";
            Phone.Register(email, "Secret-123");
            Phone.Fresh();
            var phoneData = Environment.GetEnvironmentVariable(Application.DataFolderSetting);
            var phone = PhoneSession.Start(port: 0);
            phone.Type("Branelin username", email);
            phone.Tap("Login");
            phone.Type("Password", "Secret-123");   // the keyboard's done key signs in
            var signedIn = ScreenReader.FrontPage().GetType();
            Assert.NotEqual(typeof(WelcomeToBranelinView), signedIn);

            Phone.Fresh(phoneData);
            PhoneSession.Start(port: 0);

            Assert.Equal(signedIn, ScreenReader.FrontPage().GetType());
            Assert.Equal(email, AutoFacResolver.Resolve<IDataCache>().Me?.Account.Username);

            Looper.MainLooper.RunUntil(BranelinUtils.OnLogoutItem());   // the menu's Logout
            Phone.Fresh(phoneData);
            phone = PhoneSession.Start(port: 0);
            phone.Tap("Login");
            Assert.IsType<WelcomeToBranelinView>(ScreenReader.FrontPage());
            Assert.Contains("Forgot password", phone.Screen());
        }
    }
}
