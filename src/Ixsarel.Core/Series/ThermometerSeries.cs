/*
 * Draws a single-value vertical thermometer inside the series rectangle. OnDraw reads only Config
 * and passData.SeriesRect, lays out a tube with a bulb beneath it, and emits track, fill, outline
 * and tick commands in that order. The fill height is the value's clamped position between
 * MinValue and MaxValue. The fill colour comes from GetFillColor, which scans Thresholds.
 * ThermometerThreshold and ThermometerConfig hold the settings, and in the config only Value can
 * be set after construction.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Vertical thermometer / gauge chart. Single value with color thresholds, track, fill, and tick marks.
/// Useful for progress bars, temperature gauges, and percentage indicators.
/// </summary>
public sealed class ThermometerSeries : IRenderableSeries
{
    // IRenderableSeries
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    public ThermometerConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var r = passData.SeriesRect;

        // Layout: thermometer centered horizontally, tube plus bulb span 75% of the height
        double thermWidth = Math.Min(r.Width * 0.12, 40);
        double bulbRadius = thermWidth * 1.2;
        double totalHeight = r.Height * 0.75;
        double tubeHeight = totalHeight - bulbRadius * 2;
        double tubeTop = r.Y + (r.Height - totalHeight) / 2;
        double tubeBottom = tubeTop + tubeHeight;
        double bulbCenterY = tubeBottom + bulbRadius;
        double tubeX = r.X + r.Width / 2;

        // Background track
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(tubeX - thermWidth / 2, tubeTop, thermWidth, tubeHeight),
            FillColor = cfg.BackgroundColor,
        });

        // Bottom bulb (wide section)
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(tubeX - bulbRadius, bulbCenterY - bulbRadius, bulbRadius * 2, bulbRadius * 2),
            FillColor = cfg.BackgroundColor,
        });

        // Fill level
        double range = cfg.MaxValue - cfg.MinValue;
        // t is the fill fraction, clamped to 0..1 so values outside the range show as empty or
        // full. On a 0..100 scale, Value 25 gives 0.25 and Value 150 gives 1. A zero range gives 0
        // instead of dividing by zero.
        double t = range != 0.0 ? Math.Clamp((cfg.Value - cfg.MinValue) / range, 0.0, 1.0) : 0.0;

        // Determine fill color based on thresholds
        ChartColor fillColor = GetFillColor(cfg);

        // Bottom circle fill (always filled at bottom)
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(tubeX - bulbRadius * 0.7, bulbCenterY - bulbRadius * 0.7, bulbRadius * 1.4, bulbRadius * 1.4),
            FillColor = fillColor,
        });

        // Fill rectangle
        if (t > 0)
        {
            // The fill rises from the tube bottom and is half the track width, centred on it. At t
            // = 0.25 with the 242.4 tube, it is 60.6 tall.
            double fillHeight = tubeHeight * t;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(tubeX - (thermWidth * 0.5) / 2, tubeBottom - fillHeight, thermWidth * 0.5, fillHeight),
                FillColor = fillColor,
            });
        }

        // Thick outline
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = new Rect(tubeX - thermWidth / 2, tubeTop, thermWidth, tubeHeight),
            StrokeColor = cfg.OutlineColor,
            StrokeThickness = cfg.OutlineThickness,
        });

        // Bottom bulb outline
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(tubeX - bulbRadius, bulbCenterY - bulbRadius, bulbRadius * 2, bulbRadius * 2),
            StrokeColor = cfg.OutlineColor,
            StrokeThickness = cfg.OutlineThickness,
        });

        // Tick marks on right side
        if (cfg.MajorTickCount >= 2)
        {
            // Ticks need a count of at least two so that the divisor MajorTickCount − 1 is
            // non-zero. They are spaced evenly from bottom to top: 6 ticks on a 0..100 scale sit
            // at t = 0, 0.2, … 1 and are labelled 0, 20, 40, 60, 80 and 100.
            for (int i = 0; i < cfg.MajorTickCount; i++)
            {
                double tickT = (double)i / (cfg.MajorTickCount - 1);
                double tickY = tubeBottom - tubeHeight * tickT;
                double tickX = tubeX + thermWidth / 2;

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(tickX, tickY),
                    P2 = new Vec2(tickX + cfg.MajorTickLength, tickY),
                    StrokeColor = cfg.TickColor,
                    StrokeThickness = 1.5,
                });

                // Labels use format F0, so they are rounded to whole numbers. On a 0..1 scale, the
                // six labels would read only 0 or 1.
                double tickValue = cfg.MinValue + (cfg.MaxValue - cfg.MinValue) * tickT;
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawText,
                    P1 = new Vec2(tickX + cfg.MajorTickLength + 4, tickY),
                    Text = tickValue.ToString("F0"),
                    FontSize = cfg.LabelFontSize,
                    StrokeColor = cfg.TickColor,
                });
            }
        }
    }

    /// <summary>
    /// Starts from FillColor and walks Thresholds in list order. Every threshold whose Value is at
    /// or below the current value overwrites the colour, so the last match in the list wins. With
    /// thresholds 50 then 80, Value 90 gets the 80 colour; listed 80 then 50, it gets the 50
    /// colour.
    /// </summary>
    private static ChartColor GetFillColor(ThermometerConfig cfg)
    {
        // Default color if no threshold matches
        ChartColor color = cfg.FillColor;

        foreach (var threshold in cfg.Thresholds)
        {
            if (cfg.Value >= threshold.Value)
                color = threshold.Color;
        }

        return color;
    }
}

/// <summary>Color threshold for thermometer/gauge series.</summary>
public sealed class ThermometerThreshold
{
    /// <summary>
    /// The threshold applies when the config's Value is at or above this Value.
    /// </summary>
    public double Value { get; init; }
    public ChartColor Color { get; init; }
}

/// <summary>Configuration for thermometer/gauge series.</summary>
public sealed class ThermometerConfig
{
    public double MinValue { get; init; }
    /// <summary>
    /// MinValue defaults to 0, so the default scale runs from 0 to 100.
    /// </summary>
    public double MaxValue { get; init; } = 100.0;
    /// <summary>
    /// The only settable member, so the displayed value can change after the config is built.
    /// </summary>
    public double Value { get; set; }

    public ChartColor FillColor { get; init; } = ChartColor.FromRgb(220, 30, 30);
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(230, 230, 230);
    public ChartColor OutlineColor { get; init; } = ChartColor.FromRgb(80, 80, 80);

    public double OutlineThickness { get; init; } = 2.0;

    public int MajorTickCount { get; init; } = 6;
    public double MajorTickLength { get; init; } = 10.0;
    public ChartColor TickColor { get; init; } = ChartColor.FromRgb(100, 100, 100);
    public double LabelFontSize { get; init; } = 10.0;

    /// <summary>
    /// Empty by default, which leaves the fill at FillColor.
    /// </summary>
    public IReadOnlyList<ThermometerThreshold> Thresholds { get; init; } = Array.Empty<ThermometerThreshold>();
}
