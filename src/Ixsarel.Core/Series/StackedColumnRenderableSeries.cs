using System;
using System.Collections.Generic;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A vertical stacked column series. Each layer <see cref="IDataSeries"/> is rendered as a
/// column whose height is the value of the layer at index 0 + layer 1 + ... up to that layer.
/// The first layer supplies the bottom column; subsequent layers stack on top.
/// </summary>
public sealed class StackedColumnRenderableSeries : IRenderableSeries
{
    private readonly List<IDataSeries> _layers = new();
    private readonly List<ChartColor> _fills = new();

    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>When true, each column is normalised so the cumulative sum equals 100 (proportions).</summary>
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
        // Fill colours cycle by layer index, so a seventh layer reuses the first default colour.
        _fills.Add(fill ?? DefaultFills[(_layers.Count - 1) % DefaultFills.Length]);
    }

    /// <summary>The layer series in stack order (bottom first).</summary>
    public IReadOnlyList<IDataSeries> Layers => _layers;

    /// <summary>The per-layer fill colours in the same order as <see cref="Layers"/>.</summary>
    public IReadOnlyList<ChartColor> Fills => _fills;

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (_layers.Count == 0) return;
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)
            || !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        // Layer 0 sets the column count and X positions; other layers draw only as many columns as
        // they have.
        int n = _layers[0].Count;
        if (n == 0) return;

        var xs = _layers[0].XValues;
        // The step is layer 0's average X spacing, which assumes evenly spaced points. With one
        // point it falls back to 1 X unit.
        double stepX = n > 1 ? (xs[n - 1] - xs[0]) / (n - 1) : 1.0;
        // With values 0, 1, 2 and 100 px per unit, the step is 1, the spacing is 100 px and the
        // default bar is 70 px wide.
        double dpx = System.Math.Abs(xCalc.GetCoordinate(xs[0] + stepX) - xCalc.GetCoordinate(xs[0]));
        double barWidth = System.Math.Max(1.0, dpx * BarWidthFraction);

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

        // Cumulative bottom for each column. Advanced per layer.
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
                double bottom = running[i];
                double top = bottom + raw;
                // The running top becomes the next layer's bottom for this column, so layers must
                // be processed bottom first.
                running[i] = top;

                double cx = xCalc.GetCoordinate(xs[i]);
                double py = yCalc.GetCoordinate(bottom);
                double pt = yCalc.GetCoordinate(top);
                double py0 = System.Math.Min(py, pt);
                // Sorting the two edges handles negative values and inverted Y axes. A minimum
                // height of 1 px keeps zero segments visible.
                double ph = System.Math.Max(1.0, System.Math.Max(py, pt) - py0);
                var bounds = new Rect(cx - barWidth / 2.0, py0, barWidth, ph);
                commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = bounds, FillColor = fill });
                if (Stroke.A > 0)
                    commands.Add(new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = bounds,
                        StrokeColor = Stroke, StrokeThickness = StrokeThickness });
            }
        }
    }
}
