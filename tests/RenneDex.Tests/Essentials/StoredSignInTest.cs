using System;
using System.Linq;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Tests.Droid;
using RenneDex.ViewModels;
using RenneDex.Views;
using Xunit;

namespace RenneDex.Tests.Essentials
{
    // The sign-in kept by one start of the app is read back by the next: the app keeps the account, encrypted with a
    // key of its own, and the server it signed in at in the phone's SecureStorage, so the next start of the app on the
    // same phone signs in by itself at that server, never asking for the password.
    [Collection(PhoneCollection.Name)]
    public class StoredSignInTest
    {
        [Fact]
        public void NextStartSignsInWithTheAccountAndServerTheLastOneStored()
        {
            var email = $"bea.{Guid.NewGuid():N}@example.com";
            Phone.Register(email, "Secret-123");
            var phoneData = Phone.NewDataFolder();
            Phone.Fresh(phoneData);
            Phone.Launch<WelcomeToBranelinView>();
            Phone.SignIn(email, "Secret-123");
            var server = AutoFacResolver.Resolve<BranelinCloudAPI>().ApiServerUrl;
            var signedInAt = Phone.CurrentPage.GetType();

            Phone.Fresh(phoneData);
            Phone.Launch<object>();
            Phone.RunUntil(() => AutoFacResolver.Resolve<IDataCache>().Me != null && Phone.CurrentPage?.GetType() == signedInAt);

            Assert.Equal(email, AutoFacResolver.Resolve<IDataCache>().Me.Account.Username);
            Assert.Equal(server, AutoFacResolver.Resolve<BranelinCloudAPI>().ApiServerUrl);
            var welcome = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<WelcomeToBranelinView>().Single();
            Assert.False(((WelcomeToBranelinViewModel)welcome.BindingContext).PasswordInputVisible);
        }
    }
}
