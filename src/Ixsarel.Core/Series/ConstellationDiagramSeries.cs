using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>Represents a single modulated symbol as an In-phase (I) / Quadrature (Q) coordinate pair.</summary>
public sealed class IQPoint
{
    /// <summary>In-phase component of the symbol.</summary>
    public double I { get; init; }
    /// <summary>Quadrature component of the symbol.</summary>
    public double Q { get; init; }
}

/// <summary>
/// Display configuration for the constellation diagram series.
/// </summary>
public sealed class ConstellationDiagramConfig
{
    /// <summary>Measured symbol positions to render as scatter points.</summary>
    public IQPoint[] Symbols { get; set; } = [];

    /// <summary>Ideal constellation positions drawn as cross markers.</summary>
    public IQPoint[] IdealPositions { get; set; } = [];

    /// <summary>Half-extent of the I/Q coordinate view, centered at (0,0).</summary>
    public double ViewRange { get; init; } = 2.0;

    /// <summary>Fill color for the constellation area background.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(10, 10, 20);

    /// <summary>Color of the unit-circle grid reference line.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(30, 30, 50);

    /// <summary>Color of vertical / horizontal center crosshair lines.</summary>
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(30, 30, 50);

    /// <summary>Fill color for measured symbol points.</summary>
    public ChartColor SymbolColor { get; init; } = ChartColor.FromRgb(0, 200, 255);

    /// <summary>Color for ideal constellation position cross markers.</summary>
    public ChartColor IdealColor { get; init; } = ChartColor.FromRgb(255, 255, 0);

    /// <summary>Diameter of each measured symbol ellipse in device-independent pixels.</summary>
    public double SymbolSize { get; init; } = 3d;
    /// <summary>Length of each arm of the ideal position cross marker in device-independent pixels.</summary>
    public double IdealCrossSize { get; init; } = 8d;
}

/// <summary>
/// Renders a digital-communications constellation diagram using an I/Q (In-phase/Quadrature) coordinate mapping.
/// Scatter points represent measured symbols; optional cross markers show ideal positions; a unit circle and
/// cross-hair lines form the grid reference frame.
/// </summary>
/// <remarks>
/// <para>
/// <b>Coordinate mapping:</b> The I/Q coordinate space is centered at (0,0). The I (in-phase) axis runs
/// horizontally and Q (quadrature) runs vertically. <c>ViewRange</c> defines the maximum absolute value on
/// each axis (half-extent) that fits inside the drawn area.
/// </para>
/// <para>
/// Screen-space conversion: <c>screenX = centerX + (i * halfSize) / ViewRange</c>,
/// <c>screenY = centerY - (q * halfSize) / ViewRange</c> (Y is inverted because screen-space Y increases
/// downward). The half-size is <c>min(rect.Width, rect.Height) / 2 - padding</c>.
/// </para>
/// </remarks>
public sealed class ConstellationDiagramSeries : IRenderableSeries
{
    /// <inheritdoc />
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <inheritdoc />
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Data series binding (used by the renderable pipeline to locate this series' data).</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Visual configuration controlling grid, symbol, crosshair, and background appearance.</summary>
    public ConstellationDiagramConfig Config { get; set; } = new();

    /// <summary>Converts an I/Q coordinate to screen-space coordinates using the rect mapping.
    /// Useful for external tools like hit-testing or measurement overlays.</summary>
    public static (double X, double Y) IQToScreen(double i, double q, double cx, double cy, double halfSize, double viewRange)
    {
        // ViewRange sets how many I/Q units span halfSize pixels. A ViewRange of 0 makes these
        // divisions produce infinity or NaN coordinates.
        double x = cx + (i / viewRange) * halfSize;
        double y = cy - (q / viewRange) * halfSize;
        return (x, y);
    }

    /// <summary>Maps I/Q coordinates to screen and renders the grid reference circle, crosshair lines, ideal cross markers,
    /// and scatter ellipse symbols inside the series rectangle.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        ConstellationDiagramConfig cfg = Config;

        double halfSize = System.Math.Min(rect.Width, rect.Height) / 2.0 - 10.0;
        double cx = rect.X + rect.Width / 2.0;
        double cy = rect.Y + rect.Height / 2.0;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(cx - halfSize, cy - halfSize, halfSize * 2, halfSize * 2),
            FillColor = cfg.BackgroundColor,
        });

        // Crosshair lines
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - halfSize, cy),
            P2 = new Vec2(cx + halfSize, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - halfSize),
            P2 = new Vec2(cx, cy + halfSize),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });

        // Unit circle
        double unitSize = halfSize / cfg.ViewRange;
        // The ring marks magnitude 1 in I/Q units. At the default ViewRange of 2, its radius is
        // half of halfSize.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawEllipse,
            Bounds = new Rect(cx - unitSize, cy - unitSize, unitSize * 2, unitSize * 2),
            StrokeColor = cfg.GridColor,
            StrokeThickness = 0.5,
        });

        // Ideal position markers
        foreach (IQPoint ideal in cfg.IdealPositions)
        {
            (double sx, double sy) = IQToScreen(ideal.I, ideal.Q, cx, cy, halfSize, cfg.ViewRange);
            // IdealCrossSize is the full length of each arm, so the arms extend half of it on each
            // side of the point.
            double crossHalf = cfg.IdealCrossSize / 2.0;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sx - crossHalf, sy),
                P2 = new Vec2(sx + crossHalf, sy),
                StrokeColor = cfg.IdealColor,
                StrokeThickness = 1.5,
            });
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sx, sy - crossHalf),
                P2 = new Vec2(sx, sy + crossHalf),
                StrokeColor = cfg.IdealColor,
                StrokeThickness = 1.5,
            });
        }

        // Symbols as dots
        foreach (IQPoint symbol in cfg.Symbols)
        {
            (double sx, double sy) = IQToScreen(symbol.I, symbol.Q, cx, cy, halfSize, cfg.ViewRange);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(sx - cfg.SymbolSize / 2.0, sy - cfg.SymbolSize / 2.0, cfg.SymbolSize, cfg.SymbolSize),
                FillColor = cfg.SymbolColor,
            });
        }
    }
}
