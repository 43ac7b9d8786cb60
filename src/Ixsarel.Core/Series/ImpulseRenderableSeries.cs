/*
 * Draws a stem plot: for each data point, a vertical line at the point's X from the baseline value
 * to the point's Y. Both ends are mapped to screen through the coordinate calculators found by
 * XAxisId and YAxisId, and an optional marker is placed at each tip. Nothing is drawn if there is
 * no data or if either axis calculator is missing.
 */
using Ixsarel.Data.Series;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Styling;

namespace Ixsarel.Core.Series;

/// <summary>
/// Renders impulse/stem plot (vertical lines from baseline to each point).
/// </summary>
public sealed class ImpulseRenderableSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);
    public double StrokeThickness { get; set; } = 1.5;
    public double Baseline { get; set; } = 0.0;
    /// <summary>
    /// When null, no tip markers are emitted.
    /// </summary>
    public MarkerStyle? TipMarker { get; set; }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries is null || DataSeries.Count == 0) return;
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)) return;
        if (!passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        var xValues = DataSeries.XValues;
        var yValues = DataSeries.YValues;
        int count = DataSeries.Count;

        // Baseline is a data-space value converted once, so stems can extend upward or downward
        // from it depending on each point's Y.
        double baselineY = yCalc.GetCoordinate(Baseline);

        for (int i = 0; i < count; i++)
        {
            double screenX = xCalc.GetCoordinate(xValues[i]);
            double screenY = yCalc.GetCoordinate(yValues[i]);

            // Each stem carries its point index in DataPointIndex, linking the command back to its
            // data point.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(screenX, baselineY),
                P2 = new Vec2(screenX, screenY),
                StrokeColor = Stroke,
                StrokeThickness = StrokeThickness,
                DataPointIndex = i,
            });

            // Optional tip marker
            if (TipMarker is not null)
            {
                // Emitted right after its stem, so for each point the marker follows the line in
                // the command list.
                MarkerRenderer.EmitMarker(commands, new Vec2(screenX, screenY), TipMarker);
            }
        }
    }
}
