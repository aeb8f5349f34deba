/*
 * Drives demo mode through the data point screens of the first demo site. It covers the date view
 * with twelve monthly periods and their open/all meter counts, the list of meters still open for
 * one date, and the meter view with current and previous readings, name sort and search. It also
 * checks back navigation to the quick links and a site whose meters were cleared. Each test taps
 * controls by name or by list index and checks the text that Screen returns. Expected dates come
 * from CurrentPeriod, so they shift with today's day of the month.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CyreRo.ServiceModels;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>Job 8: the data points of a link (demo site "Production hall 1", monthly meters).</summary>
    public class DataPointsTests : PhoneTest
    {
        [Fact]
        public void DateViewListsTwelvePeriodsWithOpenCountsAndSortsByDate()
        {
            OpenDemoSite();
            Phone.Tap("ClockDateView");

            // On 20 March newest is 1 April and oldest is 1 May of the year before, which gives
            // twelve periods; on 10 March they are 1 March and 1 April.
            var newest = CurrentPeriod();
            var oldest = newest.AddMonths(-11);
            // The range label ends on the 1st of the month after today's month, whatever the day.
            // On both 10 and 20 March it ends on 1 April.
            var thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var screen = Screen;
            // Each period row carries one "Dates Label", so this counts the rows.
            Assert.Equal(12, Regex.Matches(screen, "Dates Label").Count);
            Assert.Contains($"DateRangeLbl Label \"{oldest:d} - {thisMonth.AddMonths(1):d}\"", screen);
            // The default order puts the newest period first.
            Assert.Contains($"Dates Label \"{newest:d}\"", Item(screen, 0));
            Assert.Contains($"Dates Label \"{oldest:d}\"", Item(screen, 11));
            // Open meters / all meters: none read yet.
            Assert.Contains("Label \"3/3\"", Item(screen, 0));

            // Tapping the Date column header flips the list to oldest first.
            Phone.Tap("DateLbl");
            screen = Screen;
            Assert.Contains($"Dates Label \"{oldest:d}\"", Item(screen, 0));
            Assert.Contains($"Dates Label \"{newest:d}\"", Item(screen, 11));
        }

        [Fact]
        public void TappingADateListsTheMetersStillOpenForIt()
        {
            OpenDemoSite();
            Phone.Tap("ClockDateView");
            // Item #1 is the period before the newest one, because the list starts newest first.
            var previous = CurrentPeriod().AddMonths(-1);
            Phone.Tap("#1");
            var screen = Screen;
            // No meter has a reading yet, so all three are listed for that period.
            Assert.Equal(3, Regex.Matches(screen, "DatapointName Label").Count);
            Assert.Contains($"CurrentLbl Label \"{previous:d}\"", screen);

            // A reading for the electricity meter in that period closes it there.
            Phone.Tap("#0");
            Phone.Type("entryCounter", "1000");
            Phone.Tap("btnSave");
            // Back from the entry page lands on the open-meter list for the same date, which has
            // been refreshed.
            Phone.Tap("BackButton");
            screen = Screen;
            Assert.StartsWith("DataPointsView", screen);
            Assert.DoesNotContain("e_Electricity_Hall_01", screen);
            Assert.Contains("DatapointName Label \"e_Gas_Hall_01\"", screen);
            Assert.Contains("DatapointName Label \"e_Water_Hall_01\"", screen);

            // In the date view, only the period that got the reading drops to 2/3; the current one
            // stays 3/3.
            Phone.Tap("BackButton");
            screen = Screen;
            Assert.Contains("Label \"3/3\"", Item(screen, 0));
            Assert.Contains($"Dates Label \"{previous:d}\"", Item(screen, 1));
            Assert.Contains("Label \"2/3\"", Item(screen, 1));
        }

        [Fact]
        public void DatapointViewShowsCurrentAndPastValuesSortsByNameAndFiltersBySearch()
        {
            OpenDemoSite();
            Phone.Tap("DatapointView");
            // A reading 40 days ago (a past period) and one today.
            Phone.Tap("#0");
            // Forty days back always falls in an earlier monthly period than today, so this
            // reading becomes "Previous".
            Phone.Date("dtPicker", DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd"));
            Phone.Type("entryCounter", "900");
            Phone.Tap("btnSave");
            Phone.Date("dtPicker", DateTime.Today.ToString("yyyy-MM-dd"));
            Phone.Type("entryCounter", "1000");
            Phone.Tap("btnSave");
            Phone.Tap("BackButton");

            var screen = Screen;
            var electricity = Item(screen, 0);
            Assert.Contains("DatapointName Label \"e_Electricity_Hall_01\"", electricity);
            Assert.Contains("CurrentLbl Label \"Current\"", electricity);
            // The value is shown with the en-US thousands separator that PhoneTest sets as the
            // language.
            Assert.Contains("CurrentValue Label \"1,000\"", electricity);
            Assert.Contains("PastLbl Label \"Previous\"", electricity);
            Assert.Contains("PastValue Label \"900\"", electricity);
            // Item #1, the next meter by name, has no reading, so its current value is empty.
            Assert.Contains("CurrentValue Label \"\"", Item(screen, 1));

            // The first tap sorts by name descending, so water comes first; the second tap returns
            // to ascending.
            Phone.Tap("DataPointLbl");
            Assert.Contains("e_Water_Hall_01", Item(Screen, 0));
            Phone.Tap("DataPointLbl");
            Assert.Contains("e_Electricity_Hall_01", Item(Screen, 0));

            // The search field only exists on screen after ColumnBar is swiped down.
            Assert.DoesNotContain("EntrySearch", Screen);
            Phone.Swipe("ColumnBar", "down");
            // The capital "GAS" still finds e_Gas_Hall_01, so the filter ignores case and leaves
            // exactly one meter.
            Phone.Type("EntrySearch", "GAS");
            screen = Screen;
            Assert.Contains("DatapointName Label \"e_Gas_Hall_01\"", screen);
            Assert.Equal(1, Regex.Matches(screen, "DatapointName Label").Count);
            Phone.Swipe("ColumnBar", "up");
            Assert.DoesNotContain("EntrySearch", Screen);
        }

        [Fact]
        public void TitleBarBackReturnsToTheQuickLinks()
        {
            OpenDemoSite();
            Assert.Contains("TitleView Label \"Production hall 1\"", Screen);
            // The first list holds the meters open in the current period: back shows the date view first.
            Phone.Tap("BackButton");
            Assert.Contains("Dates Label", Screen);
            Phone.Tap("BackButton");
            Assert.StartsWith("QuickLinksView", Screen);

            // Opening the meter view from the site and going back skips the date view and returns
            // straight to the quick links.
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("BackButton");
            Assert.StartsWith("QuickLinksView", Screen);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ASiteWithoutMetersShowsItsTextAndStillSortsAndSearches()
        {
            StartDemo();
            // StartDemo has filled App.DemoData; emptying the first site's meter list before
            // opening it leaves the site with no meters.
            App.DemoData.Values.Cast<MatrixInfo>().First().Data.Clear();
            Phone.Tap("#0");
            Assert.Contains("NoDatapointsErrorMessage Label \"", Screen);

            // Sorting and searching an empty list must neither crash nor hide the no-datapoints
            // text.
            Phone.Tap("ClockDateView");
            Phone.Tap("DateLbl");
            Phone.Swipe("ColumnBar", "down");
            Phone.Type("EntrySearch", "GAS");
            Assert.Contains("NoDatapointsErrorMessage Label \"", Screen);
            Assert.Empty(Phone.Crashes);
        }

        /// <summary>
        /// Starts demo mode and opens list item #0, the site titled "Production hall 1".
        /// </summary>
        private void OpenDemoSite()
        {
            StartDemo();
            Phone.Tap("#0");
        }
    }
}
