/*
 * Draws a single-value gauge as a track centred in the series rectangle. The track takes 80% of
 * the long axis and 25% of the short axis, horizontal or vertical according to Orientation. OnDraw
 * emits the track, then coloured zones, then the value fill, ticks, markers and an optional text
 * label, in that order. Every value (Value, zones, markers) is converted to a 0–1 fraction of
 * MinValue..MaxValue and clamped, so out-of-range values pin to the track ends. In vertical mode
 * low values sit at the bottom, so each vertical helper flips the fraction. DataSeries and the
 * axis ids are not used.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Math;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Zone definition for coloured segments on the gauge track.
/// </summary>
public sealed class LinearGaugeZone
{
    /// <summary>
    /// Zone bounds are in gauge value units and are clamped to MinValue..MaxValue when drawn.
    /// </summary>
    public double StartValue { get; init; }
    public double EndValue { get; init; }
    public ChartColor Color { get; init; }
}

/// <summary>
/// Marker definition on the gauge track.
/// </summary>
public sealed class LinearGaugeMarker
{
    /// <summary>
    /// Settable, unlike the styling fields, so a marker can be moved between draws.
    /// </summary>
    public double Value { get; set; }
    public ChartColor Color { get; init; } = ChartColor.FromRgb(255, 255, 0);
    public double Thickness { get; init; } = 3;
}

/// <summary>
/// Configuration for a linear gauge series.
/// </summary>
public sealed class LinearGaugeConfig
{
    public double MinValue { get; init; }
    public double MaxValue { get; init; } = 100;
    /// <summary>
    /// The only settable field, so the reading can change while the range and styling stay fixed
    /// after construction.
    /// </summary>
    public double Value { get; set; }
    public LinearGaugeOrientation Orientation { get; init; }
    public LinearGaugeFillDirection FillDirection { get; init; }
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(50, 50, 50);
    public ChartColor FillColor { get; init; } = ChartColor.FromRgb(0, 180, 255);
    /// <summary>
    /// Includes both ends of the track; a value below 2 draws no ticks.
    /// </summary>
    public int MajorTickCount { get; init; } = 6;
    public double MajorTickLength { get; init; } = 10;
    public ChartColor TickColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
    public bool ShowValueLabel { get; init; } = true;
    public double LabelFontSize { get; init; } = 14;
    public IReadOnlyList<LinearGaugeZone> Zones { get; init; } = [];
    public IReadOnlyList<LinearGaugeMarker> Markers { get; init; } = [];
}

/// <summary>
/// A linear gauge plot that fills between a minimum and maximum — e.g. signal strength.
/// Renders as a bar or track with configurable fill direction (start-to-end or center-out).
/// </summary>
public sealed class LinearGaugeSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public LinearGaugeConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        double barX, barY, barW, barH;

        // For example, a horizontal gauge in a 500×200 rectangle gives a 400×50 track offset by
        // (50, 75).
        if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
        {
            barW = sr.Width * 0.8;
            barH = sr.Height * 0.25;
            barX = sr.X + (sr.Width - barW) / 2;
            barY = sr.Y + (sr.Height - barH) / 2;
        }
        else
        {
            barW = sr.Width * 0.25;
            barH = sr.Height * 0.8;
            barX = sr.X + (sr.Width - barW) / 2;
            barY = sr.Y + (sr.Height - barH) / 2;
        }

        // Draw background track
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(barX, barY, barW, barH),
            FillColor = cfg.BackgroundColor,
        });

        // Draw zones
        foreach (var zone in cfg.Zones)
        {
            DrawZone(commands, zone, cfg, barX, barY, barW, barH);
        }

        // Calculate fill fraction
        double range = cfg.MaxValue - cfg.MinValue;
        // For example, MinValue 0, MaxValue 100 and Value 25 give 0.25. A zero range gives 0, so
        // no fill is drawn.
        double fraction = range != 0
            ? System.Math.Clamp((cfg.Value - cfg.MinValue) / range, 0, 1)
            : 0;

        // Draw fill
        if (fraction > 0)
        {
            // Any fill direction other than StartToEnd is drawn centre-out.
            if (cfg.FillDirection == LinearGaugeFillDirection.StartToEnd)
            {
                DrawStartToEndFill(commands, cfg, fraction, barX, barY, barW, barH);
            }
            else
            {
                DrawCenterOutFill(commands, cfg, fraction, barX, barY, barW, barH);
            }
        }

        // Draw major ticks
        DrawTicks(commands, cfg, barX, barY, barW, barH);

        // Draw markers
        foreach (var marker in cfg.Markers)
        {
            DrawMarker(commands, marker, cfg, barX, barY, barW, barH);
        }

        // Value label
        if (cfg.ShowValueLabel)
        {
            // A horizontal gauge centres the label 20 units below the track; a vertical gauge
            // places it left-aligned 20 units right of the track, at mid-height.
            double labelX = cfg.Orientation == LinearGaugeOrientation.Horizontal
                ? barX + barW / 2
                : barX + barW + 20;
            double labelY = cfg.Orientation == LinearGaugeOrientation.Horizontal
                ? barY + barH + 20
                : barY + barH / 2;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(labelX, labelY),
                Text = cfg.Value.ToString("F1"),
                TextAlignment = cfg.Orientation == LinearGaugeOrientation.Horizontal ? TextAlignment.Center : TextAlignment.Left,
                FontSize = cfg.LabelFontSize,
                StrokeColor = cfg.TickColor,
            });
        }
    }

    /// <summary>
    /// A horizontal fill grows from the left edge. A vertical fill grows up from the bottom, so its
    /// top is moved down by the unfilled height. For example, barH 160 at fraction 0.25 gives fillH
    /// 40 with its top at barY + 120.
    /// </summary>
    private static void DrawStartToEndFill(
        RenderCommandList commands,
        LinearGaugeConfig cfg,
        double fraction,
        double barX, double barY, double barW, double barH)
    {
        Rect fillRect;

        if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
        {
            fillRect = new Rect(barX, barY, barW * fraction, barH);
        }
        else
        {
            // Vertical: fill from bottom to top
            double fillH = barH * fraction;
            fillRect = new Rect(barX, barY + barH - fillH, barW, fillH);
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = fillRect,
            FillColor = cfg.FillColor,
        });
    }

    /// <summary>
    /// Grows symmetrically from the centre of the track, half of the fraction on each side. For
    /// example, barW 400 at fraction 0.5 gives 100 on each side, a 200-wide fill centred on the
    /// track.
    /// </summary>
    private static void DrawCenterOutFill(
        RenderCommandList commands,
        LinearGaugeConfig cfg,
        double fraction,
        double barX, double barY, double barW, double barH)
    {
        Rect fillRect;

        if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
        {
            double fillW = barW * fraction / 2;
            double centerX = barX + barW / 2;
            fillRect = new Rect(centerX - fillW, barY, fillW * 2, barH);
        }
        else
        {
            double fillH = barH * fraction / 2;
            double centerY = barY + barH / 2;
            fillRect = new Rect(barX, centerY - fillH, barW, fillH * 2);
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = fillRect,
            FillColor = cfg.FillColor,
        });
    }

    /// <summary>
    /// Paints one zone across the full track thickness between its clamped start and end fractions.
    /// It is skipped when MaxValue does not exceed MinValue. In vertical mode the top edge comes
    /// from endFrac because higher values are higher up. For example, range 0–100, a zone from 60
    /// to 80 and barH 200 give a top at barY + 40 and a height of 40.
    /// </summary>
    private static void DrawZone(
        RenderCommandList commands,
        LinearGaugeZone zone,
        LinearGaugeConfig cfg,
        double barX, double barY, double barW, double barH)
    {
        double range = cfg.MaxValue - cfg.MinValue;
        if (range <= 0) return;

        double startFrac = System.Math.Clamp((zone.StartValue - cfg.MinValue) / range, 0, 1);
        double endFrac = System.Math.Clamp((zone.EndValue - cfg.MinValue) / range, 0, 1);

        Rect zoneRect;
        if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
        {
            double zoneX = barX + barW * startFrac;
            double zoneW = barW * (endFrac - startFrac);
            zoneRect = new Rect(zoneX, barY, zoneW, barH);
        }
        else
        {
            double zoneY = barY + barH * (1 - endFrac);
            double zoneH = barH * (endFrac - startFrac);
            zoneRect = new Rect(barX, zoneY, barW, zoneH);
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = zoneRect,
            FillColor = zone.Color,
        });
    }

    private static void DrawTicks(
        RenderCommandList commands,
        LinearGaugeConfig cfg,
        double barX, double barY, double barW, double barH)
    {
        // Ticks are evenly spaced over Count-1 intervals; a count of 6 places them at 0, 0.2, … ,
        // 1. Horizontal ticks hang below the track, and vertical ticks extend left from it.
        if (cfg.MajorTickCount < 2) return;

        for (int i = 0; i < cfg.MajorTickCount; i++)
        {
            double frac = (double)i / (cfg.MajorTickCount - 1);
            Vec2 p1, p2;

            if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
            {
                double tickX = barX + barW * frac;
                p1 = new Vec2(tickX, barY + barH);
                p2 = new Vec2(tickX, barY + barH + cfg.MajorTickLength);
            }
            else
            {
                double tickY = barY + barH * (1 - frac);
                p1 = new Vec2(barX, tickY);
                p2 = new Vec2(barX - cfg.MajorTickLength, tickY);
            }

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = p1,
                P2 = p2,
                StrokeColor = cfg.TickColor,
                StrokeThickness = 1.5,
            });
        }
    }

    /// <summary>
    /// Draws a line across the track that overshoots it by 5 units on each side, in the marker's
    /// own colour and thickness. It is skipped when MaxValue does not exceed MinValue.
    /// </summary>
    private static void DrawMarker(
        RenderCommandList commands,
        LinearGaugeMarker marker,
        LinearGaugeConfig cfg,
        double barX, double barY, double barW, double barH)
    {
        double range = cfg.MaxValue - cfg.MinValue;
        if (range <= 0) return;

        double frac = System.Math.Clamp((marker.Value - cfg.MinValue) / range, 0, 1);
        Vec2 p1, p2;

        if (cfg.Orientation == LinearGaugeOrientation.Horizontal)
        {
            double markerX = barX + barW * frac;
            p1 = new Vec2(markerX, barY - 5);
            p2 = new Vec2(markerX, barY + barH + 5);
        }
        else
        {
            double markerY = barY + barH * (1 - frac);
            p1 = new Vec2(barX - 5, markerY);
            p2 = new Vec2(barX + barW + 5, markerY);
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = p1,
            P2 = p2,
            StrokeColor = marker.Color,
            StrokeThickness = marker.Thickness,
        });
    }
}
