// Stand-in for Microcharts' chart objects (the library is not served): they hold entries and
// settings only; drawing belongs to the renderer and is not rebuilt.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public enum Orientation
    {
        Default,
        Horizontal,
        Vertical
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor TextColor { get; set; } = SKColors.Black;

        public SKColor ValueLabelColor { get; set; } = SKColors.Black;

        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();

        /// <summary>
        /// Returns only the value set, 0 by default, as MinValue below does; Microcharts instead
        /// derives these from the entries when none is set.
        /// </summary>
        public float MaxValue { get; set; }

        public float MinValue { get; set; }

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float LabelTextSize { get; set; } = 16;

        public Orientation LabelOrientation { get; set; }

        public Orientation ValueLabelOrientation { get; set; }

        public float Margin { get; set; } = 20;
    }

    public abstract class PointChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;

        public float PointSize { get; set; } = 14;
    }

    public class BarChart : PointChart
    {
        public byte BarAreaAlpha { get; set; } = 32;
    }

    public class LineChart : PointChart
    {
        public byte LineAreaAlpha { get; set; } = 32;

        public LineMode LineMode { get; set; } = LineMode.Spline;

        public float LineSize { get; set; } = 3;

        public bool EnableYFadeOutGradient { get; set; }
    }
}
