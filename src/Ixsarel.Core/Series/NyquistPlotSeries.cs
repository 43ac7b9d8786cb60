using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Series;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Single point in the Nyquist (complex frequency response) plane.
/// </summary>
public sealed class NyquistPoint
{
    /// <summary>Real part of complex value.</summary>
    public double Real { get; init; }
    /// <summary>Imaginary part of complex value.</summary>
    public double Imaginary { get; init; }
    /// <summary>Frequency in Hz associated with this point.</summary>
    public double FrequencyHz { get; init; }
}

/// <summary>Configuration for Nyquist plot.</summary>
public sealed class NyquistPlotConfig
{
    /// <summary>Array of Nyquist points in complex plane.</summary>
    public NyquistPoint[] Points { get; set; } = [];
    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    /// <summary>Grid line color.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(40, 40, 50);
    /// <summary>Crosshair color for real and imaginary axes.</summary>
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(40, 40, 50);
    /// <summary>Trace color at the start of the curve.</summary>
    public ChartColor TraceStartColor { get; init; } = ChartColor.FromRgb(0, 100, 255);
    /// <summary>Trace color at the end of the curve.</summary>
    public ChartColor TraceEndColor { get; init; } = ChartColor.FromRgb(255, 50, 50);
    /// <summary>Critical point marker color (at -1,0).</summary>
    public ChartColor CriticalPointColor { get; init; } = ChartColor.FromRgb(255, 0, 0);
    /// <summary>Unit circle overlay color.</summary>
    public ChartColor UnitCircleColor { get; init; } = ChartColor.FromRgb(60, 60, 60);
    /// <summary>Axis label text color.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
    /// <summary>Font size for labels (in pixels).</summary>
    public double LabelFontSize { get; init; } = 8.0;
    /// <summary>View range: +/- units from center in complex plane.</summary>
    public double ViewRange { get; init; } = 2.0;
    /// <summary>Critical point marker size (in pixels).</summary>
    public double CriticalPointSize { get; init; } = 8.0;
}

/// <summary>
/// Nyquist plot widget for stability analysis.
/// Shows the frequency response in the complex plane,
/// color-coded along the curve (start to end color gradient),
/// with the critical point (-1, 0) marked.
/// </summary>
public sealed class NyquistPlotSeries : IRenderableSeries
{
    /// <summary>Reference to the data series.</summary>
    public IDataSeries? DataSeries { get; set; }
    /// <summary>Id of X axis.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Id of Y axis.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration.</summary>
    public NyquistPlotConfig Config { get; set; } = new();

    /// <summary>Convert complex coordinate to screen position.</summary>
    public static (double X, double Y) ComplexToScreen(
        double real, double imag, double cx, double cy, double halfSize, double viewRange)
    {
        // The value ±viewRange maps to ±halfSize pixels from the centre, for example real = -1
        // with viewRange 2 lands halfSize/2 to the left of centre.
        double sx = cx + (real / viewRange) * halfSize;
        // The imaginary axis is subtracted because screen Y grows downward, so positive imaginary
        // values plot upward.
        double sy = cy - (imag / viewRange) * halfSize;
        return (sx, sy);
    }

    /// <summary>Calculate stability margin: distance from trace to critical point (-1, 0).</summary>
    public static double StabilityMargin(NyquistPoint[] points)
    {
        // With no points the margin is reported as infinite, meaning there is nothing near the
        // critical point.
        if (points.Length == 0) return double.PositiveInfinity;
        double minDist = double.MaxValue;
        foreach (var p in points)
        {
            double dx = p.Real - (-1.0);
            double dy = p.Imaginary;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            // The margin is the closest sampled point to (-1, 0), not the closest approach of the
            // segments drawn between points.
            if (dist < minDist) minDist = dist;
        }
        return minDist;
    }

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        var cfg = Config;

        // The plot is a centred square using the smaller side, with a 10 px inset; a small
        // rectangle can make halfSize negative.
        double halfSize = Math.Min(rect.Width, rect.Height) / 2.0 - 10;
        double cx = rect.X + rect.Width / 2.0;
        double cy = rect.Y + rect.Height / 2.0;

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(cx - halfSize, cy - halfSize, halfSize * 2, halfSize * 2),
            FillColor = cfg.BackgroundColor,
        });

        // Unit circle
        double unitR = halfSize / cfg.ViewRange;
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(cx - unitR, cy - unitR, unitR * 2, unitR * 2),
            StrokeColor = cfg.UnitCircleColor,
            StrokeThickness = 1.0,
        });

        // Real axis
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - halfSize, cy),
            P2 = new Vec2(cx + halfSize, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });
        // Imaginary axis
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - halfSize),
            P2 = new Vec2(cx, cy + halfSize),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });

        // Critical point at (-1, 0)
        var (cpX, cpY) = ComplexToScreen(-1.0, 0.0, cx, cy, halfSize, cfg.ViewRange);
        // The marker is centred on the critical point.
        double cpHalf = cfg.CriticalPointSize / 2.0;
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(cpX - cpHalf, cpY - cpHalf, cfg.CriticalPointSize, cfg.CriticalPointSize),
            FillColor = cfg.CriticalPointColor,
        });

        // The axes, unit circle and critical point are drawn even when there is no trace.
        if (cfg.Points.Length < 2) return;

        for (int i = 0; i < cfg.Points.Length - 1; i++)
        {
            // The colour is based on segment index rather than frequency: the first segment uses
            // the start colour, and t reaches (n-2)/(n-1), so the end colour itself is never fully
            // reached.
            double t = (double)i / (cfg.Points.Length - 1);
            var segmentColor = SpectrumAnalyzerSeries.LerpColor(cfg.TraceStartColor, cfg.TraceEndColor, t);

            var (sx1, sy1) = ComplexToScreen(cfg.Points[i].Real, cfg.Points[i].Imaginary,
                cx, cy, halfSize, cfg.ViewRange);
            var (sx2, sy2) = ComplexToScreen(cfg.Points[i + 1].Real, cfg.Points[i + 1].Imaginary,
                cx, cy, halfSize, cfg.ViewRange);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sx1, sy1),
                P2 = new Vec2(sx2, sy2),
                StrokeColor = segmentColor,
                StrokeThickness = 1.5,
            });
        }
    }
}
