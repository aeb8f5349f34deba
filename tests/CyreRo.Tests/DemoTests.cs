/*
 * Checks demo mode, which signs in without a server. The quick links show three demo sites whose
 * meter views add up to six meters. A reading saved in demo mode goes into the meter object held
 * in App.DemoData, not into the app's database. After logout, a new demo login no longer shows it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CyreRo.ServiceModels;
using CyreRo.Services;
using CyreRo.ViewModels;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>Job 4: demo mode, no server.</summary>
    public class DemoTests : PhoneTest
    {
        [Fact]
        public void DemoLoginShowsTheThreeDemoSitesWithTheirSixMeters()
        {
            StartDemo();

            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            Assert.Contains("QuickLinkLbl Label \"Production hall 1\"", screen);
            Assert.Contains("QuickLinkLbl Label \"Production hall 2\"", screen);
            Assert.Contains("QuickLinkLbl Label \"Packaging\"", screen);
            // There is no fourth list item, so exactly three sites are listed.
            Assert.DoesNotContain("#3", screen);

            // Counts the meters in each site's meter view. Going back after each count returns to
            // the quick links so the next index can be tapped.
            var meters = new[] { "#0", "#1", "#2" }.Sum(site =>
            {
                Phone.Tap(site);
                Phone.Tap("DatapointView");
                var count = Regex.Matches(Screen, "DatapointName Label").Count;
                Phone.Tap("BackButton");
                return count;
            });
            Assert.Equal(6, meters);
        }

        [Fact]
        public void ADemoReadingLivesInMemoryOnlyAndIsGoneAfterLogout()
        {
            StartDemo();
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("#0");
            Phone.Type("entryCounter", "1000");
            Phone.Tap("btnSave");
            Phone.Back();
            Assert.Contains("CurrentValue Label \"1,000\"", Screen);

            // The reading is in App.DemoData's meter, not in the local database.
            var meter = App.DemoData.Values.Cast<MatrixInfo>().SelectMany(m => m.Data).Single(d => d.Name == "e_Electricity_Hall_01");
            Assert.Equal(1000, meter.EntryCountValues.Single().Value);
            // Reads every stored DatapointValue through the app's own database service; .Result
            // waits for the query.
            var stored = ViewModelLocator.Resolve<IDBService>().GetDataAsync<DatapointValue>().Result;
            Assert.Empty(stored);

            // Logging out and signing in to demo again rebuilds the demo sites without the saved
            // reading.
            Phone.TapTab("Logout");
            Phone.Tap("Demo");
            Phone.Tap("ButtonLogin");
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Assert.DoesNotContain("CurrentValue Label \"1,000\"", Screen);
            Assert.Empty(Phone.Crashes);
        }
    }
}
