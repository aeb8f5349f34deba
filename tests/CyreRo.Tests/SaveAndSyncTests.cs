/*
 * Checks where a saved meter reading ends up as the network, the login and the server's
 * availability change: on screen, in the server's datapoints held by Store.Data, and in the local
 * database reached through ILocalDbService. Every test starts the app, connects and logs in, and
 * most then open Heat_Boiler_01 with OpenHeatMeter and enter a value with SaveReading.
 * Phone.Network and Store.Unavailable decide whether a save is sent at once or kept pending.
 * OnServer, Stored and NotSynced read the outcome back for the assertions.
 */
using System;
using System.Globalization;
using System.Linq;
using CyreRo.Services;
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>
    /// Jobs 9 (online and offline save), 12 (sync) and 15 (session expired) against the server
    /// stand-in; the meter is Heat_Boiler_01 (datapoint 3001, constant 1) of Boiler house (2001).
    /// </summary>
    public class SaveAndSyncTests : PhoneTest
    {
        /// <summary>
        /// Parent id passed to GetMatrixInfoAsync in Stored; the heat reading is then picked out of
        /// that matrix by Heat.
        /// </summary>
        const long BoilerHouse = 2001;
        const long Heat = 3001;
        /// <summary>
        /// Screen text whose presence after a save marks a reading still pending, as after an
        /// offline save, and whose absence marks one sent, as after an online save.
        /// </summary>
        const string Cloud = "cloud_upload_black";
        const string SessionExpired = "Your session has expired. Tap to log in again.";

        [Fact]
        public void OnlineSaveReachesTheServerAndIsStoredAsSynced()
        {
            Start();
            ConnectToServer();
            Login();
            OpenHeatMeter();
            SaveReading("500000");

            Assert.DoesNotContain(Cloud, Screen);
            Assert.Contains(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));
            Assert.True(Stored(500000).IsSynced);
        }

        [Fact]
        public void OfflineSaveIsStoredAsNotSyncedAndShowsTheCloud()
        {
            Start();
            ConnectToServer();
            Login();
            OpenHeatMeter();
            Phone.Network(false);
            SaveReading("500000");

            Assert.Contains(Cloud, Screen);
            Assert.DoesNotContain(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));
            Assert.False(Stored(500000).IsSynced);
            // One saved reading leaves four pending values here; the two saves in the last test
            // leave eight.
            Assert.Equal(4, NotSynced().Length);
        }

        [Fact]
        public void NetworkBackSendsPendingReadingsAndClearsTheSyncIcons()
        {
            Start();
            ConnectToServer();
            Login();
            OpenHeatMeter();
            Phone.Network(false);
            SaveReading("500000");
            Phone.Back();
            Assert.Contains("upload_black", Screen);
            Assert.Contains(Cloud, Screen);

            // Reconnecting alone triggers the sync: the assertions follow with no further step,
            // and the screen stays on DataPointsView.
            Phone.Network(true);

            Assert.StartsWith("DataPointsView", Screen);
            Assert.DoesNotContain("upload_black", Screen);
            Assert.DoesNotContain(Cloud, Screen);
            Assert.Contains(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));
            Assert.Empty(NotSynced());
        }

        [Fact]
        public void AfterAnOfflineLoginTheNetworkShowsSessionExpiredAndATapReturnsToLogin()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.TapTab("Logout");
            Phone.Network(false);
            Login();
            Assert.StartsWith("QuickLinksView", Screen);

            // After an offline login, the returning network shows the session message instead of
            // syncing.
            Phone.Network(true);
            Assert.Contains(SessionExpired, Screen);

            Phone.Tap(SessionExpired);
            Assert.StartsWith("LoginView in ShellContainer", Screen);
        }

        [Fact]
        public void ReadingsSavedAfterAnOfflineLoginAreSentOnlyAtTheNextOnlineLogin()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.TapTab("Logout");
            Phone.Network(false);
            Login();
            OpenHeatMeter();
            SaveReading("500000");
            Phone.Network(true);
            Assert.Contains(SessionExpired, Screen);
            // The reading saved offline is not sent when the network returns, because the session
            // has expired.
            Assert.DoesNotContain(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));

            Phone.Tap(SessionExpired);
            Login();

            Assert.Contains(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));
            Assert.DoesNotContain("upload_white", Screen);
            Assert.Empty(NotSynced());
        }

        [Fact]
        public void AFailedSyncShowsSessionExpiredAndKeepsTheReadingsPending()
        {
            Start();
            ConnectToServer();
            Login();
            OpenHeatMeter();
            Phone.Network(false);
            SaveReading("500000");
            // Set while the phone is still offline, so the sync attempt on reconnecting fails: the
            // message is shown and all four values stay pending.
            Store.Unavailable = true;

            Phone.Network(true);

            Assert.Contains(SessionExpired, Screen);
            Assert.Equal(4, NotSynced().Length);
        }

        [Fact]
        public void AnOnlineSaveAlsoSendsAReadingKeptWhileTheServerWasUnavailable()
        {
            Start();
            ConnectToServer();
            Login();
            OpenHeatMeter();
            Store.Unavailable = true;
            SaveReading("500000");
            Assert.Contains(Cloud, Screen);
            Assert.Equal(4, NotSynced().Length);

            Store.Unavailable = false;
            // The refresh that follows an online login keeps the reading still pending.
            var links = ViewModelLocator.Resolve<IEnMPROWebService>().GetQuickLinksAsync().Result;
            // Saving freshly fetched quick links must not clear the pending flags, so the count
            // stays at four.
            ViewModelLocator.Resolve<ILocalDbService>().SaveQuickLinks(links);
            Assert.Equal(4, NotSynced().Length);

            Phone.Back();
            // Opens the second datapoint in the list; this online save also sends the earlier
            // pending reading.
            Phone.Tap("#1");
            SaveReading("100");

            Assert.Contains(500000, OnServer(Heat).EntryCountValues.Select(r => r.Value));
            Assert.Empty(NotSynced());
        }

        [Fact]
        public void ASaveUnderACommaCultureReachesTheServerWithDotNumbers()
        {
            Start("DE");
            ConnectToServer();
            Login();
            OpenHeatMeter();
            Phone.Type("entryCounter", "500000,25");
            // Parsed under de-DE so that the comma is read as the decimal separator, as the label
            // shows it.
            var shownConsumption = double.Parse(((Label)Phone.Find("lblConsumptionValue")).Text, new CultureInfo("de-DE"));
            Phone.Tap("btnSave");

            var heat = OnServer(Heat);
            // An exact match on 500000.25 shows the typed comma arrived as a decimal point rather
            // than being dropped or misread.
            var entryCount = heat.EntryCountValues.Single(r => r.Value == 500000.25);
            // The server's consumption is found by the entry count's timestamp and must equal the
            // shown value to three decimal places.
            Assert.Equal(shownConsumption, heat.EntryValues.Single(r => r.Timestamp == entryCount.Timestamp).Value, 3);
            Assert.True(Stored(500000.25).IsSynced);
        }

        [Fact]
        public void TwoOfflineReadingsInTwoPeriodsSyncAsTwoReadings()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.Network(false);
            OpenHeatMeter();
            // Dates the first reading yesterday so that the two readings fall into two periods.
            Phone.Date("dtPicker", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            SaveReading("500000");
            Phone.Back();
            Phone.Tap("#0");
            SaveReading("500100");
            Assert.Equal(8, NotSynced().Length);

            Phone.Network(true);

            var heat = OnServer(Heat);
            var first = heat.EntryCountValues.Single(r => r.Value == 500000);
            var second = heat.EntryCountValues.Single(r => r.Value == 500100);
            // The second consumption is the difference of the counts, 500100 − 500000 = 100; the
            // next line requires the first consumption to differ from that.
            Assert.Equal(100, heat.EntryValues.Single(r => r.Timestamp == second.Timestamp).Value, 3);
            Assert.NotEqual(100, heat.EntryValues.Single(r => r.Timestamp == first.Timestamp).Value, 3);
            // The server must hold exactly two count values after the first reading's timestamp,
            // so the two readings were not merged into one.
            Assert.Equal(2, heat.CountValues.Count(r => r.Timestamp > first.Timestamp));
            Assert.Empty(NotSynced());
        }

        /// <summary>Boiler house, the datapoint view, Heat_Boiler_01.</summary>
        private void OpenHeatMeter()
        {
            // Taps by position: the first site, then the datapoint view, then the first datapoint.
            // The title check catches a list order that puts another meter first.
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("#0");
            Assert.Contains("TitleView Label \"Heat_Boiler_01\"", Screen);
        }

        private void SaveReading(string value)
        {
            Phone.Type("entryCounter", value);
            Phone.Tap("btnSave");
        }

        /// <summary>The datapoint as the server holds it.</summary>
        private MobileApiServer.Datapoint OnServer(long datapointId)
        {
            return Store.Data.Datapoints.Single(d => d.ID == datapointId);
        }

        /// <summary>The locally stored entry count reading of Heat_Boiler_01 with this value.</summary>
        private ServiceModels.DatapointValue Stored(double value)
        {
            var matrix = ViewModelLocator.Resolve<ILocalDbService>().GetMatrixInfoAsync(BoilerHouse).Result;
            // Readings match by exact double equality, so the stored value must be exactly the
            // typed one, e.g. 500000.25.
            return matrix.Data.Single(d => d.ID == Heat).EntryCountValues.Single(r => r.Value == value);
        }

        private ServiceModels.DatapointValue[] NotSynced()
        {
            return ViewModelLocator.Resolve<ILocalDbService>().GetNotSyncedValues().Result.ToArray();
        }
    }
}
