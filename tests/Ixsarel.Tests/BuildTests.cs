/*
 * Checks the chart pipeline end to end and its coordinate math. A line chart is rendered, decoded
 * back into a bitmap and its red pixels located, while the coordinate calculator, range type and
 * SIMD transform are checked against hand-worked numbers.
 */
using Ixsarel.Core.Axes;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

public class BuildTests
{
    [Fact]
    public void ExampleLineChart_RendersLineWhereDataPutsIt()
    {
        // The example's chart: y peaks at x = 3 on a 0..6 range.
        double[] xs = [0, 1, 2, 3, 4, 5, 6];
        double[] ys = [1, 2, 4, 9, 4, 2, 1];
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        surface.AddAxis(new NumericAxis { Id = "x", Alignment = AxisAlignment.Bottom });
        surface.AddAxis(new NumericAxis { Id = "y", Alignment = AxisAlignment.Left });
        var line = new FastLineRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateXySeries(xs, ys), XAxisId = "x", YAxisId = "y",
            Stroke = ChartColor.FromRgb(255, 0, 0), StrokeThickness = 3
        };
        surface.AddSeries(line);

        using var bitmap = SKBitmap.Decode(surface.RenderToBytes());
        Assert.Equal((400, 300), (bitmap.Width, bitmap.Height));

        var red = new List<(int X, int Y)>();
        for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
            {
                var c = bitmap.GetPixel(x, y);
                // Near-pure red only: white background and grey pixels have high green and blue,
                // so they are rejected.
                if (c.Red > 200 && c.Green < 80 && c.Blue < 80) red.Add((x, y));
            }
        Assert.NotEmpty(red);
        // The topmost line pixel lies at the peak: mid-width, in the top part of the plot.
        var top = red.MinBy(p => p.Y);
        // x = 3 is halfway along 0..6, so on a 400 px wide surface the peak lands near x = 200;
        // the 170..230 window leaves room for margins and stroke width.
        Assert.InRange(top.X, 170, 230);
        Assert.InRange(top.Y, 0, 60);
        // The lowest ones lie at the ends.
        Assert.True(red.MaxBy(p => p.Y).X is < 100 or > 300);
    }

    [Fact]
    public void CoordinateCalculator_MapsHorizontalAndInvertsVertical()
    {
        var range = new DoubleRange(0, 10);
        // The asserted values trace as offset plus scaled length. Horizontally 5 maps to 50 + 5/10
        // × 200 = 150. Vertically the axis flips, so 0 maps to the bottom at 20 + 100 = 120 and 10
        // maps to the top at 20.
        var horizontal = new CoordinateCalculator(range, 50, 200, isVertical: false);
        var vertical = new CoordinateCalculator(range, 20, 100, isVertical: true);

        Assert.Equal(50, horizontal.GetCoordinate(0), 9);
        Assert.Equal(150, horizontal.GetCoordinate(5), 9);
        Assert.Equal(250, horizontal.GetCoordinate(10), 9);
        Assert.Equal(120, vertical.GetCoordinate(0), 9);
        Assert.Equal(20, vertical.GetCoordinate(10), 9);
    }

    [Fact]
    public void DoubleRange_IsValidOnlyWhenMaxExceedsMin_AndGrowByPadsEachSide()
    {
        Assert.False(DoubleRange.Empty.IsValid);
        // An inverted range and a zero-width range are both invalid, like Empty.
        Assert.False(new DoubleRange(double.MaxValue, double.MinValue).IsValid);
        Assert.False(new DoubleRange(3, 3).IsValid);
        Assert.True(new DoubleRange(2, 3).IsValid);

        // 5 % of the 100-wide span is added on each side: -5 to 105, so Diff is 110.
        var grown = new DoubleRange(0, 100).GrowBy(0.05);
        Assert.Equal((-5.0, 105.0), (grown.Min, grown.Max));
        Assert.Equal(110, grown.Diff);
    }

    [Fact]
    public void SimdTransform_EqualsGetCoordinate()
    {
        var calc = new CoordinateCalculator(new DoubleRange(-3, 7), 12, 345, isVertical: true);
        // 11 lies outside -3..7, so extrapolation must agree too; the comparison has no tolerance,
        // so the SIMD path must give bit-identical results.
        double[] src = [-3, -1.5, 0, 2.25, 7, 11];
        var dst = new double[src.Length];
        SimdCoordinateTransform.TransformCoordinates(src, dst, calc);
        for (int i = 0; i < src.Length; i++)
            Assert.Equal(calc.GetCoordinate(src[i]), dst[i]);
    }
}
