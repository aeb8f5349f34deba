// Stand-in for Xamarin.Essentials' Connectivity (the library is not usable here): the phone has
// Internet until the phone stand-in switches its network off (SetNetworkAccess).
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // A new start of the app on the phone: the earlier start's handlers are gone with it.
        internal static void Reset()
        {
            ConnectivityChanged = null;
            NetworkAccess = NetworkAccess.Internet;
        }

        // The phone's network switch; raises ConnectivityChanged only on a change.
        internal static void SetNetworkAccess(NetworkAccess access)
        {
            if (NetworkAccess == access)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
