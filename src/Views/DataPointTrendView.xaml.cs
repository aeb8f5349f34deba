/*
 * Fills a trend list and a set of chart views from the bound DataPointEntryViewModel each time a
 * "Chart" message arrives, sizing them in steps of one twelfth of the screen width. The
 * BindingContext must be a DataPointEntryViewModel when the message arrives, or the casts throw.
 */
using System;
using System.Linq;
using CyreRo.ViewModels;
using Xamarin.Essentials;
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
            InitializeComponent();
            TrendTable.ItemTemplate = new DataTemplate(CreateTrendItemView);
            // The null source accepts the message from any DataPointEntryViewModel; the sender and
            // string are ignored.
            MessagingCenter.Subscribe<DataPointEntryViewModel, string>(this, "Chart", (args, msg) =>
            {
                DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                // Pixels over density give device-independent width; 1080 px at density 2.75 is
                // about 392.7, so each step is about 32.7.
                double stepWidth = mainDisplayInfo.Width / mainDisplayInfo.Density / 12d;
                int placeholderWidth = ((DataPointEntryViewModel)this.BindingContext).PlaceHolderChartWidth;
                int chartWidth = ((DataPointEntryViewModel)this.BindingContext).ChartWidth;
                // Integer division drops the remainder, so 95 gives 3 steps, and anything under 30
                // gives 0 and a zero width.
                int placeholderSteps = placeholderWidth / 30;
                int chartSteps = chartWidth / 30;
                this.barchartView.Chart = ((DataPointEntryViewModel)this.BindingContext).BarChartGraph;
                // If no entry is positive, the line chart view keeps its previous chart.
                if (((DataPointEntryViewModel)this.BindingContext).LineChartGraph.Entries.ToList().Any(p => p.Value > 0f))
                {
                    this.lineChartView.Chart = ((DataPointEntryViewModel)this.BindingContext).LineChartGraph;
                }
                this.barchartPlaceholder.Chart = ((DataPointEntryViewModel)this.BindingContext).BarchartPlaceholder;
                this.lineChartUpperView.Chart = ((DataPointEntryViewModel)this.BindingContext).LineChartUpper;
                this.lineCharLowerView.Chart = ((DataPointEntryViewModel)this.BindingContext).LineChartLower;
                this.pointChartView.Chart = ((DataPointEntryViewModel)this.BindingContext).PointChart;
                // With the example above, 3 steps make about 98.2 units.
                var width = chartSteps * stepWidth;
                this.pointChartView.WidthRequest = width;
                this.lineChartUpperView.WidthRequest = width;
                this.lineCharLowerView.WidthRequest = width;
                this.barchartView.WidthRequest = width;
                this.lineChartView.WidthRequest = width;
                this.barchartPlaceholder.WidthRequest = placeholderSteps * stepWidth;
            }, null);

        }
    }
}
