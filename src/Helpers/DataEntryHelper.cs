using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CyreRo.Languages;
using CyreRo.ServiceModels;

namespace CyreRo.Helpers
{
    /// <summary>
    /// Static helpers for reading entry, consumption, cycle dates and plausibility checks. The
    /// lookup methods read the shared DatapointInfo, so it must be assigned before any of them is
    /// called.
    /// </summary>
    public class DataEntryHelper
    {
        public static DatapointInfo DatapointInfo { get; set; }

        /// <summary>
        /// Calculate consumption for counter
        /// </summary>
        /// <param name="previousValue">Previous record's counter value</param>
        /// <param name="currentValue">Current record's counter value</param>
        /// <param name="counterConstant">Counter's constant value</param>
        /// <returns>Consumption value</returns>
        public static double CalculateCounterConsumptionValue(double previousValue, double currentValue, double counterConstant)
        {
            // Reading difference times the constant, rounded to three decimals. For example,
            // 1200.5 to 1210.75 with constant 2 gives 20.5. A lower current value gives a negative
            // result.
            return Math.Round(((currentValue - previousValue) * counterConstant), 3);
        }

        /// <summary>
        /// Calculate consumption for counter with range
        /// </summary>
        /// <param name="previousValue">Previous record's counter value</param>
        /// <param name="currentValue">Current record's counter value</param>
        /// <param name="counterInfo">Counter's constant value</param>
        /// <returns>>Consumption value</returns>
        public static double CalculateCounterConsumptionValue(double previousValue, double currentValue, CounterInfo counterInfo)
        {
            // With a null counterInfo all three stay 0, so the constant of 0 makes the result 0.
            // A counter without a range counts from 0, and one without a constant has a factor
            // of 1, as in CalculateConsumption.
            var rangeStart = 0.0d;
            var rangeEnd = 0.0d;
            var constant = 0.0d;
            if (counterInfo != null)
            {
                rangeStart = counterInfo.RangeStart ?? 0.0d;
                rangeEnd = counterInfo.RangeEnd ?? 0.0d;
                constant = counterInfo.Constant ?? 1.0d;
            }
            // Rollover case: the meter ran from previousValue up to rangeEnd, wrapped to
            // rangeStart, then climbed to currentValue. For example, range 0 to 9999, previous
            // 9990, current 15 and constant 1 give 9 + 15 = 24.
            return Math.Round((((rangeEnd - previousValue + currentValue - rangeStart) * constant)), 3);
        }

        /// <summary>
        /// Calculate interpolated counter value
        /// </summary>
        /// <param name="x2">X2</param>
        /// <param name="x3">X3</param>
        /// <param name="x1">X1</param>
        /// <param name="y2">Y2</param>
        /// <param name="y1">Y1</param>
        /// <param name="counterInfo">CounterInfo</param>
        /// <param name="y3">Y3</param>
        public static void CalculateInterpolationValue(DateTime x2, DateTime x3, DateTime x1, double y2, double y1, CounterInfo counterInfo, out double y3)
        {
            // Linear estimate of the reading y3 at x3 from the known readings (x1, y1) and (x2,
            // y2), with slope per day taken over x2 - x1.
            TimeSpan tSpanX21 = x2.Subtract(x1);
            TimeSpan tSpanX31 = x3.Subtract(x1);
            double dif_y2y1 = y2 - y1;

            // If x3 equals x1 or the two readings are equal, the estimate is just y1.
            if (tSpanX31.TotalDays == 0 || dif_y2y1 == 0)
            {
                y3 = y1;
            }
            else
            {
                // A missing counter or missing limits count as 0.
                var rangeEnd = counterInfo?.RangeEnd ?? 0.0d;
                var rangeStart = counterInfo?.RangeStart ?? 0.0d;
                if (y2 > y1)
                {
                    // For example, y1 = 100 on day 0 and y2 = 130 on day 10 give 112 for day 4,
                    // from 100 + 30 / 10 * 4.
                    y3 = y1 + (dif_y2y1 / (tSpanX21.TotalDays) * tSpanX31.TotalDays);
                }
                else
                {
                    // A falling reading is treated as a rollover, where usage is (rangeEnd - y1) +
                    // (y2 - rangeStart). For example, range 0 to 1000, y1 = 990 and y2 = 20 over
                    // 10 days give 1005 at day 5. The result is not wrapped, so it can exceed
                    // rangeEnd.
                    y3 = y1 + ((y2 + rangeEnd - y1 - rangeStart) / (tSpanX21.TotalDays) * tSpanX31.TotalDays);
                }
            }
            y3 = Math.Round(y3, 3);

        }

        /// <summary>
        /// Calculate consumption
        /// </summary>
        /// <param name="currentValue">Counter current value</param>
        /// <param name="previousValue">Counter previous value</param>
        /// <param name="constant">Counter constant value</param>
        /// <returns>Returns consumption</returns>
        public static double CalculateConsumption(double currentValue, double previousValue, double? constant)
        {
            // A missing constant means a factor of 1. Unlike the overloads above, this result is
            // not rounded.
            constant = !constant.HasValue ? 1 : constant;
            return (currentValue - previousValue) * constant.Value;
        }

        /// <summary>
        /// Get cycle name
        /// </summary>
        /// <param name="cycle">Cycle</param>
        /// <returns>Name</returns>
        public static string GetCycleName(string cycle)
        {
            // For example, "Cycle_1_week" becomes "1 week".
            return cycle.Replace("Cycle_", string.Empty).Replace('_', ' ');
        }

        /// <summary>
        /// Get specific dates based on cycle
        /// </summary>
        /// <param name="dateSelected">Date selected</param>
        /// <param name="cycleId">Cycle</param>
        /// <param name="startTime">Start time</param>
        /// <param name="endTime">End time</param>
        public static void GetDatesBasedOnCycleForTrend(DateTime dateSelected, long? cycleId, out long startTime, out long endTime)
        {
            // The default window is 24 hours from dateSelected. It stays in place when cycleId is
            // null or not one of the three ids below. Results are UTC milliseconds since the
            // epoch.
            startTime = DateTimeConvertor.FromDateTime(dateSelected, true);
            endTime = DateTimeConvertor.FromDateTime(dateSelected.AddDays(1), true);
            if (cycleId == (int)Cycle.Cycle_1_day)
            {
                // Daily periods run noon to noon, so a morning time belongs to the period that
                // began at noon the day before. For example, 09:00 on the 5th falls in 12:00 on
                // the 4th to 12:00 on the 5th.
                if (dateSelected.Hour < 12)
                {
                    var temp = dateSelected.Date.AddDays(-1);
                    startTime = DateTimeConvertor.FromDateTime(new DateTime(temp.Year, temp.Month, temp.Day, 12, 0, 0), true);
                    endTime = DateTimeConvertor.FromDateTime(new DateTime(dateSelected.Year, dateSelected.Month, dateSelected.Day, 12, 0, 0), true);
                }
                else
                {
                    startTime = DateTimeConvertor.FromDateTime(new DateTime(dateSelected.Year, dateSelected.Month, dateSelected.Day, 12, 0, 0), true);
                    var temp = dateSelected.AddDays(1);
                    endTime = DateTimeConvertor.FromDateTime(new DateTime(temp.Year, temp.Month, temp.Day, 12, 0, 0), true);
                }
            }
            else if (cycleId == (int)Cycle.Cycle_1_week)
            {
                // Weekly periods start Thursday at noon. StartOfWeek returns the same day when
                // dateSelected is already a Thursday.
                var date = DateTimeConvertor.StartOfWeek(dateSelected, DayOfWeek.Thursday);
                // A Thursday morning still belongs to the previous week, so stepping back one day
                // reaches the Thursday before.
                if (dateSelected.DayOfWeek == DayOfWeek.Thursday && dateSelected.Hour < 12)
                {
                    date = DateTimeConvertor.StartOfWeek(dateSelected.AddDays(-1), DayOfWeek.Thursday);
                }
                // StartOfWeek returns midnight, so the time is moved to noon.
                date = new DateTime(date.Year, date.Month, date.Day, 12, 0, 0);
                startTime = DateTimeConvertor.FromDateTime(date, true);
                endTime = DateTimeConvertor.FromDateTime(date.AddDays(7), true);
            }
            else if (cycleId == (int)Cycle.Cycle_1_month)
            {
                DateTime date;
                // Monthly periods run from the 16th to the 16th. For January, the previous month
                // is December of the year before.
                if (dateSelected.Month == 1)
                {
                    date = new DateTime(dateSelected.Year - 1, 12, 16);
                }
                else
                {
                    date = new DateTime(dateSelected.Year, dateSelected.Month - 1, 16);
                }
                // From the 16th on, the period started this month. For example, 20 March gives 16
                // March to 16 April, and 10 March gives 16 February to 16 March.
                if (dateSelected.Day > 15)
                {
                    date = date.AddMonths(1);
                }
                startTime = DateTimeConvertor.FromDateTime(date, true);
                endTime = DateTimeConvertor.FromDateTime(date.AddMonths(1), true);
            }
        }

        /// <summary>
        /// Get current entry counter for the current date 
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetCurrentEntryCounter(DateTime date)
        {
            // Matches on the local calendar day only. If several readings fall on that day, the
            // newest one wins.
            var datapointValues = DatapointInfo.EntryCountValues;
            if (datapointValues == null)
            {
                return null;
            }
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local).Date == date.Date);
        }

        /// <summary>
        /// Get current entry counter for the current date 
        /// </summary>
        /// <param name="startDate">start timestamp</param>
        /// <param name="endDate">end timestamp</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetCurrentEntryCounter(long startDate, long endDate)
        {
            var datapointValues = DatapointInfo.EntryCountValues;
            if (datapointValues == null)
            {
                return null;
            }
            // The window is half-open, so a reading exactly at endDate belongs to the next period.
            // This matches the boundaries from GetDatesBasedOnCycleForTrend.
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => x.Timestamp >= startDate && x.Timestamp < endDate);
        }

        /// <summary>
        /// Get previous entry counter for the current date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetPrevEntryCounter(DateTime date)
        {
            var datapointValues = DatapointInfo.EntryCountValues;
            if (datapointValues == null)
            {
                return null;
            }
            // Only readings from a local day strictly before date's day count; same-day readings
            // are excluded.
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local).Date < date.Date);
        }

        /// <summary>
        /// Get current entry consumption for the selected date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetCurrentEntryConsumption(DateTime date)
        {
            var datapointValues = DatapointInfo.EntryValues;
            if (datapointValues == null)
            {
                return null;
            }
            // Compares the full local date and time, so date must carry the stored time of day to
            // the millisecond.
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local) == date);
        }

        /// <summary>
        /// Get current entry consumption for the current date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetCurrentEntryConsumption(long date)
        {
            var datapointValues = DatapointInfo.EntryValues;
            if (datapointValues == null)
            {
                return null;
            }
            // Exact match on the millisecond timestamp.
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => x.Timestamp == date);
        }
        /// <summary>
        /// Get interpolated counter vale for the given date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetInterpolatedCounter(DateTime date)
        {
            // The same day match as GetCurrentEntryCounter, but over CountValues.
            var datapointValues = DatapointInfo.CountValues;
            if (datapointValues == null)
            {
                return null;
            }
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local).Date == date.Date);
        }

        /// <summary>
        /// Get previous interpolated counter vale for the given date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetPrevInterpolatedCounter(DateTime date)
        {
            var datapointValues = DatapointInfo.CountValues;
            if (datapointValues == null)
            {
                return null;
            }
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local).Date < date.Date);
        }

        /// <summary>
        /// Get interpolated consumption vale for the given date
        /// </summary>
        /// <param name="date">Given date</param>
        /// <returns>DatapointValue if available for given date else null</returns>
        public static DatapointValue GetInterpolatedConsumption(DateTime date)
        {
            // The same day match, over Values.
            var datapointValues = DatapointInfo.Values;
            if (datapointValues == null)
            {
                return null;
            }
            return datapointValues.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => DateTimeConvertor.ToDateTime(x.Timestamp, DateTimeKind.Local).Date == date.Date);
        }

        /// <summary>
        /// Check for warning based on data point's plausibility
        /// </summary>
        /// <param name="consumptionValue">Consumption value</param>
        /// <param name="plausibility">Plausibility object</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>True/ false for warning</returns>
        public static bool CheckForWarning(double consumptionValue, DatapointPlausibility plausibility, out string errorMessage)
        {
            // The lower limit is checked first, and both limits are inclusive, so a value equal to
            // a limit gives no warning. A null limit skips that side.
            bool status = false;
            errorMessage = string.Empty;
            if (plausibility != null)
            {
                if (plausibility.Lowerlimit != null && consumptionValue < plausibility.Lowerlimit)
                {
                    status = true;
                    errorMessage = LocalizationResourceManager.Instance["LowerLimitMsg"];
                }
                else if (plausibility.UpperLimit != null && consumptionValue > plausibility.UpperLimit)
                {
                    status = true;
                    errorMessage = LocalizationResourceManager.Instance["UpperLimitMsg"];
                }
            }
            return status;
        }

        /// <summary>
        /// Check for Installation date of counter info
        /// </summary>
        /// <param name="acquisitionTime">Current acquisition timestamp</param>
        /// <param name="counterInfo">Counter info</param>
        /// <returns>Bool status for save</returns>
        public static bool CheckForInstallationDate(DateTime acquisitionTime, CounterInfo counterInfo)
        {
            // Returns false only when the acquisition is earlier than the install time. An
            // InstallDate of 0 or less means no install check.
            bool status = true;
            if (counterInfo != null && counterInfo.InstallDate > 0)
            {
                if (DateTime.Compare(acquisitionTime, DateTimeConvertor.ToDateTime(counterInfo.InstallDate, DateTimeKind.Local)) < 0)
                {
                    status = false;
                }
            }
            return status;
        }

        /// <summary>
        /// Get cycle based on cycle id
        /// </summary>
        /// <param name="cycleId">Cycle id</param>
        /// <returns>Enum Cycle</returns>
        public static Cycle GetCycle(long cycleId)
        {
            Cycle cycle = Cycle.Cycle_1_day;
            // Any other id falls back to daily.
            switch (cycleId)
            {
                case (int)Cycle.Cycle_1_day:
                    cycle = Cycle.Cycle_1_day;
                    break;
                case (int)Cycle.Cycle_1_week:
                    cycle = Cycle.Cycle_1_week;
                    break;
                case (int)Cycle.Cycle_1_month:
                    cycle = Cycle.Cycle_1_month;
                    break;
            }

            return cycle;
        }

        /// <summary>
        /// Get datapoint dates based on cycle
        /// </summary>
        /// <param name="cycle">Cycle</param>
        /// <param name="calculateInterpolatedDate">True if we can calculate interpolated value, false othewise</param>
        /// <returns>List of dates</returns>
        public static List<DateTime> GetDatapointDatesBasedOnCycle(Cycle cycle, bool calculateInterpolatedDate = true)
        {
            // Builds dates newest first. Index 0 gives the current period date, plus the date of
            // the period just closed when there is one. Indexes 1 to 11 step back one day, week or
            // month each, giving 12 or 13 entries.
            var previousDateTime = DateTime.Today;
            var currentDateTime = DateTime.Today;
            var dateTimes = new List<DateTime>();
            for (var index = 0; index < 12; index++)
            {
                currentDateTime = DateTime.Today;
                if (index == 0)
                {
                    var theMiddleDate = DateTime.MinValue;
                    // Hours since midnight as a fraction. For example, 13:30 gives 13.5.
                    var hours = (decimal)DateTime.Now.TimeOfDay.TotalSeconds / 3600;
                    if (cycle == Cycle.Cycle_1_day)
                    {
                        // Strictly after noon, the next reading date is tomorrow and today is
                        // added as well. At exactly 12:00 or earlier, today is the next date.
                        if (hours > 12)
                        {
                            previousDateTime = currentDateTime.AddDays(1);
                            theMiddleDate = currentDateTime;
                        }
                        else
                        {
                            previousDateTime = currentDateTime;
                        }
                    }
                    if (cycle == Cycle.Cycle_1_week)
                    {
                        // Monday to Wednesday, or Thursday before noon, gives this week's Monday.
                        // Sunday has the value 0, so it goes to the else branch along with
                        // Thursday afternoon to Saturday.
                        if (DateTime.Now.DayOfWeek != 0 && DateTime.Now.DayOfWeek < DayOfWeek.Thursday ||
                            DateTime.Now.DayOfWeek == DayOfWeek.Thursday && DateTime.Now.Hour < 12)
                        {
                            previousDateTime = DateTimeConvertor.StartOfWeek(currentDateTime, DayOfWeek.Monday);
                        }
                        else
                        {
                            previousDateTime = DateTimeConvertor.StartOfWeek(currentDateTime, DayOfWeek.Monday).AddDays(7);
                            theMiddleDate = DateTimeConvertor.StartOfWeek(currentDateTime, DayOfWeek.Monday);
                        }
                    }
                    else if (cycle == Cycle.Cycle_1_month)
                    {
                        // From the 16th on, the next date is the first of next month and the first
                        // of this month is added too.
                        if (currentDateTime.Date.Day > 15)
                        {
                            previousDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, 1).AddMonths(1);
                            theMiddleDate = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
                        }
                        else
                        {
                            previousDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
                        }
                    }
                    // Without interpolation, index 0 is the real moment: today at midnight for
                    // monthly, the current time otherwise.
                    if (calculateInterpolatedDate)
                    {
                        dateTimes.Add(previousDateTime);
                    }
                    else if (cycle == Cycle.Cycle_1_month)
                    {
                        dateTimes.Add(DateTime.Today);
                    }
                    else
                    {
                        dateTimes.Add(DateTime.Now);
                    }

                    // MinValue means no middle date was set.
                    if (theMiddleDate != DateTime.MinValue)
                    {
                        dateTimes.Add(theMiddleDate);
                    }
                }
                else
                {
                    if (cycle == Cycle.Cycle_1_day)
                    {
                        dateTimes.Add(currentDateTime.AddDays(-index));
                    }
                    else if (cycle == Cycle.Cycle_1_week)
                    {
                        // The Monday of the week that lies index weeks back.
                        var prevDate = currentDateTime.AddDays(-index * 7);
                        dateTimes.Add(DateTimeConvertor.StartOfWeek(prevDate, DayOfWeek.Monday));
                    }
                    else if (cycle == Cycle.Cycle_1_month)
                    {
                        var prevDate = currentDateTime.AddMonths(-index);
                        dateTimes.Add(new DateTime(prevDate.Year, prevDate.Month, 1));
                    }
                }
            }
            return dateTimes;
        }

        /// <summary>
        /// Get previous counter value
        /// </summary>
        /// <param name="datapointInfo">DatapointInfo</param>
        /// <param name="currentAcquisitionDate">Current acquisition date</param>
        /// <param name="isInstallValue">True if it is install value</param>
        /// <returns>Counter current value</returns>
        public static double GetPrevCounterValue(DatapointInfo datapointInfo, DateTime currentAcquisitionDate, out bool isInstallValue)
        {
            // Takes the newest entry reading at or after install time and strictly before the
            // acquisition. If there is none, it uses the install value (0 when unset) and sets
            // isInstallValue. With no counter at all, it returns 0 and false.
            var counter = 0.0d;
            isInstallValue = false;
            var countValues = datapointInfo.EntryCountValues;
            var counterInfo = datapointInfo.Counter;

            var currentTimeStamp = DateTimeConvertor.FromDateTime(currentAcquisitionDate, true);
            // Without a counter or install date, the lower bound is 0, so every earlier reading
            // qualifies.
            var installTimeStamp = datapointInfo.Counter?.InstallDate ?? 0L;
            var prevValues = countValues?.OrderByDescending(x => x.Timestamp).FirstOrDefault(x => x.Timestamp >= installTimeStamp && x.Timestamp < currentTimeStamp);
            if (prevValues == null)
            {
                if (counterInfo != null)
                {
                    counter = counterInfo.InstallValue ?? 0.0d;
                    isInstallValue = true;
                }
            }
            else
            {
                counter = prevValues.Value;
            }
            return counter;
        }

        /// <summary>
        /// Format number
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="number">Number to be validated</param>
        /// <returns>Formatted number</returns>
        public static string FormatNumber<T>(T number)
        {
            // Only reference types and nullables can hit this branch.
            if (number == null)
                return string.Empty;

            // Builds "{0:n3}": group separators and three decimals in the current culture.
            var format = $"{{0:n{Constants.DefaultDecimalPlaces}}}";
            var formatted = string.Format(format, number);
            // Removes trailing zeros, then a trailing decimal separator. For example, 1234.5 goes
            // to "1,234.500" and then "1,234.5", and 2 goes to "2.000" and then "2".
            return Regex.Replace(formatted, $@"[{NumberFormatInfo.CurrentInfo.NumberDecimalSeparator}]?0+$", "");
        }
    }
}
