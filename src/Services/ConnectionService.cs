/*
 * Reports whether the device has internet access through Xamarin.Essentials connectivity, logging
 * at debug level when the check starts and when it ends with its result.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;

namespace CyreRo.Services
{
    public class ConnectionService : IConnectionService
    {
        readonly ILoggerService _loggerService;

        public ConnectionService(ILoggerService loggerService)
        {
            this._loggerService = loggerService;
        }

        public bool IsConnected()
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            // Limited or local-only access counts as not connected.
            var isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed {isConnected}");
            return isConnected;
        }
    }
}
