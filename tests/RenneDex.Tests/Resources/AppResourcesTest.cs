using RenneDex.Strings;
using Xunit;

namespace RenneDex.Tests.Resources
{
    // Every screen reads its text through AppResources, whose ResourceManager looks for the
    // embedded RenneDex.Strings.AppResources resources.
    public class AppResourcesTest
    {
        [Fact]
        public void PropertiesReturnTheEmbeddedText()
        {
            Assert.Equal("Welcome to Branelin!", AppResources.LoginViewModel_WelcomeToBranelin);
            Assert.Equal("Monday", AppResources.Reminders_Monday);
        }
    }
}
