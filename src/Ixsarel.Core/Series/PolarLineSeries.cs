/*
 * Plots DataSeries as a polar curve, with X values as angles and Y values as radii. OnDraw centres
 * the plot in the series rect and scales radii so that MaxRadius, or the largest absolute radius
 * when none is set, reaches 90% of half the smaller side. It then draws rings and spokes through
 * DrawGrid, followed by an optional filled polygon and the outline polyline. Angle 0 points right,
 * and positive angles turn counter-clockwise on screen because the sine term is subtracted from
 * the centre's y.
 */
using System;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

public sealed class PolarLineSeries : IRenderableSeries
{
    public Ixsarel.Data.Series.IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);
    public ChartColor Fill { get; set; } = ChartColor.FromArgb(60, 79, 195, 247);
    public double StrokeThickness { get; set; } = 1.5f;
    public bool IsDegrees { get; set; } = true;
    public bool ClosePath { get; set; } = true;
    public int GridLineCount { get; set; } = 12;
    public int RadialGridCount { get; set; } = 4;
    public ChartColor GridColor { get; set; } = ChartColor.FromArgb(60, 200, 200, 200);
    /// <summary>
    /// Zero or negative means the scale comes from the data.
    /// </summary>
    public double MaxRadius { get; set; }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries == null || DataSeries.Count < 2) return;
        var angles = DataSeries.XValues;
        var radii = DataSeries.YValues;
        int n = DataSeries.Count;

        Rect r = passData.SeriesRect;
        double cx = r.X + r.Width / 2;
        double cy = r.Y + r.Height / 2;
        double plotRadius = Math.Min(r.Width, r.Height) / 2 * 0.9;

        double maxR = MaxRadius;
        if (maxR <= 0)
        {
            maxR = 0;
            // Absolute values are used, so a negative radius still counts toward the scale; it
            // plots on the opposite side of the centre because cos and sin are multiplied by a
            // negative number. All-zero radii fall back to 1 so the division below is defined.
            for (int i = 0; i < n; i++) maxR = Math.Max(maxR, Math.Abs(radii[i]));
            if (maxR == 0) maxR = 1;
        }

        DrawGrid(commands, cx, cy, plotRadius, maxR);

        // When closing, the first point is repeated at the end so the outline returns to its
        // start; the fill receives only the n distinct points.
        int count = ClosePath ? n + 1 : n;
        var pts = new Vec2[count];
        for (int i = 0; i < n; i++)
        {
            double angleRad = IsDegrees ? angles[i] * Math.PI / 180.0 : angles[i];
            double radius = radii[i] / maxR * plotRadius;
            pts[i] = new Vec2(cx + radius * Math.Cos(angleRad), cy - radius * Math.Sin(angleRad));
        }
        if (ClosePath) pts[n] = pts[0];

        // Open paths and fully transparent fills skip the polygon.
        if (Fill.A > 0 && ClosePath)
        {
            var fillPts = new Vec2[n];
            Array.Copy(pts, fillPts, n);
            commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = fillPts, FillColor = Fill });
        }

        commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = pts, PointCount = count, StrokeColor = Stroke, StrokeThickness = StrokeThickness });
    }

    /// <summary>
    /// Rings sit at equal fractions of plotRadius, so 4 rings fall at 25, 50, 75 and 100%. Spokes
    /// start at angle 0 (pointing right) and are spaced 360/GridLineCount degrees apart, so 12
    /// spokes are 30° apart. A count of zero or less skips that part.
    /// </summary>
    private void DrawGrid(RenderCommandList commands, double cx, double cy, double plotRadius, double maxR)
    {
        if (RadialGridCount > 0)
        {
            for (int i = 1; i <= RadialGridCount; i++)
            {
                double r = plotRadius * i / RadialGridCount;
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawEllipse, Bounds = new Rect(cx - r, cy - r, r * 2, r * 2), StrokeColor = GridColor, StrokeThickness = 0.5f });
            }
        }
        if (GridLineCount > 0)
        {
            for (int i = 0; i < GridLineCount; i++)
            {
                double angle = 2 * Math.PI * i / GridLineCount;
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(cx, cy), P2 = new Vec2(cx + plotRadius * Math.Cos(angle), cy - plotRadius * Math.Sin(angle)), StrokeColor = GridColor, StrokeThickness = 0.5f });
            }
        }
    }
}
