/*
 * Checks the app's first screen, its region handling and the first-run database, mostly through
 * Start and the screen text.
 */
using System;
using System.Globalization;
using CyreRo.ServiceModels;
using CyreRo.Services;
using Xunit;

namespace CyreRo.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsTheLoginScreenWithItsTabs()
        {
            Start();
            var screen = Screen;
            Assert.StartsWith("LoginView", screen);
            Assert.Contains("tabs: [Login] Server Demo About Deutsch", screen);
            Assert.Contains("EntryLogin Entry", screen);
            Assert.Contains("EntryPassword Entry", screen);
            Assert.Contains("ButtonLogin Button \"Login\"", screen);
        }

        [Fact]
        public void GermanRegionGivesGermanNumbersWhileTextsStayEnglish()
        {
            Start("DE");
            Assert.Equal("de", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            // ToString uses the current culture, so the DE region turns 1.5 into 1,5 while the
            // button text stays English.
            Assert.Equal("1,5", 1.5.ToString());
            Assert.Contains("ButtonLogin Button \"Login\"", Screen);
        }

        [Fact]
        public void AFirstStartsDatabaseHoldsTheDemoSitesAtOnce()
        {
            // A DBService built directly, without Start, must already hold three demo quick links
            // on its first read.
            var database = new DBService(new LoggerService<Type>());
            Assert.Equal(3, database.GetDataAsync<QuickLink>(true).Result.Count);
        }

        [Fact]
        public void APhoneWithNoRegionSetStillStarts()
        {
            Start("");
            Assert.StartsWith("LoginView", Screen);
        }
    }
}
