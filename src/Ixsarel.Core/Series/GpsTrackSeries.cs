using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>Single GPS telemetry sample.</summary>
public sealed class GpsPoint
{
    public double Latitude { get; init; }
    public double Longitude { get; init; }
    public double SpeedKnots { get; init; }
    public double AltitudeM { get; init; }
    public double HeadingDeg { get; init; }
}

/// <summary>Configuration for <see cref="GpsTrackSeries"/>.</summary>
public sealed class GpsTrackConfig
{
    /// <summary>The full track of GPS points.</summary>
    public GpsPoint[] Track { get; set; } = [];

    /// <summary>
    /// Index of the most recent (live) point in <see cref="Track"/>.
    /// A negative or out-of-range value uses the last point of the track.
    /// Advance this value each render tick to animate a live flight.
    /// </summary>
    public int LiveIndex { get; set; } = -1;

    /// <summary>Map projection. Default Mercator.</summary>
    public MapProjection Projection { get; init; } = MapProjection.Mercator;

    /// <summary>Number of most recent waypoints used as breadcrumb trail. Default 500.</summary>
    public int MaxBreadcrumbs { get; init; } = 500;

    /// <summary>Breadcrumb fill colour (dim).</summary>
    public ChartColor TrailColor { get; init; } = ChartColor.FromRgb(0, 180, 255);

    /// <summary>Low speed colour.</summary>
    public ChartColor SlowColor { get; init; } = ChartColor.FromRgb(0, 100, 255);

    /// <summary>High speed colour.</summary>
    public ChartColor FastColor { get; init; } = ChartColor.FromRgb(255, 60, 0);

    /// <summary>Speed (knots) that maps to fastest colour. Default 30 kn.</summary>
    public double SpeedMaxKnots { get; init; } = 30;

    /// <summary>Live marker colour.</summary>
    public ChartColor LiveDotColor { get; init; } = ChartColor.FromRgb(255, 255, 0);

    /// <summary>Live marker diameter. Default 10 px.</summary>
    public double LiveDotSize { get; init; } = 10;

    /// <summary>Background colour of the map area. Default dark navy.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(20, 30, 40);

    /// <summary>Grid line colour.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(40, 50, 60);

    /// <summary>Label font size.</summary>
    public double LabelFontSize { get; init; } = 9;

    /// <summary>Label colour.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);

    /// <summary>Base breadcrumb stroke thickness before altitude modulation. Default 2.</summary>
    public double BaseLineThickness { get; init; } = 2;

    /// <summary>Altitude that maps to maximum line thickness. Default 1000 m.</summary>
    public double AltitudeMaxM { get; init; } = 1000;
}

/// <summary>
/// Draws a GPS track auto-fitted to the series rect: background, grid, a speed-coloured trail, and
/// a live dot with a heading line.
/// </summary>
public sealed class GpsTrackSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public GpsTrackConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        Rect sr = passData.SeriesRect;

        // The background is drawn even for an empty track, so the area is always filled.
        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = sr, FillColor = cfg.BackgroundColor });

        if (cfg.Track.Length == 0) return;

        // Bounding box across all points
        double minLat = double.MaxValue, maxLat = double.MinValue;
        double minLon = double.MaxValue, maxLon = double.MinValue;
        foreach (var pt in cfg.Track)
        {
            if (pt.Latitude < minLat) minLat = pt.Latitude;
            if (pt.Latitude > maxLat) maxLat = pt.Latitude;
            if (pt.Longitude < minLon) minLon = pt.Longitude;
            if (pt.Longitude > maxLon) maxLon = pt.Longitude;
        }

        // The bounds cover the whole track, not just the trail, so the view stays fixed as the
        // trail window moves.
        double latRange = maxLat - minLat;
        double lonRange = maxLon - minLon;
        // Guard against zero range
        if (latRange == 0) latRange = 0.001;
        // A 0.001° floor stops division by zero when all points share a latitude or longitude, for
        // example a single point.
        if (lonRange == 0) lonRange = 0.001;
        // 10% padding so track doesn't touch edges
        double latPad = latRange * 0.1;
        double lonPad = lonRange * 0.1;
        minLat -= latPad; maxLat += latPad;
        minLon -= lonPad; maxLon += lonPad;
        // The ranges are recomputed after padding, so they are 1.2 times the raw span.
        latRange = maxLat - minLat;
        lonRange = maxLon - minLon;

        // Grid lines (3 vertical, 3 horizontal)
        DrawGrid(commands, sr, cfg);

        int liveIdx = cfg.LiveIndex >= 0 && cfg.LiveIndex < cfg.Track.Length
            ? cfg.LiveIndex
            : cfg.Track.Length - 1;

        // Breadcrumb trail — the MaxBreadcrumbs points up to the live one (array ordered
        // oldest→newest), so the trail follows LiveIndex and ends at the dot.
        int trailStart = Math.Max(0, liveIdx + 1 - cfg.MaxBreadcrumbs);

        // The segment from i to i + 1 is styled by the earlier point; N points give N - 1 lines.
        for (int i = trailStart; i < liveIdx; i++)
        {
            var prev = cfg.Track[i];
            var curr = cfg.Track[i + 1];

            (double px, double py) = Project(prev, sr, minLat, minLon, latRange, lonRange, cfg.Projection);
            (double cx, double cy) = Project(curr, sr, minLat, minLon, latRange, lonRange, cfg.Projection);

            // Speed-based segment colour
            double speedT = Math.Clamp(prev.SpeedKnots / cfg.SpeedMaxKnots, 0, 1);
            // A SpeedMaxKnots of 0 gives a NaN or infinite ratio, since only altitude guards
            // against zero.
            var segColor = SpectrumAnalyzerSeries.LerpColor(cfg.SlowColor, cfg.FastColor, speedT);

            // Altitude-based line thickness
            double altT = cfg.AltitudeMaxM > 0 ? Math.Clamp(prev.AltitudeM / cfg.AltitudeMaxM, 0, 1) : 0;
            // Thickness ranges from the base to base + 3: at 500 m of 1000 m with base 2, it is
            // 3.5.
            double lineThickness = cfg.BaseLineThickness + altT * 3;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(px, py),
                P2 = new Vec2(cx, cy),
                StrokeColor = segColor,
                StrokeThickness = lineThickness
            });
        }

        // Live dot at current position
        var livePt = cfg.Track[liveIdx];
        (double lx, double ly) = Project(livePt, sr, minLat, minLon, latRange, lonRange, cfg.Projection);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillEllipse,
            Bounds = new Rect(lx - cfg.LiveDotSize / 2, ly - cfg.LiveDotSize / 2, cfg.LiveDotSize, cfg.LiveDotSize),
            FillColor = cfg.LiveDotColor
        });

        // Heading arrow — single line from centre pointing in heading direction
        double headingRad = livePt.HeadingDeg * Math.PI / 180.0;
        double arrowLen = cfg.LiveDotSize * 1.5;
        // The heading is compass-style, 0 = north and clockwise, hence sin for x and minus cos for
        // y.
        double tipX = lx + Math.Sin(headingRad) * arrowLen;
        double tipY = ly - Math.Cos(headingRad) * arrowLen; // screen Y is down

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(lx, ly),
            P2 = new Vec2(tipX, tipY),
            StrokeColor = cfg.LiveDotColor,
            StrokeThickness = 2
        });
    }

    /// <summary>Projects a <see cref="GpsPoint"/> to screen coordinates within the series rect.</summary>
    public static (double x, double y) Project(GpsPoint pt, Rect sr,
        double minLat, double minLon, double latRange, double lonRange, MapProjection projection)
    {
        // X is always linear longitude
        double normX = (pt.Longitude - minLon) / lonRange;
        double screenX = sr.X + normX * sr.Width;

        // Y: Mercator stretches latitude vertically, Equirectangular leaves it linear
        double normY;
        // Mercator Y uses the padded latitude bounds, so the track still fills the height after
        // stretching.
        if (projection == MapProjection.Mercator)
        {
            double mercMin = MercatorY(minLat);
            double mercMax = MercatorY(minLat + latRange);
            normY = (MercatorY(pt.Latitude) - mercMin) / (mercMax - mercMin);
        }
        else
        {
            normY = (pt.Latitude - minLat) / latRange;
        }
        // Latitude grows upward, so normY is subtracted from the bottom edge.
        double screenY = sr.Y + sr.Height - normY * sr.Height; // flip Y

        return (screenX, screenY);
    }

    /// <summary>Mercator Y = ln(tan(π/4 + φ/2)). Converts degrees → mercator y coordinate.</summary>
    public static double MercatorY(double latDeg)
    {
        double phi = latDeg * Math.PI / 180.0;
        // This tends to infinity at ±90°, so polar latitudes do not project.
        return Math.Log(Math.Tan(Math.PI / 4 + phi / 2));
    }

    private static void DrawGrid(RenderCommandList commands, Rect sr, GpsTrackConfig cfg)
    {
        // Three evenly spaced lines each way split the rect into quarters, independent of lat and
        // lon values.
        for (int i = 1; i < 4; i++)
        {
            double x = sr.X + i * sr.Width / 4;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x, sr.Y), P2 = new Vec2(x, sr.Y + sr.Height),
                StrokeColor = cfg.GridColor, StrokeThickness = 0.5
            });
            double y = sr.Y + i * sr.Height / 4;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sr.X, y), P2 = new Vec2(sr.X + sr.Width, y),
                StrokeColor = cfg.GridColor, StrokeThickness = 0.5
            });
        }
    }
}
