/*
 * Checks the chart's output formats and also supplies the fixture and JSON-reading helpers that
 * ChartSurfaceDecorationTests imports statically. Most tests render a small red line chart, read
 * ExportToJson's command array and take the plot rectangle from its first command. They then
 * compare PNG or JPEG pixels, or exported coordinates, with values worked out from that rectangle.
 * Tooltip JSON and per-axis range fitting are checked by reading that document's properties
 * directly.
 */
using System.Text.Json;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

/// <summary>ChartSurface's outputs (PNG, JPEG, command JSON, tooltip JSON).</summary>
public class ChartSurfaceOutputTests
{
    /// <summary>
    /// A pure red stroke matches both IsRed and the "#FF0000" hex string the assertions compare
    /// against.
    /// </summary>
    internal static readonly ChartColor Red = ChartColor.FromRgb(255, 0, 0);

    /// <summary>A red line through (0,0), (5,5), (10,10) on the default axes (both -1..11).</summary>
    internal static ChartSurface LineChart(int w = 400, int h = 300)
    {
        var s = new ChartSurface { Width = w, Height = h };
        s.AddSeries(new FastLineRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateXySeries([0, 5, 10], [0, 5, 10]), Stroke = Red, StrokeThickness = 3
        });
        return s;
    }

    /// <summary>
    /// Zero width and height are passed straight to ExportToJson; tests that expect the surface's
    /// own size call this with the defaults.
    /// </summary>
    internal static JsonElement[] Commands(ChartSurface s, int w = 0, int h = 0)
        => JsonDocument.Parse(s.ExportToJson(w, h)).RootElement.EnumerateArray().ToArray();
    internal static string Type(JsonElement c) => c.GetProperty("type").GetString()!;
    internal static double D(JsonElement c, string name) => c.GetProperty(name).GetDouble();
    /// <summary>
    /// Returns null when the property is absent, so colour comparisons against commands without a
    /// stroke or fill simply fail to match; D throws instead.
    /// </summary>
    internal static string? S(JsonElement c, string name) => c.TryGetProperty(name, out var v) ? v.GetString() : null;
    /// <summary>
    /// Upper-case RGB without alpha, the form the exported commands use: (255, 0, 0) gives
    /// "#FF0000".
    /// </summary>
    internal static string Hex(ChartColor c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";

    /// <summary>The pipeline's first command fills the plot rectangle.</summary>
    internal static (double X, double Y, double W, double H) Plot(JsonElement[] cmds)
    {
        Assert.Equal("FillRect", Type(cmds[0]));
        return (D(cmds[0], "x"), D(cmds[0], "y"), D(cmds[0], "width"), D(cmds[0], "height"));
    }

    internal static bool IsRed(SKColor c) => c.Red > 200 && c.Green < 80 && c.Blue < 80;

    /// <summary>True when some pixel within 2 px of (x, y) matches.</summary>
    internal static bool Near(SKBitmap b, double x, double y, Func<SKColor, bool> match)
    {
        // The 5 × 5 window absorbs rounding and stroke width. Nothing checks bounds, so callers
        // must stay at least 2 px inside the bitmap.
        for (int dy = -2; dy <= 2; dy++)
            for (int dx = -2; dx <= 2; dx++)
                if (match(b.GetPixel((int)x + dx, (int)y + dy))) return true;
        return false;
    }

    [Fact]
    public void Png_FileAndBytes_AreTheSameImage_AtTheOverrideSize()
    {
        using var s = LineChart();
        var path = Path.Combine(Path.GetTempPath(), $"ixsarel-{Guid.NewGuid():N}.png");
        try
        {
            // The file and the byte output must match byte for byte at the same override size.
            s.RenderToFile(path, 320, 200);
            var file = File.ReadAllBytes(path);
            Assert.Equal(s.RenderToBytes(320, 200), file);

            using var bmp = SKBitmap.Decode(file);
            Assert.Equal((320, 200), (bmp.Width, bmp.Height));
            // (5,5) is the middle of both axes, so the line crosses the plot centre.
            var p = Plot(Commands(s, 320, 200));
            Assert.True(Near(bmp, p.X + p.W / 2, p.Y + p.H / 2, IsRed));
            // The frame corner shows the white default background.
            Assert.Equal(SKColors.White, bmp.GetPixel(1, 1));

            // Without an override the surface's own 400 × 300 still applies, so the earlier
            // override did not change it.
            using var dflt = SKBitmap.Decode(s.RenderToBytes());
            Assert.Equal((400, 300), (dflt.Width, dflt.Height));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Jpeg_FileAndBytes_AreTheSameImage_AtTheGivenQualityAndSize()
    {
        using var s = LineChart();
        var path = Path.Combine(Path.GetTempPath(), $"ixsarel-{Guid.NewGuid():N}.jpg");
        try
        {
            s.RenderToJpeg(path, 95, 320, 200);
            var file = File.ReadAllBytes(path);
            Assert.Equal(s.RenderToJpegBytes(95, 320, 200), file);
            // A JPEG stream starts with the FF D8 FF marker bytes.
            Assert.Equal([0xFF, 0xD8, 0xFF], file[..3]);
            // Lower quality must give a smaller encoding of the same image.
            Assert.True(s.RenderToJpegBytes(10, 320, 200).Length < file.Length);

            using var bmp = SKBitmap.Decode(file);
            Assert.Equal((320, 200), (bmp.Width, bmp.Height));
            var p = Plot(Commands(s, 320, 200));
            Assert.True(Near(bmp, p.X + p.W / 2, p.Y + p.H / 2, IsRed));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void ExportToJson_GivesCommandsAtTheOverrideSize_CullsFarOffScreen_AndReplacesNaN()
    {
        using var s = LineChart();
        var gone = ChartColor.FromRgb(1, 2, 3);
        var nan = ChartColor.FromRgb(4, 5, 6);
        // Pixel-coordinate annotations: a line and a text far off-screen, a line starting at NaN,
        // a text just past the right edge.
        s.AddAnnotation(new AnnotationConfig { Type = "line", UseDataCoordinates = false, X1 = -200, Y1 = 10, X2 = -60, Y2 = 20, StrokeColor = gone });
        s.AddAnnotation(new AnnotationConfig { Type = "text", UseDataCoordinates = false, X1 = 50, Y1 = 900, Text = "gone" });
        s.AddAnnotation(new AnnotationConfig { Type = "line", UseDataCoordinates = false, X1 = double.NaN, Y1 = 40, X2 = 100, Y2 = 40, StrokeColor = nan });
        s.AddAnnotation(new AnnotationConfig { Type = "text", UseDataCoordinates = false, X1 = 530, Y1 = 50, Text = "edge" });

        // The export size is 500 × 250 while the surface is 400 × 300, so every expected position
        // below derives from 500 and 250.
        var json = s.ExportToJson(500, 250);
        Assert.DoesNotContain("NaN", json);
        var cmds = JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
        var p = Plot(cmds);
        // Right margin 3, bottom margin 15 for the X tick labels.
        Assert.Equal((497.0, 235.0), (p.X + p.W, p.Y + p.H));

        var line = cmds.Single(c => Type(c) == "DrawPolyline");
        Assert.Equal("#FF0000", S(line, "stroke"));
        var pts = line.GetProperty("points").EnumerateArray().Select(e => e.GetDouble()).ToArray();
        // Six values are three x, y pairs. On -1..11, x = 0 sits (0 + 1)/12 along the width, and y
        // = 0 sits 11/12 down the height because Y is inverted.
        Assert.Equal(6, pts.Length);
        Assert.Equal(p.X + p.W / 12, pts[0], 6);
        Assert.Equal(p.Y + p.H * 11 / 12, pts[1], 6);
        Assert.Equal(p.X + p.W * 11 / 12, pts[4], 6);

        // The line spanning -200..-60 and the text at y = 900 are dropped entirely.
        Assert.DoesNotContain(cmds, c => S(c, "stroke") == Hex(gone) || S(c, "text") == "gone");
        var nanLine = cmds.Single(c => S(c, "stroke") == Hex(nan));
        // The NaN start is expected as 0, and the text placed at 530 is expected at 500, the
        // export width.
        Assert.Equal((0.0, 40.0, 100.0), (D(nanLine, "x1"), D(nanLine, "y1"), D(nanLine, "x2")));
        Assert.Equal(500, D(cmds.Single(c => S(c, "text") == "edge"), "x1"));
    }

    [Fact]
    public void ExportTooltipDataJson_GivesAxesSizeAndOneEntryPerSeriesWithData()
    {
        using var s = new ChartSurface();
        s.AddSeries(new FastLineRenderableSeries { DataSeries = DataSeriesFactory.CreateXySeries([0, 10], [2, 4]), Stroke = Red });
        // This series has no data and must produce no tooltip entry.
        s.AddSeries(new FastLineRenderableSeries());
        s.AddSeries(new FastCandlestickRenderableSeries
        {
            DataSeries = DataSeriesFactory.CreateOhlcSeries([1, 2], [5, 6], [8, 9], [1, 2], [6, 5])
        });
        // Labels are matched by series position, so this one names only the first series.
        s.SeriesLabels.Add("price");

        var root = JsonDocument.Parse(s.ExportTooltipDataJson(640, 480)).RootElement;
        Assert.Equal((640, 480), (root.GetProperty("chartWidth").GetInt32(), root.GetProperty("chartHeight").GetInt32()));
        // X 0..10 and Y 1..9 (the candles' lows and highs), each grown by 5 %.
        var x = root.GetProperty("axes").GetProperty("DefaultXAxis");
        var y = root.GetProperty("axes").GetProperty("DefaultYAxis");
        // X spans 0..10, padded by 0.5 on each side. Y spans 1..9 from the candles' lows and
        // highs; 5 % of 8 is 0.4, giving 0.6..9.4.
        Assert.Equal((-0.5, 10.5, true), (D(x, "min"), D(x, "max"), x.GetProperty("horizontal").GetBoolean()));
        Assert.Equal(0.6, D(y, "min"), 9);
        Assert.Equal(9.4, D(y, "max"), 9);
        Assert.False(y.GetProperty("horizontal").GetBoolean());

        var series = root.GetProperty("series").EnumerateArray().ToArray();
        Assert.Equal(2, series.Length);
        Assert.Equal(("price", "#FF0000", "line"), (S(series[0], "name"), S(series[0], "color"), S(series[0], "type")));
        Assert.Equal(("DefaultXAxis", "DefaultYAxis"), (S(series[0], "xAxisId"), S(series[0], "yAxisId")));
        var pt = series[0].GetProperty("points")[1];
        Assert.Equal((10.0, 4.0), (D(pt, "x"), D(pt, "y")));
        // The data-less series is skipped but keeps its place: the candles are "Series 3".
        Assert.Equal(("Series 3", "#26A65B", "candlestick"), (S(series[1], "name"), S(series[1], "color"), S(series[1], "type")));
        var bar = series[1].GetProperty("points")[1];
        Assert.Equal((2.0, 6.0, 9.0, 2.0, 5.0), (D(bar, "x"), D(bar, "o"), D(bar, "h"), D(bar, "l"), D(bar, "c")));
        // Candle points carry o, h, l, c and no y.
        Assert.False(bar.TryGetProperty("y", out _));
    }

    [Fact]
    public void Axes_ById_NamedAndDefault_EachFitTheirOwnSeries()
    {
        using var s = new ChartSurface { Width = 400, Height = 300 };
        var blue = ChartColor.FromRgb(0, 0, 255);
        s.AddAxis(new NumericAxis { Id = "right", Alignment = AxisAlignment.Right });
        // This series is plotted against the right axis with values 0..1000; the red one names no
        // axis.
        s.AddSeries(new FastLineRenderableSeries { DataSeries = DataSeriesFactory.CreateXySeries([0, 10], [0, 1000]), YAxisId = "right", Stroke = blue });
        // Names no axis: a default X (shared) and a default left Y axis are created for it.
        s.AddSeries(new FastLineRenderableSeries { DataSeries = DataSeriesFactory.CreateXySeries([0, 10], [0, 10]), Stroke = Red });

        var cmds = Commands(s);
        var p = Plot(cmds);
        foreach (var color in new[] { blue, Red })
        {
            var pts = cmds.Single(c => Type(c) == "DrawPolyline" && S(c, "stroke") == Hex(color))
                .GetProperty("points").EnumerateArray().Select(e => e.GetDouble()).ToArray();
            // Each Y axis is its own series grown by the axis' 5 % on both sides.
            Assert.Equal(p.Y + p.H * 10.5 / 11, pts[1], 6);
            Assert.Equal(p.Y + p.H * 0.5 / 11, pts[3], 6);
        }
        var ticks = cmds.Where(c => Type(c) == "DrawText" && D(c, "fontSize") == 10).ToArray();
        // Left-axis labels are right-aligned 2 px left of the plot, right-axis labels start 2 px
        // right of it, and X labels are centred 4 px below it.
        Assert.Contains(ticks, c => D(c, "x1") == p.X - 2 && S(c, "textAlign") == "right");
        Assert.Contains(ticks, c => D(c, "x1") == p.X + p.W + 2 && S(c, "text") == "1000");
        Assert.Contains(ticks, c => D(c, "y1") == p.Y + p.H + 4 && S(c, "textAlign") == "center");

        var axes = JsonDocument.Parse(s.ExportTooltipDataJson()).RootElement.GetProperty("axes");
        Assert.False(axes.GetProperty("right").GetProperty("horizontal").GetBoolean());
        // The right axis spans 0..1000 padded by 50 at the top.
        Assert.Equal(1050, D(axes.GetProperty("right"), "max"), 6);
        Assert.True(axes.TryGetProperty("DefaultYAxis", out _));
    }
}
