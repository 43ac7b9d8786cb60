/*
 * Plots the X channel against the Y channel inside a square centred in the series rectangle, with
 * the square's side equal to the shorter side of the rectangle. OnDraw emits the square background
 * and a crosshair through its centre, then one line segment per consecutive pair of samples.
 * Segment opacity rises from PersistenceFade for the oldest segment towards full for the newest.
 * Samples of ±1 reach the square's edges, and larger values are drawn beyond it. DataSeries and
 * the axis ids are not read.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Math;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Configuration for a Lissajous (X-Y scope) trace.
/// </summary>
public sealed class LissajousConfig
{
    /// <summary>X-channel amplitude data.</summary>
    public double[] XSignal { get; set; } = [];
    /// <summary>Y-channel amplitude data.</summary>
    public double[] YSignal { get; set; } = [];
    public ChartColor TraceColor { get; init; } = ChartColor.FromRgb(0, 255, 128);
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(5, 5, 5);
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(40, 40, 40);
    /// <summary>
    /// Opacity fraction, 0–1, given to the first (oldest) segment.
    /// </summary>
    public double PersistenceFade { get; init; } = 0.3;
}

/// <summary>
/// Renders a Lissajous curve from two lockstep signal channels (X vs Y).
/// This is the classic oscilloscope X-Y mode.
/// </summary>
public sealed class LissajousSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public LissajousConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;
        // The shorter side sets the square, so the trace keeps equal X and Y scales whatever the
        // rectangle's shape.
        double size = System.Math.Min(sr.Width, sr.Height);
        double centerX = sr.X + sr.Width / 2;
        double centerY = sr.Y + sr.Height / 2;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(centerX - size / 2, centerY - size / 2, size, size),
            FillColor = cfg.BackgroundColor,
        });

        // Crosshair
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(centerX - size / 2, centerY),
            P2 = new Vec2(centerX + size / 2, centerY),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(centerX, centerY - size / 2),
            P2 = new Vec2(centerX, centerY + size / 2),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });

        // Draw trace
        int len = System.Math.Min(cfg.XSignal.Length, cfg.YSignal.Length);
        // Only pairs up to the shorter channel are used. With fewer than two pairs no trace is
        // drawn, but the background and crosshair have already been emitted.
        if (len < 2) return;

        // Half the square, so a sample of 1 reaches the square's edge.
        double scale = size / 2;

        for (int i = 0; i < len - 1; i++)
        {
            // Alpha is interpolated by segment index. For example, with PersistenceFade 0.3 and 11
            // samples, segment 0 gets 76, segment 5 gets 165 and the last segment (index 9) gets
            // 237; the newest segment never quite reaches 255.
            var fade = ChartColor.FromArgb(
                (byte)((cfg.PersistenceFade + (1 - cfg.PersistenceFade) * ((double)i / (len - 1))) * 255),
                cfg.TraceColor.R, cfg.TraceColor.G, cfg.TraceColor.B);

            double px = centerX + cfg.XSignal[i] * scale;
            // Y is subtracted so that positive Y samples are drawn above the centre line, matching
            // the waveform convention.
            double py = centerY - cfg.YSignal[i] * scale;
            double px2 = centerX + cfg.XSignal[i + 1] * scale;
            double py2 = centerY - cfg.YSignal[i + 1] * scale;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(px, py),
                P2 = new Vec2(px2, py2),
                StrokeColor = fade,
                StrokeThickness = 1.5,
            });
        }
    }
}
