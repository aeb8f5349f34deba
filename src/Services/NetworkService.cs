/*
 * Reports a connection only when Connectivity shows full internet access; local or constrained
 * access counts as offline.
 */
using Xamarin.Essentials;

namespace CyreRo.Services
{
    public class NetworkService : INetworkService
    {
        public bool CheckNetworkStatus()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
