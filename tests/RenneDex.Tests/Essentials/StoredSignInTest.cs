using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using RenneDex.Services;
using RenneDex.Tests.Droid;
using Xunit;

namespace RenneDex.Tests.Essentials
{
    // The sign-in kept by one start of the app is read back by the next: the app encrypts the account with a key it
    // keeps in the phone's SecureStorage on first use, so the key, and with it the account, outlives the start; on
    // another phone (another data folder) the key is another one.
    [Collection(PhoneCollection.Name)]
    public class StoredSignInTest
    {
        [Fact]
        public async Task NextStartDecryptsWhatTheLastOneStoredAndAnotherPhoneDoesNot()
        {
            var phoneData = NewDataFolder();
            Application.Reset(phoneData);
            var stored = await EncryptionUtils.Encrypt("ann@example.com");

            Application.Reset(phoneData);
            Assert.Equal("ann@example.com", await EncryptionUtils.Decrypt(stored));

            Application.Reset(NewDataFolder());
            Assert.NotEqual("ann@example.com", await EncryptionUtils.Decrypt(stored));
        }

        private static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "RenneDex.Tests", Guid.NewGuid().ToString("N"));
    }
}
