/*
 * Turns the dB levels in Config into draw commands for a level meter inside the pass's series
 * rectangle. OnDraw sizes and centres one bar, then appends, in this order, the background track,
 * the zone-coloured level fill, the peak line, the dashed reference line and the scale labels.
 * Each level becomes the fraction (level − MinDb) / (MaxDb − MinDb) clamped to 0..1. It is
 * measured up from the bottom when vertical and rightward from the left when horizontal, and a
 * zero range turns every fraction into 0.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A dedicated VU meter renderable series for audio level visualization.
/// Draws a horizontal or vertical bar with colour zones (normal / warning / clip)
/// and a peak-hold marker. Entirely self-contained — no dependency on the base class.
/// </summary>
public sealed class VuMeterSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public VuMeterConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var bounds = passData.SeriesRect;

        bool isVertical = cfg.Orientation == LinearGaugeOrientation.Vertical;

        // Draw bar background (dark track)
        double barX = bounds.X;
        double barY = bounds.Y;
        double barW, barH;

        if (isVertical)
        {
            // The bar covers 25% of the width and 85% of the height, centred; for bounds (0, 0,
            // 100, 200) that gives barX 37.5, barY 15, barW 25 and barH 170.
            barW = bounds.Width * 0.25;
            barH = bounds.Height * 0.85;
            barX = bounds.X + (bounds.Width - barW) / 2;
            barY = bounds.Y + (bounds.Height - barH) / 2;
        }
        else
        {
            // Horizontal swaps the proportions to 85% long and 25% thick, still centred.
            barW = bounds.Width * 0.85;
            barH = bounds.Height * 0.25;
            barX = bounds.X + (bounds.Width - barW) / 2;
            barY = bounds.Y + (bounds.Height - barH) / 2;
        }

        // Background track
        commands.Add(new RenderCommand
        {
            Type      = RenderCommandType.FillRect,
            Bounds    = new Rect(barX, barY, barW, barH),
            FillColor = cfg.BackgroundColor,
        });

        double range    = cfg.MaxDb - cfg.MinDb;
        // Example: MinDb −60, MaxDb 0 and RmsLevel −12 give 48 / 60 = 0.8; levels at or below
        // MinDb clamp to 0 and draw no fill.
        double rmsFrac  = range != 0 ? System.Math.Clamp((cfg.RmsLevel - cfg.MinDb) / range, 0.0, 1.0) : 0.0;

        // Draw filled RMS bar with colour zones
        if (rmsFrac > 0)
        {
            // Reached only when range is non-zero, which DrawGradientBar relies on because it
            // divides by range without a check.
            DrawGradientBar(commands, cfg, barX, barY, barW, barH, rmsFrac, isVertical);
        }

        // Peak hold marker
        double peakFrac = range != 0 ? System.Math.Clamp((cfg.PeakLevel - cfg.MinDb) / range, 0.0, 1.0) : 0.0;
        // A peak at or below MinDb, or a zero range, gives fraction 0 and draws no marker.
        if (peakFrac > 0)
        {
            DrawPeakMarker(commands, cfg, barX, barY, barW, barH, peakFrac, isVertical);
        }

        // Reference level line
        double refFrac = range != 0 ? System.Math.Clamp((cfg.ReferenceDb - cfg.MinDb) / range, 0.0, 1.0) : 0.0;
        // Drawn unconditionally, so a reference below MinDb or a zero range still puts the line at
        // the bar's minimum end.
        DrawReferenceLine(commands, cfg, barX, barY, barW, barH, refFrac, isVertical);

        // Draw scale labels
        DrawScaleLabels(commands, cfg, barX, barY, barW, barH, isVertical);
    }

    /// <summary>
    /// Splits the filled length into up to three segments at the warning and clip fractions.
    /// Example: warnFrac 0.7, clipFrac 0.9 and fraction 0.8 give normal 0–0.7 and warning 0.7–0.8,
    /// and the clip segment is skipped because 0.8 does not exceed 0.9.
    /// </summary>
    private static void DrawGradientBar(
        RenderCommandList commands,
        VuMeterConfig     cfg,
        double            barX,
        double            barY,
        double            barW,
        double            barH,
        double            fraction,
        bool              isVertical)
    {
        double range     = cfg.MaxDb - cfg.MinDb;
        double warnFrac  = System.Math.Clamp((cfg.WarningDb - cfg.MinDb) / range, 0.0, 1.0);
        double clipFrac  = System.Math.Clamp((cfg.ClipDb    - cfg.MinDb) / range, 0.0, 1.0);

        // Normal zone: from 0 to warningFrac
        DrawSegment(commands, barX, barY, barW, barH,
            startFrac : 0.0,
            endFrac   : System.Math.Min(fraction, warnFrac),
            color     : cfg.NormalColor,
            isVertical);

        // Warning zone: from warnFrac to clipFrac (if fraction exceeds warnFrac)
        if (fraction > warnFrac)
        {
            DrawSegment(commands, barX, barY, barW, barH,
                startFrac : warnFrac,
                endFrac   : System.Math.Min(fraction, clipFrac),
                color     : cfg.WarningColor,
                isVertical);
        }

        // Clip zone: from clipFrac to fraction
        if (fraction > clipFrac)
        {
            DrawSegment(commands, barX, barY, barW, barH,
                startFrac : clipFrac,
                endFrac   : fraction,
                color     : cfg.ClipColor,
                isVertical);
        }
    }

    private static void DrawSegment(
        RenderCommandList commands,
        double            barX,
        double            barY,
        double            barW,
        double            barH,
        double            startFrac,
        double            endFrac,
        ChartColor        color,
        bool              isVertical)
    {
        // Empty or inverted spans emit nothing, for example the normal segment when WarningDb is
        // at or below MinDb, which makes warnFrac and the end fraction both 0.
        if (endFrac <= startFrac)
        {
            return;
        }

        Rect segmentRect;
        if (isVertical)
        {
            // Bottom-to-top for dB-vs-frac (bottom = minDb)
            double segY     = barY + barH - (endFrac * barH);
            // Vertical segments are measured up from the bar's bottom edge: with barY 15, barH
            // 170, startFrac 0 and endFrac 0.5, the rectangle starts at y 100 with height 85.
            double segH     = (endFrac - startFrac) * barH;
            segmentRect = new Rect(barX, segY, barW, segH);
        }
        else
        {
            // Horizontal segments grow rightward from barX.
            double segX = barX + (startFrac * barW);
            double segW = (endFrac - startFrac) * barW;
            segmentRect = new Rect(segX, barY, segW, barH);
        }

        commands.Add(new RenderCommand
        {
            Type      = RenderCommandType.FillRect,
            Bounds    = segmentRect,
            FillColor = color,
        });
    }

    /// <summary>
    /// Marks the peak with a 2-pixel line across the bar's thickness, placed by the same bottom-up
    /// or left-to-right rule as the fill segments.
    /// </summary>
    private static void DrawPeakMarker(
        RenderCommandList commands,
        VuMeterConfig     cfg,
        double            barX,
        double            barY,
        double            barW,
        double            barH,
        double            peakFrac,
        bool              isVertical)
    {
        Vec2 p1, p2;

        if (isVertical)
        {
            double peakY = barY + barH - (peakFrac * barH);
            p1 = new Vec2(barX,        peakY);
            p2 = new Vec2(barX + barW, peakY);
        }
        else
        {
            double peakX = barX + (peakFrac * barW);
            p1 = new Vec2(peakX, barY);
            p2 = new Vec2(peakX, barY + barH);
        }

        commands.Add(new RenderCommand
        {
            Type        = RenderCommandType.DrawLine,
            P1          = p1,
            P2          = p2,
            StrokeColor = cfg.PeakMarkerColor,
            StrokeThickness = 2.0,
        });
    }

    /// <summary>
    /// Draws a dashed 1.5-pixel line that overhangs the bar by 5 pixels on each side.
    /// </summary>
    private static void DrawReferenceLine(
        RenderCommandList commands,
        VuMeterConfig     cfg,
        double            barX,
        double            barY,
        double            barW,
        double            barH,
        double            refFrac,
        bool              isVertical)
    {
        Vec2 p1, p2;

        if (isVertical)
        {
            double refY = barY + barH - (refFrac * barH);
            p1 = new Vec2(barX - 5, refY);
            p2 = new Vec2(barX + barW + 5, refY);
        }
        else
        {
            double refX = barX + (refFrac * barW);
            p1 = new Vec2(refX, barY - 5);
            p2 = new Vec2(refX, barY + barH + 5);
        }

        commands.Add(new RenderCommand
        {
            Type            = RenderCommandType.DrawLine,
            P1              = p1,
            P2              = p2,
            StrokeColor     = cfg.ReferenceLevelColor,
            StrokeThickness = 1.5,
            DashStyle       = DashStyle.Dash,
        });
    }

    /// <summary>
    /// Labels start at MinDb and step by 12 while not above MaxDb, so MaxDb gets a label only when
    /// it lies a whole number of steps away. For example, −60..0 yields −60, −48, −36, −24, −12 and
    /// 0, while −50..0 stops at −2. If MinDb exceeds MaxDb, no label is drawn; with equal bounds,
    /// one label sits at the minimum end.
    /// </summary>
    private static void DrawScaleLabels(
        RenderCommandList commands,
        VuMeterConfig     cfg,
        double            barX,
        double            barY,
        double            barW,
        double            barH,
        bool              isVertical)
    {
        // Draw labels every 12 dB, starting at MinDb up to MaxDb.
        double step = 12.0;
        double currentDb = cfg.MinDb;

        while (currentDb <= cfg.MaxDb)
        {
            double range = cfg.MaxDb - cfg.MinDb;
            double frac  = range != 0 ? (currentDb - cfg.MinDb) / range : 0.0;

            Vec2 labelPos;

            if (isVertical)
            {
                double y = barY + barH - (frac * barH);
                // Vertical labels sit 6 pixels right of the bar and are left-aligned; horizontal
                // ones sit 10 pixels below it and are centred on the tick.
                labelPos = new Vec2(barX + barW + 6, y);
            }
            else
            {
                double x = barX + (frac * barW);
                labelPos = new Vec2(x, barY + barH + 10);
            }

            commands.Add(new RenderCommand
            {
                Type        = RenderCommandType.DrawText,
                P1          = labelPos,
                Text        = $"{currentDb:F0}",
                FontSize    = cfg.LabelFontSize,
                StrokeColor = cfg.LabelColor,
                TextAlignment = isVertical ? TextAlignment.Left : TextAlignment.Center,
            });

            currentDb += step;
        }
    }
}
