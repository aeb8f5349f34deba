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

            var isConnected = false;
            if(Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                isConnected = true;
            }
            else
            {
                isConnected = false;
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed {isConnected}");
            return isConnected;
        }
    }
}
