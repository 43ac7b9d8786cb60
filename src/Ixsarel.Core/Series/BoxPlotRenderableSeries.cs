using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Renders box-and-whisker plots from pre-computed summary data or raw data arrays.
/// Each category mode computes its own quartiles internally.
/// </summary>
public sealed class BoxPlotRenderableSeries : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Data source for category mode (raw data per category).</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Whether to render horizontal box plots.</summary>
    public bool IsHorizontal { get; set; }

    /// <summary>Whether to render notched box plots.</summary>
    public bool IsNotched { get; set; }

    /// <summary>X positions for each box (pre-computed mode).</summary>
    public double[]? XPositions { get; set; }
    /// <summary>Minimum whisker values (pre-computed mode).</summary>
    public double[]? Minimums { get; set; }
    /// <summary>First quartile values (pre-computed mode).</summary>
    public double[]? Q1Values { get; set; }
    /// <summary>Median values (pre-computed mode).</summary>
    public double[]? Medians { get; set; }
    /// <summary>Third quartile values (pre-computed mode).</summary>
    public double[]? Q3Values { get; set; }
    /// <summary>Maximum whisker values (pre-computed mode).</summary>
    public double[]? Maximums { get; set; }

    /// <summary>Raw data arrays per category (category mode).</summary>
    public double[][]? RawData { get; set; }

    /// <summary>Fill color for the box.</summary>
    public ChartColor Fill { get; set; } = ChartColor.FromArgb(180, 79, 195, 247);
    /// <summary>Border stroke color.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);
    /// <summary>Color for the median line.</summary>
    public ChartColor MedianStroke { get; set; } = ChartColor.FromRgb(243, 139, 168);
    /// <summary>Color for outlier markers.</summary>
    public ChartColor OutlierStroke { get; set; } = ChartColor.FromRgb(200, 200, 200);

    /// <summary>Thickness of box, whisker, and median lines.</summary>
    public double StrokeThickness { get; set; } = 1.5;
    /// <summary>Width of the box as a fraction of category width.</summary>
    public double BoxWidthFraction { get; set; } = 0.6;

    /// <summary>IQR multiplier for outlier detection (default 1.5).</summary>
    public double OutlierThreshold { get; set; } = 1.5;

    /// <inheritdoc />
    public double DataXMin { get; set; } = double.NaN;
    /// <inheritdoc />
    public double DataXMax { get; set; } = double.NaN;
    /// <inheritdoc />
    public double DataYMin { get; set; } = double.NaN;
    /// <inheritdoc />
    public double DataYMax { get; set; } = double.NaN;

    /// <summary>Renders box-and-whisker plots based on the current mode (pre-computed or category).</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var calcX)) return;
        if (!passData.CoordinateCalculators.TryGetValue(YAxisId, out var calcY)) return;

        bool isPreComputed = XPositions != null && Minimums != null;

        int count;
        if (isPreComputed)
        {
            // Pre-computed mode draws only as many boxes as both XPositions and Minimums can
            // supply; the other summary arrays are indexed by the same i and must be at least this
            // long.
            count = System.Math.Min(XPositions!.Length, Minimums!.Length);
        }
        else if (RawData != null)
        {
            count = RawData.Length;
        }
        else
        {
            return;
        }

        // Pre-computed mode needs all six arrays. With only XPositions and Minimums set, the loop
        // below falls back to RawData when it is present, one box per category, and otherwise
        // every box is skipped.
        bool hasSummaries = isPreComputed && Q1Values != null && Medians != null && Q3Values != null && Maximums != null;
        if (!hasSummaries && RawData != null) count = RawData.Length;

        for (int i = 0; i < count; i++)
        {
            double x, min, q1, median, q3, max;
            double[]? outliers = null;

            if (hasSummaries)
            {
                x = XPositions![i];
                min = Minimums![i];
                q1 = Q1Values![i];
                median = Medians![i];
                q3 = Q3Values![i];
                max = Maximums![i];
            }
            else if (RawData != null)
            {
                // In category mode box i is centred on data X = i, as a pre-computed box is on its
                // XPosition; the surface ranges the axis half a unit beyond the outer boxes.
                x = i;
                (min, q1, median, q3, max, outliers) = ComputeQuartiles(RawData[i]);
            }
            else
            {
                continue;
            }

            DrawBox(commands, calcX, calcY, x, min, q1, median, q3, max, outliers, i, count);
        }
    }

    private void DrawBox(RenderCommandList commands, CoordinateCalculator xCalc, CoordinateCalculator yCalc,
        double x, double min, double q1, double median, double q3, double max, double[]? outliers, int index, int totalCount)
    {
        const double outlierSize = 6d;
        const double outlierStrokeThickness = 1d;

        double categoryWidth = 1d;
        // The box width comes from the pixel span of one data unit on the X axis, so it scales
        // with zoom. For example, 50 px per unit at a fraction of 0.6 gives a 30 px box.
        double totalWidthPx = System.Math.Abs(xCalc.GetCoordinate(x + categoryWidth) - xCalc.GetCoordinate(x));
        double boxW = System.Math.Max(1d, totalWidthPx * BoxWidthFraction);
        // The whisker caps are 60% of the box width. A 30 px box gets caps 18 px wide in total.
        double capHalfWidth = boxW / 2d * 0.6;

        double cx = xCalc.GetCoordinate(x);
        double minY = yCalc.GetCoordinate(min);
        double q1Y = yCalc.GetCoordinate(q1);
        double medianY = yCalc.GetCoordinate(median);
        double q3Y = yCalc.GetCoordinate(q3);
        double maxY = yCalc.GetCoordinate(max);

        // Min and Max are used because the Y calculator may invert, with larger values at a
        // smaller pixel Y. This keeps the rect height positive whatever the axis direction.
        double boxTop = System.Math.Min(q1Y, q3Y);
        double boxBottom = System.Math.Max(q1Y, q3Y);
        // The height is clamped to 1 px, so a box whose Q1 equals Q3 still shows as a line.
        double boxH = System.Math.Max(1d, boxBottom - boxTop);

        Rect boxRect = new(cx - boxW / 2d, boxTop, boxW, boxH);

        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = boxRect, FillColor = Fill });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = boxRect, StrokeColor = Stroke, StrokeThickness = StrokeThickness });

        // Only the median line carries DataPointIndex, so a hit test can map it back to its box.
        // It is drawn 0.5 thicker than the box border.
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx - boxW / 2d, medianY), P2 = new Vec2(cx + boxW / 2d, medianY), StrokeColor = MedianStroke, StrokeThickness = StrokeThickness + 0.5, DataPointIndex = index });

        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx, q1Y), P2 = new Vec2(cx, minY), StrokeColor = Stroke, StrokeThickness = StrokeThickness });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx - capHalfWidth, minY), P2 = new Vec2(cx + capHalfWidth, minY), StrokeColor = Stroke, StrokeThickness = StrokeThickness });

        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx, q3Y), P2 = new Vec2(cx, maxY), StrokeColor = Stroke, StrokeThickness = StrokeThickness });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx - capHalfWidth, maxY), P2 = new Vec2(cx + capHalfWidth, maxY), StrokeColor = Stroke, StrokeThickness = StrokeThickness });

        if (outliers != null)
        {
            foreach (double outlier in outliers)
            {
                double outlierY = yCalc.GetCoordinate(outlier);
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawEllipse,
                    Bounds = new Rect(cx - outlierSize / 2d, outlierY - outlierSize / 2d, outlierSize, outlierSize),
                    StrokeColor = OutlierStroke,
                    StrokeThickness = outlierStrokeThickness,
                });
            }
        }
    }

    private (double min, double q1, double median, double q3, double max, double[]? outliers) ComputeQuartiles(double[] data)
    {
        // An empty category produces a degenerate box at value 0 with no outliers, instead of
        // throwing on sorted[0].
        if (data.Length == 0)
            return (0d, 0d, 0d, 0d, 0d, null);

        // The sort runs on a copy, so the caller's RawData arrays keep their order.
        var sorted = new double[data.Length];
        System.Array.Copy(data, sorted, data.Length);
        System.Array.Sort(sorted);

        double q1 = Percentile(sorted, 25d);
        double median = Percentile(sorted, 50d);
        double q3 = Percentile(sorted, 75d);
        double iqr = q3 - q1;

        // These are the Tukey fences. For Q1 = 10, Q3 = 20 and a threshold of 1.5, the IQR is 10
        // and the fences are -5 and 35.
        double whiskerLow = q1 - OutlierThreshold * iqr;
        double whiskerHigh = q3 + OutlierThreshold * iqr;

        double min = sorted[0];
        double max = sorted[^1];
        double actualMin = min;
        double actualMax = max;
        var outlierList = new List<double>();

        for (int i = 0; i < sorted.Length; i++)
        {
            if (sorted[i] < whiskerLow || sorted[i] > whiskerHigh)
            {
                outlierList.Add(sorted[i]);
            }
        }

        // The whisker ends at the most extreme data points still inside the fences, not at the
        // fences themselves. Because Q1 and Q3 always lie inside, a point is always found.
        for (int i = 0; i < sorted.Length; i++)
        {
            if (sorted[i] >= whiskerLow)
            {
                actualMin = sorted[i];
                break;
            }
        }

        for (int i = sorted.Length - 1; i >= 0; i--)
        {
            if (sorted[i] <= whiskerHigh)
            {
                actualMax = sorted[i];
                break;
            }
        }

        return (actualMin, q1, median, q3, actualMax, outlierList.Count > 0 ? [.. outlierList] : null);
    }

    private static double Percentile(double[] sorted, double p)
    {
        // Percentiles use linear interpolation between closest ranks. For 5 sorted values at p =
        // 25, the index is 1.0 and gives sorted[1]. For 4 values it is 0.75, which gives sorted[0]
        // + 0.75 * (sorted[1] - sorted[0]).
        double index = (sorted.Length - 1) * p / 100d;
        int lower = (int)System.Math.Floor(index);
        int upper = (int)System.Math.Ceiling(index);
        if (lower == upper)
            return sorted[lower];
        return sorted[lower] + (index - lower) * (sorted[upper] - sorted[lower]);
    }
}
