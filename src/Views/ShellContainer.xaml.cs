/*
 * Hosts the app's Shell and watches navigation for special routes. A route containing "demomode"
 * sets demo mode to "1" and lets navigation go ahead. A route containing "language" or "de/en"
 * switches the culture between German and English, updates the toggle icon and cancels the
 * navigation. Every other route sets demo mode to "0".
 */
using System;
using System.Globalization;

using CyreRo.Services;
using CyreRo.Languages;
using CyreRo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.Extensions.Logging;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellContainer : Shell
    {
        public ShellContainer()
        {
            InitializeComponent();

            // Any culture other than en-US shows the German icon.
            if(App.Language.Name == "en-US")
            {
                this.LangToggler.Icon = "en.png";
            }
            else
            {
                this.LangToggler.Icon = "de.png";
            }
        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);
        }

        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);

            // The match is a case-insensitive substring test, and returning here skips the cancel,
            // so the navigation still happens.
            if (args?.Target?.Location?.OriginalString?.ToLower().Contains("demomode") == true)
            {
                var prefs = ViewModelLocator.Resolve<IPreferenceService>();
                prefs.SetDemomode("1");
                return;
            }


            if (args?.Target?.Location?.OriginalString?.ToLower().Contains("language") == true || 
                args?.Target?.Location?.OriginalString?.ToLower().Contains("de/en") == true)
            {
                // en-US becomes de-DE, and any other culture becomes en-US.
                App.Language = App.Language.Name == "en-US" ? new CultureInfo("de-DE") : new CultureInfo("en-US");
                LocalizationResourceManager.Instance.SetCulture(App.Language);

                if(App.Language.Name == "en-US")
                {
                    this.LangToggler.Icon = "en.png";
                }
                else
                {
                    this.LangToggler.Icon = "de.png";
                }
                // Only the culture changes; the page stays where it is.
                args.Cancel();
            }
            else
            {
                // Demo mode therefore lasts only until the next ordinary route.
                var prefs = ViewModelLocator.Resolve<IPreferenceService>();
                prefs.SetDemomode("0");
            }
        }

    }
}
