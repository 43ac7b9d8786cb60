using System;
using System.Collections.Generic;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A vertical stacked-area (mountain) series. Each layer <see cref="IDataSeries"/> is filled
/// between the previous layer's top and the current layer's top, forming a stacked area
/// where earlier layers appear underneath later ones.
/// </summary>
public sealed class StackedMountainRenderableSeries : IRenderableSeries
{
    private readonly List<IDataSeries> _layers = new();
    private readonly List<ChartColor> _fills = new();
    private readonly List<ChartColor> _strokes = new();

    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>When true, the stack is normalised so each X column's cumulative sum is 100.</summary>
    public bool IsStacked100 { get; set; }

    /// <summary>Outline stroke thickness for each layer's top edge.</summary>
    public double StrokeThickness { get; set; } = 1.5;

    private static readonly ChartColor[] DefaultFills =
    {
        ChartColor.FromArgb(160,  79, 195, 247),
        ChartColor.FromArgb(160, 243, 139, 168),
        ChartColor.FromArgb(160, 166, 227, 161),
        ChartColor.FromArgb(160, 250, 179, 135),
        ChartColor.FromArgb(160, 203, 166, 247),
        ChartColor.FromArgb(160, 249, 226, 175),
    };

    private static readonly ChartColor[] DefaultStrokes =
    {
        ChartColor.FromRgb( 79, 195, 247),
        ChartColor.FromRgb(243, 139, 168),
        ChartColor.FromRgb(166, 227, 161),
        ChartColor.FromRgb(250, 179, 135),
        ChartColor.FromRgb(203, 166, 247),
        ChartColor.FromRgb(249, 226, 175),
    };

    /// <summary>Appends a layer with optional explicit fill and stroke colours.</summary>
    public void AddLayer(IDataSeries layer, ChartColor? fill = null, ChartColor? stroke = null)
    {
        int i = _layers.Count;
        _layers.Add(layer);
        _fills.Add(fill ?? DefaultFills[i % DefaultFills.Length]);
        // Fill and stroke defaults share an index, so each layer's edge matches its translucent
        // fill.
        _strokes.Add(stroke ?? DefaultStrokes[i % DefaultStrokes.Length]);
    }

    /// <summary>The layer series in stack order (bottom first).</summary>
    public IReadOnlyList<IDataSeries> Layers => _layers;

    /// <summary>The per-layer fill colours in the same order as <see cref="Layers"/>.</summary>
    public IReadOnlyList<ChartColor> Fills => _fills;

    /// <summary>The per-layer stroke colours in the same order as <see cref="Layers"/>.</summary>
    public IReadOnlyList<ChartColor> Strokes => _strokes;

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (_layers.Count == 0) return;
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc)
            || !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc)) return;

        int n = _layers[0].Count;
        // A filled area needs at least two X positions, so one point draws nothing.
        if (n < 2) return;

        var xs = _layers[0].XValues;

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

        var bottom = new double[n];
        var top = new double[n];

        for (int li = 0; li < _layers.Count; li++)
        {
            var layer = _layers[li];
            var yArr = layer.YValues;

            // Resetting top to bottom means points past a short layer's end add zero, keeping the
            // outline continuous.
            Array.Copy(bottom, top, n);
            for (int i = 0; i < n && i < layer.Count; i++)
            {
                double v = yArr[i];
                if (IsStacked100 && perColumnTotal![i] > 0)
                    v = v / perColumnTotal[i] * 100.0;
                top[i] = bottom[i] + v;
            }

            // The first n points trace the top left-to-right and the next n trace the bottom
            // right-to-left, closing the polygon without self-crossing.
            var polyPts = new Vec2[n * 2];
            for (int i = 0; i < n; i++)
                polyPts[i] = new Vec2(xCalc.GetCoordinate(xs[i]), yCalc.GetCoordinate(top[i]));
            for (int i = 0; i < n; i++)
                polyPts[n + i] = new Vec2(xCalc.GetCoordinate(xs[n - 1 - i]), yCalc.GetCoordinate(bottom[n - 1 - i]));

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillPolygon,
                Points = polyPts,
                FillColor = _fills[li]
            });

            var edgePts = new Vec2[n];
            // The outline reuses only the top half of the polygon, so just each layer's upper edge
            // is stroked.
            Array.Copy(polyPts, 0, edgePts, 0, n);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawPolyline,
                Points = edgePts,
                StrokeColor = _strokes[li],
                StrokeThickness = StrokeThickness
            });

            // This layer's top becomes the next layer's bottom. The copy must come after both
            // commands, which still reference the current bottom.
            Array.Copy(top, bottom, n);
        }
    }
}
