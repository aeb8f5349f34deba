// Stand-in for Xamarin.Essentials' VersionTracking (the library is not usable here): the build
// number is the Build part of the app assembly's version.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentBuild
        {
            get
            {
                var app = Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
                return app?.GetName().Version?.Build.ToString() ?? "0";
            }
        }
    }
}
