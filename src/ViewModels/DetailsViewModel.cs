/*
 * Chooses the page title and the web view content for a details page, both from a title key that
 * arrives as navigation data. InitializeAsync stores that key, records the platform and device
 * idiom, fetches a base path on iOS and then calls SetContent. SetContent maps the localized title
 * to a bundled HTML file, an external page or HTML built in place. The result lands in SourceURL,
 * whose change notification updates the bound view. A "toggle_lang" message, subscribed in the
 * constructor, reruns SetContent so the title and page follow a language switch until
 * OnDisappearing unsubscribes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;

namespace CyreRo.ViewModels
{
    public class DetailsViewModel : ViewModelBase
    {
        #region CONSTANTS
        private const string CopyRightYear = "2022";
        private const string CurrentAppMajorVersion = "2.0.5";
        #endregion

        #region MEMBER VARIABLES

        /// <summary>
        /// InitializeAsync sets these flags and SetContent reads them, including when a language
        /// switch reruns SetContent.
        /// </summary>
        private bool _isFromiOSPlatform;
        private bool _isTablet;
        private WebViewSource _sourceURL;
        private string _titleName;

        /// <summary>
        /// Holds the base directory of the bundled HTML files and is only filled on iOS; a file
        /// name is appended after a slash, so a base of "/x" gives "/x/Privacy_EN.html".
        /// </summary>
        private string _path = string.Empty;
        #endregion

        #region PROPERTIES
        public WebViewSource SourceURL
        {
            get { return _sourceURL; }
            set
            {
                _sourceURL = value;
                RaisePropertyChanged(() => SourceURL);
            }
        }
        #endregion

        #region CONSTRUCTORS
        public DetailsViewModel()
        {
            _isFromiOSPlatform = false;
            IsBackButtonVisible = true;
            _isTablet = false;
            // The handler runs SetContent, which reads state that InitializeAsync sets; a message
            // that arrives before InitializeAsync would run with _titleName still null.
            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang",
                sender =>
                {
                    SetContent();
                });
        }
        #endregion

        #region OVERRIDE METHODS
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // After this the view model stops reacting to language switches, and the constructor
            // is the only place that subscribes.
            MessagingCenter.Unsubscribe<LocalizationResourceManager>(this, "toggle_lang");
        }
        #endregion

        #region METHODS
        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be an AboutNavigationDataModel; any other object makes the
            // as-cast return null, and reading Title then throws NullReferenceException.
            AboutNavigationDataModel aboutScreenNavigationData = navigationData as AboutNavigationDataModel;
            _titleName = aboutScreenNavigationData.Title;
            // ViewModelBase.OnAppearing sets this again from App.IsDataSynced whenever that method
            // is called.
            IsDataSyncPending = false;

            _isTablet = Device.Idiom == TargetIdiom.Tablet;

            if (Device.RuntimePlatform == Device.iOS)
            {
                _isFromiOSPlatform = true;

                // Only iOS needs this base path, because Android pages are addressed through
                // Android asset URLs.
                _path = DependencyService.Get<IBaseURL>().GetBasePath();
            }
            else
            {
                _isFromiOSPlatform = false;
            }

            // Runs after the platform flags and _path are set, because SetContent picks file
            // locations from them.
            SetContent();

            return base.InitializeAsync(navigationData);
        }

        private void SetContent()
        {
            string mobileTextSize = default;
            string appVersionTextSize = default;
            string appVersionMobileTextSize = default;

            // Starts as an empty URL source through WebViewSource's implicit conversion from
            // string; if no branch below matches, SourceURL receives this value.
            WebViewSource sourceURL = string.Empty;

            // Only the culture name en-US counts as English, compared without regard to case; any
            // other culture, such as en-GB, gets the German files.
            bool isCurrentLanguageEnglish = App.Language.Name.ToLower().Equals("en-us");

            string titleName = string.Empty;

            // "Logs" is used as the title text itself, while every other value is treated as a
            // resource key and looked up in the current language.
            if (_titleName == "Logs")
            {
                titleName = _titleName;
            }
            else
            {
                titleName = LocalizationResourceManager.Instance[_titleName];
            }

            // Each branch compares the resolved title with the localized text of one item,
            // lowercased on both sides, so the match works in whichever language is active.
            if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["ImprintItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["ImprintItem"];

                if (isCurrentLanguageEnglish)
                {
                    sourceURL = "https://new.siemens.example/global/en/general/legal.html";
                }
                else
                {
                    sourceURL = "https://new.siemens.example/de/de/general/legal.html";
                }
            }
            else if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["EULAItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["EULAItem"];

                if (_isFromiOSPlatform)
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = string.Concat(_path, "/EULA_iOS_EN.html");
                    }
                    else
                    {
                        sourceURL = string.Concat(_path, "/EULA_iOS_DE.html");
                    }
                }
                else
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = "file:///android_asset/EULA_Android_EN.html";
                    }
                    else
                    {
                        sourceURL = "file:///android_asset/EULA_Android_DE.html";
                    }
                }
            }

            // Picks the bundled privacy page by platform and language, the same way as the EULA
            // branch.
            if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["PrivacyPolicyItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["PrivacyPolicyItem"];

                if (_isFromiOSPlatform)
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = string.Concat(_path, "/Privacy_EN.html");
                    }
                    else
                    {
                        sourceURL = string.Concat(_path, "/Privacy_DE.html");
                    }
                }
                else
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = "file:///android_asset/Privacy_EN.html";
                    }
                    else
                    {
                        sourceURL = "file:///android_asset/Privacy_DE.html";
                    }
                }
            }
            else if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["DocumentationItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["DocumentationItem"];

                // Documentation is shown as a small generated HTML page holding one link, instead
                // of loading the link directly.
                string userURL = "https://support.industry.siemens.example/cs/de/en/view/109750230";

                StringBuilder sb = new StringBuilder();
                HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();

                sb.AppendLine("<html>");
                sb.AppendLine("<body>");

                if (_isFromiOSPlatform)
                {
                    // Font size depends on platform and idiom: an iOS tablet gets 30px and an
                    // Android phone gets 17.
                    mobileTextSize = _isTablet ? "30px" : "50";

                    sb.AppendLine("<a style='color:#0F789B;font-family:Siemens_Roman_Font;font-size:" + mobileTextSize + "' href='" + userURL + "'>");
                }
                else
                {
                    mobileTextSize = _isTablet ? "25px" : "17";

                    sb.AppendLine("<a style='color:#0F789B;font-family:Siemens_Roman_Font;font-size:" + mobileTextSize + "' href='" + userURL + "'>");
                }

                sb.AppendLine(LocalizationResourceManager.Instance["UserManual"]);
                sb.AppendLine("</a>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                htmlWebViewSource.Html = sb.ToString();

                sourceURL = htmlWebViewSource;
            }
            else if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["SecurityItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["SecurityItem"];

                if (_isFromiOSPlatform)
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = string.Concat(_path, "/Security_EN.html");
                    }
                    else
                    {
                        sourceURL = string.Concat(_path, "/Security_DE.html");
                    }
                }
                else
                {
                    if (isCurrentLanguageEnglish)
                    {
                        sourceURL = "file:///android_asset/Security_EN.html";
                    }
                    else
                    {
                        sourceURL = "file:///android_asset/Security_DE.html";
                    }
                }
            }
            else if (titleName.ToLower().Equals(LocalizationResourceManager.Instance["AppVersionItem"].ToLower()))
            {
                Title = LocalizationResourceManager.Instance["AppVersionItem"];

                // This build number comes from Xamarin.Essentials and is shown in parentheses
                // after the fixed version constant.
                var versionNumber = VersionTracking.CurrentBuild;

                StringBuilder sb = new StringBuilder();
                HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();

                // The first size applies to the body and heading, and paragraphs use the second,
                // smaller size; an Android phone gets 18px and 16px.
                if (_isFromiOSPlatform)
                {
                    appVersionTextSize = _isTablet ? "30px" : "50px";
                    appVersionMobileTextSize = _isTablet ? "28px" : "48px";
                }
                else
                {
                    appVersionTextSize = _isTablet ? "25px" : "18px";
                    appVersionMobileTextSize = _isTablet ? "23px" : "16px";
                }

                sb.AppendLine("<html>");
                sb.AppendLine("<body style='font-family:Siemens_Roman_Font;font-size:" + appVersionTextSize + ";'>");

                sb.AppendLine(@"<h4>");
                sb.AppendLine("CyreRo");
                sb.AppendLine(@"</h4>");

                sb.AppendLine(@"<p style='font-size:" + appVersionMobileTextSize + ";'>");

                sb.AppendLine("System Version: " + CurrentAppMajorVersion + " (" + versionNumber + ")");
                sb.AppendLine(@"</p>");

                sb.AppendLine(@"<p style='font-size:" + appVersionMobileTextSize + ";'>");
                sb.AppendLine("Copyright &copy; Siemens AG,[" + CopyRightYear + "]" + ", " + "and licensors." + "</br>");
                sb.AppendLine("All rights reserved." + "</br>");
                sb.AppendLine("Portions include Open Source Software." + "</br>");
                sb.AppendLine("See ReadMe_OSS.txt for details.");
                sb.AppendLine(@"</p>");

                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                htmlWebViewSource.Html = sb.ToString();

                sourceURL = htmlWebViewSource;
            }
            else if (titleName.ToLower().Equals("logs"))
            {
                Title = titleName;

                // Log lines come from Time.txt in the app's local application data folder, and the
                // page is rebuilt from that file every time SetContent runs.
                var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Time.txt");
                string logText = string.Empty;
                StringBuilder sb = new StringBuilder();
                HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();

                sb.AppendLine("<html>");
                sb.AppendLine("<body>");

                if (path != null && System.IO.File.Exists(path))
                {
                    // Each file line is written unchanged and followed by a <br>, so the lines
                    // stay separate when the text is rendered as HTML.
                    foreach (var item in System.IO.File.ReadLines(path))
                    {
                        sb.AppendLine(item);
                        sb.AppendLine("<br>");
                    }
                }
                else
                {
                    // A missing file shows "No Data" instead of an empty page.
                    sb.AppendLine("No Data");
                }

                sb.AppendLine(logText);
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                htmlWebViewSource.Html = sb.ToString();

                sourceURL = htmlWebViewSource;
            }

            // Assigned only once at the end, so each run produces a single change notification for
            // the web view.
            SourceURL = sourceURL;
        }
        #endregion
    }
}
