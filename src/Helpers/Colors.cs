/*
 * Exposes the error, warning and success toast colours as strings read from application resources.
 */
using Xamarin.Forms;

namespace CyreRo.Helpers
{
    public class Colors
    {
        /// <summary>
        /// Each getter re-reads the resource dictionary on every access. A missing key leaves the
        /// value null, and ToString then throws. The result comes from the stored object's
        /// ToString, not from the hex conversion that ChartHelper uses.
        /// </summary>
        public static string ToastErrorBgColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastErrorBgColor", out var toastErrorBgColor);
                return toastErrorBgColor.ToString();
            }
        }
        public static string ToastErrorTextColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastErrorTextColor", out var toastErrorTextColor);
                return toastErrorTextColor.ToString();
            }
        }
        public static string ToastWarningBgColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastWarningBgColor", out var toastWarningBgColor);
                return toastWarningBgColor.ToString();
            }
        }
        public static string ToastWarningTextColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastWarningTextColor", out var toastWarningTextColor);
                return toastWarningTextColor.ToString();
            }
        }
        public static string ToastSuccessBgColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastSuccessBgColor", out var toastSuccessBgColor);
                return toastSuccessBgColor.ToString();
            }
        }
        public static string ToastSuccessTextColor
        {
            get
            {
                Application.Current.Resources.TryGetValue("ToastSuccessTextColor", out var toastSuccessTextColor);
                return toastSuccessTextColor.ToString();
            }
        }
    }
}
