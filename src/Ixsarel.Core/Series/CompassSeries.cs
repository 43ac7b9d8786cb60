using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Encodes the display configuration for the compass renderable series.
/// </summary>
public sealed class CompassConfig
{
    /// <summary>Current heading in degrees (0=North, 90=East) — where the device is pointing.</summary>
    public double Heading { get; set; }

    /// <summary>Target bearing in degrees, or null if no target is set.</summary>
    public double? TargetBearing { get; set; }

    /// <summary>Color of the compass rose tick marks.</summary>
    public ChartColor RoseColor { get; init; } = ChartColor.FromRgb(200, 200, 200);

    /// <summary>Color of the north label.</summary>
    public ChartColor NorthColor { get; init; } = ChartColor.FromRgb(255, 50, 50);

    /// <summary>Color of the heading indicator line.</summary>
    public ChartColor HeadingIndicatorColor { get; init; } = ChartColor.FromRgb(0, 180, 255);

    /// <summary>Color of the target bearing indicator.</summary>
    public ChartColor TargetBearingColor { get; init; } = ChartColor.FromRgb(255, 200, 0);

    /// <summary>Stroke thickness of the heading indicator line.</summary>
    public double HeadingIndicatorThickness { get; init; } = 3;

    /// <summary>Stroke thickness of the target bearing indicator line.</summary>
    public double TargetBearingThickness { get; init; } = 2;

    /// <summary>Font size for cardinal and intermediate direction labels.</summary>
    public double LabelFontSize { get; init; } = 14;

    /// <summary>Color of the text labels.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(255, 255, 255);

    /// <summary>Color of the outer compass circle outline.</summary>
    public ChartColor OutlineColor { get; init; } = ChartColor.FromRgb(120, 120, 120);
}

/// <summary>
/// Renders a nautical/aviation-style compass rose with heading indicators.
/// The rose rotates with the current heading so that the heading always points to the top. Label text is not rotated.
/// </summary>
public sealed class CompassSeries : IRenderableSeries
{
    /// <inheritdoc />
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <inheritdoc />
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Data series binding (unused; compass renders purely from Config).</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Visual configuration controlling rose appearance, colors, and indicator styling.</summary>
    public CompassConfig Config { get; set; } = new();

    /// <summary>Cardinal and intermediate direction labels.</summary>
    private static readonly string[] CardinalLabels = ["N", "NE", "E", "SE", "S", "SW", "W", "NW"];

    /// <summary>Bearing angles in degrees corresponding to each cardinal/intermediate label (0=N, 45=NE, 90=E...).</summary>
    private static readonly double[] CardinalAngles = [0, 45, 90, 135, 180, 225, 270, 315];

    /// <summary>Renders the compass rose circle, cardinal/intermediate labels, heading indicator, and optional target bearing arrow.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        CompassConfig cfg = Config;
        Rect seriesRect = passData.SeriesRect;

        double centerX = seriesRect.X + seriesRect.Width / 2d;
        double centerY = seriesRect.Y + seriesRect.Height / 2d;
        // The rose fills 80% of the half of the shorter side, which leaves margin for the ticks
        // and the arrowhead. A 400x300 rect gives a radius of 120.
        double roseRadius = System.Math.Min(seriesRect.Width, seriesRect.Height) / 2d * 0.8;

        // Compass circle outline
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(centerX - roseRadius, centerY - roseRadius, roseRadius * 2, roseRadius * 2),
            StrokeColor = cfg.OutlineColor,
            StrokeThickness = 2,
        });

        // Tick marks every 30 degrees, longer at cardinal directions
        for (int deg = 0; deg < 360; deg += 30)
        {
            // Screen angles are measured counter-clockwise from screen-right, with Y up. That is
            // why Y uses centerY minus the sine, since screen Y grows downward.
            double angle = HeadingToScreenAngle(deg, cfg.Heading) * System.Math.PI / 180d;
            // Ticks every 30 degrees land on multiples of 90 at 0, 90, 180 and 270, so only those
            // ticks are drawn long and thick.
            bool isCardinal = deg % 90 == 0;
            double tickLen = isCardinal ? 15 : 8;
            double innerR = roseRadius - tickLen;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(centerX + roseRadius * System.Math.Cos(angle), centerY - roseRadius * System.Math.Sin(angle)),
                P2 = new Vec2(centerX + innerR * System.Math.Cos(angle), centerY - innerR * System.Math.Sin(angle)),
                StrokeColor = cfg.RoseColor,
                StrokeThickness = isCardinal ? 2 : 1,
            });
        }

        // Cardinal and intermediate labels
        for (int i = 0; i < CardinalLabels.Length; i++)
        {
            double angle = HeadingToScreenAngle(CardinalAngles[i], cfg.Heading) * System.Math.PI / 180d;
            double labelR = roseRadius * 0.72;
            // Only the "N" label takes NorthColor. It is chosen by text, so renaming that entry
            // would drop the highlight.
            ChartColor labelColor = CardinalLabels[i] == "N" ? cfg.NorthColor : cfg.LabelColor;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(centerX + labelR * System.Math.Cos(angle), centerY - labelR * System.Math.Sin(angle)),
                Text = CardinalLabels[i],
                FontSize = cfg.LabelFontSize,
                StrokeColor = labelColor,
                TextAlignment = TextAlignment.Center,
            });
        }

        // Heading indicator line (always points up)
        double indicatorLen = roseRadius * 0.55;
        // Because the rose rotates by the heading, the heading indicator is fixed pointing up and
        // never uses the heading value.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(centerX, centerY),
            P2 = new Vec2(centerX, centerY - indicatorLen),
            StrokeColor = cfg.HeadingIndicatorColor,
            StrokeThickness = cfg.HeadingIndicatorThickness,
        });

        // Up arrow at the end of the heading indicator
        double arrowSize = 8;
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillPolygon,
            Points = [
                new Vec2(centerX, centerY - indicatorLen - arrowSize),
                new Vec2(centerX - arrowSize, centerY - indicatorLen + arrowSize / 2),
                new Vec2(centerX + arrowSize, centerY - indicatorLen + arrowSize / 2),
            ],
            PointCount = 3,
            FillColor = cfg.HeadingIndicatorColor,
        });

        // Target bearing indicator (dashed line, relative to heading)
        if (cfg.TargetBearing.HasValue)
        {
            // The target line is rotated by the same heading as the rose, so it shows the bearing
            // relative to the current heading.
            double angle = HeadingToScreenAngle(cfg.TargetBearing.Value, cfg.Heading) * System.Math.PI / 180d;
            double len = roseRadius * 0.85;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(centerX, centerY),
                P2 = new Vec2(centerX + len * System.Math.Cos(angle), centerY - len * System.Math.Sin(angle)),
                StrokeColor = cfg.TargetBearingColor,
                StrokeThickness = cfg.TargetBearingThickness,
                DashStyle = DashStyle.Dash,
            });
        }

        // Center dot
        double dotR = 4;
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(centerX - dotR, centerY - dotR, dotR * 2, dotR * 2),
            FillColor = cfg.HeadingIndicatorColor,
        });

        // Degree display (center, slightly below)
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(centerX, centerY + roseRadius * 0.4),
            Text = $"{cfg.Heading:F0}\u00B0",
            FontSize = cfg.LabelFontSize * 1.2,
            StrokeColor = cfg.LabelColor,
            TextAlignment = TextAlignment.Center,
        });
    }

    /// <summary>Converts a bearing in degrees (0=North) to a screen angle accounting for current heading rotation.</summary>
    public static double HeadingToScreenAngle(double bearingDegrees, double currentHeading)
    {
        // bearingDegrees: absolute bearing (0=N, 90=E)
        // currentHeading: the compass's current heading (0=N, 90=E) — which way the compass is pointing
        // The heading is subtracted so that the current heading maps to screen-up (screen angle 90°);
        // e.g. with heading=90 (facing East), North maps to screen angle 180° (screen-left).
        double relativeBearing = bearingDegrees - currentHeading;
        // The inner % 360 can return a negative value in C#. Adding 360 and taking the remainder
        // again keeps the result in [0, 360). For a bearing of 0 and a heading of 90, the relative
        // bearing is -90 and the result is 180.
        return ((90 - relativeBearing) % 360 + 360) % 360;
    }
}
