/*
 * After an online sign-in, compares the quick links on screen and the rows in the app's SQLite
 * file with the server's MobileApiStore data. Tests change Store.Data between loads or logins to
 * see what the app keeps, reloads or removes. Db opens the database file under the temporary
 * XDG_DATA_HOME that PhoneTest sets and returns the first column of a query as longs. SyncIcon and
 * Count read the screen text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreRo.ServiceModels;
using CyreRo.Services;
using CyreRo.ViewModels;
using SQLite;
using Xunit;

namespace CyreRo.Tests
{
    /// <summary>
    /// Job 7: after an online login the server's matrix links show with their sync state and are
    /// stored in the local database (LocalDbService.SaveQuickLinks), later loads read them from
    /// there, and with none the no-quick-links text shows.
    /// </summary>
    public class QuickLinksTests : PhoneTest
    {
        /// <summary>
        /// Ids of the stored non-demo links, in ascending order; demo links are stored with IsDemo
        /// = 1.
        /// </summary>
        private const string StoredLinks = "select Id from QuickLink where IsDemo = 0 order by Id";

        [Fact]
        public void OnlineLoginListsTheServersMatrixLinksAndStoresEachMatrix()
        {
            Start();
            ConnectToServer();
            Login();

            var screen = Screen;
            Assert.Contains("QuickLinkLbl Label \"Boiler house\"", screen);
            Assert.Contains("QuickLinkLbl Label \"Office building\"", screen);
            Assert.Contains("QuickLinkLbl Label \"Warehouse\"", screen);
            Assert.DoesNotContain("Site overview", screen);
            // Each of the three links shows the sync_white icon right after sign-in.
            Assert.Equal(3, Count(screen, "SyncStatusImg Image sync_white"));

            // Only the server links of Type 162 are expected on the phone.
            var links = Store.Data.QuickLinks.Where(l => l.Type == 162).ToList();
            // The comparison is order-sensitive, so it relies on the server listing these links in
            // ascending Id order.
            Assert.Equal(links.Select(l => l.Id), Db(StoredLinks));
            foreach (var link in links)
            {
                // Each stored link has exactly one MatrixInfo row.
                Assert.Equal(new long[] { link.Id }, Db($"select QuickLinkId from MatrixInfo where QuickLinkId = {link.Id}"));
                // The relation rows of a link match its DatapointIds.
                Assert.Equal(link.DatapointIds.OrderBy(id => id), Db($"select DataPointId from QuickLinkDatapointInfo where QuickLinkId = {link.Id} order by DataPointId"));
                foreach (var dp in Store.Data.Datapoints.Where(d => link.DatapointIds.Contains(d.ID)))
                {
                    // Readings from all four value lists become DatapointValue rows; lists of 2,
                    // 1, 0 and 3 readings give 6 rows.
                    var readings = dp.Values.Count + dp.EntryValues.Count + dp.CountValues.Count + dp.EntryCountValues.Count;
                    Assert.Equal(readings, Db($"select count(*) from DatapointValue where DatapointId = {dp.ID}").Single());
                }
            }
        }

        [Fact]
        public void LaterLoadsReadTheLocalDatabase()
        {
            Start();
            ConnectToServer();
            Login();

            // Warehouse is removed only on the server after sign-in. Switching tabs reloads the
            // links from the local database, so it still shows.
            Store.Data.QuickLinks.RemoveAll(l => l.Name == "Warehouse");
            Phone.TapTab("About");
            Phone.TapTab("QuickLinks");
            Assert.Contains("QuickLinkLbl Label \"Warehouse\"", Screen);
        }

        [Fact]
        public void ServerWithoutMatrixLinksShowsTheNoQuickLinksText()
        {
            Start();
            ConnectToServer();
            // Removing every Type 162 link before sign-in leaves the app with no links.
            Store.Data.QuickLinks.RemoveAll(l => l.Type == 162);
            Login();

            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            Assert.Contains("NoQuickLinksErrorMessage Label \"No quick links available.\"", screen);
            Assert.DoesNotContain("QuickLinkLbl", screen);
        }

        [Fact]
        public void ReadingKeptOfflineMarksItsLinkNotSynced()
        {
            Start();
            ConnectToServer();
            Login();
            // With the network off, the saved reading stays on the phone. Its link switches to
            // upload_white while the others keep sync_white.
            Phone.Network(false);
            Phone.Tap("Boiler house");
            Phone.Tap("Heat_Boiler_01");
            Phone.Type("entryCounter", "422900");
            Phone.Tap("btnSave");
            Phone.Back();
            Phone.Back();

            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            Assert.Equal("upload_white", SyncIcon(screen, "Boiler house"));
            Assert.Equal("sync_white", SyncIcon(screen, "Office building"));
        }

        [Fact]
        public void NextLoginRemovesLinksAndMetersTheServerNoLongerLists()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.TapTab("Logout");

            Store.Data.QuickLinks.RemoveAll(l => l.Name == "Office building");
            // Meter 3007 is taken off Warehouse while the link itself stays on the server.
            Store.Data.QuickLinks.Single(l => l.Name == "Warehouse").DatapointIds.Remove(3007);
            Phone.TapTab("Login");
            Phone.Type("EntryLogin", "anna");
            Phone.Type("EntryPassword", "anna123");
            Phone.Tap("ButtonLogin");

            var screen = Screen;
            Assert.Contains("QuickLinkLbl Label \"Warehouse\"", screen);
            Assert.DoesNotContain("Office building", screen);

            Assert.Equal(new long[] { 2001, 2003 }, Db(StoredLinks));
            Assert.Equal(new long[] { 3005, 3006 }, Db("select DataPointId from QuickLinkDatapointInfo where QuickLinkId = 2003 order by DataPointId"));
            // Office building's meters (3003, 3004) and the meter taken off Warehouse (3007) go
            // with their counters and readings; the demo links stay.
            foreach (var table in new[] { "DatapointInfo where Id", "CounterInfo where DatapointId", "DatapointValue where DatapointId", "QuickLinkDatapointInfo where DataPointId" })
            {
                // The table text is followed by "in (...)", so the first query reads "select
                // count(*) from DatapointInfo where Id in (3003, 3004, 3007)".
                Assert.Equal(0, Db($"select count(*) from {table} in (3003, 3004, 3007)").Single());
            }
            Assert.Empty(Db("select QuickLinkId from MatrixInfo where QuickLinkId = 2002"));
            // The next login leaves the three demo links untouched.
            Assert.Equal(new long[] { 1, 2, 3 }, Db("select Id from QuickLink where IsDemo = 1 order by Id"));
        }

        [Fact]
        public void LinksSavedWithoutMatrixDetailsKeepTheirMetersLoadAndAreRemovedAgain()
        {
            Start();
            ConnectToServer();
            Login();
            // Uses the app's own local database service, which the test calls directly instead of
            // going through the screens.
            var localDb = ViewModelLocator.Resolve<ILocalDbService>();
            var links = localDb.GetQuickLinksAsync(false).Result;
            // Relation row count before the save, used below to show that the meters were kept.
            var relations = Db("select count(*) from QuickLinkDatapointInfo").Single();

            // The same links without their matrix details, and a new one without any.
            localDb.SaveQuickLinks(links.Select(l => new QuickLink { Id = l.Id, Name = l.Name, OrderNo = l.OrderNo })
                .Append(new QuickLink { Id = 2009, Name = "New site", OrderNo = 4 }).ToList());
            // Links saved without details stay listed, and the new link 2009 is added.
            Assert.Equal(new long[] { 2001, 2002, 2003, 2009 }, localDb.GetQuickLinksAsync(false).Result.Select(l => l.Id));
            // Links arriving without matrix details keep their existing meter relations.
            Assert.Equal(relations, Db("select count(*) from QuickLinkDatapointInfo").Single());

            // Saving the original list removes 2009, because it is not in that list.
            localDb.SaveQuickLinks(links);
            Assert.Equal(new long[] { 2001, 2002, 2003 }, Db(StoredLinks));
        }

        private static List<long> Db(string sql)
        {
            // The app's database file inside this test's XDG_DATA_HOME folder.
            var path = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "EnMProMobileDB.db3");
            using (var db = new SQLiteConnection(path))
            {
                // A new connection is opened and disposed on every call.
                return db.QueryScalars<long>(sql);
            }
        }

        /// <summary>The sync icon shown on the quick link with that name.</summary>
        private static string SyncIcon(string screen, string name)
        {
            // Finds the link's label line, then searches backwards from it for the nearest icon
            // line, which the screen text puts above the label. It returns the text after the
            // "SyncStatusImg Image " prefix.
            var lines = screen.Split('\n');
            var label = Array.FindIndex(lines, l => l.Contains($"QuickLinkLbl Label \"{name}\""));
            var icon = Array.FindLastIndex(lines, label, l => l.Contains("SyncStatusImg Image "));
            return lines[icon].Trim().Substring("SyncStatusImg Image ".Length);
        }

        private static int Count(string text, string part)
        {
            // Splitting on the part gives one more piece than there are matches; "a x a" split on
            // "a" gives 3 pieces, so the count is 2.
            return text.Split(part).Length - 1;
        }
    }
}
