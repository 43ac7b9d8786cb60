/*
 * Builds a satellite sky-view polar plot as render commands, using only the square that fits in
 * `passData.SeriesRect`, the colours in `Config` and the satellites listed in `Config`. Drawing
 * goes back to front: sky disc, elevation rings, horizon ring, crosshair, N/S/E/W labels, then a
 * dot and a PRN label for each satellite. Later commands paint over earlier ones. `AzElToScreen`
 * and `DrawElevationRing` share the same linear elevation-to-radius mapping, so every dot lands on
 * the matching ring.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A specialized series that draws a satellite sky view (azimuth/elevation polar plot).
/// </summary>
public sealed class SkyViewSeries : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>Sky view rendering configuration.</summary>
    public SkyViewConfig Config { get; set; } = new();

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        // Using the shorter side keeps the circle inside the rect; for a 400×300 rect, viewSize is
        // 300 and outerR is 300/2 − 20 = 130.
        double viewSize = System.Math.Min(sr.Width, sr.Height);
        double cx = sr.X + sr.Width / 2.0;
        double cy = sr.Y + sr.Height / 2.0;
        double outerR = viewSize / 2.0 - 20.0; // 20 px margin

        // Sky background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(cx - outerR, cy - outerR, outerR * 2, outerR * 2),
            FillColor = cfg.BackgroundColor
        });

        // Elevation rings (30 and 60 degrees)
        DrawElevationRing(commands, cx, cy, outerR, 30.0, cfg);
        // Elevation maps linearly to radius, so the 30° ring sits at 2/3 of outerR and the 60°
        // ring at 1/3.
        DrawElevationRing(commands, cx, cy, outerR, 60.0, cfg);

        // Horizon ring (0 degrees elevation = outer boundary)
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(cx - outerR, cy - outerR, outerR * 2, outerR * 2),
            StrokeColor = cfg.RingColor,
            StrokeThickness = 1.0
        });

        // Crosshair (N-S and E-W lines)
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - outerR),
            P2 = new Vec2(cx, cy + outerR),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - outerR, cy),
            P2 = new Vec2(cx + outerR, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5
        });

        // Cardinal direction labels
        DrawCardinalLabel(commands, cx, cy - outerR - 10, "N", cfg);
        // The offsets push each label just outside the horizon ring; the east and west labels keep
        // y at the centre line.
        DrawCardinalLabel(commands, cx, cy + outerR + 12, "S", cfg);
        DrawCardinalLabel(commands, cx + outerR + 8, cy, "E", cfg);
        DrawCardinalLabel(commands, cx - outerR - 12, cy, "W", cfg);

        // Draw satellites
        foreach (var sat in cfg.Satellites)
        {
            // Each satellite is placed by the same mapping as the rings, so a 30° elevation lands
            // on the 30° ring.
            var (sx, sy) = AzElToScreen(sat.AzimuthDeg, sat.ElevationDeg, cx, cy, outerR);

            // Size based on SNR
            double sizeFrac = cfg.MaxSnr > 0
                ? System.Math.Clamp(sat.SnrDb / cfg.MaxSnr, 0.0, 1.0)
                : 0.0;
            // The dot diameter grows linearly with SNR; for example, with MinSatSize 4, MaxSatSize
            // 12, MaxSnr 50 and SNR 25, sizeFrac is 0.5 and the dot is 8 px. A MaxSnr of zero or
            // below gives every dot the minimum size.
            double dotSize = cfg.MinSatSize + sizeFrac * (cfg.MaxSatSize - cfg.MinSatSize);

            // Colour comes from a static lookup on the constellation, so every satellite of one
            // constellation shares a colour.
            var color = SkyViewConfig.ConstellationColor(sat.Constellation);

            // Satellite dot
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(sx - dotSize / 2.0, sy - dotSize / 2.0, dotSize, dotSize),
                FillColor = color
            });

            // PRN label
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(sx + dotSize / 2.0 + 2, sy),
                Text = sat.Prn.ToString(),
                FontSize = 7.0,
                StrokeColor = cfg.LabelColor
            });
        }
    }

    /// <summary>
    /// Converts azimuth/elevation to screen coordinates on the polar plot.
    /// North = 12 o'clock, East = 3 o'clock.
    /// </summary>
    public static (double X, double Y) AzElToScreen(double azDeg, double elDeg, double cx, double cy, double radius)
    {
        // At 90° elevation r is 0 (the centre), at 0° r is the full radius, and at 45° r is half.
        // The mapping is linear, not projected.
        double r = radius * (1.0 - elDeg / 90.0);
        double theta = azDeg * System.Math.PI / 180.0;
        double sx = cx + r * System.Math.Sin(theta);
        // The Y term is subtracted because screen Y grows downward. At azimuth 0, sin is 0 and cos
        // is 1, giving (cx, cy − r) at the top; at azimuth 90 it gives (cx + r, cy) on the right.
        double sy = cy - r * System.Math.Cos(theta);
        return (sx, sy);
    }

    /// <summary>
    /// Draws one outline circle centred on (cx, cy) for the given elevation, with radius outerR·(1
    /// − elDeg/90).
    /// </summary>
    private static void DrawElevationRing(RenderCommandList commands, double cx, double cy,
        double outerR, double elDeg, SkyViewConfig cfg)
    {
        double ringR = outerR * (1.0 - elDeg / 90.0);
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(cx - ringR, cy - ringR, ringR * 2, ringR * 2),
            StrokeColor = cfg.RingColor,
            StrokeThickness = 0.5
        });
    }

    /// <summary>
    /// Cardinal labels use the configured font size and label colour, unlike the fixed 7-pt PRN
    /// labels.
    /// </summary>
    private static void DrawCardinalLabel(RenderCommandList commands, double x, double y,
        string label, SkyViewConfig cfg)
    {
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(x, y),
            Text = label,
            FontSize = cfg.LabelFontSize,
            StrokeColor = cfg.LabelColor
        });
    }
}
