/*
 * Turns a data series into pixel-space points and adds one DrawPolyline render command for each
 * draw call. OnDraw needs at least two points and a coordinate calculator for both axis ids,
 * scales the stroke alpha by Opacity, then takes either the straight-line or the spline path. The
 * straight path maps whole X and Y spans in bulk into rented double buffers, which are returned in
 * a finally block. The spline path samples a Catmull-Rom curve between neighbouring points in data
 * space and maps each sample to pixels. Point arrays rented for the command are handed to it and
 * are not returned here.
 */
using System;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// High-performance line chart implementation with SIMD coordinate transformation
/// and zero-allocation rendering via pooling.
/// </summary>
public sealed class FastLineRenderableSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string SeriesName { get; set; } = string.Empty;
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(0x4F, 0xC3, 0xF7);
    public double StrokeThickness { get; set; } = 1.5;
    public double Opacity { get; set; } = 1.0;
    public DashStyle DashStyle { get; set; }
    public bool IsSplineEnabled { get; set; }
    public int SplineSegments { get; set; } = 16;

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries is null || DataSeries.Count < 2)
        {
            return;
        }

        // If either axis id has no registered calculator, the series silently draws nothing.
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
        {
            return;
        }

        var xValues = DataSeries.XValues;
        var yValues = DataSeries.YValues;
        var count = DataSeries.Count;

        // Apply opacity to stroke
        var effectiveStroke = Stroke;
        if (Opacity < 1.0)
        {
            // Only alpha changes; for example A = 255 and Opacity = 0.5 give (byte)127.5 = 127.
            // The clamp turns a negative opacity into alpha 0, and values of 1 or more skip this
            // branch.
            effectiveStroke = ChartColor.FromArgb(
                (byte)(Stroke.A * System.Math.Clamp(Opacity, 0, 1)),
                Stroke.R, Stroke.G, Stroke.B);
        }

        // Draw spline or polyline
        if (IsSplineEnabled && count >= 2)
        {
            DrawSpline(commands, xValues, yValues, count, xCalc, yCalc, effectiveStroke);
        }
        else
        {
            DrawPolyline(commands, xValues, yValues, count, xCalc, yCalc, effectiveStroke);
        }
    }

    private void DrawPolyline(
        RenderCommandList commands,
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int count,
        CoordinateCalculator xCalc,
        CoordinateCalculator yCalc,
        ChartColor stroke)
    {
        // Rent temporary buffers
        var tempX = PointArrayPool.RentDoubles(count);
        var tempY = PointArrayPool.RentDoubles(count);

        try
        {
            // SIMD transform to pixel coordinates
            SimdCoordinateTransform.TransformCoordinates(xs, tempX.AsSpan(0, count), xCalc);
            // Rented buffers can be longer than count, so both destination spans are sliced to
            // exactly count elements.
            SimdCoordinateTransform.TransformCoordinates(ys, tempY.AsSpan(0, count), yCalc);

            // Build point array
            var points = PointArrayPool.RentPoints(count);
            for (var i = 0; i < count; i++)
            {
                points[i] = new Vec2(tempX[i], tempY[i]);
            }

            // The rented points array may hold stale entries past count, so PointCount marks how
            // many are valid.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawPolyline,
                Points = points,
                PointCount = count,
                StrokeColor = stroke,
                StrokeThickness = StrokeThickness,
                DashStyle = DashStyle
            });
        }
        finally
        {
            // The temporary buffers go back to the pool even if a transform throws.
            PointArrayPool.ReturnDoubles(tempX);
            PointArrayPool.ReturnDoubles(tempY);
        }
    }

    private void DrawSpline(
        RenderCommandList commands,
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int count,
        CoordinateCalculator xCalc,
        CoordinateCalculator yCalc,
        ChartColor stroke)
    {
        // A SplineSegments of zero or less is raised to 2, which keeps the division by segments
        // below well defined.
        var segments = System.Math.Max(SplineSegments, 2);
        // Each of the count - 1 intervals emits segments samples, plus one final point; for
        // example count = 4 and segments = 16 give 3 * 16 + 1 = 49.
        var totalLength = (count - 1) * segments + 1;
        var points = PointArrayPool.RentPoints(totalLength);
        var pointIndex = 0;

        for (var i = 0; i < count - 1; i++)
        {
            // Neighbour indices are clamped at the ends, so the first interval reuses p1 as p0 and
            // the last reuses p2 as p3.
            var x0 = xs[System.Math.Max(i - 1, 0)];
            var x1 = xs[i];
            var x2 = xs[i + 1];
            var x3 = xs[System.Math.Min(i + 2, count - 1)];
            var y0 = ys[System.Math.Max(i - 1, 0)];
            var y1 = ys[i];
            var y2 = ys[i + 1];
            var y3 = ys[System.Math.Min(i + 2, count - 1)];

            for (var s = 0; s < segments; s++)
            {
                // t runs from 0 up to (segments - 1) / segments and never reaches 1, because the
                // next interval starts at that point.
                var t = (double)s / segments;
                var px = CatmullRom(x0, x1, x2, x3, t);
                var py = CatmullRom(y0, y1, y2, y3, t);
                // The curve is interpolated in data space and each sample is mapped afterwards,
                // whereas the polyline path maps only the raw points.
                var xCoord = xCalc.GetCoordinate(px);
                var yCoord = yCalc.GetCoordinate(py);
                points[pointIndex++] = new Vec2(xCoord, yCoord);
            }
        }

        // Final point
        var lastX = xCalc.GetCoordinate(xs[count - 1]);
        var lastY = yCalc.GetCoordinate(ys[count - 1]);
        points[pointIndex++] = new Vec2(lastX, lastY);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawPolyline,
            Points = points,
            PointCount = pointIndex,
            StrokeColor = stroke,
            StrokeThickness = StrokeThickness,
            DashStyle = DashStyle
        });
    }

    /// <summary>
    /// Uniform Catmull-Rom evaluation gives p1 at t = 0 and p2 at t = 1, so the curve passes
    /// through every data point.
    /// </summary>
    private static double CatmullRom(double p0, double p1, double p2, double p3, double t)
    {
        var t2 = t * t;
        var t3 = t2 * t;
        return 0.5 * (
            2.0 * p1 +
            (-p0 + p2) * t +
            (2.0 * p0 - 5.0 * p1 + 4.0 * p2 - p3) * t2 +
            (-p0 + 3.0 * p1 - 3.0 * p2 + p3) * t3
        );
    }
}
