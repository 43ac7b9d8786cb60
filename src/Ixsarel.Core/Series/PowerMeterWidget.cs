using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Config for a circular power meter / throttle gauge.
/// </summary>
public sealed class PowerMeterConfig
{
    /// <summary>Current value in Watts (or any unit). </summary>
    public double Watts { get; set; }

    /// <summary>Max scale value. Default 1000.</summary>
    public double MaxWatts { get; init; } = 1000;

    /// <summary>Arc fill colour.</summary>
    public ChartColor ArcColor { get; init; } = ChartColor.FromRgb(0, 180, 255);

    /// <summary>Background (unfilled) arc colour.</summary>
    public ChartColor BackgroundArcColor { get; init; } = ChartColor.FromRgb(50, 50, 50);

    /// <summary>Text colour for the value and sub-metrics.</summary>
    public ChartColor TextColor { get; init; } = ChartColor.FromRgb(255, 255, 255);

    /// <summary>Font size for main value. Default 28.</summary>
    public double MainFontSize { get; init; } = 28;

    /// <summary>Font size for sub-metric labels. Default 12.</summary>
    public double SubFontSize { get; init; } = 12;

    /// <summary>Voltage value (V).</summary>
    public double Voltage { get; set; }

    /// <summary>Current value (A).</summary>
    public double Current { get; set; }

    /// <summary>Total consumed energy in kWh.</summary>
    public double TotalKwh { get; set; }
}

/// <summary>
/// Draws a 270° gauge centred in the series rect, with the watt value and voltage, current and kWh
/// readouts. Only Config is read.
/// </summary>
public sealed class PowerMeterWidget : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public PowerMeterConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        Rect sr = passData.SeriesRect;

        double cx = sr.X + sr.Width / 2;
        double cy = sr.Y + sr.Height / 2;
        // The radius is 75% of the half-extent, leaving margin for the 12 px band. In a 400×300
        // rect it is 112.5.
        double radius = Math.Min(sr.Width, sr.Height) / 2 * 0.75;
        // Starting at 225° and sweeping 270° clockwise ends at -45°, leaving the gap at the
        // bottom.
        double startAngleDeg = 225; // bottom-left
        double sweepTotal = 270;  // degrees of arc

        // Background arc (270°)
        DrawArcBand(commands, cx, cy, radius, 12, startAngleDeg, sweepTotal, cfg.BackgroundArcColor);

        // Value arc
        double fraction = cfg.MaxWatts > 0 ? Math.Clamp(cfg.Watts / cfg.MaxWatts, 0, 1) : 0;
        // Near-zero fractions skip the value arc, so no sliver is drawn at the start.
        if (fraction > 0.001)
            DrawArcBand(commands, cx, cy, radius, 12, startAngleDeg, sweepTotal * fraction, cfg.ArcColor);

        // Main watt value text
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(cx, cy - 10),
            Text = $"{cfg.Watts:F0} W",
            FontSize = cfg.MainFontSize,
            StrokeColor = cfg.TextColor,
            TextAlignment = TextAlignment.Center
        });

        // Sub-metric labels
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(cx - radius * 0.35, cy + 20),
            Text = $"{cfg.Voltage:F1}V",
            FontSize = cfg.SubFontSize,
            StrokeColor = cfg.TextColor,
            TextAlignment = TextAlignment.Center
        });

        // Voltage and current sit left and right of centre at 35% of the radius. Watts show the
        // raw value even when the arc is clamped.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(cx + radius * 0.35, cy + 20),
            Text = $"{cfg.Current:F2}A",
            FontSize = cfg.SubFontSize,
            StrokeColor = cfg.TextColor,
            TextAlignment = TextAlignment.Center
        });

        // The energy total is drawn low inside the arc gap area at 55% of the radius.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(cx, cy + radius * 0.55),
            Text = $"{cfg.TotalKwh:F2} kWh",
            FontSize = cfg.SubFontSize,
            StrokeColor = cfg.TextColor,
            TextAlignment = TextAlignment.Center
        });
    }

    /// <summary>
    /// Draws an arc band from startAngle going clockwise on screen.
    /// Angles are in degrees, 0 = right (east), increasing counter-clockwise (screen coords, y flipped).
    /// </summary>
    private static void DrawArcBand(RenderCommandList commands,
        double cx, double cy, double radius, double thickness,
        double startAngleDeg, double sweepAngleDeg, ChartColor color)
    {
        // About one segment per 2° with a minimum of 2: a 270° sweep gives 135 segments and 272
        // points.
        int segments = Math.Max(2, (int)(Math.Abs(sweepAngleDeg) / 2));
        double outerR = radius + thickness / 2;
        double innerR = radius - thickness / 2;
        // The outer edge is walked forward and the inner edge backward, so the points form one
        // closed ring-shaped polygon.
        var points = new Vec2[segments * 2 + 2];
        for (int i = 0; i <= segments; i++)
        {
            double t = (double)i / segments;
            // Subtracting the sweep moves clockwise on screen, and y uses minus sin because screen
            // y grows downward.
            double angle = (startAngleDeg - t * sweepAngleDeg) * Math.PI / 180.0;
            points[i] = new Vec2(cx + outerR * Math.Cos(angle), cy - outerR * Math.Sin(angle));
        }
        for (int i = 0; i <= segments; i++)
        {
            double t = (double)i / segments;
            // (1 - t) runs the inner edge from the sweep end back to the start so the outline does
            // not cross itself.
            double angle = (startAngleDeg - (1 - t) * sweepAngleDeg) * Math.PI / 180.0;
            points[segments + 1 + i] = new Vec2(cx + innerR * Math.Cos(angle), cy - innerR * Math.Sin(angle));
        }
        commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = points, PointCount = points.Length, FillColor = color });
    }
}
