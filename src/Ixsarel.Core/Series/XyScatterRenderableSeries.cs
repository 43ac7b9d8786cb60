/*
 * Draws one marker per data point at the screen position given by the coordinate calculators
 * registered under XAxisId and YAxisId, and skips points well outside the series rectangle. With
 * no data, or with either calculator missing, it emits nothing.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Styling;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

public sealed class XyScatterRenderableSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public MarkerStyle Marker { get; set; } = new();
    public double Opacity { get; set; } = 1.0;

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries is null || DataSeries.Count == 0)
        {
            return;
        }

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)
            || !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
        {
            return;
        }

        var xs = DataSeries.XValues;
        var ys = DataSeries.YValues;
        var bounds = passData.SeriesRect;

        for (var i = 0; i < DataSeries.Count; i++)
        {
            double sx = xCalc.GetCoordinate(xs[i]);
            double sy = yCalc.GetCoordinate(ys[i]);

            // Simple bounds check
            if (sx < bounds.X - Marker.Size || sx > bounds.Right + Marker.Size ||
                sy < bounds.Y - Marker.Size || sy > bounds.Bottom + Marker.Size)
            {
                // Points up to Marker.Size beyond an edge are still drawn, so partly visible
                // markers appear: with the rectangle starting at x 0 and size 8, sx −5 is drawn
                // but −9 is skipped.
                continue;
            }

            MarkerRenderer.EmitMarker(commands, new Vec2(sx, sy), Marker);
        }
    }
}
