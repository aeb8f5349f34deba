/*
 * Constants for reaching a mobile web API: a base address format, relative endpoint paths, a
 * timeout value and the message text that signals an expired session.
 */
namespace CyreRo.Helpers {
	public class ServiceConstant {
		public const string HttpsService = "https";
		public const string HttpService = "http";

		public const string ServiceUrl = "{0}://{1}/EnMPROMobile/API/";

		public const string LoginUrl = "Login";
		public const string LogoutUrl = "Logout";
		public const string QuickLinksUrl = "Navigation/Quicklinks";
		public const string MatrixUrl = "Data/Matrix";
		public const string AcquisitionDataUrl = "Data";

		public const int Timeout = 30000;

		public const string SessionExpiredMessage = "Invalid Session-Token";
	}
}
