/*
 * Draws a step-wave series whose area is filled down to a horizontal baseline. The step outline is
 * built once, then reused both as the stroked polyline and as the top of the fill polygon. The
 * baseline is given in data units, converted through the y calculator, and kept inside the series
 * rect. The series needs at least two points and calculators registered under both axis ids;
 * otherwise it draws nothing. The fill is emitted before the line, so the line is drawn on top.
 */
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

public sealed class DigitalMountainRenderableSeries : IRenderableSeries
{
    public string XAxisId { get; set; }     = "DefaultXAxis";
    public string YAxisId { get; set; }     = "DefaultYAxis";
    public ChartColor Stroke { get; set; }  = ChartColor.FromRgb(79, 195, 247);
    public ChartColor Fill { get; set; }    = ChartColor.FromArgb(0x80, 79, 195, 247);
    public double StrokeThickness { get; set; } = 1.5;
    /// <summary>
    /// Defaults to 0 in data units.
    /// </summary>
    public double Baseline { get; set; }
    public IDataSeries? DataSeries { get; set; }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries == null || DataSeries.Count < 2)
        {
            return;
        }

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out Ixsarel.Core.Math.CoordinateCalculator? xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out Ixsarel.Core.Math.CoordinateCalculator? yCalc))
        {
            return;
        }

        ReadOnlySpan<double> xs = DataSeries.XValues;
        ReadOnlySpan<double> ys = DataSeries.YValues;
        int count = DataSeries.Count;
        double baselineY = yCalc.GetCoordinate(Baseline);

        // Clamp baseline to the series rect
        Rect sr = passData.SeriesRect;
        // If the baseline value maps above or below the plot, the fill stops at the top or bottom
        // edge of the series rect instead of running off it.
        baselineY = System.Math.Max(sr.Y, System.Math.Min(sr.Bottom, baselineY));

        // Build polyline step points
        int pointCount = (count - 1) * 2 + 1;
        Vec2[] linePts = new Vec2[pointCount];
        linePts[0] = new Vec2(xCalc.GetCoordinate(xs[0]), yCalc.GetCoordinate(ys[0]));
        int idx = 1;
        for (int i = 1; i < count; i++)
        {
            double px = xCalc.GetCoordinate(xs[i]);
            double prevY = yCalc.GetCoordinate(ys[i - 1]);
            double curY = yCalc.GetCoordinate(ys[i]);
            linePts[idx++] = new Vec2(px, prevY);
            linePts[idx++] = new Vec2(px, curY);
        }

        // Build fill polygon: step traces to baseline and back to start
        Vec2[] fillPts = new Vec2[pointCount + 2];
        System.Array.Copy(linePts, fillPts, pointCount);
        fillPts[pointCount] = new Vec2(xCalc.GetCoordinate(xs[count - 1]), baselineY);
        fillPts[pointCount + 1] = new Vec2(xCalc.GetCoordinate(xs[0]), baselineY);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillPolygon,
            Points = fillPts,
            FillColor = Fill
        });

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawPolyline,
            Points = linePts,
            PointCount = pointCount,
            StrokeColor = Stroke,
            StrokeThickness = StrokeThickness
        });
    }
}
