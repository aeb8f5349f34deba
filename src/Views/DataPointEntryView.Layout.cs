/*
 * Builds the page's visual tree in code: a title bar, a divider and a three-tab TabView stacked in
 * the main layout, with a hidden white grid layered over them that holds a chart panel rotated 90
 * degrees. The panel has five rows: the consumption and counter legend, then the unit label and
 * the limit legend sharing row 1, then six overlapping chart views, then the start and end dates.
 * Small static helpers fetch styles and colors from the application's resources and build
 * translated text bindings. The chart fields are only assigned in InitializeComponent, so it must
 * run before the tap handler uses them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.CommunityToolkit.UI.Views;

using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.ViewModels;

using Microcharts;
using Microcharts.Forms;

namespace CyreRo.Views
{
    public partial class DataPointEntryView : ContentPage
    {
        /// <summary>
        /// Full-screen overlay that starts hidden and covers the main stack when shown, because
        /// both sit in the same cell of the content grid.
        /// </summary>
        Grid ChartUI;
        Grid ExpandChart;
        ChartView PlaceholderChartView;
        ChartView CounterChartView;
        ChartView ConsumptionChartView;
        ChartView PointChartView;
        ChartView UpperLimitChartView;
        ChartView LowerLimitCharView;

        void OnExpanCollapseTapped(object sender, EventArgs e)
        {
            // The cast yields null if Children[1] is not a Layout, and the next line would then
            // throw.
            Layout layout = ChartUI.Children[1] as Layout;

            layout.IsVisible = !layout.IsVisible;
            
            PlaceholderChartView.IsVisible = !PlaceholderChartView.IsVisible;
        }

        void InitializeComponent()
        {
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            Shell.SetTabBarIsVisible(this, false);
            On<iOS>().SetUseSafeArea(true);

            TabView tabView = new TabView
            {
                Style = (Style)Resource("Style_TabView")
            };
            tabView.SetBinding(TabView.SelectedIndexProperty, "SelectedTabIndex");
            tabView.TabItems.Add(CreateTab("ValueTab", new DataPointValueView()));
            tabView.TabItems.Add(CreateTab("TrendTab", new DataPointTrendView()));
            tabView.TabItems.Add(CreateTab("DetailsTab", new DataPointDetailsView()));

            StackLayout mainStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                Children =
                {
                    new TitlebarView(),
                    new BoxView
                    {
                        HeightRequest = 1,
                        BackgroundColor = (Color)Resource("col_frameBorderColor")
                    },
                    tabView
                }
            };

            // Legend: consumption and counter
            Label consumptionLabel = CreateTrendLabel(Translate("ConsumptionValue"));
            consumptionLabel.HorizontalOptions = LayoutOptions.Start;

            Label counterLabel = CreateTrendLabel(Translate("CounterValue"));

            StackLayout legend = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        WidthRequest = ForIdiom(250d, 130d),
                        Children = { CreateBullet(ResourceKeyConstant.ConsumptionColor), consumptionLabel }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { CreateBullet(ResourceKeyConstant.CounterColor), counterLabel }
                    }
                }
            };
            Grid.SetRow(legend, 0);

            Label unitLabel = CreateTrendLabel(new Binding("Unit"));
            Grid.SetRow(unitLabel, 1);

            // Legend: lower and upper limits
            Label lowerLimitTitle = CreateTrendLabel(Translate("LowerLimitTrend"));
            lowerLimitTitle.HorizontalOptions = LayoutOptions.Start;

            Label lowerLimitValue = CreateTrendLabel(new Binding("LowerLimit", stringFormat: ":  {0}"));
            lowerLimitValue.HorizontalOptions = LayoutOptions.Start;
            lowerLimitValue.Margin = new Thickness(-5, -3, 0, 0);

            StackLayout lowerLimit = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CreateBullet(ResourceKeyConstant.LowerLimitColor), lowerLimitTitle, lowerLimitValue }
            };
            lowerLimit.SetBinding(IsVisibleProperty, "DisplayLowerLimit");

            Label upperLimitTitle = CreateTrendLabel(Translate("UpperLimitTrend"));
            upperLimitTitle.HorizontalOptions = LayoutOptions.Start;

            Label upperLimitValue = CreateTrendLabel(new Binding("UpperLimit", stringFormat: ":  {0}"));
            upperLimitValue.Margin = new Thickness(-5, -3, 0, 0);

            StackLayout upperLimit = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CreateBullet(ResourceKeyConstant.UpperLimitColor), upperLimitTitle, upperLimitValue }
            };
            upperLimit.SetBinding(IsVisibleProperty, "DisplayUpperLimit");

            StackLayout limits = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = ForIdiom(new Thickness(250, 0, 0, 0), new Thickness(130, 0, 0, 0)),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 20,
                        Children = { lowerLimit, upperLimit }
                    }
                }
            };
            Grid.SetRow(limits, 1);

            // Charts
            PlaceholderChartView = CreateChartView(new Thickness(0));
            CounterChartView = CreateChartView(new Thickness(0, 25, 0, 0));
            ConsumptionChartView = CreateChartView(new Thickness(0, 25, 0, 0));
            PointChartView = CreateChartView(new Thickness(0, 25, 0, 0));
            UpperLimitChartView = CreateChartView(new Thickness(-15, 25, -15, 0));
            LowerLimitCharView = CreateChartView(new Thickness(-15, 25, -15, 0));

            Grid charts = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    PlaceholderChartView,
                    CounterChartView,
                    ConsumptionChartView,
                    PointChartView,
                    UpperLimitChartView,
                    LowerLimitCharView
                }
            };
            Grid.SetRow(charts, 2);

            // Date range
            Label startDateLabel = CreateTrendLabel(new Binding("StartDate", stringFormat: "{0:d}"));
            startDateLabel.HorizontalOptions = LayoutOptions.StartAndExpand;

            Label endDateLabel = CreateTrendLabel(new Binding("EndDate", stringFormat: "{0:d}"));
            endDateLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            StackLayout dates = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -10, 0, 0),
                Children = { startDateLabel, endDateLabel }
            };
            Grid.SetRow(dates, 3);

            bool isTablet = Device.Idiom == TargetIdiom.Tablet;
            bool isAndroid = Device.RuntimePlatform == Device.Android;
            GridLength headerHeight = isTablet && isAndroid ? 30 : 20;
            GridLength chartHeight = isTablet ? (isAndroid ? 700 : 350) : GridLength.Auto;

            ExpandChart = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = headerHeight },
                    new RowDefinition { Height = headerHeight },
                    new RowDefinition { Height = chartHeight },
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = 1 }
                },
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(20),
                Rotation = 90,
                Children = { legend, unitLabel, limits, charts, dates }
            };

            ChartUI = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsVisible = false,
                Children = { ExpandChart }
            };

            Content = new Grid
            {
                Children = { mainStack, ChartUI }
            };
        }

        static TabViewItem CreateTab(string key, View content)
        {
            TabViewItem tab = new TabViewItem
            {
                Style = (Style)Resource("Style_TabViewItem"),
                AutomationId = key,
                Content = new Grid { Children = { content } }
            };
            // The title is bound through the translation binding rather than set once, so it shows
            // the translated value for the key.
            tab.SetBinding(TabViewItem.TextProperty, Translate(key));
            return tab;
        }

        static BoxView CreateBullet(string colorKey)
        {
            return new BoxView
            {
                Color = (Color)Resource(colorKey),
                Style = (Style)Resource("Style_TrendBullet")
            };
        }

        static Label CreateTrendLabel(BindingBase text)
        {
            Label label = new Label
            {
                Style = (Style)Resource("Style_TrendLabel")
            };
            label.SetBinding(Label.TextProperty, text);
            return label;
        }

        static ChartView CreateChartView(Thickness margin)
        {
            return new ChartView
            {
                HeightRequest = ForIdiom(700d, 400d),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = margin
            };
        }

        static T ForIdiom<T>(T tablet, T phone)
        {
            // Any idiom other than Tablet, such as Desktop, gets the phone value.
            return Device.Idiom == TargetIdiom.Tablet ? tablet : phone;
        }

        static object Resource(string key)
        {
            return Xamarin.Forms.Application.Current.Resources[key];
        }

        static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
