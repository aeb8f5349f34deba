/*
 * Holds shared fixed values: a default language code, a default decimal-place count, a maximum
 * numeric value and three toast durations.
 */
namespace CyreRo.Helpers
{
    public class Constants
    {
        public const string DefaultLanguage = "en-us";
        public const int DefaultDecimalPlaces = 3;
        public const double MaxValue = 99999;

        // ToastMessage Constants
        public const int ToastErrorDuration = 3000;
        public const int ToastWarningDuration = 3000;
        public const int ToastSuccessDuration = 3000;
    }
}
