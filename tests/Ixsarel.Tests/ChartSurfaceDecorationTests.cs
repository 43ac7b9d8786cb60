/*
 * Checks ChartSurface decorations by reading its exported drawing commands as JSON, through the
 * helpers imported statically from ChartSurfaceOutputTests, then spot-checking pixels in the
 * rendered PNG. Expected positions are worked out from the plot rectangle that the first command
 * fills, plus fixed margins, offsets and font sizes, so changing any layout constant breaks these
 * tests. Each annotation and legend marker gets its own colour so its commands can be picked out
 * of the stream by stroke or fill.
 */
using System.Text.Json;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Primitives;
using Ixsarel.Python;
using Ixsarel.Theming;
using SkiaSharp;
using static Ixsarel.Tests.ChartSurfaceOutputTests;

namespace Ixsarel.Tests;

/// <summary>ChartSurface's decorations: annotations, legend, titles and watermark, themes.</summary>
public class ChartSurfaceDecorationTests
{
    /// <summary>
    /// The red channel i × 25 keeps colours 1..8 distinct (25..200), so each annotation's commands
    /// can be found by colour alone.
    /// </summary>
    static ChartColor C(int i) => ChartColor.FromRgb((byte)(i * 25), 90, 200);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AddAnnotation_DrawsEveryTypeAtItsDataCoordinates(bool namedAxes)
    {
        using var s = LineChart();
        string xId = "DefaultXAxis", yId = "DefaultYAxis";
        // These bounds must equal the visible range of the default axes for LineChart's data; the
        // named-axes case instead sets 0..20 explicitly on both axes.
        double min = -1, max = 11;
        if (namedAxes)
        {
            (xId, yId, min, max) = ("t", "v", 0, 20);
            s.AddAxis(new NumericAxis { Id = "t", Alignment = AxisAlignment.Bottom, VisibleRange = new(0, 20), HasExplicitVisibleRange = true });
            s.AddAxis(new NumericAxis { Id = "v", Alignment = AxisAlignment.Left, VisibleRange = new(0, 20), HasExplicitVisibleRange = true });
        }
        var boxFill = ChartColor.FromRgb(0, 200, 0);
        var dotFill = ChartColor.FromRgb(200, 0, 200);
        AnnotationConfig[] all =
        [
            new() { Type = "hline", StrokeColor = C(1), Y1 = 5, Label = "H" },
            new() { Type = "vline", StrokeColor = C(2), X1 = 2, Label = "V" },
            new() { Type = "line", StrokeColor = C(3), X1 = 1, Y1 = 1, X2 = 4, Y2 = 6 },
            new() { Type = "box", StrokeColor = C(4), X1 = 6, Y1 = 8, X2 = 2, Y2 = 3, FillColor = boxFill },
            new() { Type = "text", StrokeColor = C(5), X1 = 3, Y1 = 4, Text = "T" },
            new() { Type = "circle", StrokeColor = C(6), X1 = 8.5, Y1 = 2, Size = 20, FillColor = dotFill },
            new() { Type = "arrow", StrokeColor = C(7), X1 = 1, Y1 = 1, X2 = 5, Y2 = 5 },
            new() { Type = "event_marker", StrokeColor = C(8), X1 = 7, Text = "E" },
        ];
        // Annotations name the axes they are plotted against, so in the named case they are mapped
        // through "t" and "v" rather than the defaults.
        foreach (var a in all) { a.XAxisId = xId; a.YAxisId = yId; s.AddAnnotation(a); }

        var cmds = Commands(s);
        var p = Plot(cmds);
        // Data-to-pixel mapping with Y inverted. On the default -1..11 range, y = 5 gives p.Y +
        // p.H − 6/12 × p.H, the vertical middle of the plot.
        double Px(double x) => p.X + (x - min) / (max - min) * p.W;
        double Py(double y) => p.Y + p.H - (y - min) / (max - min) * p.H;
        // Matches on stroke or fill and keeps stream order, so index 0 and 1 below rely on each
        // annotation emitting its line before its label.
        JsonElement[] By(int color) => cmds.Where(c => S(c, "stroke") == Hex(C(color)) || S(c, "fill") == Hex(C(color))).ToArray();
        void Line(JsonElement c, double x1, double y1, double x2, double y2)
        {
            Assert.Equal("DrawLine", Type(c));
            Assert.Equal(x1, D(c, "x1"), 6); Assert.Equal(y1, D(c, "y1"), 6);
            Assert.Equal(x2, D(c, "x2"), 6); Assert.Equal(y2, D(c, "y2"), 6);
        }
        void Text(JsonElement c, string text, double x1, double y1, string? align = null)
        {
            Assert.Equal(("DrawText", text, align), (Type(c), S(c, "text"), S(c, "textAlign")));
            Assert.Equal(x1, D(c, "x1"), 6); Assert.Equal(y1, D(c, "y1"), 6);
        }

        // hline across the plot; its label ends 4 px short of the line's right end.
        var h = By(1);
        Line(h[0], p.X, Py(5), p.X + p.W, Py(5));
        // The label is right-aligned and sits 12 + 2 = 14 px above the line.
        Text(h[1], "H", p.X + p.W - 4, Py(5) - 12 - 2, "right");
        var v = By(2);
        Line(v[0], Px(2), p.Y, Px(2), p.Y + p.H);
        Text(v[1], "V", Px(2) + 4, p.Y + 2);
        Line(By(3).Single(), Px(1), Py(1), Px(4), Py(6));
        // Box corners come in either order; fill then border over the same bounds.
        var box = cmds.Where(c => Type(c) is "FillRect" or "DrawRect" && (S(c, "fill") == Hex(boxFill) || S(c, "stroke") == Hex(C(4)))).ToArray();
        Assert.Equal(["FillRect", "DrawRect"], box.Select(Type));
        foreach (var b in box)
            Assert.Equal((Px(2), Py(8), Px(6) - Px(2), Py(3) - Py(8)), (D(b, "x"), D(b, "y"), D(b, "width"), D(b, "height")));
        Text(By(5).Single(), "T", Px(3), Py(4));
        var dot = cmds.Single(c => S(c, "fill") == Hex(dotFill));
        // Size is a diameter: 20 gives radius 10.
        Assert.Equal(("FillEllipse", 10.0), (Type(dot), D(dot, "rx")));
        Assert.Equal((Px(8.5), Py(2)), (D(dot, "cx"), D(dot, "cy")));
        // Arrow: the shaft, then two head strokes from its tip.
        var arrow = By(7);
        Assert.Equal(3, arrow.Length);
        Line(arrow[0], Px(1), Py(1), Px(5), Py(5));
        // Both head strokes start at the shaft's tip (5, 5).
        Assert.All(arrow[1..], c => Assert.Equal((Px(5), Py(5)), (D(c, "x1"), D(c, "y1"))));
        var e = By(8);
        Line(e[0], Px(7), p.Y, Px(7), p.Y + p.H);
        Text(e[1], "E", Px(7) + 4, p.Y + 2);

        using var bmp = SKBitmap.Decode(s.RenderToBytes());
        // (4, 5.5) lies inside the box's 2..6 by 3..8 span, so it must show the box fill; the dot
        // is sampled at its centre.
        Assert.Equal(new SKColor(0, 200, 0), bmp.GetPixel((int)Px(4), (int)Py(5.5)));
        Assert.Equal(new SKColor(200, 0, 200), bmp.GetPixel((int)Px(8.5), (int)Py(2)));
    }

    /// <summary>
    /// An unknown position string is expected to land top right, the same as top_right;
    /// right_center centres the box vertically.
    /// </summary>
    [Theory]
    [InlineData("top_left", "vertical", 'L', 'T')]
    [InlineData("top_right", "horizontal", 'R', 'T')]
    [InlineData("bottom_left", "horizontal", 'L', 'B')]
    [InlineData("bottom_right", "vertical", 'R', 'B')]
    [InlineData("top_center", "horizontal", 'C', 'T')]
    [InlineData("right_center", "vertical", 'R', 'M')]
    [InlineData("somewhere", "vertical", 'R', 'T')]
    public void SetLegend_PlacesTheBoxAtItsPosition_AndLaysEntriesOutByOrientation(string position, string orientation, char across, char down)
    {
        using var s = LineChart(400, 300);
        var bg = ChartColor.FromRgb(0, 0, 160);
        s.SetLegend(new LegendConfig
        {
            Position = position, Orientation = orientation, BackgroundColor = bg,
            Entries = [new() { Label = "one", Color = C(1) }, new() { Label = "two", Color = C(2), MarkerShape = "circle" },
                       new() { Label = "three", Color = C(3), MarkerShape = "square" }],
        });

        var cmds = Commands(s);
        var fill = cmds.Single(c => S(c, "fill") == Hex(bg));
        var (x, y, w, h) = (D(fill, "x"), D(fill, "y"), D(fill, "width"), D(fill, "height"));
        // Left and top edges keep a 12 px margin, right and bottom edges keep 12 px from the far
        // side, and centred boxes split the leftover space evenly.
        Assert.Equal(across switch { 'L' => 12, 'C' => (400 - w) / 2, _ => 400 - 12 - w }, x, 6);
        Assert.Equal(down switch { 'T' => 12, 'M' => (300 - h) / 2, _ => 300 - 12 - h }, y, 6);
        // The border is drawn over exactly the background's bounds.
        Assert.Contains(cmds, c => Type(c) == "DrawRect" && (D(c, "x"), D(c, "y"), D(c, "width"), D(c, "height")) == (x, y, w, h));
        // One marker per entry in its shape and colour.
        Assert.Equal(["DrawLine", "FillEllipse", "FillRect"], new[] { 1, 2, 3 }.Select(i => Type(cmds.Single(c => S(c, "stroke") == Hex(C(i)) || S(c, "fill") == Hex(C(i))))));

        // The markers checked above map to entries as follows: no shape gives a line, "circle" an
        // ellipse and "square" a rectangle. Each label lies inside the box horizontally.
        var labels = cmds.Where(c => S(c, "text") is "one" or "two" or "three").ToArray();
        Assert.Equal(3, labels.Length);
        Assert.All(labels, l => Assert.InRange(D(l, "x1"), x, x + w));
        if (orientation == "vertical")
        {
            Assert.Single(labels.Select(l => D(l, "x1")).Distinct());
            // Vertical rows step 11 + 4 = 15 px down per entry; horizontal entries share one
            // baseline and advance left to right.
            Assert.Equal(11 + 4, D(labels[1], "y1") - D(labels[0], "y1"), 6);
        }
        else
        {
            Assert.Single(labels.Select(l => D(l, "y1")).Distinct());
            Assert.True(D(labels[0], "x1") < D(labels[1], "x1") && D(labels[1], "x1") < D(labels[2], "x1"));
        }

        using var bmp = SKBitmap.Decode(s.RenderToBytes());
        // 4 px inside the left edge at mid-height the pixel must still show the legend background.
        Assert.Equal(new SKColor(0, 0, 160), bmp.GetPixel((int)x + 4, (int)(y + h / 2)));
    }

    [Fact]
    public void TitleSubtitleAndWatermark_AreCentred_AndTheTitlesReserveTheTopMargin()
    {
        // WatermarkOpacity = 1 makes the watermark pure title red, so the pixel scan below can
        // find it.
        using var s = new ChartSurface
        {
            Width = 400, Height = 300, Title = "Title", Subtitle = "Sub", Watermark = "MARK",
            TitleColor = ChartColor.FromRgb(255, 0, 0), WatermarkOpacity = 1,
        };

        var cmds = Commands(s);
        JsonElement T(string text) => cmds.Single(c => S(c, "text") == text);
        // The title is centred on x = 200, with y 10, size 18 and the title colour.
        Assert.Equal((200.0, 10.0, 18.0, "center", "#FF0000"), (D(T("Title"), "x1"), D(T("Title"), "y1"), D(T("Title"), "fontSize"), S(T("Title"), "textAlign"), S(T("Title"), "stroke")));
        // The subtitle sits 18 + 4 px below the title and is expected in grey whatever TitleColor
        // is.
        Assert.Equal((200.0, 10.0 + 18 + 4, "center", "#B4B4B4"), (D(T("Sub"), "x1"), D(T("Sub"), "y1"), S(T("Sub"), "textAlign"), S(T("Sub"), "stroke")));
        // The watermark takes the title colour at WatermarkOpacity.
        Assert.Equal((200.0, 150.0, 48.0, "center", "#FF0000"), (D(T("MARK"), "x1"), D(T("MARK"), "y1"), D(T("MARK"), "fontSize"), S(T("MARK"), "textAlign"), S(T("MARK"), "stroke")));
        // Title 18 + 8, subtitle 13 + 6, plus the 3 px margin.
        Assert.Equal(48, Plot(cmds).Y, 6);

        using var bmp = SKBitmap.Decode(s.RenderToBytes());
        // Rows 0..30 hold only the title and rows 60..300 hold the watermark at y = 150. In each
        // band the midpoint of the red extent must be within 4 px of 200.
        foreach (var (top, bottom) in new[] { (0, 30), (60, 300) })
        {
            var xs = new List<int>();
            for (int yy = top; yy < bottom; yy++)
                for (int xx = 0; xx < 400; xx++)
                    if (IsRed(bmp.GetPixel(xx, yy))) xs.Add(xx);
            Assert.NotEmpty(xs);
            Assert.InRange((xs.Min() + xs.Max()) / 2.0, 196, 204);
        }
    }

    [Theory]
    [InlineData("dark", "#0F1115", "#2A2E36", "#E6E6E6")]
    [InlineData("light", "#FFFFFF", "#E0E0E0", "#1A1A1A")]
    [InlineData(null, "#FFFFFF", "#DCDCDC", "#000000")]
    public void ApplyTheme_ColoursFrameTitlesAndPlot_AndBackgroundCssFollows(string? preset, string bg, string grid, string fg)
    {
        using var s = LineChart();
        s.Title = "T";
        if (preset != null) s.ApplyTheme(preset == "dark" ? ThemeEngine.DarkTheme : ThemeEngine.LightTheme);
        // Without a preset the background stays white.
        Assert.Equal(bg, s.BackgroundCss);

        var cmds = Commands(s);
        // The first command fills the plot rectangle and must use the background colour, so the
        // plot matches the frame.
        Assert.Equal(bg, S(cmds[0], "fill"));
        // Gridlines are told apart by their 0.5 stroke width and tick labels by font size 10.
        var gridlines = cmds.Where(c => Type(c) == "DrawLine" && D(c, "strokeWidth") == 0.5).ToArray();
        Assert.NotEmpty(gridlines);
        Assert.All(gridlines, c => Assert.Equal(grid, S(c, "stroke")));
        var ticks = cmds.Where(c => Type(c) == "DrawText" && D(c, "fontSize") == 10).ToArray();
        Assert.NotEmpty(ticks);
        Assert.All(ticks, c => Assert.Equal(fg, S(c, "stroke")));
        // Without a theme the title is expected in #E6E6E6 rather than the black tick colour; with
        // a theme it takes the theme's foreground.
        Assert.Equal(preset == null ? "#E6E6E6" : fg, S(cmds.Single(c => S(c, "text") == "T"), "stroke"));

        // Frame and plot show the background: a corner, and the middle of the bottom-right grid
        // cell, far from the rising line.
        double Mid(IEnumerable<double> v) { var l = v.Distinct().Order().TakeLast(2).ToArray(); return (l[0] + l[1]) / 2; }
        // The two largest distinct x positions bound the rightmost column; the two largest y
        // positions bound the lowest row, since screen y grows downward.
        double cx = Mid(gridlines.Where(c => D(c, "x1") == D(c, "x2")).Select(c => D(c, "x1")));
        double cy = Mid(gridlines.Where(c => D(c, "y1") == D(c, "y2")).Select(c => D(c, "y1")));
        var want = SKColor.Parse(bg);
        using var bmp = SKBitmap.Decode(s.RenderToBytes());
        // (1, 1) is in the frame corner outside the plot.
        Assert.Equal(want, bmp.GetPixel(1, 1));
        Assert.Equal(want, bmp.GetPixel((int)cx, (int)cy));
    }
}
