/*
 * Holds a numeric response code and an untyped message payload.
 */
namespace CyreRo.Services
{
    public class MobileServiceResponse
    {
        public int Code { get; set; }
        public object Msg { get; set; }
    }
}
