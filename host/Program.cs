// Stand-in for the app's platform head (on Android its MainActivity runs Forms.Init, registers the
// head's services and calls LoadApplication(new App())), which can't run here: the same steps on the
// phone stand-in, then the phone takes commands from standard input, one a line.
//   dotnet run --project host [-- --region DE]
using System;
using System.Globalization;
using CyreRo.Helpers;
using Xamarin.Forms;

namespace CyreRo.Host
{
    using Phone;

    public static class Program
    {
        public static void Main(string[] args)
        {
            string region = null;
            for (var i = 0; i < args.Length - 1; i++)
                if (args[i] == "--region")
                    region = args[i + 1];
            var phone = Start(region);
            phone.Loop(Console.In, Console.Out);
        }

        // Starts the app as the head does, on a phone set to region (two letters, e.g. "DE"); null
        // is this machine's region. Returns the phone, settled, showing the app.
        public static Phone Start(string region = null)
        {
            Phone.Init();
            DependencyService.RegisterSingleton<IDeviceLocaleService>(new DeviceLocaleService(region ?? MachineRegion()));
            var phone = new Phone();
            phone.Run(() => new App());
            return phone;
        }

        // A machine with no region set (the invariant "IV") is a phone with none chosen: en-US,
        // as Android starts.
        static string MachineRegion()
        {
            var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return region == "IV" ? "US" : region;
        }

        // The head's region service: what the phone's settings say.
        sealed class DeviceLocaleService : IDeviceLocaleService
        {
            readonly string region;

            public DeviceLocaleService(string region)
            {
                this.region = region;
            }

            public string GetLocalRegion() => region;
        }
    }
}
