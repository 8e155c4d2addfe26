using Com.Clevertap.Android.Sdk;

namespace RenneDex.Droid
{
    public static class MainActivityCleverTap
    {
        extension(MainActivity activity)
        {
            /// <summary>
            /// The app's CleverTap instance (its account is set in the manifest).
            /// </summary>
            public CleverTapAPI CleverTap => CleverTapAPI.GetDefaultInstance(activity.ApplicationContext);
        }
    }
}
