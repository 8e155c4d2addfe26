/*
 * Reads the status bar height from Android's system dimension and sets the status bar colour on
 * the current activity.
 */
using Android.App;
using RenneDex.DeviceInterface;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.Services.StatusBar))]

namespace RenneDex.Droid.Services
{
    public class StatusBar : IStatusBar
    {
        /// <summary>
        /// Must be set before GetHeight is called, because GetHeight dereferences it.
        /// </summary>
        public static Android.App.Activity Activity { get; set; }
        public int GetHeight()
        {
            // Stays -1 when the system has no such resource.
            int height = -1;
            var resourceId = Activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");

            if (resourceId > 0)
            {
                height = Activity.Resources.GetDimensionPixelSize(resourceId);
            }
            return height;
        }

        public void SetBackgroundColor(Color? bgColor = null)
        {
            if (!bgColor.HasValue)
            {
                // This default colour is used when no colour is passed.
                bgColor = Color.FromHex("#2F6868");
            }

            Android.Graphics.Color color = bgColor.Value.ToAndroid();

            // Uses the Xamarin.Essentials current activity, not the static Activity property.
            Xamarin.Essentials.Platform.CurrentActivity.Window.SetStatusBarColor(color);

        }
    }
}
