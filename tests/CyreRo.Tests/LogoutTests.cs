using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    // Job 14: the Logout tab turns demo mode off and returns to the login screen.
    public class LogoutTests : PhoneTest
    {
        [Fact]
        public void LogoutReturnsToTheLoginPageWithDemoModeOff()
        {
            StartDemo();
            Phone.TapTab("Logout");
            var screen = Screen;
            Assert.StartsWith("LoginView in ShellContainer", screen);
            Assert.Contains("tabs: [Login] Server Demo About Deutsch", screen);

            // Out of demo mode, empty fields no longer sign in.
            Phone.Tap("ButtonLogin");
            Assert.Contains("ErrorMessage Label \"Please enter your username and password.\"", Screen);
        }
    }
}
