using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CyreRo.Helpers;
using CyreRo.ServiceModels;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>
    /// Jobs 9 (value tab, demo mode), 10 (trend tab) and 11 (details tab) on the demo meter
    /// e_Electricity_Hall_01: counter ELECTRICITY-HALL-01, constant 10, range 0 - 9999999, installed
    /// 12/22/2019 at 0, limits 100 - 10800, monthly.
    /// </summary>
    public class DataEntryTests : PhoneTest
    {
        [Fact]
        public void ValueTabShowsConsumptionAndWarningsAndTheSavedReadingBecomesTheCurrentValue()
        {
            OpenElectricityMeter();
            var screen = Screen;
            Assert.StartsWith("DataPointEntryView", screen);
            Assert.Contains("TitleView Label \"e_Electricity_Hall_01\"", screen);
            // The Save button appears only once a reading has been typed.
            Assert.DoesNotContain("btnSave", screen);

            // (reading - install value 0) x constant 10
            Phone.Type("entryCounter", "1000");
            screen = Screen;
            // 1000 × 10 = 10,000 lies within the limits 100 to 10800, so no warning is shown.
            Assert.Contains("lblConsumptionValue Label \"10,000\"", screen);
            Assert.DoesNotContain("imgWarning", screen);
            Assert.Contains("btnSave Button \"Save\"", screen);

            Phone.Type("entryCounter", "5");
            screen = Screen;
            // 5 × 10 = 50 is under the lower limit of 100.
            Assert.Contains("lblConsumptionValue Label \"50\"", screen);
            Assert.Contains("lblWarning Label \"The consumption is below the lower limit.\"", screen);

            Phone.Type("entryCounter", "1100");
            screen = Screen;
            // 1100 × 10 = 11,000 is over the upper limit of 10800, and only this case is asserted
            // to show the warning image.
            Assert.Contains("lblConsumptionValue Label \"11,000\"", screen);
            Assert.Contains("lblWarning Label \"The consumption is above the upper limit.\"", screen);
            Assert.Contains("imgWarning Image", screen);

            Phone.Tap("btnSave");
            Phone.Tap("BackButton");
            screen = Screen;
            Assert.StartsWith("DataPointsView", screen);
            // The list shows the raw counter reading (1,100), not the consumption, on the meter's
            // first item.
            Assert.Contains("CurrentValue Label \"1,100\"", Item(screen, 0));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TrendTabListsTheSavedReadingAndSwitchesToInterpolatedValues()
        {
            OpenElectricityMeter();
            Phone.Type("entryCounter", "1100");
            Phone.Tap("btnSave");
            Phone.Tap("TrendTab");

            var period = CurrentPeriod();
            var screen = Screen;
            // The trend lists twelve monthly periods, one "#n Grid" row each, with the current
            // period first.
            Assert.Equal(12, Regex.Matches(screen, @"#\d+ Grid").Count);
            Assert.Contains($"Label \"{period:d}\"", Item(screen, 0));
            Assert.Contains("Label \"1,100\"", Item(screen, 0));
            Assert.Contains("Label \"11,000\"", Item(screen, 0));
            Assert.Contains($"Label \"{period.AddMonths(-1):d}\"", Item(screen, 1));
            // The previous period holds no reading, since only one was saved.
            Assert.DoesNotContain("1,100", Item(screen, 1));
            Assert.Contains($"Label \"{period.AddMonths(-11):d}\"", screen);
            // Charts of the 12 periods; 11,000 is above the upper limit, nothing below the lower.
            Assert.Contains("barchartView ChartView BarChart 12 entries", screen);
            Assert.Contains("lineChartView ChartView LineChart 12 entries", screen);
            Assert.Contains("lineChartUpperView ChartView LineChart 12 entries", screen);
            Assert.Contains("pointChartView ChartView LineChart 12 entries", screen);
            Assert.Contains("lineCharLowerView ChartView no chart", screen);

            // The counter on the period date, from install (0) to the reading; consumption x 10.
            Phone.Tap("Interpolated values");
            // The quoted label texts of row 0, in order: period date, interpolated counter,
            // consumption.
            var row = Regex.Matches(Item(Screen, 0), "Label \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(period.ToString("d"), row[0]);
            // The value depends on today's date, so only a range is checked; labels carry group
            // separators, so they are parsed in the current culture.
            var counter = double.Parse(row[1], CultureInfo.CurrentCulture);
            Assert.InRange(counter, 1000, 1200);
            // The consumption column must equal the interpolated counter × constant 10, rounded to
            // three places.
            Assert.Equal(Math.Round(counter * 10, 3), double.Parse(row[2], CultureInfo.CurrentCulture));

            // A row opens the value tab on its period, with the reading held there.
            Phone.Tap("Counter values");
            // Row #0 opens the value tab on the current period.
            Phone.Tap("#0");
            screen = Screen;
            Assert.Contains("entryCounter Entry \"1,100\"", screen);
            Assert.Contains("lblConsumptionValue Label \"11,000\"", screen);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void DetailsTabShowsTheMeter()
        {
            OpenElectricityMeter();
            Phone.Tap("DetailsTab");
            var screen = Screen;
            Assert.Contains("lblDetailsName Label \"e_Electricity_Hall_01\"", screen);
            Assert.Contains("lblDetailsDescription Label \"Electricity_Hall_01\"", screen);
            Assert.Contains("lblDetailsUnit Label \"kWh\"", screen);
            // The monthly cycle is shown as "1 month"; the range end carries a leading "- ".
            Assert.Contains("lblDetailsCycle Label \"1 month\"", screen);
            Assert.Contains("lblDetailsCounterNumber Label \"ELECTRICITY-HALL-01\"", screen);
            Assert.Contains("lblDetailsConstant Label \"10\"", screen);
            Assert.Contains("lblDetailsRangeStart Label \"0\"", screen);
            Assert.Contains("lblDetailsRangeEnd Label \"- 9999999\"", screen);
            // The date and number texts are fixed strings, so this test assumes a culture that
            // formats like en-US.
            Assert.Contains("lblDetailsInstallDate Label \"12/22/2019\"", screen);
            Assert.Contains("lblDetailsInstallValue Label \"0\"", screen);
            Assert.Contains("lblDetailsUpperLimit Label \"10800\"", screen);
            Assert.Contains("lblDetailsLowerLimit Label \"100\"", screen);
        }

        [Fact]
        public void AReadingBelowThePreviousOneCountsAsRolloverOfTheCounterRange()
        {
            OpenElectricityMeter();
            // The previous reading, picked 40 days back (an earlier period) at 08:30.
            Phone.Date("dtPicker", DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd"));
            Phone.Time("tmPicker", "08:30");
            Assert.Contains($"btnDatePicker Button \"{DateTime.Today.AddDays(-40):d}\"", Screen);
            Assert.Contains("btnTimePicker Button \"08:30:00\"", Screen);
            // The reading lies 9 below the range end 9999999, so the next, smaller reading is
            // taken as a rollover.
            Phone.Type("entryCounter", "9999990");
            Phone.Tap("btnSave");

            Phone.Date("dtPicker", DateTime.Today.ToString("yyyy-MM-dd"));
            Phone.Type("entryCounter", "5");
            // (9999999 - 9999990 + 5 - 0) x 10
            Assert.Contains("lblConsumptionValue Label \"140\"", Screen);
            // 140 is within 100 to 10800, so no warning is shown.
            Assert.DoesNotContain("imgWarning", Screen);
        }

        [Fact]
        public void UnsetCounterSettingsTakeDefaultsAndARolloverCountsFromTheRangeStart()
        {
            StartDemo();
            var meter = App.DemoData.Values.Cast<MatrixInfo>().SelectMany(m => m.Data).Single(d => d.Name == "e_Electricity_Hall_01");
            // The three counter settings are cleared on the live demo data before the meter page
            // is opened, so the page reads them as null.
            meter.Counter.InstallValue = meter.Counter.RangeStart = meter.Counter.Constant = null;
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("#0");

            // No earlier reading and no install value: from 0, with a factor of 1.
            Phone.Date("dtPicker", DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd"));
            Phone.Type("entryCounter", "9999990");
            // (9999990 − 0) × 1 = 9,999,990: the install value falls back to 0 and the constant to
            // 1.
            Assert.Contains("lblConsumptionValue Label \"9,999,990\"", Screen);
            Phone.Tap("btnSave");
            // A rollover with no range start runs on from 0: 9999999 - 9999990 + 5.
            Phone.Date("dtPicker", DateTime.Today.ToString("yyyy-MM-dd"));
            Phone.Type("entryCounter", "5");
            Assert.Contains("lblConsumptionValue Label \"14\"", Screen);
            Assert.Empty(Phone.Crashes);

            // Range 100 - 1000, 990 to 120 in ten days: 10 up to the end, 20 on from the start, so
            // 1005 on day five.
            var day = new DateTime(2024, 1, 1);
            // Arguments as used here: date of the later reading, wanted date, date of the earlier
            // reading, later value 120, earlier value 990, counter. The rollover adds 30 over ten
            // days, 3 a day, so day five gives 990 + 15 = 1005, which is returned above RangeEnd
            // and not as 105.
            DataEntryHelper.CalculateInterpolationValue(day.AddDays(10), day.AddDays(5), day, 120, 990, new CounterInfo { RangeStart = 100, RangeEnd = 1000 }, out double onDayFive);
            Assert.Equal(1005, onDayFive);
        }

        [Fact]
        public void AReadingBeforeTheInstallDateIsRefusedAndNotSaved()
        {
            StartDemo();
            // The demo meters are installed at midnight, so the date picker (from the install day
            // on) offers no earlier time; this one is installed at noon.
            var meter = App.DemoData.Values.Cast<MatrixInfo>().SelectMany(m => m.Data).Single(d => d.Name == "e_Electricity_Hall_01");
            // The install date is set on the live demo data before the meter is opened.
            meter.Counter.InstallDate = DateTimeConvertor.FromDateTime(new DateTime(2019, 12, 22, 12, 0, 0), true);
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("#0");

            Phone.Date("dtPicker", "2019-12-22");
            // 08:00 on the install day is four hours before the noon install time.
            Phone.Time("tmPicker", "08:00");
            Phone.Type("entryCounter", "1000");
            Phone.Tap("btnSave");
            Assert.Contains("ErrorMessage Label \"The acquisition time is before the counter's installation date.\"", Screen);
            // Neither the entered readings nor the counter values gain an entry.
            Assert.Empty(meter.EntryCountValues);
            Assert.Empty(meter.CountValues);
            Phone.Tap("TrendTab");
            // The refused reading shows nowhere in the trend.
            Assert.DoesNotContain("1,000", Screen);
        }

        [Fact]
        public void ASaveAcrossACounterRolloverStoresAPositivePeriodConsumptionOnTheServer()
        {
            Start();
            // This test uses the server's seeded data, reached through ConnectToServer and Login,
            // not the demo data.
            ConnectToServer();
            Login();
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("Gas_Boiler_01");
            // Server seed meter 3002: range 0 - 99999, constant 10, last reading 47.606 after the
            // rollover, last period counter 99,996.116 from before it.
            Phone.Type("entryCounter", "150.25");
            // The value tab shows the consumption since the last reading, which is already past
            // the rollover: (150.25 − 47.606) × 10 = 1,026.44.
            Assert.Contains("lblConsumptionValue Label \"1,026.44\"", Screen);
            Phone.Tap("btnSave");

            var gas = Store.Data.Datapoints.Single(d => d.ID == 3002);
            var counter = gas.CountValues.Last();
            // The stored counter is taken at the period's timestamp, so it lies between the last
            // reading and the new one.
            Assert.InRange(counter.Value, 47.606, 150.25);
            // (99999 - 99996.116 + counter - 0) x 10
            Assert.Equal((99999 - 99996.116 + counter.Value) * 10, gas.Values.Single(r => r.Timestamp == counter.Timestamp).Value, 3);
        }

        /// <summary>
        /// StartDemo, then the first list entry, its datapoint view and its first meter, whose
        /// title is asserted to be e_Electricity_Hall_01; four tests start this way.
        /// </summary>
        private void OpenElectricityMeter()
        {
            StartDemo();
            Phone.Tap("#0");
            Phone.Tap("DatapointView");
            Phone.Tap("#0");
        }
    }
}
