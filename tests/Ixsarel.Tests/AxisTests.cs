/*
 * Checks the tick and label providers directly: nice numeric steps with a clean zero, logarithmic
 * decades and minor ticks, date-time units chosen by span, category ticks thinned to a budget, and
 * cursor decimals. AxisCore is then exercised on its own for auto-ranging and for linear and
 * logarithmic coordinate calculators. Last, each axis kind is placed on a ChartSurface with
 * magenta scatter markers. The tick label positions are read back from the exported DrawText
 * commands, and the marker colour must appear at those coordinates in the rendered bitmap.
 */
using System.Text.Json;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Axes.Labels;
using Ixsarel.Core.Axes.Ticks;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Data.Series;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

public class AxisTests
{
    // ---------------- Tick providers, called directly ----------------

    [Theory]
    [InlineData(0, 97, 10, 0, 10, 10, "0")]        // raw step 9.7 rounds up to 10
    [InlineData(-5, 105, 10, 0, 20, 6, "0")]       // 0..100 auto-ranged: Min just below 0 gave "-0"
    [InlineData(-1, 1, 10, -1, 0.2, 11, "0.0")]    // repeated addition gave a -5.55e-17 tick, "-0.0"
    [InlineData(-0.03, 0.07, 5, -0.02, 0.02, 5, "0.00")]
    public void NumericTickProvider_NiceSteps_AndZeroReadsZero(double min, double max, int maxTicks,
        double first, double step, int count, string zeroLabel)
    {
        var ticks = new NumericTickProvider().GetTicks(new DoubleRange(min, max), maxTicks);

        // Count, first value and a constant step together fix the whole tick sequence, for example
        // 0, 10, ..., 90 for the first row.
        Assert.Equal(count, ticks.Count);
        Assert.Equal(first, ticks[0].DataValue, 9);
        for (int i = 1; i < ticks.Count; i++)
            Assert.Equal(step, ticks[i].DataValue - ticks[i - 1].DataValue, 9);
        // Exactly one tick may lie within half a step of zero, and it must be exactly 0.0, not a
        // tiny leftover from summing steps.
        var zero = Assert.Single(ticks, t => Math.Abs(t.DataValue) < step / 2);
        Assert.Equal(0.0, zero.DataValue);
        Assert.Equal(zeroLabel, zero.Label);
        // Trimming trailing zeros and dots reduces any negative-zero label to "-"; for example
        // "-0.0" becomes "-".
        Assert.DoesNotContain(ticks, t => t.Label.TrimEnd('0', '.') == "-"); // "-0", "-0.0" ...
    }

    [Theory]
    [InlineData(1, 1000, 10, new double[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 })] // room: 2x, 5x minors
    [InlineData(1, 1000, 6, new double[] { 1, 10, 100, 1000 })]                          // decades only
    [InlineData(0.05, 30, 6, new double[] { 0.1, 1, 10 })]
    [InlineData(0, 1000, 10, new double[0])]                                                // Min <= 0: none
    public void LogarithmicTickProvider_GivesDecades_AndMinorsWhenRoomAllows(double min, double max, int maxTicks, double[] expected)
    {
        var ticks = new LogarithmicTickProvider().GetTicks(new DoubleRange(min, max), maxTicks);

        // Compares with a relative tolerance of 1e-9 times the expected value, so 1000 may be off
        // by about 1e-6.
        Assert.Equal(expected, ticks.Select(t => t.DataValue).ToArray(), (a, b) => Math.Abs(a - b) < 1e-9 * b);
        // A tick is major exactly when it is a whole power of ten; 100 gives log10 = 2 and is
        // major, while 200 gives 2.301 and is minor.
        Assert.All(ticks, t => Assert.Equal(Math.Log10(t.DataValue) % 1 == 0, t.IsMajor));
        if (max == 1000 && min == 1)
            Assert.Equal(["1", "10", "100", 1000.0.ToString("N0")], ticks.Where(t => t.IsMajor).Select(t => t.Label));
    }

    [Theory]
    [InlineData("2024-03-05 10:02", "2024-03-05 10:12", "minute", 11, "10:02")]
    [InlineData("2024-03-05", "2024-03-15", "day", 11, "Mar 05")]
    [InlineData("2024-01-15", "2024-11-10", "month", 10, "2024 Feb")]
    public void DateTimeTickProvider_ChoosesUnitBySpan(string from, string to, string unit, int count, string firstLabel)
    {
        // Date-time axes work in OLE Automation dates, where one unit is one day.
        var range = new DoubleRange(DateTime.Parse(from).ToOADate(), DateTime.Parse(to).ToOADate());
        var ticks = new DateTimeTickProvider().GetTicks(range, 10);

        Assert.Equal(count, ticks.Count);
        Assert.Equal(firstLabel, ticks[0].Label);
        var times = ticks.Select(t => DateTime.FromOADate(t.DataValue)).ToList();
        for (int i = 1; i < times.Count; i++)
        {
            var prev = times[i - 1];
            // Each tick must come exactly one unit after the previous one, within 10 ms.
            var expected = unit switch
            {
                "minute" => prev.AddMinutes(1),
                "day" => prev.AddDays(1),
                _ => prev.AddMonths(1),
            };
            Assert.True(Math.Abs((times[i] - expected).TotalSeconds) < 0.01, $"{times[i]:O} after {prev:O}");
        }
        // Month ticks sit on the first day of a month, which is why a span starting on 15 January
        // begins at "2024 Feb".
        if (unit == "month") Assert.All(times, t => Assert.Equal(1, t.Day));
    }

    [Fact]
    public void CategoryAxis_SetLabels_TicksAtIndices_ThinnedToBudget()
    {
        // -0.5 to 3.5 covers indices 0 to 3 with half a category of room at each end.
        var axis = new CategoryAxis { VisibleRange = new DoubleRange(-0.5, 3.5) };
        axis.SetLabels(["Q1", "Q2", "Q3", "Q4"]);
        var ticks = axis.CalculateTicks();
        Assert.Equal([0.0, 1, 2, 3], ticks.Select(t => t.DataValue));
        Assert.Equal(["Q1", "Q2", "Q3", "Q4"], ticks.Select(t => t.Label));

        // 25 categories with a budget of 10: every second one, 13 ticks.
        axis.SetLabels(Enumerable.Range(0, 25).Select(i => $"c{i}"));
        axis.VisibleRange = new DoubleRange(0, 24);
        // 25 labels with a budget of 10 keep every second index, 0, 2, ..., 24, which gives 13
        // ticks.
        ticks = axis.CalculateTicks(10);
        Assert.Equal(13, ticks.Count);
        Assert.Equal(["c0", "c2", "c24"], new[] { ticks[0].Label, ticks[1].Label, ticks[12].Label });
    }

    [Theory]
    [InlineData(2, "1234.57", "1234.5678")]
    [InlineData(0, "1235", "1234.57")]
    public void NumericLabelProvider_CursorShowsTwoMoreDecimals(int decimals, string label, string cursor)
    {
        // The cursor label uses DecimalPlaces + 2 digits: 2 gives four decimals and 0 gives two.
        var p = new NumericLabelProvider { DecimalPlaces = decimals };
        Assert.Equal(label, p.FormatLabel(1234.5678));
        Assert.Equal(cursor, p.FormatCursorLabel(1234.5678));
    }

    // ---------------- AxisCore: ranges and calculators ----------------

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AutoRange_PadsVisibleRange_UnlessExplicit(bool isExplicit)
    {
        // The empty series is included to show that it leaves both data ranges unchanged.
        IDataSeries[] series =
        [
            DataSeriesFactory.CreateXySeries([0, 5, 10], [20, 100, 0]),
            DataSeriesFactory.CreateXySeries([], []),
            DataSeriesFactory.CreateXySeries([-2, 4], [50, 60]),
        ];
        var y = new NumericAxis { Alignment = AxisAlignment.Left, HasExplicitVisibleRange = isExplicit };
        var x = new NumericAxis { Alignment = AxisAlignment.Bottom };
        y.VisibleRange = new DoubleRange(20, 30);
        // Counts VisibleRangeChanged events; an explicit range must not raise one.
        int changes = 0;
        y.VisibleRangeChanged += (_, _) => changes++;

        y.AutoRange(series);
        x.AutoRange(series);

        // The y values from all series (20, 100, 0, 50, 60) span 0 to 100; the x values (0, 5, 10,
        // -2, 4) span -2 to 10.
        Assert.Equal((0.0, 100.0), (y.DataRange.Min, y.DataRange.Max));
        // Without an explicit range, 5 % padding of the 100 span adds 5 each side; with one, the
        // preset 20 to 30 stays.
        Assert.Equal(isExplicit ? (20.0, 30.0) : (-5.0, 105.0), (y.VisibleRange.Min, y.VisibleRange.Max));
        Assert.Equal(isExplicit ? 0 : 1, changes);
        Assert.Equal((-2.0, 10.0), (x.DataRange.Min, x.DataRange.Max));
        // The x span of 12 is padded by 0.6 each side.
        Assert.Equal((-2.6, 10.6), (Math.Round(x.VisibleRange.Min, 9), Math.Round(x.VisibleRange.Max, 9)));
    }

    [Fact]
    public void CoordinateCalculators_LinearAndLog_ThroughAxisCore()
    {
        // 0 to 100 over 200 px gives 2 px per unit; on a vertical axis 0 maps to offset + size - 0
        // = 200.
        AxisCore lin = new NumericAxis { Alignment = AxisAlignment.Left, VisibleRange = new(0, 100), ViewportSize = 200 };
        Assert.Equal(200, lin.CreateCoordinateCalculator().GetCoordinate(0), 9);
        // With offset 30, the value 50 maps to 30 + 200 - 100 = 130.
        Assert.Equal(130, lin.CreateCoordinateCalculator(30).GetCoordinate(50), 9);

        // Called through AxisCore, as ChartSurface does: decades stand 100 px apart from the offset.
        AxisCore log = new LogarithmicAxis { Alignment = AxisAlignment.Bottom, VisibleRange = new(1, 1000), ViewportSize = 300 };
        var calc = log.CreateCoordinateCalculator(40);
        // Three decades over 300 px give 100 px each, so 1, 10, 100 and 1000 land at 40, 140, 240
        // and 340.
        Assert.Equal([40.0, 140, 240, 340], new[] { 1.0, 10, 100, 1000 }.Select(v => Math.Round(calc.GetCoordinate(v), 9)));
        // Without an offset, log10(10) = 1 decade gives 100 px.
        Assert.Equal(100, log.CreateCoordinateCalculator().GetCoordinate(10), 9);
    }

    // ---------------- Axes on a ChartSurface ----------------

    private static readonly ChartColor MarkerColor = ChartColor.FromRgb(200, 0, 200);

    /// <summary>
    /// Puts the axes at the bottom and left under the ids "x" and "y" and plots the points as
    /// magenta markers of size 8. It returns the parsed commands and the decoded bitmap, which the
    /// caller disposes.
    /// </summary>
    private static (JsonElement[] Commands, SKBitmap Bitmap) Render(AxisCore xAxis, AxisCore yAxis, double[] xs, double[] ys)
    {
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        xAxis.Id = "x"; xAxis.Alignment = AxisAlignment.Bottom;
        yAxis.Id = "y"; yAxis.Alignment = AxisAlignment.Left;
        surface.AddAxis(xAxis);
        surface.AddAxis(yAxis);
        surface.AddSeries(new XyScatterRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateXySeries(xs, ys), XAxisId = "x", YAxisId = "y",
            Marker = new() { Fill = MarkerColor, Size = 8 }
        });
        var commands = JsonDocument.Parse(surface.ExportToJson()).RootElement.EnumerateArray().ToArray();
        return (commands, SKBitmap.Decode(surface.RenderToBytes()));
    }

    private static double Num(JsonElement e, string name) => e.GetProperty(name).GetDouble();

    // The tick coordinate of each label: x of bottom labels, y + 5 of left labels (anchor raised by 5).
    private static Dictionary<string, double> TickCoords(JsonElement[] cmds, bool vertical)
    {
        var texts = cmds.Where(c => c.GetProperty("type").GetString() == "DrawText").ToArray();
        // The left axis labels form the leftmost column of text and the bottom labels the lowest
        // row, so only the texts on that edge are kept.
        double edge = vertical ? texts.Min(t => Num(t, "x1")) : texts.Max(t => Num(t, "y1"));
        return texts.Where(t => Num(t, vertical ? "x1" : "y1") == edge)
                    .ToDictionary(t => t.GetProperty("text").GetString()!, t => vertical ? Num(t, "y1") + 5 : Num(t, "x1"));
    }

    private static void AssertMarker(SKBitmap bmp, double x, double y)
    {
        var c = bmp.GetPixel((int)x, (int)y);
        // Loose bounds accept shades near MarkerColor (200, 0, 200), such as the marker's
        // anti-aliased pixels.
        Assert.True(c.Red > 170 && c.Green < 60 && c.Blue > 170, $"marker colour at ({x:F1},{y:F1}) was {c}");
    }

    public static TheoryData<string> AxisKinds => new() { "numeric", "datetime", "category", "log" };

    [Theory]
    [MemberData(nameof(AxisKinds))]
    public void EachAxisKind_OnChartSurface_PutsPointsOnTheirTickLabels(string kind)
    {
        // March 5 as an OA date; the three points lie two days apart.
        double d0 = new DateTime(2024, 3, 5).ToOADate();
        (AxisCore axis, double[] xs, string[] labels) = kind switch
        {
            "numeric" => ((AxisCore)new NumericAxis(), new double[] { 0, 40, 100 }, new[] { "0", "40", "100" }),
            "datetime" => (new DateTimeAxis(), [d0, d0 + 2, d0 + 4], ["Mar 05 00:00", "Mar 07 00:00", "Mar 09 00:00"]),
            "category" => (new CategoryAxis(), [0, 1, 2], ["A", "B", "C"]),
            _ => (new LogarithmicAxis(), [1, 10, 100], ["1", "10", "100"]),
        };
        // A category axis needs its labels, which are placed at indices 0 to 2 to match the x
        // values.
        if (axis is CategoryAxis cat) cat.SetLabels(["A", "B", "C"]);

        // The y values 0, 10 and 20 are expected to appear as y labels, which is why marker i is
        // looked up at label i * 10.
        var (cmds, bmp) = Render(axis, new NumericAxis(), xs, [0, 10, 20]);
        using (bmp)
        {
            var ticks = TickCoords(cmds, vertical: false);
            var y = TickCoords(cmds, vertical: true);
            // No axis kind may print a negative zero label.
            Assert.DoesNotContain(ticks.Keys.Concat(y.Keys), l => l.TrimEnd('0', '.') == "-");
            for (int i = 0; i < 3; i++)
                AssertMarker(bmp, ticks[labels[i]], y[$"{i * 10}"]);
            if (kind == "log") // decades evenly spaced
                Assert.Equal(ticks["10"] - ticks["1"], ticks["100"] - ticks["10"], 6);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LogarithmicYAxis_OnChartSurface_DecadesEvenlySpacedWithPointsOnThem(bool explicitRange)
    {
        var yAxis = new LogarithmicAxis();
        // Runs once with an explicit 0.5 to 2000 range and once auto-ranged; decade spacing must
        // hold either way.
        if (explicitRange)
        {
            yAxis.VisibleRange = new DoubleRange(0.5, 2000);
            yAxis.HasExplicitVisibleRange = true;
        }

        var (cmds, bmp) = Render(new NumericAxis(), yAxis, [0, 10, 20, 30], [1, 10, 100, 1000]);
        using (bmp)
        {
            var ticks = TickCoords(cmds, vertical: true);
            var x = TickCoords(cmds, vertical: false);
            // The 1000 label is formatted with "N0" for the same reason as in the provider theory:
            // it follows the current culture.
            string[] decades = ["1", "10", "100", 1000.0.ToString("N0")];
            // Larger values stand higher, at smaller pixel y, so the 1 label lies below the 10
            // label and the gap is positive.
            double gap = ticks["1"] - ticks["10"];
            Assert.True(gap > 40, $"decade gap {gap}");
            for (int i = 0; i < 4; i++)
            {
                // Decade i lies i gaps above the 1 label, and the marker for value 10^i sits on
                // it.
                Assert.Equal(ticks["1"] - i * gap, ticks[decades[i]], 6);
                AssertMarker(bmp, x[$"{i * 10}"], ticks[decades[i]]);
            }
        }
    }
}
