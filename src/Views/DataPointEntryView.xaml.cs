/*
 * A page that shows a set of charts and opens a larger chart panel (ChartUI) when the device is
 * turned while the trend tab is active. The constructor styles one chart instance per view once.
 * OnAppearing hides the panel, starts the accelerometer and subscribes to two view-model messages:
 * "IsTrendTab" attaches or detaches the reading handler, and "Chart" copies entries and ranges
 * from the view model's charts into those styled instances. The handler reads gravity components
 * to decide when to show or hide ChartUI, using the shared isLandscape and isTrendTab flags.
 * OnDisappearing stops the sensor and drops the handler and subscriptions.
 */
using Microcharts;
using Microsoft.Extensions.Logging;
using CyreRo.ViewModels;
using System;
using System.Linq;
using System.Numerics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPointEntryView : ContentPage
    {
        /// <summary>
        /// Last accelerometer reading; it is written only inside the main-thread callback.
        /// </summary>
        Vector3 acceleration;
        /// <summary>
        /// isLandscape records whether ChartUI is currently shown. isTrendTab comes from the
        /// "IsTrendTab" message and gates every branch that shows the panel.
        /// </summary>
        bool isLandscape, isTrendTab;

        // Microchart settings
        Chart
            placeholder,
            counter,
            consumption,
            upper,
            lower,
            point,
            placeholderChart,
            counterChart,
            consumptionChart,
            upperLimitChart,
            lowerLimitChart,
            pointChart;

        public DataPointEntryView()
        {
            // BarAreaAlpha 0 and SKColor.Empty leave the chart with no area fill or background of
            // its own.
            placeholderChart =
                new BarChart()
                {
                    BarAreaAlpha = 0,
                    BackgroundColor = SkiaSharp.SKColor.Empty,
                };

            counterChart =
                new BarChart()
                {
                    BarAreaAlpha = 0,
                    BackgroundColor = SkiaSharp.SKColor.Empty
                };

            // The consumption line is drawn thick with square markers. The limit lines below are
            // thinner and have no points.
            consumptionChart =
                new LineChart()
                {
                    PointSize = 13,
                    LineSize = 8,
                    LineAreaAlpha = 0,
                    LineMode = LineMode.Straight,
                    PointMode = PointMode.Square,
                    BackgroundColor = SkiaSharp.SKColor.Empty
                };

            upperLimitChart =
                new LineChart()
                {
                    LineSize = 4,
                    LineAreaAlpha = 0,
                    LineMode = LineMode.Straight,
                    PointMode = PointMode.None,
                    BackgroundColor = SkiaSharp.SKColor.Empty
                };

            lowerLimitChart =
                new LineChart()
                {
                    LineSize = 4,
                    LineAreaAlpha = 0,
                    LineMode = LineMode.Straight,
                    PointMode = PointMode.None,
                    BackgroundColor = SkiaSharp.SKColor.Empty
                };

            // LineMode.None draws no connecting line, so this chart shows only squares of size 15.
            pointChart =
                new LineChart()
                {
                    PointSize = 15,
                    LineAreaAlpha = 0,
                    LineMode = LineMode.None,
                    PointMode = PointMode.Square,
                    BackgroundColor = SkiaSharp.SKColor.Empty
                };

            // Must run before the lines below, because ChartUI, PlaceholderChartView and
            // ExpandChart are XAML elements that are created here.
            InitializeComponent();
        
            AbsoluteLayout layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 500
            };
            // This layout becomes ChartUI.Children[1], after ExpandChart, which ChartUI was built
            // holding; the toggle handler relies on this index.
            ChartUI.Children.Add(layout);

            // Taps on the placeholder chart and on the expanded chart both go to the same
            // expand/collapse handler, with this page as sender.
            PlaceholderChartView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnExpanCollapseTapped(this, new EventArgs()))
            });

            ExpandChart.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnExpanCollapseTapped(this, new EventArgs()))
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stopping is wrapped because Xamarin.Essentials can throw, for example on devices
            // without the sensor. The stack trace is logged through the view model, and the
            // null-conditional skips logging when there is no BindingContext.
            try
            {
                if (Accelerometer.IsMonitoring)
                    Accelerometer.Stop();
            }
            catch (Exception ex)
            {
                ((DataPointEntryViewModel)BindingContext)?.LoggerService.Log(LogLevel.Error, ex.StackTrace);
            }
            // Runs whether or not the handler was attached; removing an unattached event handler
            // has no effect.
            Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;

            // Disable screen orientation change
            MessagingCenter.Unsubscribe<DataPointEntryView>(this, "ChangeOrientation");

            ViewModelLocator.OnDisappearing(BindingContext);

            // These two calls pair with the Subscribe calls made in OnAppearing, which run again
            // each time the page reappears.
            MessagingCenter.Unsubscribe<DataPointEntryViewModel, string>(this, "Chart");
            MessagingCenter.Unsubscribe<DataPointEntryViewModel, bool>(this, "IsTrendTab");
        }

        /// <summary>
        /// Sorts each reading into one of four postures by its gravity components. Z &lt; 0.5
        /// excludes a device lying flat: the reading (0, 0, 1) matches no branch and leaves the
        /// state unchanged. Phones and tablets show the panel in opposite postures.
        /// </summary>
        void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            // Sensor events may arrive off the UI thread, and the layout properties below must be
            // set on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                acceleration = e.Reading.Acceleration;

                // Y above 0.5, e.g. (0.1, 0.9, 0.2). Phones hide the panel here, and tablets show
                // it.
                if (acceleration.Z < 0.5f && acceleration.Y > 0.5f && acceleration.X < 0.4f)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (isLandscape)
                        {
                            isLandscape = false;
                            ChartUI.IsVisible = false;
                        }
                    }
                    else
                    {
                        if (isTrendTab && !isLandscape)
                        {
                            // size is (Width - Height) / 2. With Width 800 and Height 1200, size
                            // is -200, HeightRequest is 800 and the margins are (-100, -200, -100,
                            // -200).
                            var size = -(Height - Width) / 2;
                            ExpandChart.HeightRequest = Width;
                            ExpandChart.Margin = new Thickness(size / 2, size, size / 2, size);
                            this.isLandscape = true;
                            ChartUI.IsVisible = true;
                        }
                    }
                    // Each branch returns, so a reading changes state at most once.
                    return;
                }

                // Y below -0.5 hides the panel on every idiom.
                if (acceleration.Z < 0.5f && acceleration.Y < -0.5f && acceleration.X < 0.4f)
                {
                    if (isLandscape)
                    {
                        isLandscape = false;
                        ChartUI.IsVisible = false;
                    }
                    return;
                }

                // X above 0.5: phones show the panel on the trend tab using the same margin
                // arithmetic, and tablets hide it.
                if (acceleration.Z < 0.5f && acceleration.Y < 0.4f && acceleration.X > 0.5f)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (isTrendTab && !isLandscape)
                        {
                            var size = -(Height - Width) / 2;
                            ExpandChart.HeightRequest = Width;
                            ExpandChart.Margin = new Thickness(size / 2, size, size / 2, size);
                            this.isLandscape = true;
                            ChartUI.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (isLandscape)
                        {
                            isLandscape = false;
                            ChartUI.IsVisible = false;
                        }
                    }
                    return;
                }

                // X below -0.5 only hides the panel, and only when it is showing.
                if (acceleration.Z < 0.5f && acceleration.Y < 0.4f && acceleration.X < -0.5f && isLandscape)
                {
                    isLandscape = false;
                    ChartUI.IsVisible = false;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Disable chart ui, because it appears landscape after enabling accelerometer
            isLandscape = false;
            ChartUI.IsVisible = false;
            // The IsMonitoring check avoids calling Start again when the page reappears while the
            // sensor is still running; failures are logged as in OnDisappearing.
            try
            {
                if (!Accelerometer.IsMonitoring)
                    Accelerometer.Start(SensorSpeed.UI);
            }
            catch (Exception ex)
            {
                ((DataPointEntryViewModel)BindingContext)?.LoggerService.Log(LogLevel.Error, ex.StackTrace);
            }

            // The sensor keeps running on every tab, but readings are handled only while this flag
            // is true, because the handler is attached or detached here.
            MessagingCenter.Subscribe<DataPointEntryViewModel, bool>(this, "IsTrendTab", (sender, args) =>
            {
                this.isTrendTab = args;
                if (isTrendTab)
                    Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
                else
                    Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
            });

            // The message payload is ignored; all six charts are re-read from BindingContext. Each
            // non-null chart has its entries and range copied into the styled instance, and a null
            // chart clears its view.
            MessagingCenter.Subscribe<DataPointEntryViewModel, string>(this, "Chart", (args, msg) =>
            {
                placeholder = ((DataPointEntryViewModel)BindingContext).BarchartPlaceholder;
                if (placeholder is not null)
                {
                    placeholderChart.Entries = placeholder.Entries;
                    placeholderChart.MaxValue = placeholder.MaxValue;
                    placeholderChart.MinValue = placeholder.MinValue;
                    PlaceholderChartView.Chart = placeholderChart;
                }
                else
                    PlaceholderChartView.Chart = null;

                counter = ((DataPointEntryViewModel)BindingContext).BarChartGraph;
                if (counter is not null)
                {
                    counterChart.Entries = counter.Entries;
                    counterChart.MaxValue = counter.MaxValue;
                    counterChart.MinValue = counter.MinValue;
                    CounterChartView.Chart = counterChart;
                }
                else
                    CounterChartView.Chart = null;

                consumption = ((DataPointEntryViewModel)BindingContext).LineChartGraph;
                // The chart is hidden when exactly twelve entries are zero. For example, twelve
                // zeros give a count of 12 and hide it, while one value of 5 among them gives 11
                // and shows it. Null Entries yields null, which is not 12, so the chart is
                // assigned.
                if (consumption is not null && consumption.Entries?.Where(p => p.Value == 0).Count() != 12)
                {
                    consumptionChart.Entries = consumption.Entries;
                    consumptionChart.MaxValue = consumption.MaxValue;
                    consumptionChart.MinValue = consumption.MinValue;
                    ConsumptionChartView.Chart = consumptionChart;
                }
                else
                    ConsumptionChartView.Chart = null;

                upper = ((DataPointEntryViewModel)BindingContext).LineChartUpper;
                if (upper is not null)
                {
                    upperLimitChart.Entries = upper.Entries;
                    upperLimitChart.MaxValue = upper.MaxValue;
                    upperLimitChart.MinValue = upper.MinValue;
                    UpperLimitChartView.Chart = upperLimitChart;
                }
                else
                    UpperLimitChartView.Chart = null;

                lower = ((DataPointEntryViewModel)BindingContext).LineChartLower;
                if (lower is not null)
                {
                    lowerLimitChart.Entries = lower.Entries;
                    lowerLimitChart.MaxValue = lower.MaxValue;
                    lowerLimitChart.MinValue = lower.MinValue;
                    LowerLimitCharView.Chart = lowerLimitChart;
                }
                else
                    LowerLimitCharView.Chart = null;

                point = ((DataPointEntryViewModel)BindingContext).PointChart;
                if (point is not null)
                {
                    pointChart.Entries = point.Entries;
                    pointChart.MaxValue = point.MaxValue;
                    pointChart.MinValue = point.MinValue;
                    PointChartView.Chart = pointChart;
                }
                else
                    PointChartView.Chart = null;

                // All six views get the same width, equal to the page Height; a height of 700
                // makes each WidthRequest 700.
                PlaceholderChartView.WidthRequest = CounterChartView.WidthRequest = ConsumptionChartView.WidthRequest
                    = PointChartView.WidthRequest = UpperLimitChartView.WidthRequest = LowerLimitCharView.WidthRequest = this.Height;
            });

            // Without a live session, the app replaces the root page with a new ShellContainer.
            // The subscriptions and the sensor above have already been started by then.
            if (App.IsSessionLive)
                ViewModelLocator.OnAppearing(BindingContext);
            else
                Application.Current.MainPage = new ShellContainer();
        }
    }
}
