/*
 * Renders each axis-bound series through a ChartSurface and checks its output from two sides: the
 * exported JSON command list and the decoded PNG. Render takes the rectangle of the first PushClip
 * command as the plot, and the commands between that PushClip and the first PopClip as the series'
 * own drawing. Extent turns each such command into corner or vertex points, and AssertInside
 * checks them against that rectangle. Further theories check how registered axes take their ranges
 * from each series' rules, keep bar-like series inside on a category axis, and pin down digital
 * band and candlestick geometry.
 */
using System.Text.Json;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Core.Styling;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

public class AxisSeriesTests
{
    /// <summary>
    /// Key is the colour under test: it is counted in the PNG and set as each series' main stroke
    /// or fill. Other is a clearly different colour for the second stacked layer or the bearish
    /// body, so it stays outside Key's 24-step tolerance.
    /// </summary>
    static readonly ChartColor Key = ChartColor.FromRgb(220, 20, 60);
    static readonly ChartColor Other = ChartColor.FromRgb(30, 90, 200);
    /// <summary>
    /// Six shared points; Stacked cuts them to four for mountain series.
    /// </summary>
    static readonly double[] Xs = [0, 1, 2, 3, 4, 5];
    static readonly double[] Ys = [2, 5, 3, 8, 6, 4];

    static Ixsarel.Data.Series.XyDataSeries Xy(double[] x, double[] y) => DataSeriesFactory.CreateXySeries(x, y);

    /// <summary>Each axis-bound series with small data; Key is a colour it draws opaque.</summary>
    static (IRenderableSeries Series, string Type) Build(string name) => name switch
    {
        "FastLine" => (new FastLineRenderableSeries { DataSeries = Xy(Xs, Ys), Stroke = Key, StrokeThickness = 3 }, "DrawPolyline"),
        "Mountain" => (new MountainRenderableSeries { DataSeries = Xy([0, 1, 2, 3, 4], [2, 5, 3, 8, 6]), Stroke = Key, StrokeThickness = 3 }, "FillPolygon"),
        "FastColumn" => (new FastColumnRenderableSeries { DataSeries = Xy(Xs, Ys), Fill = Key }, "FillRect"),
        "FastCandlestick" => (new FastCandlestickRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateOhlcSeries(Xs, [10, 12, 11, 13, 15, 14], [13, 13, 14, 16, 16, 17],
                [9, 10, 10, 12, 13, 13], [12, 11, 13, 15, 14, 16]),
            BullishFill = Key, BullishStroke = Key,
        }, "FillRect"),
        "XyScatter" => (new XyScatterRenderableSeries { DataSeries = Xy(Xs, Ys), Marker = new MarkerStyle { Fill = Key, Size = 10 } }, "FillEllipse"),
        "Bubble" => (new BubbleRenderableSeries { DataSeries = Xy(Xs, Ys), Sizes = [1, 2, 5, 3, 2, 1], MaxBubbleSize = 25, Fill = Key }, "FillEllipse"),
        "BoxPlotPrecomputed" => (new BoxPlotRenderableSeries
        {
            XPositions = [1, 2, 3], Minimums = [2, 3, 1], Q1Values = [4, 5, 3], Medians = [5, 6, 4],
            Q3Values = [6, 8, 6], Maximums = [8, 9, 7], Fill = Key,
        }, "FillRect"),
        "BoxPlotRaw" => (new BoxPlotRenderableSeries
        {
            RawData = [[4, 5, 5, 6, 7, 8], [2, 3, 3, 4, 5, 12], [6, 7, 7, 8, 9, 9]], Fill = Key,
        }, "FillRect"),
        "ErrorBar" => (new ErrorBarRenderableSeries { DataSeries = Xy(Xs, Ys), ErrorY = [1, 1, 0.5, 2, 1, 1], Stroke = Key, StrokeThickness = 3 }, "DrawLine"),
        "Fan" => (Fan(), "FillPolygon"),
        "Gantt" => (new GanttRenderableSeries { Categories = [0, 1, 2], Starts = [0, 2, 5], Ends = [3, 6, 9], Fill = Key }, "FillRect"),
        "Impulse" => (new ImpulseRenderableSeries { DataSeries = Xy(Xs, [-2, 3, 5, -1, 4, 2]), Stroke = Key, StrokeThickness = 3 }, "DrawLine"),
        "StackedColumn" => (Stacked(new StackedColumnRenderableSeries(), false), "FillRect"),
        "StackedBar" => (Stacked(new StackedBarRenderableSeries(), false), "FillRect"),
        "StackedMountain" => (Stacked(new StackedMountainRenderableSeries(), false), "FillPolygon"),
        "StackedMountain100" => (Stacked(new StackedMountainRenderableSeries(), true), "FillPolygon"),
        "DigitalLine" => (new DigitalLineRenderableSeries { DataSeries = Xy([0, 1, 2, 3], [0, 1, 1, 0]), Stroke = Key, StrokeThickness = 3 }, "DrawPolyline"),
        "DigitalMountain" => (new DigitalMountainRenderableSeries { DataSeries = Xy([0, 1, 2], [1, 3, 2]), Stroke = Key, StrokeThickness = 3 }, "FillPolygon"),
        "DigitalBand" => (new DigitalBandRenderableSeries
        {
            DataSeries = Xy([0, 1, 2, 3], [1, 1, 0, 1]), LowerSeries = Xy([0, 1, 2, 3], [0, 0, 0, 0]), Stroke = Key, StrokeThickness = 3,
        }, "FillPolygon"),
        _ => throw new ArgumentException(name),
    };

    /// <summary>
    /// Builds a fan with a Key centre line of thickness 3 and two bands at 0.5 and 0.25; the Fan
    /// entry in Build expects a FillPolygon among its commands.
    /// </summary>
    static FanRenderableSeries Fan()
    {
        var fan = new FanRenderableSeries { DataSeries = Xy([0, 1, 2, 3], [2, 6, 4, 8]), CenterStroke = Key, CenterThickness = 3 };
        fan.AddBand(0.5);
        fan.AddBand(0.25);
        return fan;
    }

    /// <summary>
    /// Adds two layers, a and b, to the given stacked series and returns the same instance. Column
    /// and bar layers fill a with Key and b with Other. Mountain layers are stroked the other way
    /// round: a with Other and b with Key.
    /// </summary>
    static IRenderableSeries Stacked(IRenderableSeries s, bool hundred)
    {
        var mountain = s is StackedMountainRenderableSeries;
        // Mountain series get four x positions and the others get all six.
        double[] x = mountain ? [0, 1, 2, 3] : Xs;
        // The six-value literals are sliced to x.Length, so each layer has one y per x; for a
        // mountain, a becomes 2, 3, 1, 4.
        Ixsarel.Data.Series.XyDataSeries a = Xy(x, new double[] { 2, 3, 1, 4, 2, 3 }[..x.Length]),
            b = Xy(x, new double[] { 1, 2, 3, 1, 3, 2 }[..x.Length]);
        switch (s)
        {
            case StackedColumnRenderableSeries c: c.AddLayer(a, Key); c.AddLayer(b, Other); break;
            case StackedBarRenderableSeries r: r.AddLayer(a, Key); r.AddLayer(b, Other); break;
            case StackedMountainRenderableSeries m:
                // hundred switches the mountain to 100 % stacking; this is what separates
                // StackedMountain from StackedMountain100.
                m.IsStacked100 = hundred;
                m.AddLayer(a, stroke: Other); m.AddLayer(b, stroke: Key); break;
        }
        return s;
    }

    /// <summary>Renders PNG and JSON; returns the series' commands (those inside the clip) and the plot rect.</summary>
    static (SKBitmap Png, List<JsonElement> Commands, Rect Plot) Render(ChartSurface surface)
    {
        // The caller owns the decoded bitmap and disposes it.
        var png = SKBitmap.Decode(surface.RenderToBytes());
        var all = JsonDocument.Parse(surface.ExportToJson()).RootElement.EnumerateArray().ToList();
        // FindIndex returns -1 when a command is missing, so a render without a PushClip makes
        // all[push] throw instead of yielding a plot.
        int push = all.FindIndex(c => Type(c) == "PushClip"), pop = all.FindIndex(c => Type(c) == "PopClip");
        var clip = all[push];
        // The clip rectangle's x, y, width and height are taken as the plot area that every series
        // point must stay inside.
        var plot = new Rect(D(clip, "x"), D(clip, "y"), D(clip, "width"), D(clip, "height"));
        // Takes only the commands strictly between the clip push and pop; for example, push at 3
        // and pop at 9 give the five commands at 4 to 8.
        return (png, all.GetRange(push + 1, pop - push - 1), plot);
    }

    static string? Type(JsonElement c) => c.GetProperty("type").GetString();
    /// <summary>
    /// GetProperty throws when the property is absent, so a command missing a field fails the
    /// calling assertion outright.
    /// </summary>
    static double D(JsonElement c, string name) => c.GetProperty(name).GetDouble();

    /// <summary>
    /// Yields the points that bound one drawing command: both ends of a line, two opposite corners
    /// of a rectangle, the corners of an ellipse's bounding box, or every vertex of a polyline or
    /// polygon.
    /// </summary>
    static IEnumerable<(double X, double Y)> Extent(JsonElement c)
    {
        switch (Type(c))
        {
            case "DrawLine":
                yield return (D(c, "x1"), D(c, "y1"));
                yield return (D(c, "x2"), D(c, "y2"));
                break;
            case "FillRect" or "DrawRect":
                yield return (D(c, "x"), D(c, "y"));
                yield return (D(c, "x") + D(c, "width"), D(c, "y") + D(c, "height"));
                break;
            case "FillEllipse" or "DrawEllipse":
                // The ellipse's box runs from centre minus radius to centre plus radius; cx 100
                // with rx 5 spans x 95 to 105.
                yield return (D(c, "cx") - D(c, "rx"), D(c, "cy") - D(c, "ry"));
                yield return (D(c, "cx") + D(c, "rx"), D(c, "cy") + D(c, "ry"));
                break;
            case "DrawPolyline" or "DrawPolygon" or "FillPolygon":
                var p = c.GetProperty("points").EnumerateArray().Select(e => e.GetDouble()).ToArray();
                // The points array is flat, as x0, y0, x1, y1 and so on, so it is read in pairs.
                for (int i = 0; i < p.Length; i += 2) yield return (p[i], p[i + 1]);
                break;
            default:
                // Any other command type throws, so a series command this switch cannot measure
                // fails the theory instead of escaping the inside check.
                throw new InvalidOperationException($"unexpected series command {Type(c)}");
        }
    }

    /// <summary>Every point lies inside the plot, give or take a pixel.</summary>
    static void AssertInside(IEnumerable<(double X, double Y)> points, Rect plot)
    {
        foreach (var (x, y) in points)
        {
            // One pixel of slack on each side; a plot at X 50 with Width 300 accepts x from 49 to
            // 351.
            Assert.InRange(x, plot.X - 1, plot.Right + 1);
            Assert.InRange(y, plot.Y - 1, plot.Bottom + 1);
        }
    }

    /// <summary>
    /// Counts pixels in r, whose edges are cut to whole numbers, whose summed absolute RGB
    /// difference from c is at most tol. For example, (230, 25, 60) against Key (220, 20, 60)
    /// differs by 15 and is counted.
    /// </summary>
    static int CountPixels(SKBitmap png, Rect r, ChartColor c, int tol = 24)
    {
        int n = 0;
        for (int y = (int)r.Y; y < (int)r.Bottom; y++)
            for (int x = (int)r.X; x < (int)r.Right; x++)
            {
                var p = png.GetPixel(x, y);
                if (Math.Abs(p.Red - c.R) + Math.Abs(p.Green - c.G) + Math.Abs(p.Blue - c.B) <= tol) n++;
            }
        return n;
    }

    [Theory]
    [InlineData("FastLine")] [InlineData("Mountain")] [InlineData("FastColumn")] [InlineData("FastCandlestick")]
    [InlineData("XyScatter")] [InlineData("Bubble")] [InlineData("BoxPlotPrecomputed")] [InlineData("BoxPlotRaw")]
    [InlineData("ErrorBar")] [InlineData("Fan")] [InlineData("Gantt")] [InlineData("Impulse")]
    [InlineData("StackedColumn")] [InlineData("StackedBar")] [InlineData("StackedMountain")] [InlineData("StackedMountain100")]
    [InlineData("DigitalLine")] [InlineData("DigitalMountain")] [InlineData("DigitalBand")]
    public void Series_RendersThroughChartSurface_InsidePlotAndInItsColour(string name)
    {
        var (series, type) = Build(name);
        // No axes are added here, so the series draws on whatever axes the surface sets up itself.
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        surface.AddSeries(series);
        var (png, commands, plot) = Render(surface);
        using var _ = png;

        // The series must emit at least one command of the type Build paired with it.
        Assert.Contains(commands, c => Type(c) == type);
        AssertInside(commands.SelectMany(Extent), plot);
        // At least 20 pixels inside the plot must be close to Key, so the series is actually
        // visible in its own colour.
        Assert.True(CountPixels(png, plot, Key) >= 20, $"{name}: too few pixels of its colour");
    }

    [Theory]
    // Stacked sums (column, and bar with the value axis horizontal): per-position totals 3, -3, 4 and the zero baseline;
    // bar-like categories are padded by half their pitch.
    [InlineData("StackedColumnSums", -0.5, 2.5, -3, 4)]
    [InlineData("StackedBarSums", -3, 4, -0.5, 2.5)]
    [InlineData("StackedMountain100", 0, 2, 0, 100)]
    // Box positions: half a unit around XPositions (pre-computed) or around indices 0..n-1 (raw data).
    [InlineData("BoxPlotPrecomputed", 0.5, 3.5, 1, 9)]
    [InlineData("BoxPlotRaw", -0.5, 2.5, 2, 12)]
    // Gantt: X from earliest start to latest end, Y rows padded half a unit.
    [InlineData("Gantt", 0, 9, -0.5, 2.5)]
    // Column baseline is always inside the Y range; equal values and baseline get half a unit either side.
    [InlineData("ColumnBaseline", -0.5, 2.5, 0, 7)]
    [InlineData("ColumnFlat", -0.5, 2.5, 1.5, 2.5)]
    // Error bars widen Y: asymmetric High/Low win over ErrorY; ErrorY is symmetric.
    [InlineData("ErrorHighLow", 0, 1, 7, 21)]
    [InlineData("ErrorY", 0, 1, 5, 21)]
    public void ChartSurface_SetsAxisRangesFromTheSeriesRules(string name, double x0, double x1, double y0, double y1)
    {
        // Three shared x positions, used by both the stacked layers and the column and error-bar
        // cases.
        double[] x3 = [0, 1, 2];
        IRenderableSeries s = name switch
        {
            "StackedColumnSums" => new StackedColumnRenderableSeries(),
            "StackedBarSums" => new StackedBarRenderableSeries(),
            "StackedMountain100" => new StackedMountainRenderableSeries { IsStacked100 = true },
            "BoxPlotPrecomputed" or "BoxPlotRaw" or "Gantt" => Build(name).Series,
            "ColumnBaseline" => new FastColumnRenderableSeries { DataSeries = Xy(x3, [3, 5, 7]) },
            "ColumnFlat" => new FastColumnRenderableSeries { DataSeries = Xy(x3, [2, 2, 2]), Baseline = 2 },
            "ErrorHighLow" => new ErrorBarRenderableSeries { DataSeries = Xy([0, 1], [10, 20]), ErrorHigh = [2, 1], ErrorLow = [3, 4], ErrorY = [9, 9] },
            "ErrorY" => new ErrorBarRenderableSeries { DataSeries = Xy([0, 1], [10, 20]), ErrorY = [5, 1] },
            _ => throw new ArgumentException(name),
        };
        // For stacked column and bar, a + b per position gives 1 + 2 = 3, 2 - 5 = -3 and 3 + 1 =
        // 4. With the zero baseline included, the expected value range is -3 to 4.
        Ixsarel.Data.Series.XyDataSeries a = Xy(x3, [1, 2, 3]), b = Xy(x3, [2, -5, 1]);
        if (s is StackedColumnRenderableSeries sc) { sc.AddLayer(a); sc.AddLayer(b); }
        if (s is StackedBarRenderableSeries sb) { sb.AddLayer(a); sb.AddLayer(b); }
        // The mountain's second layer is all positive (2, 5, 1); under IsStacked100 the summed top
        // of each position is scaled to 100, giving 0 to 100.
        if (s is StackedMountainRenderableSeries sm) { sm.AddLayer(a); sm.AddLayer(Xy(x3, [2, 5, 1])); }

        // The series set no axis ids, so the theory counts on these ids being the ones a series
        // binds to when XAxisId and YAxisId are left unset.
        var xAxis = new NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom };
        var yAxis = new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left };
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        surface.AddAxis(xAxis);
        surface.AddAxis(yAxis);
        surface.AddSeries(s);
        // The export is run only for its side effect: after it, both axes hold the visible ranges
        // the surface took from the series.
        surface.ExportToJson();

        // Registered axes pad the data range by their GrowByFraction (0.05 by default).
        static (double, double) R(DoubleRange r) => (Math.Round(r.Min, 9), Math.Round(r.Max, 9));
        // The expected data range is padded the same way before comparing; for example, Gantt x 0
        // to 9 grows by 0.45 each side to -0.45 to 9.45. Rounding to 9 decimals absorbs
        // floating-point noise.
        Assert.Equal(R(new DoubleRange(x0, x1).GrowBy(0.05)), R(xAxis.VisibleRange));
        // As a worked case, ErrorHighLow gives y from 10 - 3 = 7 to 20 + 1 = 21, and ErrorY[0] = 9
        // plays no part.
        Assert.Equal(R(new DoubleRange(y0, y1).GrowBy(0.05)), R(yAxis.VisibleRange));
    }

    [Theory]
    [InlineData("FastColumn")] [InlineData("StackedColumn")] [InlineData("StackedBar")] [InlineData("FastCandlestick")]
    public void BarLikeSeries_OnRegisteredAxes_KeepTheirOuterBarsInsideThePlot(string name)
    {
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        // Five category labels; the FastColumn case takes the first five points so that each bar
        // has a label.
        var categories = new CategoryAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom };
        categories.SetLabels(["Mon", "Tue", "Wed", "Thu", "Fri"]);
        surface.AddAxis(categories);
        surface.AddAxis(new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left });
        surface.AddSeries(name == "FastColumn"
            ? new FastColumnRenderableSeries { DataSeries = Xy(Xs[..5], Ys[..5]), Fill = Key }
            : Build(name).Series);
        var (png, commands, plot) = Render(surface);
        using var _ = png;

        // Only the FillRect bars are checked, so strokes or other commands of these series do not
        // count here.
        var bars = commands.Where(c => Type(c) == "FillRect").ToList();
        Assert.NotEmpty(bars);
        // Each bar's two corners, including those of the first and last bar, must lie within a
        // pixel of the plot.
        AssertInside(bars.SelectMany(Extent), plot);
    }

    [Fact]
    public void DigitalBand_WithUpperAndLowerSeries_SpansThePlotOnBothSignals()
    {
        double[] x = [0, 1, 2, 3, 4, 5, 6, 7, 8, 9];
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        // Ten samples on both signals; the upper and lower series differ at most samples, so the
        // band has height almost everywhere.
        surface.AddSeries(new DigitalBandRenderableSeries
        {
            UpperSeries = Xy(x, [1, 1, 0, 1, 1, 0, 0, 1, 1, 1]), LowerSeries = Xy(x, [0, 0, 0, 0, 1, 0, 0, 0, 0, 0]),
        });
        var (png, commands, plot) = Render(surface);
        using var _ = png;

        // The band's outline polylines supply every point checked below.
        var points = commands.Where(c => Type(c) == "DrawPolyline").SelectMany(Extent).ToList();
        AssertInside(points, plot);
        // One step edge a sample, none pressed onto the plot edge; 10 % padding each side leaves
        // the data 1/1.2 of the plot on both axes.
        var edges = points.Select(p => Math.Round(p.X, 6)).Distinct().Order().ToList();
        // The step at each sample is vertical, so both of its points share one x after rounding;
        // ten samples therefore give ten distinct x values.
        Assert.Equal(10, edges.Count);
        Assert.True(edges[^1] - edges[0] > 0.8 * plot.Width);
        // The y span of the outline shows that both the high and low levels are drawn, not
        // squeezed together.
        Assert.True(points.Max(p => p.Y) - points.Min(p => p.Y) > 0.8 * plot.Height);
    }

    [Fact]
    public void Candlestick_UpBodyInBullishColour_DownBodyInBearish_SpanningOpenToClose()
    {
        var yAxis = new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left };
        using var surface = new ChartSurface { Width = 300, Height = 300 };
        surface.AddAxis(new NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom });
        surface.AddAxis(yAxis);
        // Bar 0 rises 10 -> 16, bar 1 falls 16 -> 11.
        surface.AddSeries(new FastCandlestickRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateOhlcSeries([0, 1], [10, 16], [17, 18], [8, 9], [16, 11]),
            BullishFill = Key, BearishFill = Other,
        });
        var (png, commands, plot) = Render(surface);
        using var _ = png;
        // Maps y with the axis' final visible range over the plot rectangle, so the expected body
        // edges can be computed independently of the series.
        var y = new CoordinateCalculator(yAxis.VisibleRange, plot.Y, plot.Height, isVertical: true);

        var bodies = commands.Where(c => Type(c) == "FillRect").ToList();
        // Two bars give exactly two FillRect commands, the bodies.
        Assert.Equal(2, bodies.Count);
        foreach (var (body, open, close, colour) in new[] { (bodies[0], 10.0, 16.0, Key), (bodies[1], 16.0, 11.0, Other) })
        {
            // Larger values lie at smaller pixel y, so the body's top is the higher of open and
            // close; for bar 0 the top is 16 and the bottom is 10.
            Assert.Equal(y.GetCoordinate(Math.Max(open, close)), D(body, "y"), 6);
            Assert.Equal(y.GetCoordinate(Math.Min(open, close)), D(body, "y") + D(body, "height"), 6);
            // Samples the pixel at the body's centre, which must match the bullish or bearish fill
            // exactly in RGB.
            var p = png.GetPixel((int)(D(body, "x") + D(body, "width") / 2), (int)(D(body, "y") + D(body, "height") / 2));
            Assert.Equal((colour.R, colour.G, colour.B), (p.Red, p.Green, p.Blue));
        }
    }
}
