/*
 * Draws one data series as a step (square-wave) polyline. Each y value is held flat until the next
 * x, then the line jumps vertically to the new value. The series needs at least two points and
 * calculators registered under both axis ids; otherwise it draws nothing. Opacity is applied by
 * scaling the stroke colour's alpha before a single polyline command is emitted.
 */
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

public sealed class DigitalLineRenderableSeries : IRenderableSeries
{
    public string XAxisId { get; set; }     = "DefaultXAxis";
    public string YAxisId { get; set; }     = "DefaultYAxis";
    public ChartColor Stroke { get; set; }  = ChartColor.FromRgb(79, 195, 247);
    public double StrokeThickness { get; set; } = 1.5;
    public double Opacity { get; set; }     = 1.0;
    public DashStyle DashStyle { get; set; }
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
        ChartColor color = Stroke;
        // Opacity is clamped to 0–1 and multiplied into the existing alpha, then truncated to a
        // byte. An alpha of 255 with opacity 0.5 gives 127. A negative opacity gives 0.
        if (Opacity < 1.0)
            color = ChartColor.FromArgb((byte)(color.A * System.Math.Clamp(Opacity, 0.0, 1.0)), color.R, color.G, color.B);

        // Each sample after the first adds a horizontal end point and a vertical end point, so n
        // samples give 2(n−1)+1 points.
        int pointCount = (count - 1) * 2 + 1;
        Vec2[] pts = new Vec2[pointCount];
        pts[0] = new Vec2(xCalc.GetCoordinate(xs[0]), yCalc.GetCoordinate(ys[0]));
        int idx = 1;
        for (int i = 1; i < count; i++)
        {
            double px = xCalc.GetCoordinate(xs[i]);
            double prevY = yCalc.GetCoordinate(ys[i - 1]);
            double curY = yCalc.GetCoordinate(ys[i]);
            pts[idx++] = new Vec2(px, prevY);
            pts[idx++] = new Vec2(px, curY);
        }

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawPolyline,
            Points = pts,
            PointCount = pointCount,
            StrokeColor = color,
            StrokeThickness = StrokeThickness,
            DashStyle = DashStyle
        });
    }
}
