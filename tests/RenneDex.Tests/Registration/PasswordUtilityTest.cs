/*
 * Checks the generator through PasswordUtility.GeneratePassword alone: the shape of what it
 * returns and the lengths it refuses.
 */
using System;
using System.Linq;
using RenneDex.Utilities;
using Xunit;

namespace RenneDex.Tests.Registration
{
    // Registration gives a new member a generated password (App.MainMenuAndRegistration, App.PdefAndExternalRegistration).
    public class PasswordUtilityTest
    {
        [Fact]
        public void GeneratedPasswordIsAlphanumericOfTheAskedLength()
        {
            string password = PasswordUtility.GeneratePassword(10);

            Assert.Equal(10, password.Length);
            // Each character must be an ASCII letter or digit, so any symbol or non-ASCII letter
            // in the output fails the test.
            Assert.All(password, c => Assert.True(char.IsAsciiLetterOrDigit(c)));
            Assert.NotEqual(password, PasswordUtility.GeneratePassword(10));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(129)]
        public void LengthOutsideOneTo128IsRefused(int length)
        {
            // 0 and 129 sit just outside 1 to 128, one on each side. Assert.Throws matches the
            // exact type, so a subclass such as ArgumentOutOfRangeException would fail.
            Assert.Throws<ArgumentException>(() => PasswordUtility.GeneratePassword(length));
        }
    }
}
