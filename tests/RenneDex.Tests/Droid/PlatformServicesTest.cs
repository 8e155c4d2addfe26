/*
 * Each test starts a fresh phone, launches an activity and initialises Forms on it, then fetches a
 * service through DependencyService or builds a renderer, and checks what changed on the phone.
 * The class shares the phone with the other Android tests through PhoneCollection, so its tests
 * run one at a time.
 */
using System.Globalization;
using Android.App;
using RenneDex.Controls;
using RenneDex.DeviceInterface;
using RenneDex.Droid;
using RenneDex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RenneDex.Tests.Droid
{
    // The platform services RenneDex asks for through DependencyService and the renderer it relies on, as the head
    // registers and implements them.
    [Collection(PhoneCollection.Name)]
    public class PlatformServicesTest
    {
        /// <summary>
        /// Phone.Fresh comes first because it resets the application the activity is launched in,
        /// and Forms.Init takes that activity as its context, so it runs after Launch.
        /// </summary>
        private static Activity StartForms()
        {
            Phone.Fresh();
            var activity = Activity.Launch<Activity>();
            Xamarin.Forms.Forms.Init(activity, null);
            return activity;
        }

        [Fact]
        public void StatusBarTakesTheAppColourUnlessGivenOne()
        {
            var activity = StartForms();
            var statusBar = DependencyService.Get<IStatusBar>();

            // With no argument the status bar takes the app's colour, #FF2F6868; a colour that is
            // given replaces it.
            statusBar.SetBackgroundColor();
            Assert.Equal("#FF2F6868", activity.Window.StatusBarColor.ToString());

            statusBar.SetBackgroundColor(Color.White);
            Assert.Equal("#FFFFFFFF", activity.Window.StatusBarColor.ToString());
        }

        [Theory]
        [InlineData("en-US", true, true, "US")]
        [InlineData("en-GB", false, false, "GB")]
        [InlineData("de-DE", false, false, "DE")]
        public void LocaleFollowsThePhoneSettings(string culture, bool twelveHour, bool monthFirst, string country)
        {
            StartForms();
            // The cultures are saved here and put back in finally, so later tests do not run in
            // the chosen culture even when an assertion fails.
            var previous = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                var locale = DependencyService.Get<ILocaleService>();
                // en-US is 12-hour and month first, while en-GB and de-DE are 24-hour and day
                // first; the country is the culture's region part.
                Assert.Equal(twelveHour, locale.Is12HourFormat());
                Assert.Equal(monthFirst, locale.IsMonthFirstDateFormat());
                Assert.Equal(country, locale.GetLocale());
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = previous;
            }
        }

        [Fact]
        public void GameSoundPlaysFromTheAppsSoundAssets()
        {
            StartForms();
            // MediaPlayer.Played is static and collects plays across tests, so it is cleared
            // first.
            Android.Media.MediaPlayer.Played.Clear();

            RenneDex.Services.SoundServices.PlayQuizCorrect();
            DependencyService.Get<ISoundService>().PlaySound("NoSuchSound.mp3");

            // Exactly one play is expected: the unknown NoSuchSound.mp3 plays nothing and does not
            // throw, so only the quiz sound is left.
            var played = Assert.Single(Android.Media.MediaPlayer.Played);
            Assert.EndsWith("Assets/Sounds/QZ_correct.mp4", played);
        }

        [Fact]
        public void PickerControlGetsTheAppsRendererWithItsArrow()
        {
            var activity = StartForms();

            var renderer = Platform.CreateRendererWithContext(new PickerControl(), activity);

            var pickerRenderer = Assert.IsType<PickerControlRenderer>(renderer);
            // Index 2 of the relative compound drawables is the end side, where the down arrow
            // sits.
            Assert.Equal(Resource.Mipmap.down_arrow_24_idle_15_7_dp, pickerRenderer.Control.CompoundDrawablesRelative[2].ResourceId);
            Assert.Equal("#FF0C6A69", pickerRenderer.Control.BackgroundTintList.DefaultColor.ToString());
        }
    }
}
