/*
 * Builds Microcharts charts for a table of counter and consumption readings. It can add upper and
 * lower limit lines and point markers that colour readings outside the limits. All state is static
 * and shared. Callers set UpperLimit and LowerLimit, then call
 * PrepareCounterAndConsumptionChartEntries and PrepareChartEntriesForUpperLowerLimit to fill the
 * entry lists and scale bounds, then call the two Generate methods, which read those lists. The
 * Prepare methods append to the lists rather than replace them, so the matching Clear methods must
 * run before a new data set is prepared. Entry colours come from application resources through
 * keys in ResourceKeyConstant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using CyreRo.Models;
using Xamarin.Forms;
using SkiaSharp;

namespace CyreRo.Helpers
{
    public class ChartHelper
    {
        /// <summary>
        /// Looks up a colour resource and returns it as a hex string, which callers pass to
        /// SKColor.Parse. If the key is absent, color stays null and the unboxing cast to Color
        /// throws.
        /// </summary>
        private static string GetColorFromResource(string colorKey)
        {
            Application.Current.Resources.TryGetValue(colorKey, out var color);
            return ((Color)color).ToHex();
        }

        /// <summary>
        /// Limit thresholds read by the Prepare and Generate methods; null means there is no limit
        /// of that kind. They must be set before PrepareCounterAndConsumptionChartEntries, which
        /// derives the show flags from them.
        /// </summary>
        public static double? UpperLimit = null;
        public static double? LowerLimit = null;
        /// <summary>
        /// Vertical bounds for the consumption and counter charts.
        /// PrepareCounterAndConsumptionChartEntries computes them, and the Generate methods read
        /// them later.
        /// </summary>
        private static float maxChartConsumptionValue = 0;
        private static float minChartConumptionValue = 0;
        private static float maxChartCounterValue = 0;
        private static float minChartCounterValue = 0;
        /// <summary>
        /// Set during preparation. They decide whether the limit-line charts and the point chart
        /// are built at all.
        /// </summary>
        private static bool showUpperLimitChart;
        private static bool showLowerLimitChart;
        /// <summary>
        /// The bar, line and placeholder lists get one entry per table row, in row order. The point
        /// list gets one entry per row only while a limit flag is set. The limit lists hold at most
        /// 12 entries.
        /// </summary>
        private static List<TableDataSourceModel> dataSourceModel = new List<TableDataSourceModel>();
        private static List<ChartEntry> lineEntries = new List<ChartEntry>();
        private static List<ChartEntry> barEntries = new List<ChartEntry>();
        private static List<ChartEntry> lowerLimitEntries = new List<ChartEntry>();
        private static List<ChartEntry> upperLimitEntries = new List<ChartEntry>();
        private static List<ChartEntry> pointEntries = new List<ChartEntry>();
        private static List<ChartEntry> barchartPlaceholderEntries = new List<ChartEntry>();

        public static void PrepareCounterAndConsumptionChartEntries(List<TableDataSourceModel> tabDataSourceModel)
        {
            dataSourceModel = tabDataSourceModel;
            // Max and Min over nullable values skip nulls and return null for an empty or all-null
            // list, so each bound then falls back to 0.
            maxChartConsumptionValue = (float?)tabDataSourceModel.Max(p => p.ConsumptionValue) ?? 0;
            minChartConumptionValue = (float?)tabDataSourceModel.Min(p => p.ConsumptionValue) ?? 0;
            maxChartCounterValue = (float?)tabDataSourceModel.Max(p => p.CounterValue) ?? 0;
            minChartCounterValue = (float?)tabDataSourceModel.Min(p => p.CounterValue) ?? 0;
            // A missing limit counts as 0 in the flag checks below. For example, with UpperLimit
            // null and readings 5 and 12, 12 > 0 sets the upper flag, but no upper line is drawn
            // because its entry list stays empty.
            var minLimitValue = LowerLimit != null ? (float)LowerLimit : 0;
            var maxLimitValue = UpperLimit != null ? (float)UpperLimit : 0;
            // With UpperLimit 10, LowerLimit 6 and readings 5, 12 and null, the maximum 12 > 10
            // sets the upper flag and the minimum 5 < 6 sets the lower flag. Both flags need at
            // least one non-null reading.
            showUpperLimitChart = tabDataSourceModel.Max(p => p.ConsumptionValue) != null && maxChartConsumptionValue > maxLimitValue;
            if (showUpperLimitChart)
            {
                maxChartConsumptionValue = Math.Max(maxChartConsumptionValue, maxLimitValue);
            }
            showLowerLimitChart = tabDataSourceModel.Min(p => p.ConsumptionValue) != null && minChartConumptionValue < minLimitValue;
            if (showLowerLimitChart)
            {
                minChartConumptionValue = Math.Min(minChartConumptionValue, minLimitValue);
            }
            foreach (var tableDataSource in tabDataSourceModel)
            {
                // Every row gets a placeholder bar at the full consumption maximum, or at 20 when
                // that maximum is 0.
                barchartPlaceholderEntries.Add(new ChartEntry(maxChartConsumptionValue == 0 ? 20 : maxChartConsumptionValue)
                {
                    Label = "",
                    ValueLabel = "",
                    TextColor = SKColor.Empty,
                    ValueLabelColor = SKColor.Empty,
                    Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.PlaceholderColor))
                });
                // A row lacking either reading still adds zero-valued, colourless bar and line
                // entries, so every list keeps one index per row.
                if (tableDataSource.CounterValue != null && tableDataSource.ConsumptionValue != null)
                {
                    barEntries.Add(new ChartEntry((float)tableDataSource.CounterValue)
                    {
                        Label = "",
                        ValueLabel = "",
                        TextColor = SKColor.Empty,
                        ValueLabelColor = SKColor.Empty,
                        Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.CounterColor))
                    });

                    lineEntries.Add(new ChartEntry((float)tableDataSource.ConsumptionValue)
                    {
                        Label = "",
                        ValueLabel = "",
                        TextColor = SKColor.Empty,
                        ValueLabelColor = SKColor.Empty,
                        Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.ConsumptionColor))
                    });

                    // Point entries colour each reading as above the upper limit, below the lower
                    // limit or transparent. A comparison with a null limit is false. With limits 6
                    // and 10, readings 12, 5 and 8 get the upper, lower and transparent colours.
                    if (showLowerLimitChart || showUpperLimitChart)
                    {
                        if (tableDataSource.ConsumptionValue != null && tableDataSource.ConsumptionValue > UpperLimit)
                        {
                            pointEntries.Add(new ChartEntry((float)tableDataSource.ConsumptionValue)
                            {
                                Label = "",
                                ValueLabel = "",
                                TextColor = SKColor.Empty,
                                ValueLabelColor = SKColor.Empty,
                                Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.UpperLimitColor))
                            });
                        }
                        else if (tableDataSource.ConsumptionValue != null && tableDataSource.ConsumptionValue < LowerLimit)
                        {
                            pointEntries.Add(new ChartEntry((float)tableDataSource.ConsumptionValue)
                            {
                                Label = "",
                                ValueLabel = "",
                                TextColor = SKColor.Empty,
                                ValueLabelColor = SKColor.Empty,
                                Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.LowerLimitColor))
                            });
                        }
                        else
                        {
                            pointEntries.Add(new ChartEntry((float)tableDataSource.ConsumptionValue)
                            {
                                Label = "",
                                ValueLabel = "",
                                TextColor = SKColor.Empty,
                                ValueLabelColor = SKColor.Empty,
                                Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.TransparentColor))
                            });
                        }
                    }
                }
                else
                {
                    barEntries.Add(new ChartEntry(0)
                    {
                        Label = "",
                        ValueLabel = "",
                        TextColor = SKColor.Empty,
                        ValueLabelColor = SKColor.Empty,
                        Color = SKColor.Empty
                    });

                    lineEntries.Add(new ChartEntry(0)
                    {
                        Label = "",
                        ValueLabel = "",
                        TextColor = SKColor.Empty,
                        ValueLabelColor = SKColor.Empty,
                        Color = SKColor.Empty
                    });

                    // A missing reading adds a transparent zero point, so point indexes stay
                    // aligned with the bar and line lists.
                    if (showLowerLimitChart || showUpperLimitChart)
                    {
                        pointEntries.Add(new ChartEntry(0)
                        {
                            Label = "",
                            ValueLabel = "",
                            TextColor = SKColor.Empty,
                            ValueLabelColor = SKColor.Empty,
                            Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.TransparentColor))
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fills each set limit's list with 12 identical entries at the limit value, which draws a
        /// flat line. Because of the Count &lt; 12 check, repeated calls add nothing once a list is
        /// full, until ClearLimitChartEntries empties it.
        /// </summary>
        public static void PrepareChartEntriesForUpperLowerLimit()
        {
            for (var i = 0; i < 12; i++)
            {
                if (UpperLimit != null)
                {
                    if (upperLimitEntries?.Count < 12)
                    {
                        upperLimitEntries.Add(new ChartEntry((float)UpperLimit)
                        {
                            Label = "",
                            ValueLabel = "",
                            ValueLabelColor = SKColor.Empty,
                            Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.UpperLimitColor))
                        });
                    }
                }

                if (LowerLimit != null)
                {
                    if (lowerLimitEntries?.Count < 12)
                    {
                        lowerLimitEntries.Add(new ChartEntry((float)LowerLimit)
                        {
                            Label = "",
                            ValueLabel = "",
                            ValueLabelColor = SKColor.Empty,
                            Color = SKColor.Parse(GetColorFromResource(ResourceKeyConstant.LowerLimitColor))
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the bar, line and placeholder charts from the prepared lists. Each list is
        /// reversed, so the last table row appears first. The widths are 30 per entry, so 8 rows
        /// give 240.
        /// </summary>
        public static void GenerateCounterAndConsumptionChart(out Chart barChart, out Chart lineChart, out Chart barChartPlaceholder, out int chartWidth, out int placeHolderChartWidth)
        {
            barChart = new BarChart
            {
                BarAreaAlpha = 0,
                MaxValue = maxChartCounterValue,
                MinValue = minChartCounterValue,
                Entries = barEntries.AsEnumerable().Reverse(),
                PointMode = PointMode.Square,
                LabelTextSize = 30,
                BackgroundColor = SKColor.Empty,
                LabelOrientation = Orientation.Vertical,
                ValueLabelOrientation = Orientation.Vertical,
                Margin = 10
            };
            lineChart = new LineChart
            {
                LineAreaAlpha = 0,
                MaxValue = maxChartConsumptionValue,
                MinValue = minChartConumptionValue,
                Entries = lineEntries.AsEnumerable().Reverse(),
                LineMode = LineMode.Straight,
                LineSize = 5,
                PointMode = PointMode.Square,
                PointSize = 10,
                LabelTextSize = 30,
                BackgroundColor = SKColor.Empty,
                LabelOrientation = Orientation.Vertical,
                ValueLabelOrientation = Orientation.Vertical,
                Margin = 10,
                EnableYFadeOutGradient = false
            };
            barChartPlaceholder = new BarChart
            {
                BarAreaAlpha = 0,
                Entries = barchartPlaceholderEntries.AsEnumerable().Reverse(),
                PointMode = PointMode.Square,
                LabelTextSize = 30,
                BackgroundColor = SKColor.Empty,
                LabelOrientation = Orientation.Vertical,
                ValueLabelOrientation = Orientation.Vertical,
                Margin = 10
            };

            chartWidth = barEntries.Count * 30;
            placeHolderChartWidth = barchartPlaceholderEntries.Count * 30;
        }

        /// <summary>
        /// Builds the two limit lines and the point-marker chart. Each output stays null when its
        /// flag is off; a limit line also stays null when its entry list is empty.
        /// </summary>
        public static void GenerateUpperAndLowerLimitChart(out Chart lowerLimitChart, out Chart upperLimitChart, out Chart pointChart)
        {
            lowerLimitChart = null;
            upperLimitChart = null;
            pointChart = null;
            // The limit lines use a floor of 0 when any reading is null and the minimum is not
            // negative, since missing rows are plotted at 0. For example, a minimum of 5 with a
            // null row gives 0, and a minimum of -3 keeps -3.
            var limitMinValue = dataSourceModel != null && dataSourceModel.Any(p => p.ConsumptionValue == null)
                                && minChartConumptionValue >= 0
                                ? 0 : minChartConumptionValue;
            if (showLowerLimitChart)
            {
                if (lowerLimitEntries?.Count > 0)
                {
                    // The limit lists are not reversed; all their entries are equal, so order
                    // makes no difference.
                    lowerLimitChart = new LineChart()
                    {
                        MaxValue = maxChartConsumptionValue,
                        MinValue = limitMinValue,
                        LineAreaAlpha = 0,
                        Entries = lowerLimitEntries,
                        LineMode = LineMode.Straight,
                        LineSize = 1,
                        PointMode = PointMode.None,
                        BackgroundColor = SKColor.Empty,
                        Margin = 10,
                        ValueLabelOrientation = Orientation.Vertical
                    };
                }
            }

            if (showUpperLimitChart)
            {
                if (upperLimitEntries?.Count > 0)
                {
                    upperLimitChart = new LineChart()
                    {
                        MaxValue = maxChartConsumptionValue,
                        MinValue = limitMinValue,
                        LineAreaAlpha = 0,
                        Entries = upperLimitEntries,
                        LineMode = LineMode.Straight,
                        LineSize = 1,
                        PointMode = PointMode.None,
                        BackgroundColor = SKColor.Empty,
                        Margin = 10,
                        ValueLabelOrientation = Orientation.Vertical
                    };
                }
            }

            if (showUpperLimitChart || showLowerLimitChart)
            {
                // Draws squares only, with no connecting line, on the same consumption scale and
                // margin as the line chart, so the markers sit over its points.
                pointChart = new LineChart()
                {
                    MaxValue = maxChartConsumptionValue,
                    MinValue = minChartConumptionValue,
                    LineAreaAlpha = 0,
                    Entries = pointEntries.AsEnumerable().Reverse(),
                    LineMode = LineMode.None,
                    LineSize = 5,
                    PointSize = 12,
                    PointMode = PointMode.Square,
                    BackgroundColor = SKColor.Empty,
                    Margin = 10,
                    ValueLabelOrientation = Orientation.Vertical
                };
            }
        }

        /// <summary>
        /// Empties the per-row lists but keeps the limits and bounds; call it before preparing new
        /// rows.
        /// </summary>
        public static void ClearCounterAndConsumptionChartEntries()
        {
            lineEntries?.Clear();
            barEntries?.Clear();
            pointEntries?.Clear();
            barchartPlaceholderEntries?.Clear();
        }

        /// <summary>
        /// Also resets both limits to null, so they must be set again before the next preparation.
        /// </summary>
        public static void ClearLimitChartEntries()
        {
            UpperLimit = null;
            LowerLimit = null;
            upperLimitEntries?.Clear();
            lowerLimitEntries?.Clear();
        }
    }
}
