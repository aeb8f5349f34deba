/*
 * Intercepts shell navigation so that some menu routes run actions instead of opening pages. The
 * constructor sets the language toggle icon from the current culture and registers the "smv"
 * route. OnNavigating checks the target location for "language", "scan" or "logout", cancels that
 * navigation, then switches culture, opens the scanner after camera permission, or resets demo
 * state and replaces the main page.
 */
using System;
using System.Globalization;
using ZXing.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyreRo.Services;
using CyreRo.Languages;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeContainer : Shell
    {
        public HomeContainer()
        {
            InitializeComponent();

            if (App.Language.Name == "en-US")
                LangToggler.Icon = "en.png";
            else
                LangToggler.Icon = "de.png";

            // Lets the scan branch reach ScannerView by route name.
            Routing.RegisterRoute("smv", typeof(ScannerView));
        }

        protected override async void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);

            // Case-insensitive substring test, so any location containing "language" matches; a
            // null link yields null, not true.
            if (args?.Target?.Location?.OriginalString?.ToLower()?.Contains("language") == true)
            { 
                // en-US becomes de-DE; any other culture becomes en-US.
                App.Language = App.Language.Name == "en-US" ? new CultureInfo("de-DE") : new CultureInfo("en-US");
                LocalizationResourceManager.Instance.SetCulture(App.Language);
                
                if (App.Language.Name == "en-US")
                LangToggler.Icon = "en.png";
                else
                    LangToggler.Icon = "de.png";

                args.Cancel();
            }
            else if (args?.Target?.Location?.OriginalString?.ToLower().Contains("scan") == true)
            {
                // Cancelled before the await, since the caller resumes at the first await.
                args.Cancel();
                var permissionStatus = await Helpers.PermissionHelper.CheckAndRequestCameraPermission();

                if (permissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    // Denied permission simply leaves the user on the current page.
                    await Shell.Current.GoToAsync("smv");
                }
            }
            else if (args?.Target?.Location?.OriginalString?.ToLower().Contains("logout") == true)
            {
                //Reset Demo Mode
                ViewModels.ViewModelLocator.Resolve<IPreferenceService>().SetDemomode("0");
                App.DemoData = null;
                
                App.IsDataSynced = true;
                // Replacing MainPage discards this shell and its navigation stack.
                Application.Current.MainPage = new ShellContainer();
                args.Cancel();
            }
        }
    }
}
