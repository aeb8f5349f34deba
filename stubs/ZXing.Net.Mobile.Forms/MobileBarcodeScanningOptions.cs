// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanningOptions (the library is not served): the
// scanning settings and the ZXing.Net reader built from them.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        BarcodeReaderGeneric reader;

        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }

        public bool? TryInverted { get; set; }

        // One reader per options object, so settings made on its Options stay for the scans.
        public BarcodeReaderGeneric BuildBarcodeReader()
        {
            if (reader == null)
                reader = new BarcodeReaderGeneric();
            if (PossibleFormats != null && PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = PossibleFormats;
            if (TryHarder.HasValue)
                reader.Options.TryHarder = TryHarder.Value;
            if (TryInverted.HasValue)
                reader.Options.TryInverted = TryInverted.Value;
            return reader;
        }
    }
}
