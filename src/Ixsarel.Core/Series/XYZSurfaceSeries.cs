using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A dedicated 3D XYZ surface renderable series (Mountain View plot).
/// Uses simple orthographic projection with rotation and tilt.
/// Entirely self-contained — no dependency on the base class.
/// </summary>
public sealed class XYZSurfaceSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public XYZSurfaceConfig Config { get; set; } = new();

    // ── Projection ────────────────────────────────────────────────────────

    /// <summary>
    /// Projects a 3D point (x, y, z) into screen space using orthographic
    /// projection with rotation and tilt.
    /// </summary>
    /// <param name="x">World X (normalised -1..1).</param>
    /// <param name="y">World Y (normalised -1..1).</param>
    /// <param name="z">World Z (normalised -1..1).</param>
    /// <param name="rotDeg">Rotation around vertical axis (degrees).</param>
    /// <param name="tiltDeg">Tilt around horizontal axis (degrees).</param>
    /// <param name="cx">Screen centre X.</param>
    /// <param name="cy">Screen centre Y.</param>
    /// <param name="scale">Pixels per unit.</param>
    public static (double sx, double sy) Project(
        double x, double y, double z,
        double rotDeg, double tiltDeg,
        double cx, double cy, double scale)
    {
        double rotRad  = rotDeg  * System.Math.PI / 180.0;
        double tiltRad = tiltDeg * System.Math.PI / 180.0;

        // Rotate around Y axis (vertical)
        double xr = x * System.Math.Cos(rotRad) - y * System.Math.Sin(rotRad);
        double yr = x * System.Math.Sin(rotRad) + y * System.Math.Cos(rotRad);
        double zr = z;

        // Tilt around X axis (horizontal)
        double cosT = System.Math.Cos(tiltRad);
        double sinT = System.Math.Sin(tiltRad);
        // Screen height mixes depth and height: at tilt 90° only yr shows (top view), at 0° only z
        // shows.
        double yt   = yr * sinT + zr * cosT;
        // z after tilt is ignored for orthographic projection

        // Project to screen: X right, Y up (flip for screen Y-down)
        double sx = cx + xr * scale;
        // Screen Y grows downward, so positive world height is subtracted from the centre.
        double sy = cy - yt * scale;

        return (sx, sy);
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var bounds = passData.SeriesRect;
        var cfg    = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type      = RenderCommandType.FillRect,
            Bounds    = bounds,
            FillColor = cfg.BackgroundColor,
        });

        int rows = cfg.Rows;
        int cols = cfg.Cols;
        // A grid needs at least 2×2 vertices to form a quad; smaller or empty grids draw only the
        // background.
        if (rows < 2 || cols < 2)
        {
            return;
        }

        // Scale: fit the grid into the available space with some padding
        double cx    = bounds.X + bounds.Width  / 2.0;
        double cy    = bounds.Y + bounds.Height / 2.0;
        // Dividing by 3 leaves padding: the normalised −1..1 cube spans at most about 2·√2 units
        // across, inside 3 units at Zoom 1.
        double scale = System.Math.Min(bounds.Width, bounds.Height) / 3.0 * cfg.Zoom;

        double zRange = cfg.MaxZ - cfg.MinZ;

        bool drawSurface   = cfg.RenderMode is SurfaceRenderMode.Solid
                                              or SurfaceRenderMode.WireframeAndSolid;
        bool drawWireframe = cfg.RenderMode is SurfaceRenderMode.Wireframe
                                              or SurfaceRenderMode.WireframeAndSolid;

        // Pre-compute projected screen positions for all grid vertices
        var screenPts = new (double sx, double sy)[rows, cols];
        var isNaN     = new bool[rows, cols];

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                // Every row is read up to Cols, which comes from row 0, so jagged rows shorter
                // than the first will throw.
                double z = cfg.ZValues[r][c];
                if (double.IsNaN(z))
                {
                    // NaN vertices are marked; any quad touching one is skipped below.
                    isNaN[r, c] = true;
                    screenPts[r, c] = (0, 0);
                    continue;
                }

                // Normalise grid coordinates: x = column position (-1..1), y = row position (-1..1)
                double nx = (double)c / (cols - 1) * 2 - 1;
                double ny = (double)r / (rows - 1) * 2 - 1;
                // A zero or negative Z range flattens the surface to the mid plane instead of
                // dividing by zero.
                double nz = zRange > 0 ? ((z - cfg.MinZ) / zRange) * 2 - 1 : 0;

                screenPts[r, c] = Project(nx, ny, nz, cfg.RotationDeg, cfg.TiltDeg, cx, cy, scale);
            }
        }

        // Draw quads (FillPolygon for the surface, DrawLine for the wireframe)
        for (int r = 0; r < rows - 1; r++)
        {
            for (int c = 0; c < cols - 1; c++)
            {
                // Skipping a quad also drops its edges, so NaN vertices leave holes in both fill
                // and wireframe.
                if (isNaN[r, c] || isNaN[r, c + 1] || isNaN[r + 1, c] || isNaN[r + 1, c + 1])
                {
                    continue;
                }

                if (drawSurface)
                {
                    // Average z for colour
                    double avgZ = (cfg.ZValues[r][c] + cfg.ZValues[r][c + 1]
                                 + cfg.ZValues[r + 1][c] + cfg.ZValues[r + 1][c + 1]) / 4.0;
                    double t = zRange > 0 ? (avgZ - cfg.MinZ) / zRange : 0.0;
                    // Colour uses the quad's mean height, clamped so values outside MinZ..MaxZ
                    // take the palette ends.
                    var color = HeatmapSeries.PaletteColor(cfg.Palette, System.Math.Clamp(t, 0, 1));

                    // Emit the quad as a single 4-point polygon
                    commands.Add(new RenderCommand
                    {
                        Type       = RenderCommandType.FillPolygon,
                        Points     = [
                            new Vec2(screenPts[r, c].sx,         screenPts[r, c].sy),
                            new Vec2(screenPts[r, c + 1].sx,     screenPts[r, c + 1].sy),
                            new Vec2(screenPts[r + 1, c + 1].sx, screenPts[r + 1, c + 1].sy),
                            new Vec2(screenPts[r + 1, c].sx,     screenPts[r + 1, c].sy),
                        ],
                        PointCount = 4,
                        FillColor  = color,
                    });
                }

                // Each cell draws only its top and left edges; the closing edges below cover the
                // last row and column, so shared edges are not drawn twice.
                if (drawWireframe)
                {
                    // Wireframe edges
                    commands.Add(new RenderCommand
                    {
                        Type            = RenderCommandType.DrawLine,
                        P1              = new Vec2(screenPts[r, c].sx,     screenPts[r, c].sy),
                        P2              = new Vec2(screenPts[r, c + 1].sx, screenPts[r, c + 1].sy),
                        StrokeColor     = cfg.WireframeColor,
                        StrokeThickness = cfg.WireframeThickness,
                    });
                    commands.Add(new RenderCommand
                    {
                        Type            = RenderCommandType.DrawLine,
                        P1              = new Vec2(screenPts[r, c].sx,     screenPts[r, c].sy),
                        P2              = new Vec2(screenPts[r + 1, c].sx, screenPts[r + 1, c].sy),
                        StrokeColor     = cfg.WireframeColor,
                        StrokeThickness = cfg.WireframeThickness,
                    });

                    // Close last row edge
                    if (r == rows - 2)
                    {
                        commands.Add(new RenderCommand
                        {
                            Type            = RenderCommandType.DrawLine,
                            P1              = new Vec2(screenPts[r + 1, c].sx,     screenPts[r + 1, c].sy),
                            P2              = new Vec2(screenPts[r + 1, c + 1].sx, screenPts[r + 1, c + 1].sy),
                            StrokeColor     = cfg.WireframeColor,
                            StrokeThickness = cfg.WireframeThickness,
                        });
                    }
                    // Close last column edge
                    if (c == cols - 2)
                    {
                        commands.Add(new RenderCommand
                        {
                            Type            = RenderCommandType.DrawLine,
                            P1              = new Vec2(screenPts[r, c + 1].sx,     screenPts[r, c + 1].sy),
                            P2              = new Vec2(screenPts[r + 1, c + 1].sx, screenPts[r + 1, c + 1].sy),
                            StrokeColor     = cfg.WireframeColor,
                            StrokeThickness = cfg.WireframeThickness,
                        });
                    }
                }
            }
        }
    }
}

/// <summary>
/// Configuration for an XYZ surface (mountain view) series.
/// </summary>
public sealed class XYZSurfaceConfig
{
    /// <summary>2D Z-values grid: [rows][cols].</summary>
    public double[][] ZValues { get; set; } = [];

    public int Rows => ZValues.Length;
    public int Cols => ZValues.Length > 0 ? ZValues[0].Length : 0;

    public double MinZ { get; set; } = 0;
    public double MaxZ { get; set; } = 1;

    /// <summary>Rotation around vertical axis in degrees (default 30).</summary>
    public double RotationDeg { get; set; } = 30;

    /// <summary>Tilt around horizontal axis in degrees (default 25).</summary>
    public double TiltDeg { get; set; } = 25;

    /// <summary>Zoom multiplier (1.0 = default fit).</summary>
    public double Zoom { get; set; } = 1.0;

    public SurfaceRenderMode RenderMode { get; init; } = SurfaceRenderMode.WireframeAndSolid;
    public HeatmapPalette Palette { get; init; } = HeatmapPalette.Viridis;
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    public ChartColor WireframeColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
    public double WireframeThickness { get; init; } = 0.5;
}
