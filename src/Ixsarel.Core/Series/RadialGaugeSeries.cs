/*
 * Draws a dial gauge. It draws a thick background arc, coloured value zones over it, tick marks
 * with numeric labels, needles, a centre hub, and optionally the first needle's value as text.
 * Angles use the mathematical convention: degrees counter-clockwise from the positive x axis, with
 * y flipped by subtracting the sine. Values run clockwise from StartAngleDegrees across
 * SweepAngleDegrees, and ValueToAngle does this conversion for zones, ticks and needles alike.
 * DrawArc builds every arc band as one filled polygon.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A value band painted over the background arc; its ends are clamped to the gauge range by
/// ValueToAngle.
/// </summary>
public sealed class GaugeColorZone
{
    public double StartValue { get; init; }
    public double EndValue { get; init; }
    public ChartColor Color { get; init; }
}

/// <summary>
/// Value is settable so a needle can be moved after construction; LengthFraction is a fraction of
/// the arc's centre radius.
/// </summary>
public sealed class GaugeNeedle
{
    public double Value { get; set; }
    public ChartColor Color { get; init; } = ChartColor.FromRgb(255, 0, 0);
    public double LengthFraction { get; init; } = 0.85;
    public double Thickness { get; init; } = 3.0;
}

public sealed class RadialGaugeConfig
{
    public double MinValue { get; init; } = 0.0;
    public double MaxValue { get; init; } = 100.0;
    /// <summary>
    /// With the default 225, the minimum value sits at the lower left.
    /// </summary>
    public double StartAngleDegrees { get; init; } = 225.0;
    /// <summary>
    /// Values advance clockwise across this many degrees, so the defaults put the maximum at 225 -
    /// 270 = -45, the lower right.
    /// </summary>
    public double SweepAngleDegrees { get; init; } = 270.0;
    public double ArcThickness { get; init; } = 20.0;
    public ChartColor ArcBackgroundColor { get; init; } = ChartColor.FromRgb(60, 60, 60);
    /// <summary>
    /// Includes both ends of the range; 11 ticks over 0 to 100 fall every 10. Fewer than 2
    /// suppresses all ticks and labels.
    /// </summary>
    public int MajorTickCount { get; init; } = 11;
    /// <summary>
    /// Minor ticks placed between each pair of adjacent majors; 4 puts them at 2, 4, 6 and 8 within
    /// a 10-unit step.
    /// </summary>
    public int MinorTicksPerMajor { get; init; } = 4;
    public double MajorTickLength { get; init; } = 15.0;
    public double MinorTickLength { get; init; } = 8.0;
    public ChartColor TickColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
    public bool ShowValueLabel { get; init; } = true;
    public double ValueLabelFontSize { get; init; } = 18.0;
    public IReadOnlyList<GaugeColorZone> ColorZones { get; init; } = [];
    /// <summary>
    /// Drawn in list order; only the first needle's value feeds the text label.
    /// </summary>
    public IReadOnlyList<GaugeNeedle> Needles { get; init; } = [];
}

public sealed class RadialGaugeSeries : IRenderableSeries
{
    public IDataSeries DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public RadialGaugeConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var bounds = passData.SeriesRect;
        double cx = bounds.X + bounds.Width / 2.0;
        double cy = bounds.Y + bounds.Height / 2.0;
        // The arc band is centred on this radius, with half of ArcThickness on each side of it.
        double radius = Math.Min(bounds.Width, bounds.Height) / 2.0 * 0.85;

        DrawArc(commands, cx, cy, radius, cfg.ArcThickness,
            cfg.StartAngleDegrees, cfg.SweepAngleDegrees, cfg.ArcBackgroundColor);

        foreach (var zone in cfg.ColorZones)
        {
            double za = ValueToAngle(zone.StartValue, cfg);
            double ze = ValueToAngle(zone.EndValue, cfg);
            // Start minus end is positive when the zone ascends, which matches DrawArc's clockwise
            // sweep. Example with defaults: a 60 to 80 zone gives za = 63, ze = 9 and zSweep = 54.
            double zSweep = za - ze;
            DrawArc(commands, cx, cy, radius, cfg.ArcThickness, za, zSweep, zone.Color);
        }

        DrawTicks(commands, cx, cy, radius, cfg);

        foreach (var needle in cfg.Needles)
        {
            // Value 50 on the default 0 to 100 scale gives an angle of 90, so the needle points
            // straight up.
            double angle = ValueToAngle(needle.Value, cfg);
            double angleRad = angle * Math.PI / 180.0;
            double len = radius * needle.LengthFraction;
            double ex = cx + len * Math.Cos(angleRad);
            double ey = cy - len * Math.Sin(angleRad);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(cx, cy),
                P2 = new Vec2(ex, ey),
                StrokeColor = needle.Color,
                StrokeThickness = needle.Thickness
            });
        }

        // Drawn after the needles so the hub covers their shared base.
        double hubSize = 6.0;
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(cx - hubSize, cy - hubSize, hubSize * 2, hubSize * 2),
            FillColor = ChartColor.FromRgb(180, 180, 180)
        });

        if (cfg.ShowValueLabel && cfg.Needles.Count > 0)
        {
            // Only the first needle's value is shown, with one decimal place in the current
            // culture; 73.26 displays as "73.3".
            string label = cfg.Needles[0].Value.ToString("F1");
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(cx, cy + radius * 0.4),
                Text = label,
                TextAlignment = TextAlignment.Center,
                FontSize = cfg.ValueLabelFontSize,
                StrokeColor = ChartColor.FromRgb(255, 255, 255)
            });
        }
    }

    /// <summary>
    /// Maps the value to a fraction of the range, clamps it to 0 to 1, and steps clockwise from the
    /// start angle. Example with defaults: 25 gives 225 - 0.25 × 270 = 157.5. Out-of-range values
    /// stick to the arc's ends.
    /// </summary>
    public static double ValueToAngle(double value, RadialGaugeConfig cfg)
    {
        double fraction = (value - cfg.MinValue) / (cfg.MaxValue - cfg.MinValue);
        fraction = Math.Clamp(fraction, 0.0, 1.0);
        return cfg.StartAngleDegrees - fraction * cfg.SweepAngleDegrees;
    }

    /// <summary>
    /// Uses one step per 2 degrees, with a minimum of 2, so a 270-degree sweep has 135 steps and
    /// 272 points. The outer edge is traced from start to end, followed by the inner edge from end
    /// back to start.
    /// </summary>
    private static void DrawArc(
        RenderCommandList commands,
        double cx,
        double cy,
        double radius,
        double thickness,
        double startAngleDeg,
        double sweepAngleDeg,
        ChartColor color)
    {
        int steps = Math.Max(2, (int)(Math.Abs(sweepAngleDeg) / 2.0));
        double innerR = radius - thickness / 2.0;
        double outerR = radius + thickness / 2.0;

        var points = new Vec2[steps * 2 + 2];

        for (int i = 0; i <= steps; i++)
        {
            double t = (double)i / steps;
            double angleDeg = startAngleDeg - t * sweepAngleDeg;
            double angleRad = angleDeg * Math.PI / 180.0;
            points[i] = new Vec2(cx + outerR * Math.Cos(angleRad), cy - outerR * Math.Sin(angleRad));
        }
        for (int i = 0; i <= steps; i++)
        {
            double t = (double)i / steps;
            // The inner edge runs in reverse so that the outline closes into a band and does not
            // cross itself.
            double angleDeg = startAngleDeg - (1.0 - t) * sweepAngleDeg;
            double angleRad = angleDeg * Math.PI / 180.0;
            points[steps + 1 + i] = new Vec2(cx + innerR * Math.Cos(angleRad), cy - innerR * Math.Sin(angleRad));
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillPolygon,
            Points = points,
            PointCount = points.Length,
            FillColor = color
        });
    }

    private static void DrawTicks(
        RenderCommandList commands,
        double cx,
        double cy,
        double radius,
        RadialGaugeConfig cfg)
    {
        int majorCount = cfg.MajorTickCount;
        if (majorCount < 2) return;

        // Ticks hang inward from the arc's outer edge by their configured lengths.
        double tickBaseR = radius + cfg.ArcThickness / 2.0;

        for (int mi = 0; mi < majorCount; mi++)
        {
            // Evenly spaces majors across the range, so the first lands on MinValue and the last
            // on MaxValue.
            double majorValue = cfg.MinValue + (cfg.MaxValue - cfg.MinValue) * mi / (majorCount - 1);
            double majorAngle = ValueToAngle(majorValue, cfg);
            double majorAngleRad = majorAngle * Math.PI / 180.0;
            double majorStartR = tickBaseR - cfg.MajorTickLength;
            double majorEndR = tickBaseR;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(
                    cx + majorEndR * Math.Cos(majorAngleRad),
                    cy - majorEndR * Math.Sin(majorAngleRad)),
                P2 = new Vec2(
                    cx + majorStartR * Math.Cos(majorAngleRad),
                    cy - majorStartR * Math.Sin(majorAngleRad)),
                StrokeColor = cfg.TickColor,
                StrokeThickness = 2.0
            });

            // Labels sit 12 pixels beyond the arc's outer edge and are printed as whole numbers.
            double labelR = tickBaseR + 12.0;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(
                    cx + labelR * Math.Cos(majorAngleRad),
                    cy - labelR * Math.Sin(majorAngleRad)),
                Text = majorValue.ToString("F0"),
                TextAlignment = TextAlignment.Center,
                FontSize = 10.0,
                StrokeColor = cfg.TickColor
            });

            // Minor ticks fill only the gaps between majors, so none are drawn after the last
            // major.
            if (mi < majorCount - 1 && cfg.MinorTicksPerMajor > 0)
            {
                double nextMajorValue = cfg.MinValue + (cfg.MaxValue - cfg.MinValue) * (mi + 1) / (majorCount - 1);
                for (int j = 1; j <= cfg.MinorTicksPerMajor; j++)
                {
                    // Divides each major interval into MinorTicksPerMajor + 1 parts; a 0 to 10
                    // interval with 4 minors gives 2, 4, 6 and 8.
                    double minorValue = majorValue + (nextMajorValue - majorValue) * j / (cfg.MinorTicksPerMajor + 1);
                    double minorAngle = ValueToAngle(minorValue, cfg);
                    double minorAngleRad = minorAngle * Math.PI / 180.0;
                    double minorStartR = tickBaseR - cfg.MinorTickLength;
                    double minorEndR = tickBaseR;

                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(
                            cx + minorEndR * Math.Cos(minorAngleRad),
                            cy - minorEndR * Math.Sin(minorAngleRad)),
                        P2 = new Vec2(
                            cx + minorStartR * Math.Cos(minorAngleRad),
                            cy - minorStartR * Math.Sin(minorAngleRad)),
                        StrokeColor = cfg.TickColor,
                        StrokeThickness = 1.0
                    });
                }
            }
        }
    }
}
