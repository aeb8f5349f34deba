/*
 * Holds the server address, port and scheme; the constructor defaults to the loopback address over
 * HTTPS on port 443.
 */
namespace CyreRo.ServiceModels
{
    public class ServerSettings
    {
        public string ServerIP { get; set; }
        public string ServerPort { get; set; }
        public bool IsHttps { get; set; }

        public ServerSettings()
        {
            ServerIP = "127.0.0.1";
            ServerPort = "443";
            IsHttps = true;
        }
    }
}
