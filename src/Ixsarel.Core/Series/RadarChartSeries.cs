/*
 * Draws a radar (spider) chart for datasets added with AddDataset; DataSeries and the axis ids are
 * not read. The first dataset's length fixes the number of axes, at least three are required, and
 * later datasets use at most that many values. OnDraw scales every dataset by one shared maximum,
 * then draws polygon rings and spokes, category labels just outside the rim, and each dataset as
 * an optional fill plus a closed outline, in the order added. Axis 0 points straight up and the
 * remaining axes proceed clockwise on screen.
 */
using System;
using System.Collections.Generic;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

public sealed class RadarChartSeries : IRenderableSeries
{
    public Ixsarel.Data.Series.IDataSeries? DataSeries { get; set; }
    /// <summary>
    /// Each entry holds the values, a stroke colour, a fill colour and a label; the label is
    /// exposed through Datasets, but OnDraw does not draw it.
    /// </summary>
    private readonly List<(double[] values, ChartColor stroke, ChartColor fill, string? label)> _datasets = new();
    public string[]? CategoryLabels { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public double StrokeThickness { get; set; } = 1.5f;
    public int RadialGridCount { get; set; } = 4;
    public ChartColor GridColor { get; set; } = ChartColor.FromArgb(60, 200, 200, 200);
    public ChartColor LabelColor { get; set; } = ChartColor.FromRgb(200, 200, 200);
    public double LabelFontSize { get; set; } = 11;
    public double MaxValue { get; set; }

    /// <summary>
    /// Both palettes are indexed by dataset position, so each stroke pairs with the same hue as its
    /// fill at alpha 60.
    /// </summary>
    private static readonly ChartColor[] DefaultStrokes = {
        ChartColor.FromRgb(79, 195, 247), ChartColor.FromRgb(243, 139, 168),
        ChartColor.FromRgb(166, 227, 161), ChartColor.FromRgb(250, 179, 135)
    };
    private static readonly ChartColor[] DefaultFills = {
        ChartColor.FromArgb(60, 79, 195, 247), ChartColor.FromArgb(60, 243, 139, 168),
        ChartColor.FromArgb(60, 166, 227, 161), ChartColor.FromArgb(60, 250, 179, 135)
    };

    /// <summary>
    /// Colours are picked from the count at the time of adding, so the fifth dataset (idx 4) reuses
    /// the first colours. The values array is kept by reference, so later edits to it appear on the
    /// next draw.
    /// </summary>
    public void AddDataset(double[] values, ChartColor? stroke = null, ChartColor? fill = null, string? label = null)
    {
        int idx = _datasets.Count;
        _datasets.Add((values, stroke ?? DefaultStrokes[idx % DefaultStrokes.Length],
                       fill ?? DefaultFills[idx % DefaultFills.Length], label));
    }

    public IReadOnlyList<(double[] values, ChartColor stroke, ChartColor fill, string? label)> Datasets => _datasets;

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (_datasets.Count == 0) return;
        // Only the first dataset sets the axis count. Fewer than three axes cannot form a polygon,
        // so nothing is drawn, not even the grid.
        int axisCount = _datasets[0].values.Length;
        if (axisCount < 3) return;

        Rect r = passData.SeriesRect;
        double cx = r.X + r.Width / 2;
        double cy = r.Y + r.Height / 2;
        double plotRadius = Math.Min(r.Width, r.Height) / 2 * 0.85;

        // Zero or negative MaxValue scales from the largest absolute value across all datasets, so
        // if that value is 8 it reaches the rim. Negative values plot on the opposite side of the
        // centre.
        double maxV = MaxValue;
        if (maxV <= 0)
        {
            foreach (var ds in _datasets)
                foreach (double v in ds.values)
                    maxV = Math.Max(maxV, Math.Abs(v));
            if (maxV == 0) maxV = 1;
        }

        double angleStep = 2 * Math.PI / axisCount;

        DrawGrid(commands, cx, cy, plotRadius, axisCount, angleStep);

        if (CategoryLabels != null)
        {
            // Labels are centred 15 units beyond the rim on their axis; labels past axisCount are
            // ignored, and axes without one stay unlabelled.
            for (int i = 0; i < axisCount && i < CategoryLabels.Length; i++)
            {
                double angle = -Math.PI / 2 + i * angleStep;
                double lx = cx + (plotRadius + 15) * Math.Cos(angle);
                double ly = cy + (plotRadius + 15) * Math.Sin(angle);
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(lx, ly), Text = CategoryLabels[i], TextAlignment = TextAlignment.Center, FontSize = LabelFontSize, StrokeColor = LabelColor });
            }
        }

        foreach (var (values, stroke, fill, _) in _datasets)
        {
            // A shorter dataset's outline closes straight from its last value back to the first,
            // so it does not reach the remaining axes.
            int count = Math.Min(values.Length, axisCount);
            var pts = new Vec2[count + 1];
            for (int i = 0; i < count; i++)
            {
                double angle = -Math.PI / 2 + i * angleStep;
                double radius = values[i] / maxV * plotRadius;
                pts[i] = new Vec2(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle));
            }
            pts[count] = pts[0];

            if (fill.A > 0)
            {
                var fillPts = new Vec2[count];
                Array.Copy(pts, fillPts, count);
                commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = fillPts, FillColor = fill });
            }
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = pts, PointCount = count + 1, StrokeColor = stroke, StrokeThickness = StrokeThickness });
        }
    }

    /// <summary>
    /// Rings are polygons with one corner per axis rather than circles; for example, 5 axes and 4
    /// rings give pentagons at 25, 50, 75 and 100% of plotRadius. A RadialGridCount of zero or less
    /// draws no rings, but the spokes are always drawn.
    /// </summary>
    private void DrawGrid(RenderCommandList commands, double cx, double cy, double plotRadius, int axisCount, double angleStep)
    {
        for (int i = 1; i <= RadialGridCount; i++)
        {
            double r = plotRadius * i / RadialGridCount;
            var pts = new Vec2[axisCount + 1];
            for (int j = 0; j < axisCount; j++)
            {
                double angle = -Math.PI / 2 + j * angleStep;
                pts[j] = new Vec2(cx + r * Math.Cos(angle), cy + r * Math.Sin(angle));
            }
            pts[axisCount] = pts[0];
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = pts, PointCount = axisCount + 1, StrokeColor = GridColor, StrokeThickness = 0.5f });
        }
        for (int i = 0; i < axisCount; i++)
        {
            double angle = -Math.PI / 2 + i * angleStep;
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx, cy), P2 = new Vec2(cx + plotRadius * Math.Cos(angle), cy + plotRadius * Math.Sin(angle)), StrokeColor = GridColor, StrokeThickness = 0.5f });
        }
    }
}
