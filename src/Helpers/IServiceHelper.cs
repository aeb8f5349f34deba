/*
 * Contract for building service URLs from server settings and for encrypting and decrypting
 * strings.
 */
using CyreRo.ServiceModels;

namespace CyreRo.Helpers
{
    public interface IServiceHelper
    {
        string GetFormattedUrl(string methodUrl, string userToken, bool appendToken = false);

        string GetServiceUrl(ServerSettings settings);

        string Encrypt(string input);

        string Decrypt(string encodedData);
    }
}
