/*
 * Finds the datapoint whose counter number equals the scanned text and builds the navigation data
 * for its entry screen. SearchAndPopulateDataForNavigation reads the static ScannedResult through
 * GetDatapointInfo, so the scan must be stored there first. It records the outcome in IsValidData
 * and sets App.IsFromScan only after a successful lookup. GetDatapointInfo searches the in-memory
 * demo data in demo mode and the quick links from the mobile service otherwise, and the first
 * match wins.
 */
using System.Collections.Generic;
using System.Linq;
using CyreRo.Models;
using CyreRo.Services;
using CyreRo.ServiceModels;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;


namespace CyreRo.Helpers
{
    public class ScannerHelper
    {
        public static string ScannedResult = string.Empty;
        public static bool IsValidData = false;

        public static bool SearchAndPopulateDataForNavigation(IMobileService mobileService, IPreferenceService preferenceService, out DataPointNavigationDataModel dataPointNavigationDataModel)
        {

            App.IsFromScan = false;
            var dataPointInfo = GetDatapointInfo(mobileService, preferenceService, out var quickLinkId);

            if (dataPointInfo == null)
            {
                dataPointNavigationDataModel = null;
                IsValidData = false;
                return IsValidData;
            }

            IsValidData = true;

            // Unknown cycle ids fall back to daily in GetCycle, and passing true makes the list
            // start at the next cycle boundary.
            var dateTimes = DataEntryHelper.GetDatapointDatesBasedOnCycle(DataEntryHelper.GetCycle(dataPointInfo.CycleId), true);
            dataPointNavigationDataModel = new DataPointNavigationDataModel
            {
                DataPointInfo = dataPointInfo,
                SelectedDateForEntry = null,
                DateViewData = new List<DateModel>(),
                QuickLinkId = quickLinkId
            };
            foreach (var dateTime in dateTimes)
            {
                // Date and TimeStamp both receive the same value.
                var dateModel = new DateModel
                {
                    Date = dateTime,
                    TimeStamp = dateTime
                };
                dataPointNavigationDataModel.DateViewData.Add(dateModel);
            }
            // The flag was cleared on entry, so it stays false when no datapoint matched.
            App.IsFromScan = true;
            return IsValidData;
        }

        /// <summary>
        /// Get datapoint info for given quick link
        /// </summary>
        /// <param name="mobileService">Mobile service</param>
        /// <param name="preferenceService">Preference service</param>
        /// <param name="quickLinkId">Quick link id</param>
        /// <returns>CounterInfo</returns>
        private static DatapointInfo GetDatapointInfo(IMobileService mobileService, IPreferenceService preferenceService, out long quickLinkId)
        {
            DatapointInfo dataPointInfo = null;
            var scannedCounterNumber = ScannedResult;
            // Stays 0 when no quick link or demo entry holds the counter.
            quickLinkId = 0;

            if (preferenceService.GetDemomode() == "1")
            {
                foreach (long key in App.DemoData.Keys)
                {
                    var matrixInfo = (MatrixInfo)App.DemoData[key];
                    // Each demo value is cast to MatrixInfo, so another type there throws.
                    dataPointInfo = matrixInfo?.Data?.Where(c => c.Counter?.Number == scannedCounterNumber)?.FirstOrDefault();
                    if (dataPointInfo != null)
                    {
                        quickLinkId = key;
                        break;
                    }
                }
            }
            else
            {
                // Result blocks until the quick links arrive, and a failed call surfaces as an
                // AggregateException.
                var data = mobileService.GetQuickLinksAsync().Result;
                foreach (var quicklink in data)
                {
                    dataPointInfo = quicklink.MatrixDetails?.Data?.Where(c => c.Counter?.Number == scannedCounterNumber)?.FirstOrDefault();
                    if (dataPointInfo != null)
                    {
                        quickLinkId = quicklink.Id;
                        break;
                    }
                }
            }

            return dataPointInfo;
        }
    }
}
