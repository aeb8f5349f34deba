/*
 * Xamarin.Forms application object that holds app-wide static flags and builds the starting UI.
 * The constructor runs in a fixed order. It loads XAML and records a launch preference. It then
 * sets the UI culture to the static Language and the formatting culture from the device region.
 * Next it replaces merged resources with a single style dictionary, registers dependencies, and
 * finally creates the shell page.
 */
using Autofac;
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Styles;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyreRo.ViewModels;
using CyreRo.Views;
using ZXing.Net.Mobile.Forms;

namespace CyreRo
{
    public partial class App : Application
    {
        public static Dictionary<long, object> DemoData { get; set; }
        public static bool IsSessionLive { get; set; }
        /// <summary>
        /// Used for both the thread UI culture and AppResources, so text follows this culture even
        /// when formatting follows the device region.
        /// </summary>
        public static CultureInfo Language = new CultureInfo("en-US");
        public static bool EnableLogs = false;
        public static bool IsDataSynced = true;
        public static bool GetFreshData = false;
        public static bool IsFromScan = false;
        public App()
        {
            InitializeComponent();

            Preferences.Set("IsAppFirstEverLaunched", false);
            Thread.CurrentThread.CurrentUICulture = Language;
            SetCultureBasedOnRegion();
            AppResources.Culture = Language;
            // Clearing first leaves the style dictionary as the only merged dictionary.
            Application.Current.Resources.MergedDictionaries?.Clear();
            Application.Current.Resources.MergedDictionaries.Add(new SEMStyle());

            // Registration runs before the shell page is constructed.
            ViewModelLocator.RegisterDependencies();
            MainPage = new ShellContainer();
        }

        private void SetCultureBasedOnRegion()
        {
            string regionCode = DependencyService.Get<IDeviceLocaleService>().GetLocalRegion();
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            // RegionInfo throws for an empty or unknown region code; the current culture then
            // stays.
            System.Globalization.RegionInfo regionInfo = null;
            try
            {
                regionInfo = new System.Globalization.RegionInfo(regionCode);
            }
            catch (System.ArgumentException)
            {
            }
            if (regionInfo != null)
            {
                string regionName = regionInfo.EnglishName;
                // The first specific culture whose region has the same English name wins. For
                // example, region code "FR" gives "France", and the first culture for France in
                // the enumeration order is chosen.
                var culture = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(culture =>
                new RegionInfo(culture.Name).EnglishName == regionName);
                if (culture != null)
                {
                    cultureInfo = culture;
                }
            }
            // With no match, the current culture is reassigned unchanged.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        /// <summary>
        /// The lifecycle overrides take no action.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }


    }
}
