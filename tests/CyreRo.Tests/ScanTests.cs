/*
 * Drives the Scan tab, mostly in demo mode, and checks the screen text after each step. The steps
 * feed codes to Phone.Scan, tap the torch and Close, and toggle camera permission.
 * StartDemoScanner opens the tab and asserts that scanning is on with the torch off, which is
 * where the demo tests begin. One test calls ScanResultCommand on the bound ScannerViewModel
 * directly to deliver two frames at once.
 */
using CyreRo.ViewModels;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    // Job 13: the Scan tab opens the scanner; a scanned counter number opens its data entry.
    public class ScanTests : PhoneTest
    {
        [Fact]
        public void DemoScanOpensTheMeterUnknownNumberSaysSoTorchToggles()
        {
            StartDemoScanner();
            Phone.Tap("btnTorch");
            Assert.Contains("ZXingScannerView scanning on, torch on", Screen);
            Phone.Tap("btnTorch");
            Assert.Contains("ZXingScannerView scanning on, torch off", Screen);

            // A known code opens DataPointEntryView for its meter; an unknown one shows a message
            // instead.
            Phone.Scan("ELECTRICITY-HALL-01");
            var screen = Screen;
            Assert.StartsWith("DataPointEntryView", screen);
            Assert.Contains("TitleView Label \"e_Electricity_Hall_01\"", screen);

            Phone.Back();
            Phone.Scan("NO-SUCH-METER");
            Assert.Contains("Label \"No data point found for this code.\"", Screen);
        }

        [Fact]
        public void ScannerScansAgainAfterReturningFromDataEntry()
        {
            StartDemoScanner();
            Phone.Scan("ELECTRICITY-HALL-01");
            Phone.Back();
            // Scanning must resume after returning from data entry, or the second scan would be
            // ignored.
            Assert.Contains("ZXingScannerView scanning on", Screen);
            Phone.Scan("ELECTRICITY-HALL-02");
            Assert.Contains("TitleView Label \"e_Electricity_Hall_02\"", Screen);
        }

        [Fact]
        public void FramesReportedTogetherOpenTheMeterOnce()
        {
            StartDemoScanner();
            var scanner = (ScannerViewModel)Phone.Page.BindingContext;
            var frame = new ZXing.Result("ELECTRICITY-HALL-01", null, null, ZXing.BarcodeFormat.CODE_128);
            // Two executions with the same result before Settle mimic frames reported together;
            // Back landing on ScannerView shows that only one entry page was pushed.
            scanner.ScanResultCommand.Execute(frame);
            scanner.ScanResultCommand.Execute(frame);
            Phone.Settle();
            Assert.StartsWith("DataPointEntryView", Screen);

            Phone.Back();
            Assert.StartsWith("ScannerView", Screen);
        }

        [Fact]
        public void CloseReturnsToTheQuickLinks()
        {
            StartDemoScanner();
            Phone.Tap("PancakeViewforClose");
            Assert.StartsWith("QuickLinksView", Screen);
        }

        [Fact]
        public void DeniedCameraKeepsTheScannerClosedUntilAllowed()
        {
            StartDemo();
            // With the camera denied, the Scan tab does not open and the screen stays on
            // QuickLinksView.
            Phone.Camera(false);
            Phone.TapTab("Scan");
            Assert.StartsWith("QuickLinksView", Screen);

            Phone.Camera(true);
            Phone.TapTab("Scan");
            Assert.StartsWith("ScannerView", Screen);
        }

        [Fact]
        public void OnlineScanFindsTheServersMeter()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.TapTab("Scan");
            // Online, the code is resolved against the server's meters rather than the demo ones.
            Phone.Scan("HEAT-BOILER-01");
            var screen = Screen;
            Assert.StartsWith("DataPointEntryView", screen);
            Assert.Contains("TitleView Label \"Heat_Boiler_01\"", screen);
        }

        private void StartDemoScanner()
        {
            StartDemo();
            Phone.TapTab("Scan");
            Assert.Contains("ZXingScannerView scanning on, torch off", Screen);
        }
    }
}
