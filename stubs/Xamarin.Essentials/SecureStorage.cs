// Stand-in for Xamarin.Essentials.SecureStorage: the phone's keystore-backed store, kept in the data
// folder (securestorage.json) apart from the preferences, so each key outlives the run.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeyValueFile Store = new KeyValueFile("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get<string>(key, null));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static void Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
