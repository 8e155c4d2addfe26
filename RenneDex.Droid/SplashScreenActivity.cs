/*
 * Serves as the launcher entry point and the target for https deep links under /InApp. Each time
 * it resumes, it takes the id query parameter from an authcode link and starts MainActivity,
 * passing that id as the authCode extra. NoHistory keeps this activity off the back stack after it
 * is left.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace RenneDex.Droid
{

    [Activity(Label = "Branelin Training", Icon = "@mipmap/icon",
        Theme = "@style/MyTheme.Splash", NoHistory = true, MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView },
    AutoVerify = true, DataHost = "*.appsite.example",
    DataScheme = "https", DataPathPrefix = "/InApp",
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class SplashScreenActivity : Activity
    {
        // Empty until a matching link is seen; it carries the code from OnNewIntent to OnResume.
        private string authCode = string.Empty;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // With SingleTop, a link that arrives while this activity is on top is delivered here
            // before OnResume; base.OnNewIntent does not replace this.Intent, so OnResume may
            // overwrite this value from the original launch intent.
            if (!string.IsNullOrEmpty(intent?.Data?.Host) && intent.Data.Host.EndsWith("appsite.example", StringComparison.OrdinalIgnoreCase) && intent.Data.Path.EndsWith("InApp/authcode", StringComparison.OrdinalIgnoreCase))
            {
                this.authCode = intent.Data.GetQueryParameter("id");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!string.IsNullOrEmpty(this.Intent?.Data?.Host) && this.Intent.Data.Host.EndsWith("appsite.example", StringComparison.OrdinalIgnoreCase) && this.Intent.Data.Path.EndsWith("InApp/authcode", StringComparison.OrdinalIgnoreCase))
            {
                this.authCode = this.Intent.Data.GetQueryParameter("id");
            }
            var intent = new Intent(Application.Context, typeof(MainActivity));
            // An empty or missing id leaves the extra off, so MainActivity starts as a normal
            // launch.
            if (!string.IsNullOrEmpty(this.authCode))
            {
                intent.PutExtra("authCode", this.authCode);
            }
            this.StartActivity(intent);
        }
    }
}
