/*
 * Three connection states; NotConnected, being zero, is the default value.
 */
namespace CyreRo.Helpers
{
    public enum ServerConnectionStatus
    {
        NotConnected,
        Connected,
        Connecting
    }
}
