// Stand-in for Xamarin.Essentials.Connectivity: the phone's network, up unless the host turns it off (SetNetworkAccess,
// which raises ConnectivityChanged as the phone does); while it is up the app's requests go to the server the host
// points it at.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access != NetworkAccess)
            {
                NetworkAccess = access;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
            }
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Internet = 4
    }
}
