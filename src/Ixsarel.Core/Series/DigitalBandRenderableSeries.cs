/*
 * Draws a band between two stepped digital signals, an upper and a lower one, against a shared
 * pair of axes. Both series are turned into step-wave point arrays by BuildStepPoints using the
 * same coordinate calculators. The two point arrays are joined into one closed polygon for the
 * fill, and each is also stroked as its own polyline. Only the first min(upper.Count, lower.Count)
 * samples of each series are used.
 */
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

public sealed class DigitalBandRenderableSeries : IRenderableSeries
{
    public string XAxisId { get; set; }     = "DefaultXAxis";
    public string YAxisId { get; set; }     = "DefaultYAxis";

    /// <summary>Upper digital signal data (0/1).</summary>
    public IDataSeries? UpperSeries { get; set; }

    /// <summary>Lower digital signal data (0/1).</summary>
    public IDataSeries? LowerSeries { get; set; }

    /// <summary>Used as the upper signal when <see cref="UpperSeries"/> is not set.</summary>
    public IDataSeries? DataSeries { get; set; }  // alias for upper

    public ChartColor   Stroke       { get; set; } = ChartColor.FromRgb(79, 195, 247);
    public ChartColor   Fill         { get; set; } = ChartColor.FromArgb(80, 79, 195, 247);
    public double       StrokeThickness { get; set; } = 1.0;

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        IDataSeries? upper = UpperSeries ?? DataSeries;
        IDataSeries? lower = LowerSeries;
        // Drawing needs both signals, at least two samples in each, and calculators for both axis
        // ids; otherwise nothing is emitted.
        if (upper == null || lower == null) return;
        if (upper.Count < 2 || lower.Count < 2) return;
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out Ixsarel.Core.Math.CoordinateCalculator? xCalc)) return;
        if (!passData.CoordinateCalculators.TryGetValue(YAxisId, out Ixsarel.Core.Math.CoordinateCalculator? yCalc)) return;

        int count = System.Math.Min(upper.Count, lower.Count);
        ReadOnlySpan<double> uxs = upper.XValues; ReadOnlySpan<double> uys = upper.YValues;
        ReadOnlySpan<double> lxs = lower.XValues; ReadOnlySpan<double> lys = lower.YValues;

        // Build step-wave polyline points for both signals.
        int stepCount = (count - 1) * 2 + 1;
        Vec2[] upperPts = BuildStepPoints(uxs, uys, count, xCalc, yCalc);
        Vec2[] lowerPts = BuildStepPoints(lxs, lys, count, xCalc, yCalc);

        // Fill polygon: upper left→right then lower right→left.
        Vec2[] fillPts = new Vec2[stepCount * 2];
        Array.Copy(upperPts, 0, fillPts, 0, stepCount);
        for (int i = 0; i < stepCount; i++)
            fillPts[stepCount + i] = lowerPts[stepCount - 1 - i];

        commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = fillPts, FillColor = Fill });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = upperPts, PointCount = stepCount, StrokeColor = Stroke, StrokeThickness = StrokeThickness });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = lowerPts, PointCount = stepCount, StrokeColor = Stroke, StrokeThickness = StrokeThickness });
    }

    /// <summary>
    /// Holds each y value until the next sample's x, then jumps vertically. For samples 0, 1 and 2,
    /// the points are (x0,y0), (x1,y0), (x1,y1), (x2,y1), (x2,y2). The count must be at least 1,
    /// and the count must not exceed either span's length.
    /// </summary>
    private static Vec2[] BuildStepPoints(
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int count,
        Ixsarel.Core.Math.CoordinateCalculator xCalc,
        Ixsarel.Core.Math.CoordinateCalculator yCalc)
    {
        Vec2[] pts = new Vec2[(count - 1) * 2 + 1];
        pts[0] = new Vec2(xCalc.GetCoordinate(xs[0]), yCalc.GetCoordinate(ys[0]));
        int idx = 1;
        for (int i = 1; i < count; i++)
        {
            double cx   = xCalc.GetCoordinate(xs[i]);
            double prevY = yCalc.GetCoordinate(ys[i - 1]);
            double curY  = yCalc.GetCoordinate(ys[i]);
            pts[idx++] = new Vec2(cx, prevY);
            pts[idx++] = new Vec2(cx, curY);
        }
        return pts;
    }
}
