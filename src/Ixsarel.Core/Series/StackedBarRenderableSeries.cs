using System;
using System.Collections.Generic;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A horizontal stacked bar series. Each layer <see cref="IDataSeries"/>
/// is rendered horizontally: the layer at index 0 occupies the lowest X, each subsequent layer
/// is drawn directly to its right ending at the cumulative sum. Set
/// <see cref="IsStacked100"/> to <c>true</c> for 100% proportional mode (X axis spans 0..100).
/// </summary>
public sealed class StackedBarRenderableSeries : IRenderableSeries
{
    private readonly List<IDataSeries> _layers = new();
    private readonly List<ChartColor> _fills = new();

    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>When true, each column is normalised to sum to 100.</summary>
    public bool IsStacked100 { get; set; }

    /// <summary>Outline colour for each segment.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(40, 40, 40);

    /// <summary>Outline stroke thickness.</summary>
    public double StrokeThickness { get; set; } = 1.0;

    /// <summary>Bar width as a fraction [0..1] of the per-column category width.</summary>
    public double BarWidthFraction { get; set; } = 0.7;

    private static readonly ChartColor[] DefaultFills =
    {
        ChartColor.FromRgb(79, 195, 247),
        ChartColor.FromRgb(243, 139, 168),
        ChartColor.FromRgb(166, 227, 161),
        ChartColor.FromRgb(250, 179, 135),
        ChartColor.FromRgb(203, 166, 247),
        ChartColor.FromRgb(249, 226, 175),
    };

    /// <summary>Appends a layer with an optional explicit fill colour.</summary>
    public void AddLayer(IDataSeries layer, ChartColor? fill = null)
    {
        _layers.Add(layer);
        // Default fills cycle by layer index, so a seventh layer reuses the first colour.
        _fills.Add(fill ?? DefaultFills[(_layers.Count - 1) % DefaultFills.Length]);
    }

    /// <summary>The layer series in stack order.</summary>
    public IReadOnlyList<IDataSeries> Layers => _layers;

    /// <summary>The per-layer fill colours in the same order as <see cref="Layers"/>.</summary>
    public IReadOnlyList<ChartColor> Fills => _fills;

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (_layers.Count == 0) return;
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)
            || !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        // Layer 0 sets the category count and Y positions; longer layers are cut short and shorter
        // ones leave their columns unstacked.
        int n = _layers[0].Count;
        if (n == 0) return;

        var xs = _layers[0].XValues;
        // The category step is the average spacing of layer 0's X values, which assumes they are
        // roughly even. A single point uses a step of 1.
        double stepX = n > 1 ? (xs[n - 1] - xs[0]) / (n - 1) : 1.0;
        // Categories run along the Y axis here, so the bar thickness is the pixel distance of one
        // step on the Y calculator.
        double stepPx = System.Math.Abs(yCalc.GetCoordinate(xs[0] + stepX) - yCalc.GetCoordinate(xs[0]));
        double barHeight = System.Math.Max(1.0, stepPx * BarWidthFraction);

        double[]? perColumnTotal = null;
        if (IsStacked100)
        {
            perColumnTotal = new double[n];
            for (int li = 0; li < _layers.Count; li++)
            {
                var layerY = _layers[li].YValues;
                for (int i = 0; i < n && i < _layers[li].Count; i++)
                    perColumnTotal[i] += System.Math.Abs(layerY[i]);
            }
        }

        // Cumulative running total per column.
        var running = new double[n];

        for (int li = 0; li < _layers.Count; li++)
        {
            var layer = _layers[li];
            var yArr = layer.YValues;
            var fill = _fills[li];
            for (int i = 0; i < n && i < layer.Count; i++)
            {
                double raw = yArr[i];
                if (IsStacked100 && perColumnTotal![i] > 0)
                    raw = raw / perColumnTotal[i] * 100.0;
                double left = running[i];
                double right = left + raw;
                // Each segment starts where the previous layer ended in the same row, so layer
                // order sets left-to-right order.
                running[i] = right;

                double cy = yCalc.GetCoordinate(xs[i]);
                double pxLeft = xCalc.GetCoordinate(left);
                double pxRight = xCalc.GetCoordinate(right);
                double px = System.Math.Min(pxLeft, pxRight);
                // Min and max make negative values and reversed axes still give a positive width.
                // A 1 px minimum keeps zero-value segments visible.
                double pw = System.Math.Max(1.0, System.Math.Max(pxLeft, pxRight) - px);
                var bounds = new Rect(px, cy - barHeight / 2.0, pw, barHeight);
                commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = bounds, FillColor = fill });
                // A fully transparent Stroke skips the outline command entirely.
                if (Stroke.A > 0)
                    commands.Add(new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = bounds,
                        StrokeColor = Stroke, StrokeThickness = StrokeThickness });
            }
        }
    }
}
