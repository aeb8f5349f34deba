/*
 * Returns the camera permission status, asking the user only when it is not yet granted. A granted
 * status returns immediately, and a denied status on iOS is returned without a new request.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyreRo.Helpers
{
    public class PermissionHelper
    {
        /// <summary>
        /// Check and request camera permission
        /// </summary>
        /// <returns></returns>
        public static async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }

            Permissions.ShouldShowRationale<Permissions.Camera>();

            // The result of the request is returned as the final status, so a refusal here comes
            // back as not granted.
            status = await Permissions.RequestAsync<Permissions.Camera>();
            return status;
        }
    }
}
