// Stand-in for Xamarin.Essentials.Connectivity: the phone's network is up (the app's requests go to the
// server the host points it at).
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Internet = 4
    }
}
