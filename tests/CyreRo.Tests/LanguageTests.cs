/*
 * Checks that the Language tab switches the texts between English and German. This covers the
 * login captions, the page titles, the server connection status and the demo data point headers.
 * The tab's caption names the language it switches to, so it reads Deutsch while the app is in
 * English and English while it is in German; the About tab reads Info in German. Switching also
 * updates the page that is already on screen.
 */
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    // Job 5: the Language tab switches the texts between English and German. (PhoneTest sets
    // App.Language back to English before each start, and App() sets AppResources.Culture from it.)
    public class LanguageTests : PhoneTest
    {
        [Fact]
        public void LanguageTabTurnsTheLoginCaptionsGermanAndBack()
        {
            Start();
            Phone.TapTab("Language");
            var screen = Screen;
            Assert.StartsWith("LoginView", screen);
            // The tab in brackets is the selected one; the others show their German captions.
            Assert.Contains("tabs: [Login] Server Demo Info English", screen);
            Assert.Contains("Label \"Benutzername\"", screen);
            Assert.Contains("Label \"Passwort\"", screen);
            Assert.Contains("Label \"Angemeldet bleiben\"", screen);
            Assert.Contains("ButtonLogin Button \"Anmelden\"", screen);

            Phone.TapTab("Language");
            screen = Screen;
            Assert.Contains("tabs: [Login] Server Demo About Deutsch", screen);
            Assert.Contains("Label \"Username\"", screen);
            Assert.Contains("ButtonLogin Button \"Login\"", screen);
        }

        [Fact]
        public void TitlesAndServerStatusFollowTheLanguage()
        {
            Start();
            ConnectToServer();
            Phone.TapTab("Language");
            var screen = Screen;
            Assert.Contains("TitleView Label \"Servereinstellungen\"", screen);
            Assert.Contains("ConnectionStatus Label \"Verbunden\"", screen);

            // The About page opened in German shows "Info", and switching back changes its title
            // in place.
            Phone.TapTab("About");
            Assert.Contains("TitleView Label \"Info\"", Screen);
            Phone.TapTab("Language");
            Assert.Contains("TitleView Label \"About\"", Screen);

            Phone.TapTab("Login");
            Phone.TapTab("Language");
            Assert.Contains("TitleView Label \"Anmeldung\"", Screen);
        }

        [Fact]
        public void DemoQuickLinksAndDataPointsFollowTheLanguage()
        {
            StartDemo();
            Phone.TapTab("Language");
            var screen = Screen;
            // After a demo sign-in the tabs differ from the login tabs, and in German the scan tab
            // reads "Scannen".
            Assert.Contains("tabs: [QuickLinks] Info Scannen English Logout", screen);
            Assert.Contains("TitleView Label \"Mobile Erfassung\"", screen);

            Phone.Tap("#0");
            // The Date column header on the open site follows the language change without the page
            // being reopened.
            Assert.Contains("DateLbl Label \"Datum\"", Screen);
            Phone.TapTab("Language");
            Assert.Contains("DateLbl Label \"Date\"", Screen);
        }
    }
}
