/*
 * Pairs a service response code with its message text.
 */
namespace CyreRo.Services
{
    public class EnMPROServiceResponse
    {
        public ServiceResponseCode Code { get; set; }
        public string Message { get; set; }
    }
}
