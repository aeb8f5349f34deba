// Stand-in for ZXing.Net.Mobile.Forms (the library is not served): the phone stand-in shows the
// camera a barcode through the internal ZXingScannerView.ShowToCamera.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Phone")]
