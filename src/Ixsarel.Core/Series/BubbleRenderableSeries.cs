using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Renders bubble charts as ellipses sized proportional to a Size array, positioned at XYValues.
/// Size values are mapped to screen space; bubble_radius = min_size + (normalized_size * (max_size - min_size)).
/// </summary>
public sealed class BubbleRenderableSeries : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Data series providing X/Y positions for each bubble.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Per-bubble size metric, mapped to screen radius.</summary>
    public double[] Sizes { get; set; } = [];

    /// <summary>Minimum bubble radius in device-independent pixels.</summary>
    public double MinBubbleSize { get; set; } = 4d;
    /// <summary>Maximum bubble radius in device-independent pixels.</summary>
    public double MaxBubbleSize { get; set; } = 40d;

    /// <summary>Bubble fill color (with alpha).</summary>
    public ChartColor Fill { get; set; } = ChartColor.FromArgb(128, 79, 195, 247);

    /// <summary>Bubble border stroke color.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Border stroke thickness in device-independent pixels (0 for no stroke).</summary>
    public double StrokeThickness { get; set; } = 1d;

    /// <summary>Global opacity multiplier applied to fill and stroke (0–1).</summary>
    public double Opacity { get; set; } = 1d;

    /// <summary>Renders each bubble as an ellipse sized by its Size value within the series rect.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        // The method draws nothing unless positions and sizes both exist. Extra entries on either
        // side are ignored by the count below.
        if (DataSeries == null || DataSeries.Count == 0 || Sizes.Length == 0) return;

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var calcX)) return;
        if (!passData.CoordinateCalculators.TryGetValue(YAxisId, out var calcY)) return;

        var xVals = DataSeries.XValues;
        var yVals = DataSeries.YValues;
        Rect seriesRect = passData.SeriesRect;

        int count = System.Math.Min(DataSeries.Count, Sizes.Length);

        // Sizes are normalized against the range of only the first count entries, so sizes beyond
        // the data points do not affect the scale.
        double minSize = double.MaxValue;
        double maxSize = double.MinValue;
        for (int i = 0; i < count; i++)
        {
            if (Sizes[i] < minSize) minSize = Sizes[i];
            if (Sizes[i] > maxSize) maxSize = Sizes[i];
        }

        double sizeRange = maxSize - minSize;
        // Opacity scales only the alpha byte. A value above 1 leaves the colors unchanged, and the
        // cast truncates, so 128 * 0.5 gives 64.
        var fill = Opacity < 1d
            ? ChartColor.FromArgb((byte)(Fill.A * Opacity), Fill.R, Fill.G, Fill.B)
            : Fill;
        var stroke = Opacity < 1d
            ? ChartColor.FromArgb((byte)(Stroke.A * Opacity), Stroke.R, Stroke.G, Stroke.B)
            : Stroke;

        for (int i = 0; i < count; i++)
        {
            double cx = calcX.GetCoordinate(xVals[i]);
            double cy = calcY.GetCoordinate(yVals[i]);

            // When every size is equal the range is zero, and all bubbles take the mid radius
            // instead of dividing by zero. With the defaults that is 4 + 0.5 * 36 = 22.
            double normalized = sizeRange > 0d ? (Sizes[i] - minSize) / sizeRange : 0.5;
            double radius = MinBubbleSize + normalized * (MaxBubbleSize - MinBubbleSize);

            // Culling pads the series rect by the radius, so bubbles whose center is just outside
            // but whose edge is visible are still drawn.
            if (cx < seriesRect.X - radius || cx > seriesRect.Right + radius ||
                cy < seriesRect.Y - radius || cy > seriesRect.Bottom + radius)
                continue;

            var bounds = new Rect(cx - radius, cy - radius, radius * 2d, radius * 2d);

            // Fully transparent fills or strokes emit no command at all.
            if (fill.A > 0)
            {
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillEllipse,
                    Bounds = bounds,
                    FillColor = fill,
                });
            }

            if (stroke.A > 0 && StrokeThickness > 0d)
            {
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawEllipse,
                    Bounds = bounds,
                    StrokeColor = stroke,
                    StrokeThickness = StrokeThickness,
                });
            }
        }
    }
}
