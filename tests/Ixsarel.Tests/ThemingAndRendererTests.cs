/*
 * Checks the theming and rendering layers directly, without a ChartSurface. The ThemeEngine tests
 * resolve tokens from preset and round-tripped themes, with override dictionaries and culture
 * switches, and the DpiScalingEngine tests check every scaling method against dpi / 96 times the
 * user factor. The SkiaRenderContext tests feed hand-built RenderCommandLists through Draw onto a
 * white bitmap and probe single pixels with Is. The JsonCommandExporter tests parse the exported
 * JSON and compare each command's fields, including the sanitised export that culls, clamps and
 * replaces non-finite values. InCulture wraps any step that must give the same result under a
 * comma-decimal culture.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Rendering.Skia;
using Ixsarel.Rendering.Web;
using Ixsarel.Theming;
using SkiaSharp;

namespace Ixsarel.Tests;

public class ThemingAndRendererTests
{
    /// <summary>
    /// Sets the current culture only while f runs and restores the old one in finally, even when f
    /// throws. f's result is returned, so callers can run assertions inside and return a dummy
    /// value.
    /// </summary>
    private static T InCulture<T>(string name, Func<T> f)
    {
        var old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try { return f(); }
        finally { CultureInfo.CurrentCulture = old; }
    }

    // ── ThemeEngine ─────────────────────────────────────────────

    [Fact]
    public void ThemeEngine_AppliesPresets_AndOverridesWinOverThemeTokens()
    {
        var engine = new ThemeEngine();
        // Before any ApplyTheme the engine resolves the dark palette.
        Assert.Equal(ThemeEngine.DarkTheme.Colors.Background, engine.ResolveToken("colors.background"));

        var light = ThemeEngine.LightTheme;
        // Assert.Same below shows that ApplyTheme keeps the given instance as ActiveTheme, not a
        // copy.
        engine.ApplyTheme(light);
        Assert.Same(light, engine.ActiveTheme);
        Assert.Equal(("light", "dark"), (light.Name, ThemeEngine.DarkTheme.Name));
        Assert.Equal(new ChartColor(255, 255, 255), engine.ResolveColor("colors.background"));
        Assert.Equal(new ChartColor(0x00, 0x78, 0xD4), engine.ResolveColor("colors.accent"));
        Assert.Equal("Segoe UI", engine.ResolveToken("typography.fontFamily"));
        Assert.Equal(12, engine.ResolveNumeric("typography.baseSize"));
        Assert.Equal(8, engine.ResolveNumeric("spacing.padding"));

        // An override for a key wins over the active theme even when its value is empty, while
        // keys absent from the dictionary still resolve from the theme.
        var overrides = new Dictionary<string, string>
        {
            ["colors.accent"] = "#80112233", ["spacing.padding"] = "2.5", ["typography.fontFamily"] = "",
        };
        // "#80112233" is read alpha first and then red, green and blue, so alpha is 0x80.
        Assert.Equal(new ChartColor(0x11, 0x22, 0x33, 0x80), engine.ResolveColor("colors.accent", overrides));
        Assert.Equal(2.5, engine.ResolveNumeric("spacing.padding", overrides));
        Assert.Equal("", engine.ResolveToken("typography.fontFamily", overrides));
        // colors.grid has no override, so the light theme's value comes back.
        Assert.Equal("#E0E0E0", engine.ResolveToken("colors.grid", overrides));
        // An unknown key resolves to an empty string, and to 0 as a number, instead of throwing.
        Assert.Equal("", engine.ResolveToken("colors.unknown"));
        Assert.Equal(0, engine.ResolveNumeric("colors.unknown"));

        engine.ApplyTheme(ThemeEngine.DarkTheme);
        Assert.Equal(new ChartColor(0x0F, 0x11, 0x15), engine.ResolveColor("colors.background"));
    }

    [Fact]
    public void ThemeEngine_SerializeDeserialize_RoundTripsEveryToken()
    {
        var theme = new ChartTheme
        {
            Name = "custom",
            Colors = new ThemeColors { Background = "#010203", Foreground = "#040506", Accent = "#070809", Grid = "#0A0B0C" },
            Typography = new ThemeTypography { FontFamily = "Mono", BaseSize = 10.5, Scale = 1.25 },
            Spacing = new ThemeSpacing { Padding = 3, Margin = 5, ItemGap = 7 },
            Stroke = new ThemeStroke { LineThickness = 2.5, Opacity = 0.75 },
        };
        string json = ThemeEngine.Serialize(theme);
        // The JSON property names are camel-cased.
        Assert.Contains("\"colors\"", json);
        var engine = new ThemeEngine();
        engine.ApplyTheme(ThemeEngine.Deserialize(json));
        Assert.Equal("custom", engine.ActiveTheme.Name);

        // Lists every token path with the string it must resolve to; numbers must print with a dot
        // and without trailing zeros, as in "3" and "10.5".
        var expected = new Dictionary<string, string>
        {
            ["colors.background"] = "#010203", ["colors.foreground"] = "#040506", ["colors.accent"] = "#070809",
            ["colors.grid"] = "#0A0B0C", ["typography.fontFamily"] = "Mono", ["typography.baseSize"] = "10.5",
            ["typography.scale"] = "1.25", ["spacing.padding"] = "3", ["spacing.margin"] = "5",
            ["spacing.itemGap"] = "7", ["stroke.lineThickness"] = "2.5", ["stroke.opacity"] = "0.75",
        };
        // A comma-decimal culture changes neither the tokens nor the numbers parsed back.
        InCulture("de-DE", () =>
        {
            foreach (var (key, value) in expected)
                Assert.Equal(value, engine.ResolveToken(key));
            Assert.Equal(10.5, engine.ResolveNumeric("typography.baseSize"));
            // Under de-DE, "1,5" is not read as 1.5: numeric parsing ignores the current culture,
            // and an unparsable value resolves to 0.
            Assert.Equal(0, engine.ResolveNumeric("spacing.padding", new() { ["spacing.padding"] = "1,5" }));
            return 0;
        });

        // Missing properties keep their defaults; "null" gives a default theme; bad JSON throws.
        var partial = ThemeEngine.Deserialize("""{"name":"p","colors":{"accent":"#123456"}}""");
        // The default background "#0F1115" is the same colour the dark preset resolves to, and
        // BaseSize keeps its default of 12.
        Assert.Equal(("#123456", "#0F1115", 12.0), (partial.Colors.Accent, partial.Colors.Background, partial.Typography.BaseSize));
        Assert.Equal("default", ThemeEngine.Deserialize("null").Name);
        // A truncated object is rejected with a JsonException or a subclass of it.
        Assert.ThrowsAny<JsonException>(() => ThemeEngine.Deserialize("{"));
    }

    // ── DpiScalingEngine ────────────────────────────────────────

    [Theory]
    [InlineData(96, 1.0, 1.0)]
    [InlineData(144, 1.25, 1.875)]
    [InlineData(120, 0.8, 1.0)]
    [InlineData(192, 1.0, 2.0)]
    public void DpiScaling_ScalesEveryLengthByDpiOver96TimesUserFactor(double dpi, double user, double s)
    {
        // EffectiveScale is dpi / 96 × UserScaleFactor. For example, 144 / 96 = 1.5 and 1.5 × 1.25
        // = 1.875, while 120 / 96 = 1.25 and 1.25 × 0.8 = 1.0.
        var dpiEngine = new DpiScalingEngine { Dpi = dpi, UserScaleFactor = user };
        Assert.Equal(s, dpiEngine.EffectiveScale, 12);
        Assert.Equal(10 * s, dpiEngine.Scale(10), 12);
        // The optional second argument of ScaleFont multiplies the size; without it a font size
        // scales like any other length.
        Assert.Equal(12 * 1.5 * s, dpiEngine.ScaleFont(12, 1.5), 12);
        Assert.Equal(12 * s, dpiEngine.ScaleFont(12), 12);
        Assert.Equal(2 * s, dpiEngine.ScaleStroke(2), 12);
        // A rect scales in position as well as size, so its origin and extent all multiply by s.
        var r = dpiEngine.ScaleRect(new Rect(10, 20, 100, 40));
        Assert.Equal((10 * s, 20 * s, 100 * s, 40 * s), (r.X, r.Y, r.Width, r.Height));
    }

    // ── SkiaRenderContext ───────────────────────────────────────

    private static readonly ChartColor Red = ChartColor.FromRgb(255, 0, 0), Blue = ChartColor.FromRgb(0, 0, 255),
        Green = ChartColor.FromRgb(0, 160, 0), Yellow = ChartColor.FromRgb(255, 255, 0),
        Magenta = ChartColor.FromRgb(255, 0, 255), Cyan = ChartColor.FromRgb(0, 255, 255),
        Black = ChartColor.FromRgb(0, 0, 0), White = ChartColor.FromRgb(255, 255, 255);

    /// <summary>
    /// Paints the commands through SkiaRenderContext onto a fresh white w×h bitmap and returns it;
    /// the caller owns and disposes the bitmap.
    /// </summary>
    private static SKBitmap Draw(int w, int h, params RenderCommand[] cmds)
    {
        var list = new RenderCommandList();
        foreach (var c in cmds) list.Add(c);
        var bmp = new SKBitmap(w, h);
        using var canvas = new SKCanvas(bmp);
        canvas.Clear(SKColors.White);
        using var ctx = new SkiaRenderContext();
        ctx.Render(list, canvas);
        return bmp;
    }

    /// <summary>
    /// Matches when each RGB channel differs by less than 24; alpha is ignored.
    /// </summary>
    private static bool Is(SKBitmap bmp, int x, int y, ChartColor c)
    {
        var p = bmp.GetPixel(x, y);
        return Math.Abs(p.Red - c.R) < 24 && Math.Abs(p.Green - c.G) < 24 && Math.Abs(p.Blue - c.B) < 24;
    }

    /// <summary>
    /// Builds a stroke-only command; shapes drawn from Points leave Bounds at its default.
    /// </summary>
    private static RenderCommand Stroke(RenderCommandType t, ChartColor c, double w, Rect b = default, params Vec2[] pts) =>
        new() { Type = t, StrokeColor = c, StrokeThickness = w, Bounds = b, Points = pts };

    [Fact]
    public void SkiaRender_DrawsEachShapeWhereItsCommandSays()
    {
        Vec2 V(double x, double y) => new(x, y);
        using var bmp = Draw(200, 200,
            new RenderCommand { Type = RenderCommandType.DrawLine, P1 = V(10, 10), P2 = V(190, 10), StrokeColor = Red, StrokeThickness = 3 },
            // Only PointCount of the four points count: no segment runs to (190, 190).
            new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = [V(10, 30), V(100, 30), V(100, 60), V(190, 190)], PointCount = 3, StrokeColor = Blue, StrokeThickness = 3 },
            Stroke(RenderCommandType.DrawPolygon, Green, 3, default, V(10, 80), V(60, 80), V(10, 130)),
            new RenderCommand { Type = RenderCommandType.FillPolygon, Points = [V(80, 80), V(130, 80), V(130, 130), V(80, 130)], FillColor = Yellow },
            new RenderCommand { Type = RenderCommandType.FillPolygon, Points = [V(150, 80), V(190, 80), V(190, 130), V(150, 130)], FillColor = Yellow, StrokeColor = Magenta, StrokeThickness = 4 },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(10, 150, 40, 30), FillColor = Cyan },
            Stroke(RenderCommandType.DrawRect, Red, 2, new Rect(60, 150, 40, 30)),
            Stroke(RenderCommandType.DrawEllipse, Blue, 2, new Rect(110, 150, 60, 40)),
            new RenderCommand { Type = RenderCommandType.FillEllipse, Bounds = new Rect(180, 180, 16, 16), FillColor = Green });

        // The red line runs along y = 10, so the point 10 pixels below it must stay white.
        Assert.True(Is(bmp, 100, 10, Red) && Is(bmp, 100, 20, White));
        // (145, 125) is the midpoint of the segment to the fourth point, from (100, 60) to (190,
        // 190), so white there shows that segment was not drawn.
        Assert.True(Is(bmp, 50, 30, Blue) && Is(bmp, 100, 45, Blue) && Is(bmp, 145, 125, White));
        // (34, 105) lies on the closing edge from (60, 80) back to (10, 130), and (20, 95) lies
        // inside the triangle.
        Assert.True(Is(bmp, 34, 105, Green) && Is(bmp, 20, 95, White)); // closing edge drawn, inside empty
        Assert.True(Is(bmp, 105, 105, Yellow));
        // x = 150 is the polygon's left edge, so magenta there shows the outline is drawn over the
        // yellow fill.
        Assert.True(Is(bmp, 150, 105, Magenta) && Is(bmp, 170, 105, Yellow));
        // x = 9 is one pixel left of the rect's edge at 10.
        Assert.True(Is(bmp, 30, 165, Cyan) && Is(bmp, 9, 165, White));
        Assert.True(Is(bmp, 60, 165, Red) && Is(bmp, 80, 165, White));
        // The ellipse spans x 110..170 and y 150..190. Its leftmost point is (110, 170), its
        // centre (140, 170) stays empty, and (112, 152) is a bounds corner outside the curve.
        Assert.True(Is(bmp, 110, 170, Blue) && Is(bmp, 140, 170, White) && Is(bmp, 112, 152, White));
        // (188, 188) is the centre of the 16×16 filled circle.
        Assert.True(Is(bmp, 188, 188, Green));
    }

    [Theory]
    [InlineData(TextAlignment.Left, 0.0)]
    [InlineData(TextAlignment.Center, 0.5)]
    [InlineData(TextAlignment.Right, 1.0)]
    public void SkiaRender_TextAlignsOnAnchorBelowP1_WidthFromMeasureTextWidth(TextAlignment align, double shift)
    {
        // The ink of "HHHH" must span the width MeasureTextWidth reports, shifted left by shift
        // times that width.
        float w = SkiaRenderContext.MeasureTextWidth("HHHH", 20);
        // The measured width must double with twice the characters, within 1 %, and with twice the
        // font size, within 3 %.
        Assert.InRange(w / (2 * SkiaRenderContext.MeasureTextWidth("HH", 20)), 0.99, 1.01);
        Assert.InRange(SkiaRenderContext.MeasureTextWidth("HHHH", 40) / (2 * w), 0.97, 1.03);

        using var bmp = Draw(300, 60, new RenderCommand
        {
            Type = RenderCommandType.DrawText, Text = "HHHH", P1 = new Vec2(150, 10), FontSize = 20,
            StrokeColor = Black, TextAlignment = align,
        });
        var ink = new List<(int X, int Y)>();
        for (int y = 0; y < 60; y++)
            for (int x = 0; x < 300; x++)
                if (bmp.GetPixel(x, y).Red < 128) ink.Add((x, y));
        // Center alignment gives left = 150 - w / 2, and the ink may start up to 4 pixels inside
        // the measured box at each end.
        double left = 150 - shift * w;
        Assert.InRange(ink.Min(p => p.X), left, left + 4);
        Assert.InRange(ink.Max(p => p.X), left + w - 4, left + w);
        // The baseline sits one font size below P1.
        Assert.InRange(ink.Max(p => p.Y), 27, 30);
        // With a 20-pixel font and its baseline near y = 30, the top of the H strokes must fall
        // between rows 11 and 20.
        Assert.InRange(ink.Min(p => p.Y), 11, 20);
    }

    [Fact]
    public void SkiaRender_NestedClipsIntersect_AndPopRestores()
    {
        // Clip A alone cuts the red fill. The blue fill is cut by A intersected with the 100×20
        // clip, giving 50×20; the cyan fill after the inner pop is cut by A again, and the green
        // fill after the outer pop is unclipped.
        var clipA = new Rect(0, 0, 50, 100);
        using var bmp = Draw(100, 100,
            new RenderCommand { Type = RenderCommandType.PushClip, Bounds = clipA },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(0, 0, 100, 40), FillColor = Red },
            new RenderCommand { Type = RenderCommandType.PushClip, Bounds = new Rect(0, 0, 100, 20) },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(0, 0, 100, 100), FillColor = Blue },
            new RenderCommand { Type = RenderCommandType.PopClip },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(0, 50, 100, 10), FillColor = Cyan },
            new RenderCommand { Type = RenderCommandType.PopClip },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(0, 80, 100, 20), FillColor = Green });

        Assert.True(Is(bmp, 25, 10, Blue) && Is(bmp, 75, 10, White));
        Assert.True(Is(bmp, 25, 30, Red) && Is(bmp, 75, 30, White));
        Assert.True(Is(bmp, 25, 55, Cyan) && Is(bmp, 75, 55, White)); // outer clip still holds
        Assert.True(Is(bmp, 25, 90, Green) && Is(bmp, 75, 90, Green));
    }

    [Theory]
    [InlineData(DashStyle.Dash, 6.0 / 9)]
    [InlineData(DashStyle.Dot, 0.5)]
    [InlineData(DashStyle.DashDot, 8.0 / 14)]
    [InlineData(DashStyle.DashDotDot, 10.0 / 19)]
    public void SkiaRender_DashedStroke_CoversItsPatternShare_SolidLineOfSamePenStaysSolid(DashStyle dash, double share)
    {
        // Same colour and thickness for both lines: the paint cache must keep the dash apart.
        using var bmp = Draw(200, 20,
            new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(0, 5), P2 = new Vec2(200, 5), StrokeColor = Black, StrokeThickness = 2 },
            new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(0, 15), P2 = new Vec2(200, 15), StrokeColor = Black, StrokeThickness = 2, DashStyle = dash });
        // Gives the fraction of the 200 pixels in row y that are dark.
        double Covered(int y) => Enumerable.Range(0, 200).Count(x => bmp.GetPixel(x, y).Red < 128) / 200.0;
        // The solid line must cover every column, showing its paint did not pick up the dash
        // effect.
        Assert.Equal(1.0, Covered(5));
        // share is the inked fraction of the dash pattern, for example 6/9 for Dash; the measured
        // coverage may differ from it by up to 0.025.
        Assert.InRange(Covered(15), share - 0.025, share + 0.025);
    }

    // ── JsonCommandExporter ─────────────────────────────────────

    private static RenderCommandList List(params RenderCommand[] cmds)
    {
        var list = new RenderCommandList();
        foreach (var c in cmds) list.Add(c);
        return list;
    }

    private static double D(JsonElement e, string name) => e.GetProperty(name).GetDouble();
    private static double[] Nums(JsonElement e, string name) => e.GetProperty(name).EnumerateArray().Select(v => v.GetDouble()).ToArray();

    [Fact]
    public void JsonExport_WritesEachCommandWithOnlyItsFields_Utf8Alike()
    {
        var list = List(
            new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(1, 2), P2 = new Vec2(3, 4), StrokeColor = Red, StrokeThickness = 2, DashStyle = DashStyle.Dash },
            new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = [new(0, 0), new(5, 6), new(7, 8), new(99, 99)], PointCount = 3, StrokeColor = new ChartColor(0, 0, 255, 128) },
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(10, 20, 30, 40), FillColor = ChartColor.FromRgb(0, 128, 0) },
            new RenderCommand { Type = RenderCommandType.DrawEllipse, Bounds = new Rect(10, 20, 40, 20), StrokeColor = Blue },
            new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(5, 6), Text = "hi", FontSize = 14, StrokeColor = Black, TextAlignment = TextAlignment.Center },
            new RenderCommand { Type = RenderCommandType.PushClip, Bounds = new Rect(1, 2, 3, 4) },
            new RenderCommand { Type = RenderCommandType.PopClip });

        // A comma-decimal culture must not leak into the CSS colours.
        string json = InCulture("de-DE", () => JsonCommandExporter.Export(list));
        // ExportUtf8 must produce the same bytes as UTF-8 encoding the string export, also under
        // de-DE.
        Assert.Equal(Encoding.UTF8.GetBytes(json), InCulture("de-DE", () => JsonCommandExporter.ExportUtf8(list)));
        var a = JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();

        Assert.Equal(["DrawLine", "DrawPolyline", "FillRect", "DrawEllipse", "DrawText", "PushClip", "PopClip"],
            a.Select(e => e.GetProperty("type").GetString()));
        Assert.Equal((1.0, 2.0, 3.0, 4.0, 2.0), (D(a[0], "x1"), D(a[0], "y1"), D(a[0], "x2"), D(a[0], "y2"), D(a[0], "strokeWidth")));
        // An opaque colour exports as #RRGGBB, and the dash style as its enum name.
        Assert.Equal(("#FF0000", "Dash"), (a[0].GetProperty("stroke").GetString(), a[0].GetProperty("dash").GetString()));
        // Only the first PointCount = 3 points are flattened into x, y pairs, so (99, 99) is
        // dropped.
        Assert.Equal([0.0, 0, 5, 6, 7, 8], Nums(a[1], "points"));
        // A translucent colour becomes rgba with its alpha as a two-place fraction: 128 / 255 ≈
        // 0.502 prints as 0.50, with a dot even under de-DE.
        Assert.Equal("rgba(0,0,255,0.50)", a[1].GetProperty("stroke").GetString());
        Assert.Equal((10.0, 20.0, 30.0, 40.0, "#008000"), (D(a[2], "x"), D(a[2], "y"), D(a[2], "width"), D(a[2], "height"), a[2].GetProperty("fill").GetString()));
        // Unset colours are left out, not written as empty values.
        Assert.False(a[2].TryGetProperty("stroke", out _));
        // Ellipse bounds (10, 20, 40, 20) become centre (30, 30) and radii (20, 10).
        Assert.Equal((30.0, 30.0, 20.0, 10.0), (D(a[3], "cx"), D(a[3], "cy"), D(a[3], "rx"), D(a[3], "ry")));
        Assert.Equal(("hi", "center", 14.0), (a[4].GetProperty("text").GetString(), a[4].GetProperty("textAlign").GetString(), D(a[4], "fontSize")));
        Assert.False(a[4].TryGetProperty("fontFamily", out _));
        Assert.Equal((1.0, 2.0, 3.0, 4.0), (D(a[5], "x"), D(a[5], "y"), D(a[5], "width"), D(a[5], "height")));
        // PopClip writes only its type.
        Assert.Single(a[6].EnumerateObject());
    }

    [Fact]
    public void JsonExportSanitized_CullsFarOffScreen_ClampsToChart_ReplacesNonFinite()
    {
        double nan = double.NaN, inf = double.PositiveInfinity;
        Vec2 V(double x, double y) => new(x, y);
        RenderCommand Line(Vec2 p1, Vec2 p2) => new() { Type = RenderCommandType.DrawLine, P1 = p1, P2 = p2, StrokeColor = Red };
        RenderCommand Text(Vec2 p) => new() { Type = RenderCommandType.DrawText, P1 = p, Text = "t" };
        var list = List(
            Line(V(-60, 10), V(-70, 20)),                    // culled: both ends far left
            Line(V(10, 160), V(20, 151)),                    // culled: both ends far below
            Line(V(-10, 50), V(250, 120)),                   // kept, clamped
            Line(V(nan, 5), V(10, inf)),                     // NaN -> 0, +inf -> the edge
            Text(V(10, 170)),                                // culled
            Text(V(-20, 120)),                               // kept, moved onto the edge
            new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(-10, 90, 50, 30) },
            new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = new Rect(nan, 10, inf, 20) },
            new RenderCommand { Type = RenderCommandType.FillEllipse, Bounds = new Rect(190, -40, 40, 20) },
            new RenderCommand { Type = RenderCommandType.FillPolygon, Points = [V(nan, 5), V(300, -inf), V(10, 10)] },
            new RenderCommand { Type = RenderCommandType.DrawPolyline, Points = Enumerable.Range(0, 9).Select(i => V(i * 50, i % 2 == 0 ? -100 : 500)).ToArray() },
            new RenderCommand { Type = RenderCommandType.PushClip, Bounds = new Rect(-5, -5, 500, 500) });

        // The plain export refuses the NaN and infinite coordinates with an ArgumentException or a
        // subclass of it.
        Assert.ThrowsAny<ArgumentException>(() => JsonCommandExporter.Export(list));
        // The sanitised export works against a 200×100 chart with series area (20, 10, 160, 80).
        // Commands lying far outside are dropped and coordinates are clamped to the chart; NaN
        // becomes 0 and infinities go to the nearest edge.
        var a = JsonDocument.Parse(JsonCommandExporter.ExportSanitized(list, 200, 100, new Rect(20, 10, 160, 80)))
            .RootElement.EnumerateArray().ToArray();

        // Three of the twelve commands are culled, and the survivors keep their order.
        Assert.Equal(["DrawLine", "DrawLine", "DrawText", "FillRect", "DrawRect", "FillEllipse", "FillPolygon", "DrawPolyline", "PushClip"],
            a.Select(e => e.GetProperty("type").GetString()));
        (double, double, double, double) Ends(JsonElement e) => (D(e, "x1"), D(e, "y1"), D(e, "x2"), D(e, "y2"));
        // The line from (-10, 50) to (250, 120) is clamped to the chart at (0, 50) and (200, 100).
        Assert.Equal((0.0, 50.0, 200.0, 100.0), Ends(a[0]));
        Assert.Equal((0.0, 5.0, 10.0, 100.0), Ends(a[1]));
        Assert.Equal((0.0, 100.0), (D(a[2], "x1"), D(a[2], "y1")));
        (double, double, double, double) Box(JsonElement e) => (D(e, "x"), D(e, "y"), D(e, "width"), D(e, "height"));
        // Rect (-10, 90, 50, 30) clamps to x 0..40 and y 90..100, giving width 40 and height 10.
        Assert.Equal((0.0, 90.0, 40.0, 10.0), Box(a[3]));
        // The NaN x becomes 0, and the infinite width ends as 0.
        Assert.Equal((0.0, 10.0, 0.0, 20.0), Box(a[4]));
        // The ellipse centre (210, -30) is clamped to (200, 0), while its radii keep 20 and 10.
        Assert.Equal((200.0, 0.0, 20.0, 10.0), (D(a[5], "cx"), D(a[5], "cy"), D(a[5], "rx"), D(a[5], "ry")));
        // x = 300 passes through beyond the 200-pixel chart width, and -inf becomes 0.
        Assert.Equal([0.0, 5, 300, 0, 10, 10], Nums(a[6], "points")); // three points: not clamped to the series area
        var poly = Nums(a[7], "points");
        // The polyline's points are clamped to the series area 20..180 by 10..90: x 0 becomes 20,
        // x 200 becomes 180, and y alternates between 10 and 90.
        Assert.Equal([20.0, 10, 50, 90, 100, 10, 150, 90, 180, 10], poly.Take(10));
        // The PushClip bounds pass through unchanged even though they reach outside the chart.
        Assert.Equal((-5.0, 500.0), (D(a[8], "x"), D(a[8], "width")));
    }
}
