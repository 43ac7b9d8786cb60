/*
 * Draws a battery gauge from its config into the series rectangle: OnDraw centres a body half as
 * wide and 30% as tall as the rectangle, then adds the outline, tip, level segments, an optional
 * bolt and an optional label as render commands, in that order. It does not read the data series
 * or the axis ids. Only Percentage and IsCharging can be set after construction, so a caller can
 * change them between draws while the sizes and colours stay fixed.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Drone/device battery indicator. Renders a battery outline with a tip,
/// colour-coded segment fill, optional charging bolt, and level label.
/// </summary>
public sealed class BatteryIndicatorConfig
{
    /// <summary>Battery level 0–100.</summary>
    public double Percentage { get; set; }

    /// <summary>True → show lightning bolt overlay.</summary>
    public bool IsCharging { get; set; }

    /// <summary>Number of discrete segments inside bar. Default 5.</summary>
    public int SegmentCount { get; init; } = 5;

    /// <summary>Colour of the battery outline.</summary>
    public ChartColor OutlineColor { get; init; } = ChartColor.FromRgb(180, 180, 180);

    /// <summary>High level colour (>50%).</summary>
    public ChartColor HighColor { get; init; } = ChartColor.FromRgb(0, 200, 0);

    /// <summary>Medium level colour (20–50%).</summary>
    public ChartColor MediumColor { get; init; } = ChartColor.FromRgb(255, 200, 0);

    /// <summary>Low level colour (&lt;20%).</summary>
    public ChartColor LowColor { get; init; } = ChartColor.FromRgb(255, 0, 0);

    /// <summary>Percentage at which to use LowColor. Default 20.</summary>
    public double LowThreshold { get; init; } = 20;

    /// <summary>Percentage at which to use MediumColor. Default 50.</summary>
    public double MediumThreshold { get; init; } = 50;

    /// <summary>
    /// When false, OnDraw adds no text command, and only the shapes are drawn.
    /// </summary>
    public bool ShowPercentLabel { get; init; } = true;
    /// <summary>
    /// Passed as the text command's FontSize.
    /// </summary>
    public double LabelFontSize { get; init; } = 14;
}

/// <summary>
/// The shape sizes follow the series rectangle. Only the tip width, the 3 px padding and the label
/// offset are fixed pixel values.
/// </summary>
public sealed class BatteryIndicatorWidget : IRenderableSeries
{
    /// <summary>
    /// This property and the two axis ids are never read by OnDraw.
    /// </summary>
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>
    /// Read once into a local at the start of each draw, so every value in one pass comes from the
    /// same config object.
    /// </summary>
    public BatteryIndicatorConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        Rect sr = passData.SeriesRect;

        // Example: a 200×100 rectangle gives a 100×30 body, offset 50 px from the left and 35 px
        // from the top.
        double bw = sr.Width * 0.5; // battery width
        double bh = sr.Height * 0.3; // battery height
        double bx = sr.X + (sr.Width - bw) / 2;
        double by = sr.Y + (sr.Height - bh) / 2;

        // Outline
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = new Rect(bx, by, bw, bh),
            StrokeColor = cfg.OutlineColor,
            StrokeThickness = 2
        });

        // Battery tip protrusion (right side)
        double tipW = 6, tipH = bh * 0.4;
        // The tip is 6 px wide and 40% of the body height. It is vertically centred and sits just
        // right of the body, outside the centred area.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(bx + bw, by + (bh - tipH) / 2, tipW, tipH),
            FillColor = cfg.OutlineColor
        });

        // Segmented fill
        double pct = Math.Clamp(cfg.Percentage, 0, 100);
        // Math.Round uses round-half-to-even. With 5 segments, 47% gives 2.35 → 2 segments and 50%
        // gives 2.5 → 2; 70% gives 3.5 → 4.
        int fillSegments = (int)Math.Round(pct / 100.0 * cfg.SegmentCount);
        // The thresholds are inclusive and use the clamped value. Exactly 20 is Low, exactly 50 is
        // Medium and 50.1 is High. One colour fills every lit segment.
        ChartColor fillColor = pct <= cfg.LowThreshold ? cfg.LowColor
            : pct <= cfg.MediumThreshold ? cfg.MediumColor
            : cfg.HighColor;

        // Gap used between segments, between the outer segments and the body edges, and above and
        // below the segments.
        double innerPad = 3;
        // There is one gap more than segments. With a 100 px body and 5 segments: (100 − 6·3) / 5
        // = 16.4 px each.
        double segW = (bw - (cfg.SegmentCount + 1) * innerPad) / cfg.SegmentCount;

        // Lit segments fill from the left, so segment i is lit when i is less than fillSegments.
        for (int i = 0; i < cfg.SegmentCount; i++)
        {
            double sx = bx + innerPad + i * (segW + innerPad);
            var segColor = i < fillSegments ? fillColor : ChartColor.FromRgb(30, 30, 30);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(sx, by + innerPad, segW, bh - 2 * innerPad),
                FillColor = segColor
            });
        }

        // Charging bolt
        if (cfg.IsCharging)
        {
            // The bolt's centre is the body's centre. It reaches 35% of the body height above and
            // below that centre, and half that distance to each side.
            double boltX = bx + bw / 2, boltY = by + bh / 2;
            double boltSize = bh * 0.35;
            // Simple ⚡ bolt using polygon points
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillPolygon,
                Points = new[]
                {
                    new Vec2(boltX, boltY - boltSize),
                    new Vec2(boltX - boltSize*0.5, boltY),
                    new Vec2(boltX + boltSize*0.1, boltY),
                    new Vec2(boltX, boltY + boltSize),
                    new Vec2(boltX + boltSize*0.5, boltY),
                    new Vec2(boltX - boltSize*0.1, boltY)
                },
                PointCount = 6,
                FillColor = ChartColor.FromRgb(255, 220, 0)
            });
        }

        // Percent label
        if (cfg.ShowPercentLabel)
        {
            // Placed 18 px below the body. The text is the clamped level with no decimals, so 120
            // shows as "100%" and 47.6 as "48%".
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(bx + bw / 2, by + bh + 18),
                Text = $"{pct:F0}%",
                FontSize = cfg.LabelFontSize,
                StrokeColor = cfg.OutlineColor,
                TextAlignment = TextAlignment.Center
            });
        }
    }
}
