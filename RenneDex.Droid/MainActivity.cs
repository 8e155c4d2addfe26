/*
 * Hosts the shared Xamarin.Forms app in a single portrait Android activity and sets up platform
 * services before that app is loaded. OnCreate runs in a fixed order: splash screen, base call,
 * dependency container, Forms and plugins, database files, notification channel, analytics, back
 * handling and Braze hooks. It then stores any deeplink id in Preferences and resolves and loads
 * App. Auth codes can come from a new intent, the current intent or an intent extra, and are
 * passed to App on each resume. Tokens and server settings go into the saved-state bundle, and
 * when the refresh flag was set they are restored to IDataCache, which then either refreshes the
 * user or resets the state machine.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Com.Braze;
using Com.Braze.UI;
using Com.Braze.UI.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using AndroidX.Core.SplashScreen;
using System.Linq;
using AndroidX.Activity;
using RenneDex.StateMachine;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using Android.Content.Res;
using System.Threading.Tasks;
using RudderStack;
using RenneDex.Droid;
using RenneDex.Droid.Services;

namespace RenneDex.Droid
{
    /// <summary>
    /// With SingleTop, a link that arrives while this activity is on top goes to OnNewIntent
    /// instead of creating a new instance. The intent filter lets https links under the /InApp
    /// prefix on the declared host open this activity, and AutoVerify asks Android to verify them
    /// as app links.
    /// </summary>
    [Activity(Label = "Branelin Training", Icon = "@mipmap/icon", MainLauncher = true,
        ScreenOrientation = ScreenOrientation.Portrait, 
        ConfigurationChanges = ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "my.balanceapp.example",
    DataPathPrefix = "/InApp",
        AutoVerify = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        // OnCreate assigns this before any resume, and OnResume calls it without a null check.
        private App _app = null!;
        // Matched in OnRequestPermissionsResult, so any code that requests notification permission
        // must pass this same value.
        public const int RequestNotificationsCode = 55;
        // Keeps the last code it received across resumes; it stays empty until a link or extra
        // supplies one.
        private string authCode = string.Empty;

        // Whoever requests notification permission must set a fresh source here first, because the
        // result handler completes it exactly once with SetResult.
        public TaskCompletionSource<bool>? PermissionsResponded { get; set; }
        // Static reference to the most recently created instance, set in OnCreate.
        internal static Activity ActivityContext { get; set; }

        // OnResume runs after this method, so it reads whatever intent is stored here.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent matters because without it OnResume would keep reading the original
            // launch intent's data.
            Intent = intent;

            //// Auth Deeplink Source 2 comes here
            if (intent.Data != null)
            {
                var data = intent.Data;

                // Accepts only app-host links whose path ends in InApp/authcode. For example,
                // /InApp/authcode?id=abc sets authCode to "abc".
                if (data != null
                    && data.Host != null
                    && data.Path != null
                    && IsAppHost(intent.Data.Host)
                    && intent.Data.Path.EndsWith("InApp/authcode", StringComparison.OrdinalIgnoreCase))
                {
                    authCode = intent.Data.GetQueryParameter("id");
                }

            }
        }

        // Everything before LoadApplication prepares services that App and its pages use once they
        // are resolved.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layouts have to be set before base.OnCreate so that Forms inflates them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            ActivityContext = this;
            Services.StatusBar.Activity = this;

            // NOTICE: The splash screen MUST be initialized BEFORE calling
            // the base.OnCreated, otherwise an exception will be thrown
            // from the OnCreated call.
            SplashScreen.InstallSplashScreen(this);
            base.OnCreate(savedInstanceState);

            //// Explicity initiate StateMachine in Droid Project
            new AutoFacBootstrap().Init();

            // Forms.SetFlags has to run before Forms.Init, and the plugins are set up alongside
            // it.
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.SetFlags("IndicatorView_Experimental");
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            DevExpress.XamarinForms.Editors.Initializer.Init();
            DevExpress.XamarinForms.Charts.Initializer.Init();

            // The database files must exist before App is resolved and the data layer opens them.
            FileAccessHelper.CopyDatabaseIfNotExists();

            //// For API 26-32
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && Build.VERSION.SdkInt <= BuildVersionCodes.SV2)
            {
                // Only API 26 to 32 create the channel here. On 33 and later it is created once
                // the permission is granted in OnRequestPermissionsResult. Creating a channel with
                // an existing id updates it rather than duplicating it.
                var channel = new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High)
                {
                    Description = "Messages from Branelin Science"
                };
                var notificationManager = GetSystemService(NotificationService) as NotificationManager;
                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(channel);
                }
            }

            // Analytics is started before App loads so that the app's first events can be sent.
            RudderAnalytics.Initialize(App.RudderStackProdWriteKey, new RudderConfig(dataPlaneUrl: App.RudderStackDataPlaneUrl));

            //// For OnBackPressed Deprecation after Api 33
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // On API 33 and later, this enabled callback with an empty handler consumes back
                // presses, so back does nothing. Older versions get the same result from the empty
                // OnBackPressed override.
                OnBackPressedDispatcher.AddCallback(new CustomOnBackPressed(true));
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                // Activity.RegisterActivityLifecycleCallbacks exists only from API 29. Older
                // versions register on Application after LoadApplication instead.
                RegisterActivityLifecycleCallbacks(new BrazeActivityLifecycleCallbackListener());
            }

            // Routes Braze deeplinks to the handler below, which passes the id through
            // Preferences.
            BrazeDeeplinkHandler.SetBrazeDeeplinkHandler(new CustomBrazeDeepLinkHandler());
        
            // A cold launch from a link carries its data in the launch intent. Only InApp/deeplink
            // paths are handled here.
            var data = this.Intent?.Data;

            if (data != null
                && data.Host != null
                && data.Path != null
                && IsAppHost(this.Intent.Data.Host)
                    && this.Intent.Data.Path.EndsWith("InApp/deeplink", StringComparison.OrdinalIgnoreCase))
                {
                    var encryptedLink = this.Intent.Data.GetQueryParameter("id");
                    // Stored without change under "DeepLink", to be read later by shared code.
                    Xamarin.Essentials.Preferences.Set("DeepLink", encryptedLink);
                 }

            // OnResume uses this same instance when it passes auth codes and notification
            // launches.
            _app = AutoFacResolver.Resolve<App>();
            LoadApplication(_app);
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                Application?.RegisterActivityLifecycleCallbacks(new BrazeActivityLifecycleCallbackListener());
            }
        }

        // Runs before OnCreate. It pins the font scale and records the accessibility state in
        // LoggingData.
        protected override void AttachBaseContext(Context? @base)
        {
            if (@base != null)
            {
                // Works on a copy so the incoming context's configuration is left unchanged.
                var configuration = new Configuration(@base.Resources!.Configuration);

                RenneDex.Services.LoggingData.FontScaled = false;
                // A scale of 1.3 sets FontScaled and attaches a context at 1.0, so text is not
                // enlarged. Scales at or below 1.0 pass through unchanged.
                if (configuration.FontScale > 1.0f)
                {
                    // Turn off dynamic text 
                    RenneDex.Services.LoggingData.FontScaled = true;
                    configuration.FontScale = 1.0f; 
                    var newBase = @base.CreateConfigurationContext(configuration);
                    base.AttachBaseContext(newBase);
                }
                else
                {
                    base.AttachBaseContext(@base);
                }
                configuration.Dispose();

                // Both flags are reset first so that each attach reports only what it detects.
                RenneDex.Services.LoggingData.HighContrastText = false;
                RenneDex.Services.LoggingData.HighContrastDetectFailed = false;
                try
                {
                    Java.Lang.Object? accessibilityService;
                    // This is called after the base context is attached, so the system service is
                    // available. The contrast query is made by reflection on the service's class.
                    accessibilityService = this.GetSystemService("accessibility");
                    Java.Lang.Class? objectClass = accessibilityService?.Class;
                    Java.Lang.Reflect.Method? method = objectClass?.GetMethod("isHighTextContrastEnabled", null);

                    // A null result or any exception marks detection as failed. A non-Boolean
                    // result leaves both flags false.
                    var result = method?.Invoke(accessibilityService);
                    if (result == null)
                    {
                        RenneDex.Services.LoggingData.HighContrastDetectFailed = true;
                    }
                    else if (result.GetType().Equals(typeof(Java.Lang.Boolean)))
                    {
                        RenneDex.Services.LoggingData.HighContrastText = (bool)result;
                    }
                }
                catch (System.Exception)
                {
                    RenneDex.Services.LoggingData.HighContrastDetectFailed = true;
                }
            }
            else
            {
                base.AttachBaseContext(@base);
            }
        }

        public override void OnRequestPermissionsResult([GeneratedEnum] int requestCode, string[]? permissions, [GeneratedEnum] Permission[]? grantResults)
        {
            // Xamarin.Essentials receives every result first, and only the notification request
            // code is handled further.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == RequestNotificationsCode)
            {
                // For example, [Granted] creates the channel and completes with true, while any
                // Denied entry sets the flag and completes with false.
                RenneDex.Services.LoggingData.NotificationPermissionOff = false;
                if (grantResults.Any(x => x == Permission.Denied))
                {
                    RenneDex.Services.LoggingData.NotificationPermissionOff = true;
                    PermissionsResponded!.SetResult(false);
                }
                else
                {
                    var channel = new NotificationChannel("Branelin", "Branelin Training", NotificationImportance.High)
                    {
                        Description = "Messages from Branelin Science"
                    };
                    var notificationManager = GetSystemService(NotificationService) as NotificationManager;
                    if (notificationManager != null)
                    {
                        notificationManager.CreateNotificationChannel(channel);
                    }
                    PermissionsResponded!.SetResult(true);
                }
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Runs after OnCreate and after OnNewIntent, so it sees the latest intent.
        protected override void OnResume()
        {
            base.OnResume();

            //// Auth Deeplink Source 1 comes here after auth in safariWebviewpopup is done
            if (!string.IsNullOrEmpty(Intent?.Data?.Host) 
                && IsAppHost(this.Intent.Data.Host)
                && this.Intent.Data.Path.EndsWith("InApp/authcode", StringComparison.OrdinalIgnoreCase))
            {
                
                authCode = this.Intent.Data.GetQueryParameter("id");
            }

            //// Auth Deeplink of the other site comes here from SplashScreenActivity
            if (this.Intent?.Extras?.ContainsKey("authCode") == true)
            {
                authCode = this.Intent.GetStringExtra("authCode");
            }

            // Called on every resume, even when authCode is still empty.
            _app.SetAuthCode(authCode);

            //// Deep link to Ballistic test from Branelin notification while app running
            //// Pass in number of days since last assessment. 
            if ((this.Intent?.Extras?.ContainsKey("LaunchedFromNotification") == true)
                && this.Intent.Extras.GetBoolean("LaunchedFromNotification") == true)
            {
                App.SetFromNotification(this.Intent.GetIntExtra("LaunchDaysSinceLast", 0));
            }
        }

        // Saves the credentials and server selection so that OnRestoreInstanceState can rebuild
        // the cache after the process is recreated.
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (outState != null)
            {
                var cache = AutoFacResolver.Resolve<IDataCache>();
                outState.PutString("Token", cache.Token);
                outState.PutString("RefreshToken", cache.RefreshToken);
                // Written with the invariant culture so that the invariant TryParse on restore
                // reads it back.
                outState.PutString("TokenExpires", cache.TokenExpires.ToString(System.Globalization.CultureInfo.InvariantCulture));
                outState.PutString("Location", RenneDex.Services.HttpServiceUtils.APILocation);
                // The enum is stored as an int and cast back on restore.
                outState.PutInt("currentApiServer", (int)RenneDex.Services.HttpServiceUtils.CurrentApiServer);
                outState.PutBoolean("isRefreshUserTurnedOn", FeatureFlagsStore.IsRefreshUserTurnedOn);
            }

            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState != null)
            {
                // If the flag is false or missing, nothing is restored.
                var isRefreshRequired = savedInstanceState.GetBoolean("isRefreshUserTurnedOn");
                if (isRefreshRequired)
                {
                    var cache = AutoFacResolver.Resolve<IDataCache>();
                    cache.Token = savedInstanceState.GetString("Token");
                    cache.RefreshToken = savedInstanceState.GetString("RefreshToken");
                    RenneDex.Services.HttpServiceUtils.APILocation = savedInstanceState.GetString("Location");
                    RenneDex.Services.HttpServiceUtils.CurrentApiServer = (RenneDex.Services.HttpServiceUtils.ApiTarget)savedInstanceState.GetInt("currentApiServer");
                    var tokenExpires = savedInstanceState.GetString("TokenExpires");

                    // If parsing fails, the token and server are already restored, but there is no
                    // refresh or reset.
                    if (DateTime.TryParse(tokenExpires, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime tokenDateTime))
                    {
                        cache.TokenExpires = tokenDateTime;
                        // For example, with an expiry of 08:00, a local time of 15:00 is before
                        // 20:00, so the user is refreshed. At 21:00 the state machine is reset
                        // instead.
                        if (DateTime.Now.CompareTo(tokenDateTime.AddHours(12)) < 0)
                        {
                            // We have recent refreshtoken and new user creation was completed before, so refresh and go new user state machine.
                            _app = AutoFacResolver.Resolve<App>();
                            if (_app != null)
                            {
                                _app.RefreshUser();
                            }
                        }
                        else
                        {
                            // Rebootstrap User. Sent invalid event to go back to non-user state - old assignments will be ignored.
                            cache.HaveNewStateMachine = false;
                            // Fired after HaveNewStateMachine is cleared, so the Invalid event
                            // starts again from the non-user state.
                            var _stateMachine = AutoFacResolver.Resolve<BranelinStateMachine>();
                            _stateMachine.Branelin.Fire(BranelinShared.NTAStateEnums.StateEvent.Invalid);
                        }
                    }
                }
            }
            base.OnRestoreInstanceState(savedInstanceState);
        }

        // Empty, so on versions before API 33 the back button does nothing.
        public override void OnBackPressed()
        {
            // This method is deprecated and does not fire unless 
            // application is newer and the custom back button works
            // Do nothing
        }

        private static bool IsAppHost(string? host)
        {
            // Matches the bare host or any subdomain. The leading dot in the suffix keeps hosts
            // that only end in the same letters from matching.
            return host != null
                && (host.Equals("balanceapp.example", StringComparison.OrdinalIgnoreCase)
                    || host.EndsWith(".balanceapp.example", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Clears any stored deeplink, stores the new id if the link matches, then brings MainActivity
    /// forward. The started intent carries no data, so the id reaches the app only through
    /// Preferences.
    /// </summary>
    public class CustomBrazeDeepLinkHandler : BrazeDeeplinkHandler
    {
        public override void GotoUri(Context? context, UriAction? uriAction)
        {
            // Removing first means a non-matching link does not leave a previous id behind.
            Xamarin.Essentials.Preferences.Remove("DeepLink");

            Intent activityIntent = new Intent(context, typeof(MainActivity));
            // NewTask allows starting from a context that is not an activity. SingleTop with
            // ClearTop lets an existing instance receive the intent in OnNewIntent.
            activityIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.ClearTop);

            var data = uriAction?.Uri;
            if (data != null
                && data.Host != null
                && data.Path != null
                && IsAppHost(uriAction.Uri.Host)
                    && uriAction.Uri.Path.EndsWith("InApp/deeplink", StringComparison.OrdinalIgnoreCase))
                {
                    var encryptedLink = uriAction.Uri.GetQueryParameter("id");
                    Console.WriteLine("GotoUri DeepLink: " + encryptedLink);
                    Xamarin.Essentials.Preferences.Set("DeepLink", encryptedLink);
                }

            context!.StartActivity(activityIntent);
        }

        private static bool IsAppHost(string? host)
        {
            return host != null
                && (host.Equals("balanceapp.example", StringComparison.OrdinalIgnoreCase)
                    || host.EndsWith(".balanceapp.example", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Constructed enabled with an empty handler, so while it is registered, back presses are
    /// consumed and nothing happens.
    /// </summary>
    public class CustomOnBackPressed : OnBackPressedCallback
    {
        public CustomOnBackPressed(bool enabled) : base(enabled)
        {
            
        }

        public override void HandleOnBackPressed()
        {
            // Do nothing for custom navigation to behave differently
            // Override here in case the iphone version works differently
        }
    }

    public static class FileAccessHelper
    {
        /// <summary>
        /// Branelin.db is copied only when it is absent. Upgrade.db is rewritten from the same
        /// asset on every launch.
        /// </summary>
        public static void CopyDatabaseIfNotExists()
        {
            var docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string dbPath = System.IO.Path.Combine(docsFolder, "Branelin.db");

            if (!System.IO.File.Exists(dbPath))
            {
                CopyToLocation(dbPath);
            }

            string dbPathUpgrade = System.IO.Path.Combine(docsFolder, "Upgrade.db");
            CopyToLocation(dbPathUpgrade);
        }

        static void CopyToLocation(string dbPath)
        {
                // Both targets are filled from the PrePop.db asset.
                var loadedDb = Android.App.Application.Context.Assets?.Open("PrePop.db");

            using (System.IO.BinaryReader br = new System.IO.BinaryReader(loadedDb))
            {
                // FileMode.Create truncates any existing file before writing.
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.FileStream(dbPath, System.IO.FileMode.Create)))
                {
                    byte[] buffer = new byte[2048];
                    int len;
                    // Copies in 2048-byte chunks. For example, a 5000-byte asset is written as
                    // 2048, 2048 and 904 bytes, and the next read returns 0, which ends the loop.
                    while ((len = br.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        bw.Write(buffer, 0, len);
                    }

                    bw.Flush();
                }

            }
        }
    }
}
