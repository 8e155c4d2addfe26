// Stand-in for Xamarin.Essentials.Preferences: the app's shared preferences, kept in the data folder
// (preferences.json) so each key outlives the run.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly KeyValueFile Store = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Store.Get(key, defaultValue);

        public static int Get(string key, int defaultValue) => Store.Get(key, defaultValue);

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, bool value) => Store.Set(key, value);

        public static void Set(string key, int value) => Store.Set(key, value);

        public static void Remove(string key) => Store.Remove(key);
    }
}
