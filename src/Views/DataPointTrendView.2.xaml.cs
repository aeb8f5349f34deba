using Autofac;
using Autofac.Core;
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json.Linq;
using CyreRo.Helper;
using CyreRo.Languages;
using CyreRo.Models;
using CyreRo.Resources.Fonts;
using CyreRo.Services;
using CyreRo.Services.BaseSOAPAPI;
using CyreRo.ViewModels;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    /// <summary>
    ///  Screen for display de DataPoint trend data of analysed location
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPointTrendView : ContentView
    {
        /// <summary>
        /// Constructor of DataPointTrendView
        /// </summary>
        public DataPointTrendView()
        {
            // Builds the control tree from the compiled XAML, including the six stacked chart
            // views, so the named fields exist only after this call; touching them earlier throws
            // a NullReferenceException.
            InitializeComponent();
        }
    }
}
