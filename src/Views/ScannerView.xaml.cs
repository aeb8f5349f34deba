/*
 * A page that builds a new ZXing scanner view every time it appears and adds it to the content
 * grid under the torch, close and searching overlays. Its scanning, analyzing and torch state and
 * its result command are bound by name to the page's binding context. ViewModelLocator is told
 * about the context on appearing and disappearing. On disappearing, the scanner is removed and
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

using CyreRo.ViewModels;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerView : ContentPage
    {
        /// <summary>
        /// Set only between OnAppearing and OnDisappearing, and null after the page disappears.
        /// </summary>
        ZXingScannerView scannerView;

        public ScannerView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The overlays are taken out here so they can be added back after the scanner, which
            // makes them later grid children drawn on top of it.
            if (this.ContentLayoutGrid.Children.Contains(this.PancakeViewforTorch))
                this.ContentLayoutGrid.Children.Remove(this.PancakeViewforTorch);
            if (this.ContentLayoutGrid.Children.Contains(this.PancakeViewforClose))
                this.ContentLayoutGrid.Children.Remove(this.PancakeViewforClose);
            if (this.ContentLayoutGrid.Children.Contains(this.GridforSearching))
                this.ContentLayoutGrid.Children.Remove(this.GridforSearching);

            scannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Scanning is limited to Code 128, Code 39 and QR codes.
            scannerView.Options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<BarcodeFormat>
                        {
                        BarcodeFormat.CODE_128,
                        BarcodeFormat.CODE_39,
                        BarcodeFormat.QR_CODE
                        },
                TryHarder = true,
                TryInverted = true,
            };
            scannerView.Options.BuildBarcodeReader().Options.AllowedLengths = new[] { 44 };
            
            scannerView.AutoFocus();
            scannerView.AutomationId = "scannerView";

            // These bindings look up properties by name on the binding context, so they must match
            // its property names exactly.
            scannerView.SetBinding(ZXingScannerView.IsScanningProperty, "IsScanning");
            scannerView.SetBinding(ZXingScannerView.IsAnalyzingProperty, "IsAnalyzing");
            scannerView.SetBinding(ZXingScannerView.IsTorchOnProperty, "IsFlashLightOn");
            scannerView.SetBinding(ZXingScannerView.ScanResultCommandProperty, "ScanResultCommand");
            this.ContentLayoutGrid.Children.Add(scannerView);


            this.ContentLayoutGrid.Children.Add(this.PancakeViewforTorch);
            this.ContentLayoutGrid.Children.Add(this.PancakeViewforClose);
            this.ContentLayoutGrid.Children.Add(this.GridforSearching);

            base.OnAppearing();

            ViewModelLocator.OnAppearing(this.BindingContext);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModelLocator.OnDisappearing(this.BindingContext);

            // Removing the scanner here means each later OnAppearing adds exactly one new scanner
            // instead of stacking them.
            if (this.ContentLayoutGrid.Children.Contains(scannerView))
                this.ContentLayoutGrid.Children.Remove(scannerView);

            scannerView = null;
        }

    }
}
