// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (the library is not served): the phone's
// camera. A text shown to it (ShowToCamera) is drawn as a CODE_128 barcode and read back with the
// reader from Options; a decoded result goes to ScanResultCommand while scanning and analysing.
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;
using ZXing.Rendering;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        // The stand-in camera is always in focus.
        public void AutoFocus()
        {
        }

        // The camera sees a barcode holding text. Nothing happens unless it is scanning and
        // analysing and the frame decodes, as with a real camera.
        internal void ShowToCamera(string text)
        {
            if (!IsScanning || !IsAnalyzing)
                return;

            PixelData frame;
            try
            {
                var writer = new BarcodeWriterPixelData
                {
                    Format = BarcodeFormat.CODE_128,
                    Options = new EncodingOptions { Width = 800, Height = 200, Margin = 10 }
                };
                frame = writer.Write(text);
            }
            catch (ArgumentException)
            {
                // Text CODE_128 cannot hold gives no barcode to see.
                return;
            }

            var source = new RGBLuminanceSource(frame.Pixels, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var result = Options.BuildBarcodeReader().Decode(source);
            var command = ScanResultCommand;
            if (result != null && command != null && command.CanExecute(result))
                command.Execute(result);
        }
    }
}
