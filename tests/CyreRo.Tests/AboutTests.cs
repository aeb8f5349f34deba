using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    // Job 6: the About tab lists its entries; each opens the details page with its title and content.
    public class AboutTests : PhoneTest
    {
        [Fact]
        public void AppVersionShowsTheVersionPageAndBackReturns()
        {
            Start();
            Phone.TapTab("About");
            // Logs is hidden here because App.EnableLogs is off, as it is outside the third test.
            Assert.DoesNotContain("Logs", Screen);
            Phone.Tap("App version");
            var screen = Screen;
            Assert.StartsWith("DetailsView", screen);
            Assert.Contains("TitleView Label \"App version\"", screen);
            // The version page is HTML in a WebView, so the version text is matched inside it.
            Assert.Contains("DetailsWebView WebView html \"<html>", screen);
            Assert.Contains("System Version: 2.0.5", screen);

            Phone.Back();
            screen = Screen;
            Assert.StartsWith("AboutView", screen);
            Assert.Contains("TitleView Label \"About\"", screen);
        }

        [Fact]
        public void InGermanEntriesMatchTheirGermanTextsAndFollowTheToggle()
        {
            Start();
            Phone.TapTab("About");
            // The Language tab toggles: this first tap turns German on, and the tap at 772 turns
            // it off again.
            Phone.TapTab("Language");
            Phone.Tap("Impressum");
            var screen = Screen;
            Assert.Contains("TitleView Label \"Impressum\"", screen);
            // The German entry opens the German legal page, and the English one opens the global
            // English page.
            Assert.Contains("/de/de/general/legal.html", screen);

            Phone.TapTab("Language");
            screen = Screen;
            Assert.Contains("TitleView Label \"Imprint\"", screen);
            Assert.Contains("/global/en/general/legal.html", screen);
        }

        [Fact]
        public void LogsShowWhenEnabledAndOpenTheTimingLog()
        {
            // App.EnableLogs is static and shared by all tests; it is set before Start and reset
            // in finally, so a failed assertion cannot leave it on for later tests.
            App.EnableLogs = true;
            try
            {
                Start();
                Phone.TapTab("About");
                Phone.Tap("Logs");
                var screen = Screen;
                Assert.Contains("TitleView Label \"Logs\"", screen);
                Assert.Contains("No Data", screen);
            }
            finally
            {
                App.EnableLogs = false;
            }
        }
    }
}
