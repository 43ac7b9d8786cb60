using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>Configuration settings for the <see cref="ComparisonOverlay"/> rendering layer.</summary>
public sealed class ComparisonOverlayConfig
{
    /// <summary>Values of the live (current) series.</summary>
    public double[] LiveValues { get; set; } = System.Array.Empty<double>();
    /// <summary>Values of the recorded (reference) series.</summary>
    public double[] RecordedValues { get; set; } = System.Array.Empty<double>();
    /// <summary>Stroke colour applied to the live series line.</summary>
    public ChartColor LiveColor { get; init; } = ChartColor.FromRgb(0, 200, 120);
    /// <summary>Stroke colour applied to the recorded series line.</summary>
    public ChartColor RecordedColor { get; init; } = ChartColor.FromArgb(128, 100, 160, 255);
    /// <summary>Whether to draw a third line representing the difference between live and recorded values.</summary>
    public bool ShowDelta { get; init; } = false;
    /// <summary>Stroke colour applied to the delta line when <see cref="ShowDelta"/> is true.</summary>
    public ChartColor DeltaColor { get; init; } = ChartColor.FromRgb(255, 200, 50);
    /// <summary>Stroke width in pixels for the live series line.</summary>
    public double LiveThickness { get; init; } = 2.0;
    /// <summary>Stroke width in pixels for the recorded series line.</summary>
    public double RecordedThickness { get; init; } = 1.5;
    /// <summary>Background fill colour rendered behind the comparison lines.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
}

/// <summary>A render overlay that plots a live series alongside a recorded reference series to show their differences.</summary>
public sealed class ComparisonOverlay : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is plotted against.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Identifier of the Y axis this series is plotted against.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration settings controlling the appearance of the comparison.</summary>
    public ComparisonOverlayConfig Config { get; set; } = new();
    /// <summary>The backing time series data.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Computes the element-wise difference between the live and recorded value arrays.</summary>
    public static double[] ComputeDelta(double[] live, double[] recorded)
    {
        // Arrays of different lengths are cut to the shorter one; for example, 5 live and 3
        // recorded values give 3 deltas.
        int len = System.Math.Min(live.Length, recorded.Length);
        var delta = new double[len];
        for (int i = 0; i < len; i++)
            delta[i] = live[i] - recorded[i];
        return delta;
    }

    /// <summary>Maps a data value to a Y pixel coordinate within the given rect.</summary>
    public static double ValueToY(double value, double min, double max, Rect rect)
    {
        // A flat range centres the line vertically instead of dividing by zero.
        if (max <= min) return rect.Y + rect.Height / 2;
        double t = (value - min) / (max - min);
        return rect.Y + rect.Height - t * rect.Height;
    }

    /// <summary>Emits render commands to draw the background, recorded line, live line, and optional delta line into the command list.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var rect = passData.SeriesRect;
        var cfg = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect, Bounds = rect,
            FillColor = cfg.BackgroundColor
        });

        // Global range
        double globalMin = double.MaxValue, globalMax = double.MinValue;
        // Both series share one range so the live and recorded lines are directly comparable on
        // the same scale.
        foreach (var v in cfg.LiveValues) { if (v < globalMin) globalMin = v; if (v > globalMax) globalMax = v; }
        foreach (var v in cfg.RecordedValues) { if (v < globalMin) globalMin = v; if (v > globalMax) globalMax = v; }

        // Min stays at its seed only when both arrays are empty, so there is nothing to scale and
        // only the background is drawn.
        if (globalMin == double.MaxValue) return;

        // Draw recorded (behind)
        DrawLine(commands, cfg.RecordedValues, rect, globalMin, globalMax, cfg.RecordedColor, cfg.RecordedThickness);

        // Draw live (on top)
        DrawLine(commands, cfg.LiveValues, rect, globalMin, globalMax, cfg.LiveColor, cfg.LiveThickness);

        // Delta
        if (cfg.ShowDelta)
        {
            // The delta has its own min and max and stretches to the full height, so it is not on
            // the same scale as the other two lines.
            var delta = ComputeDelta(cfg.LiveValues, cfg.RecordedValues);
            if (delta.Length >= 2)
            {
                double dMin = delta[0], dMax = delta[0];
                for (int i = 1; i < delta.Length; i++) { if (delta[i] < dMin) dMin = delta[i]; if (delta[i] > dMax) dMax = delta[i]; }
                DrawLine(commands, delta, rect, dMin, dMax, cfg.DeltaColor, 1.0);
            }
        }
    }

    /// <summary>
    /// Each array is spread across the full width, so series of different lengths do not line up
    /// index by index.
    /// </summary>
    private static void DrawLine(RenderCommandList commands, double[] values, Rect rect,
        double min, double max, ChartColor color, double thickness)
    {
        // A single point has no segment, and it would also make the step divide by zero.
        if (values.Length < 2) return;
        double stepX = rect.Width / (values.Length - 1);
        for (int i = 0; i < values.Length - 1; i++)
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(rect.X + i * stepX, ValueToY(values[i], min, max, rect)),
                P2 = new Vec2(rect.X + (i + 1) * stepX, ValueToY(values[i + 1], min, max, rect)),
                StrokeColor = color, StrokeThickness = thickness
            });
        }
    }
}
