/*
 * Draws a circular radar display centred in the series rectangle from values in Config. In order
 * it draws: a background disc, filled warning wedges, evenly spaced range rings, a crosshair, a
 * sweep line at SweepAngleDeg, and dots for targets. PolarToScreen converts a bearing and a
 * normalised range into screen coordinates. Bearings are measured clockwise from straight up, and
 * the sweep line repeats the same conversion inline.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

public sealed class RadarSweepSeries : IRenderableSeries
{
    public IDataSeries DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    public RadarSweepConfig Config { get; set; } = new();

    /// <summary>
    /// Subtracting 90 degrees turns bearing 0 to point up, and because screen y grows downward,
    /// increasing bearing turns clockwise. Example: bearing 90, range 0.5, radius 100 and centre
    /// (150, 150) give (200, 150).
    /// </summary>
    public static (double x, double y) PolarToScreen(
        double bearingDeg,
        double rangeNormalized,
        double cx,
        double cy,
        double radius)
    {
        double a = (bearingDeg - 90.0) * Math.PI / 180.0;
        double r = rangeNormalized * radius;
        return (cx + r * Math.Cos(a), cy + r * Math.Sin(a));
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        // The radius leaves a 10-pixel margin inside the shorter side of the rectangle.
        double radius = Math.Min(rect.Width, rect.Height) / 2.0 - 10.0;
        double cx = rect.X + rect.Width / 2.0;
        double cy = rect.Y + rect.Height / 2.0;
        var cfg = Config;

        // Background disc
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(cx - radius, cy - radius, radius * 2, radius * 2),
            FillColor = cfg.BackgroundColor
        });

        // Warning sectors
        foreach (var ws in cfg.WarningSectors)
        {
            // Each warning sector is a filled wedge from the centre, its rim running clockwise from
            // the start bearing to the end bearing in 32 steps.
            double span = ((ws.EndBearingDeg - ws.StartBearingDeg) % 360.0 + 360.0) % 360.0;
            // The double modulo keeps span within 0 to 360 even when the end bearing is
            // numerically smaller; start 350 and end 10 give ((-340 % 360) + 360) % 360 = 20. The
            // array holds the centre plus 33 rim points, for k = 0 to 32.
            var wedge = new Vec2[34];
            wedge[0] = new Vec2(cx, cy);
            for (int k = 0; k <= 32; k++)
            {
                var (wx, wy) = PolarToScreen(ws.StartBearingDeg + span * k / 32, 1.0, cx, cy, radius);
                wedge[k + 1] = new Vec2(wx, wy);
            }
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillPolygon,
                Points = wedge,
                PointCount = wedge.Length,
                FillColor = ws.Color
            });
        }

        // Concentric range rings
        for (int i = 1; i <= cfg.RangeRingCount; i++)
        {
            // Rings are evenly spaced out to the full radius; four rings with radius 100 sit at
            // 25, 50, 75 and 100. A count of zero or less draws none.
            double r = radius * i / cfg.RangeRingCount;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawEllipse,
                Bounds = new Rect(cx - r, cy - r, r * 2, r * 2),
                StrokeColor = cfg.RingColor,
                StrokeThickness = 1.0
            });
        }

        // Crosshair lines
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - radius, cy),
            P2 = new Vec2(cx + radius, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 1.0
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - radius),
            P2 = new Vec2(cx, cy + radius),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 1.0
        });

        // Sweep line
        double sweepRad = (cfg.SweepAngleDeg - 90.0) * Math.PI / 180.0;
        // Uses the same bearing convention as PolarToScreen at normalised range 1, so the line
        // ends on the disc's rim.
        double ex = cx + radius * Math.Cos(sweepRad);
        double ey = cy + radius * Math.Sin(sweepRad);
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy),
            P2 = new Vec2(ex, ey),
            StrokeColor = cfg.SweepColor,
            StrokeThickness = 2.0
        });

        // Targets
        foreach (var t in cfg.Targets)
        {
            // Targets outside the normalised range are skipped rather than clamped to the rim.
            if (t.RangeNormalized < 0 || t.RangeNormalized > 1) continue;
            var (tx, ty) = PolarToScreen(t.BearingDeg, t.RangeNormalized, cx, cy, radius);
            // Intensity 0 to 1 grows the dot from 4 to 8 pixels and alpha from 50 to 255;
            // intensity 0.5 gives size 6 and alpha 152.
            double size = 4.0 + t.Intensity * 4.0;
            var col = ChartColor.FromArgb(
                (byte)(50 + (int)(205 * t.Intensity)),
                cfg.TargetColor.R, cfg.TargetColor.G, cfg.TargetColor.B);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(tx - size / 2, ty - size / 2, size, size),
                FillColor = col
            });
        }
    }
}
