/*
 * Draws horizontal bars from three parallel arrays. Index i places a bar on the Y axis at
 * Categories[i] and spans it on the X axis from Starts[i] to Ends[i]. The two values are turned
 * into pixels by the coordinate calculators looked up under XAxisId and YAxisId. Each bar can also
 * take a colour from BarColors and a label from Labels. Nothing is drawn if any of the three
 * arrays is null, if they share no index, or if either axis lookup fails.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

public sealed class GanttRenderableSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>
    /// Values on the Y axis, one for each bar.
    /// </summary>
    public double[]? Categories { get; set; }
    public double[]? Starts { get; set; }
    public double[]? Ends { get; set; }

    /// <summary>Per-bar fill colours (optional per-item colouring).</summary>
    public ChartColor[]? BarColors { get; set; }

    /// <summary>Optional per-bar labels.</summary>
    public string[]? Labels { get; set; }

    public ChartColor Fill { get; set; } = ChartColor.FromRgb(79, 195, 247);
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(55, 137, 173);
    public double StrokeThickness { get; set; } = 1.0;
    /// <summary>
    /// The share of the pixel distance between category values 0 and 1 that each bar's height
    /// takes.
    /// </summary>
    public double BarHeightFraction { get; set; } = 0.6;

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (Categories == null || Starts == null || Ends == null) return;
        // Extra entries in the longer arrays are ignored.
        int n = Math.Min(Categories.Length, Math.Min(Starts.Length, Ends.Length));
        if (n == 0) return;

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)) return;
        if (!passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        // Calculate per-row height from the band step
        double cat0 = yCalc.GetCoordinate(0);
        // Example: if 0 and 1 map to 300 and 260 px, then step is 40 and barH is 24 with the
        // default fraction. The same height is used for every row.
        double cat1 = yCalc.GetCoordinate(1);
        double step = Math.Abs(cat1 - cat0);
        double barH = Math.Max(1, step * BarHeightFraction);

        for (int i = 0; i < n; i++)
        {
            double xStart = xCalc.GetCoordinate(Starts[i]);
            double xEnd = xCalc.GetCoordinate(Ends[i]);
            double yCat = yCalc.GetCoordinate(Categories[i]);

            double left = Math.Min(xStart, xEnd);
            // Start and end may be given in either order. A zero-length span still draws a bar 1
            // px wide.
            double w = Math.Max(1, Math.Abs(xEnd - xStart));

            // When BarColors is shorter than n, the later bars fall back to Fill.
            var fill = BarColors != null && i < BarColors.Length ? BarColors[i] : Fill;
            var bar = new Rect(left, yCat - barH / 2, w, barH);

            // DataPointIndex links the fill command back to its index in the arrays.
            commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = bar, FillColor = fill, DataPointIndex = i });
            // A fully transparent Stroke skips the outline command.
            if (Stroke.A > 0)
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = bar, StrokeColor = Stroke, StrokeThickness = StrokeThickness });

            // Optional label inside bar
            if (Labels != null && i < Labels.Length)
            {
                // White 11 px text, 4 px inside the bar's left edge, at the category's centre
                // line.
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawText,
                    P1 = new Vec2(left + 4, yCat),
                    Text = Labels[i],
                    FontSize = 11,
                    StrokeColor = ChartColor.White
                });
            }
        }
    }
}
