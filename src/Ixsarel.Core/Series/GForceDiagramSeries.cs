/*
 * Draws a diagram of acceleration samples inside a square centred in the series rectangle. Lateral
 * values map to x and longitudinal values to y, scaled so that MaxG reaches the square's edge.
 * OnDraw reads only Config and the pass's SeriesRect. It appends, in this order: the background,
 * reference circles with a crosshair, the circle labels, the fading trail, and finally the current
 * dot. GToScreen is the single mapping used for both trail points and the current dot.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// One acceleration sample; GToScreen puts positive LateralG to the right of centre and positive
/// LongitudinalG above it.
/// </summary>
public sealed class GForcePoint
{
    public double LateralG { get; init; }
    public double LongitudinalG { get; init; }
}

public sealed class GForceDiagramConfig
{
    /// <summary>
    /// When null, OnDraw skips the current dot and draws only the grid and trail.
    /// </summary>
    public GForcePoint? Current { get; set; }
    /// <summary>
    /// Drawn in array order with opacity rising by index, so the last element is the most opaque
    /// and reads as the newest point.
    /// </summary>
    public GForcePoint[] Trail { get; set; } = [];
    /// <summary>
    /// The value that GToScreen maps to halfSize from centre; points beyond it are not clamped and
    /// land outside the background square.
    /// </summary>
    public double MaxG { get; init; } = 2.0;
    /// <summary>
    /// Spacing of the reference circles; with the defaults, rings are drawn at 0.5, 1, 1.5 and 2 G.
    /// </summary>
    public double CircleStepG { get; init; } = 0.5;
    public int MaxTrailLength { get; init; } = 200;

    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(20, 20, 20);
    public ChartColor CircleColor { get; init; } = ChartColor.FromRgb(50, 50, 50);
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(50, 50, 50);
    public ChartColor CurrentDotColor { get; init; } = ChartColor.FromRgb(255, 50, 50);
    public ChartColor TrailColor { get; init; } = ChartColor.FromRgb(255, 100, 50);
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
    public double LabelFontSize { get; init; } = 9.0;
    public double CurrentDotSize { get; init; } = 10.0;
    public double TrailDotSize { get; init; } = 3.0;
}

public sealed class GForceDiagramSeries : IRenderableSeries
{
    public IDataSeries DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    public GForceDiagramConfig Config { get; set; } = new();

    /// <summary>
    /// Scales each component by halfSize / maxG and offsets it from the centre, subtracting for y
    /// because screen y grows downward. Example: lateral 1, longitudinal 0.5, maxG 2, halfSize 100
    /// and centre (200, 150) give (250, 125).
    /// </summary>
    public static (double x, double y) GToScreen(
        double lateralG,
        double longitudinalG,
        double cx,
        double cy,
        double halfSize,
        double maxG)
    {
        double x = cx + lateralG / maxG * halfSize;
        double y = cy - longitudinalG / maxG * halfSize;
        return (x, y);
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        // The 10-pixel margin keeps the square and its labels inside the series rectangle.
        double halfSize = Math.Min(rect.Width, rect.Height) / 2.0 - 10.0;
        double cx = rect.X + rect.Width / 2.0;
        double cy = rect.Y + rect.Height / 2.0;
        var cfg = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(cx - halfSize, cy - halfSize, halfSize * 2, halfSize * 2),
            FillColor = cfg.BackgroundColor
        });

        // Concentric circles
        for (double g = cfg.CircleStepG; g <= cfg.MaxG + 0.001; g += cfg.CircleStepG)
        {
            // The loop bound allows 0.001 beyond MaxG so that accumulated floating-point error in
            // g does not drop the outermost ring. The radius is linear in g: with MaxG 2 and
            // halfSize 100, g = 0.5 gives r = 25.
            double r = g / cfg.MaxG * halfSize;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawEllipse,
                Bounds = new Rect(cx - r, cy - r, r * 2, r * 2),
                StrokeColor = cfg.CircleColor,
                StrokeThickness = 1.0
            });
        }

        // Crosshair
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - halfSize, cy),
            P2 = new Vec2(cx + halfSize, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 1.0
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - halfSize),
            P2 = new Vec2(cx, cy + halfSize),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 1.0
        });

        // G labels on circles
        for (double g = cfg.CircleStepG; g <= cfg.MaxG + 0.001; g += cfg.CircleStepG)
        {
            double r = g / cfg.MaxG * halfSize;
            // The "0.#" format drops a trailing zero, giving labels such as "0.5G", "1G" and
            // "1.5G".
            string label = $"{g:0.#}G";
            // Place label at right edge of circle (lateral = g, longitudinal = 0)
            double labelX = cx + r + 2;
            // The label sits just right of the ring where it crosses the horizontal axis, lifted
            // 10 pixels so the crosshair does not strike through it.
            double labelY = cy - 10;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(labelX, labelY),
                Text = label,
                StrokeColor = cfg.LabelColor,
                FontSize = cfg.LabelFontSize
            });
        }

        // Trail
        var trail = cfg.Trail;
        int n = trail.Length;
        for (int i = 0; i < n; i++)
        {
            var pt = trail[i];
            var (tx, ty) = GToScreen(pt.LateralG, pt.LongitudinalG, cx, cy, halfSize, cfg.MaxG);
            // Fade runs from 0 for the first trail point to 1 for the last; a single point gets
            // full fade.
            double fade = n > 1 ? (double)i / (n - 1) : 1.0;
            // Alpha spans 30 to 255, so even the oldest point stays faintly visible. Example: with
            // n = 5, i = 2 gives fade 0.5 and alpha 30 + 112 = 142.
            byte alpha = (byte)(30 + (int)(225 * fade));
            // Only the alpha changes; the trail's configured RGB is kept.
            var col = ChartColor.FromArgb(alpha, cfg.TrailColor.R, cfg.TrailColor.G, cfg.TrailColor.B);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(tx - cfg.TrailDotSize / 2, ty - cfg.TrailDotSize / 2,
                    cfg.TrailDotSize, cfg.TrailDotSize),
                FillColor = col
            });
        }

        // Current dot
        if (cfg.Current is { } cur)
        {
            // Drawn after the trail so the current position sits on top of recent points at the
            // same spot.
            var (dx, dy) = GToScreen(cur.LateralG, cur.LongitudinalG, cx, cy, halfSize, cfg.MaxG);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(dx - cfg.CurrentDotSize / 2, dy - cfg.CurrentDotSize / 2,
                    cfg.CurrentDotSize, cfg.CurrentDotSize),
                FillColor = cfg.CurrentDotColor
            });
        }
    }
}
