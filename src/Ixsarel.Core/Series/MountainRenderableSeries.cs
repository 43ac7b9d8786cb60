using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>Renderable series that draws a closed filled area "mountain" shape back to a baseline.
/// Implements <see cref="IRenderableSeries"/>.</summary>
public sealed class MountainRenderableSeries : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is attached to.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Identifier of the Y axis this series is attached to.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Backing time-series data source for this series.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Stroke colour for the top (mountain) line. Default: light blue.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Fill colour for the filled area. Default: 50%-alpha light blue.</summary>
    public ChartColor Fill { get; set; } = ChartColor.FromArgb(128, 79, 195, 247);

    /// <summary>Y-axis value used as the flat region boundary (e.g., 0 for standard mountain).</summary>
    public double Baseline { get; set; } = 0;

    /// <summary>Stroke thickness in pixels for the top (mountain) outline. Default: 1.5.</summary>
    public double StrokeThickness { get; set; } = 1.5;

    /// <summary>
    /// Draws this mountain series into <paramref name="commands"/> using the supplied coordinate calculators.
    /// Emits a filled closed polygon AND an open polyline for the stroke.
    /// </summary>
    /// <param name="commands">Command buffer to append render commands to.</param>
    /// <param name="passData">Shared read-only render data including coordinate calculators and series rect.</param>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        // At least two points are needed to enclose an area.
        if (DataSeries == null || DataSeries.Count < 2) return;
        // Without a calculator for either axis id, nothing is drawn.
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)
         || !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        var xs = DataSeries.XValues;
        var ys = DataSeries.YValues;
        int n = DataSeries.Count;

        // Compute the baseline pixel Y, clamped to the series rect.
        double baselinePx = yCalc.GetCoordinate(Baseline);
        var rect = passData.SeriesRect;
        // The baseline is clamped to the rect so an off-screen baseline closes the polygon at the
        // top or bottom edge instead.
        baselinePx = System.Math.Max(rect.Y, System.Math.Min(rect.Bottom, baselinePx));

        // ── Build the closed polygon: data points + two baseline-closing vertices ───────────
        var polyPoints = new Vec2[n + 2];
        // Points run in data order; the two closing vertices below assume the first and last are
        // the horizontal extremes.
        for (int i = 0; i < n; i++)
        {
            polyPoints[i] = new Vec2(xCalc.GetCoordinate(xs[i]), yCalc.GetCoordinate(ys[i]));
        }
        // Closing vertex at the last x, baseline y
        polyPoints[n] = new Vec2(xCalc.GetCoordinate(xs[n - 1]), baselinePx);
        // Closing vertex at the first x, baseline y — closes the polygon back to the left edge
        polyPoints[n + 1] = new Vec2(xCalc.GetCoordinate(xs[0]), baselinePx);

        // ── Emit filled polygon command ──────────────────────────────────────────────────────
        commands.Add(new RenderCommand
        {
            Type    = RenderCommandType.FillPolygon,
            Points  = polyPoints,
            FillColor = Fill
        });

        // ── Build stroke-only polyline (top data points only, no baseline closure) ───────────
        var strokePoints = new Vec2[n];
        for (int i = 0; i < n; i++)
        {
            // The stroke reuses the polygon's top vertices so outline and fill line up exactly,
            // leaving out the baseline edge.
            strokePoints[i] = polyPoints[i];
        }

        // ── Emit open polyline command for the top stroke ────────────────────────────────────
        commands.Add(new RenderCommand
        {
            Type         = RenderCommandType.DrawPolyline,
            Points       = strokePoints,
            StrokeColor  = Stroke,
            StrokeThickness = StrokeThickness
        });
    }
}
