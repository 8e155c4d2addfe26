// Stand-in for the Braze SDK (Com.Braze; not served, and no Braze service here) and the CleverTap SDK
// (Com.Clevertap.Android.Sdk): each keeps what the app told it, where the host and tests can read it.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Com.Braze
{
    public sealed class Braze : Java.Lang.Object
    {
        private static Braze instance;
        public static Braze GetInstance(Context context) => instance ??= new Braze();

        public string CurrentUserId { get; private set; }
        /// <summary>The activity in front while a session is open (the lifecycle listener opens and closes them).</summary>
        public Activity SessionActivity { get; internal set; }

        public void ChangeUser(string userId) => CurrentUserId = userId;

        /// <summary>The user opens a push message with a link: the SDK hands the link to the deep link handler.</summary>
        public static void OpenPushLink(Context context, string uri)
            => UI.BrazeDeeplinkHandler.Instance.GotoUri(context, new UI.Actions.UriAction(Android.Net.Uri.Parse(uri)));
    }

    public class BrazeActivityLifecycleCallbackListener : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
    {
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) { }
        public void OnActivityResumed(Activity activity) => Braze.GetInstance(activity).SessionActivity = activity;
        public void OnActivityPaused(Activity activity) => Braze.GetInstance(activity).SessionActivity = null;
    }
}

namespace Com.Braze.UI
{
    /// <summary>Opens the links of Braze messages; the app may set its own handler.</summary>
    public class BrazeDeeplinkHandler : Java.Lang.Object
    {
        public static BrazeDeeplinkHandler Instance { get; private set; } = new BrazeDeeplinkHandler();

        public static void SetBrazeDeeplinkHandler(BrazeDeeplinkHandler handler) => Instance = handler;

        public virtual void GotoUri(Context context, Actions.UriAction uriAction)
            => context.StartActivity(new Intent(Intent.ActionView, uriAction.Uri));
    }
}

namespace Com.Braze.UI.Actions
{
    public class UriAction : Java.Lang.Object
    {
        public UriAction(Android.Net.Uri uri) { Uri = uri; }
        public Android.Net.Uri Uri { get; }
    }
}

namespace Com.Clevertap.Android.Sdk
{
    public sealed class CleverTapAPI : Java.Lang.Object
    {
        private static CleverTapAPI instance;
        public static CleverTapAPI GetDefaultInstance(Context context) => instance ??= new CleverTapAPI();

        /// <summary>The user's profile as pushed so far, and the events pushed, in order, with their data.</summary>
        public Dictionary<string, object> Profile { get; } = new Dictionary<string, object>();
        public List<(string Name, Dictionary<string, object> Data)> Events { get; } = new List<(string, Dictionary<string, object>)>();

        public void PushProfile(IDictionary<string, Java.Lang.Object> profile)
        {
            foreach (var item in profile)
            {
                Profile[item.Key] = item.Value?.Value;
            }
        }

        public void PushEvent(string eventName) => Events.Add((eventName, new Dictionary<string, object>()));

        public void PushEvent(string eventName, IDictionary<string, Java.Lang.Object> eventActions)
            => Events.Add((eventName, eventActions.ToDictionary(e => e.Key, e => e.Value?.Value)));
    }
}
