/*
 * Contract with one method returning the local region as a string.
 */
namespace CyreRo.Helpers
{
    public interface IDeviceLocaleService
    {
        string GetLocalRegion();
    }
}
