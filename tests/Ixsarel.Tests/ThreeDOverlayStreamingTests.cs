/*
 * Tests for the 3D overlay layer, its title, colour bar and annotation overlays, the axis tick
 * generator, and the streaming data buffer and feed. The pixel tests build a 2D overlay command
 * list, draw it with Skia through `Draw`, and check colours with `Colour`. The composite layer
 * tests follow its frame cycle: `BeginFrame`, then filling the command lists, then `EndFrame`,
 * with the lists reachable only between those two calls. The streaming tests run `DataBuffer3D`
 * with one writer and one reader, either on two threads or through `DataFeedManager3D` pulling
 * from a small `IDataSource3D`.
 */
using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Compositing;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Series;
using Ixsarel.Core.Streaming;
using Ixsarel.Rendering.Skia;
using SkiaSharp;

namespace Ixsarel.Tests;

public class ThreeDOverlayStreamingTests
{
    /// <summary>
    /// Renders onto a surface cleared to black, snapshots it, encodes it as PNG at quality 100 and
    /// decodes it back. Pixel reads therefore come from a decoded bitmap that the caller must
    /// dispose. The render context is disposed as soon as `Render` returns.
    /// </summary>
    static SKBitmap Draw(RenderCommandList commands, int w, int h)
    {
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        surface.Canvas.Clear(SKColors.Black);
        using (var ctx = new SkiaRenderContext()) ctx.Render(commands, surface.Canvas);
        using var image = surface.Snapshot();
        using var png = image.Encode(SKEncodedImageFormat.Png, 100);
        return SKBitmap.Decode(png.ToArray());
    }

    static void Colour(SKBitmap bmp, int x, int y, byte r, byte g, byte b)
    {
        // Accepts each channel within 11 of the expected value, because the test is strictly less
        // than 12. This tolerates antialiasing and palette rounding, and the failure message shows
        // the actual colour.
        var c = bmp.GetPixel(x, y);
        Assert.True(Math.Abs(c.Red - r) < 12 && Math.Abs(c.Green - g) < 12 && Math.Abs(c.Blue - b) < 12,
            $"pixel ({x},{y}) is {c}, expected ({r},{g},{b})");
    }

    [Fact]
    public void Job6_OverlayLayerDrawsTitleColourBarAndAnnotationToPng()
    {
        // A camera at z = 5, updated for a 400×300 viewport, projects the world origin to the
        // screen centre (200, 150), which the leader checks below depend on.
        var cam = new Camera3D { Position = new(0, 0, 5) };
        cam.Update(400, 300);
        var layer = new CompositeRenderLayer3D();
        // `OverlayCommands` can only be used inside a frame, so `BeginFrame` has to come before
        // the renderers write into it.
        layer.BeginFrame();
        new ChartOverlay3D { Title = "Surface" }.Render(400, 300, layer.OverlayCommands);
        new ColorScaleBar3D().Render(HeatmapPalette3D.Rainbow, 0, 10, 400, 300, layer.OverlayCommands);
        new AnnotationRenderer3D().Render(cam, 400, 300,
            [new Annotation3D { Text = "A", LineColor = ChartColor.FromRgb(0, 255, 0), LineThickness = 3, BackgroundColor = ChartColor.FromRgb(0, 0, 255) }],
            layer.OverlayCommands);
        var frame = layer.EndFrame();

        // Only the overlay list is drawn, so any pixel outside the overlays stays black.
        using var bmp = Draw(frame.OverlayCommands, 400, 300);
        // Bar: x 364..384, y 60..240 (60 % of height, centred); top = max (magenta), bottom = min (red).
        Colour(bmp, 374, 61, 255, 0, 255);
        Colour(bmp, 374, 238, 255, 0, 0);
        // At y = 50 the pixel is just above the bar top at 60, so it must still be the black clear
        // colour.
        Colour(bmp, 374, 50, 0, 0, 0);
        // Leader from the projected origin (200, 150) towards the label at (240, 120).
        Colour(bmp, 219, 135, 0, 255, 0);
        Colour(bmp, 233, 111, 0, 0, 255); // label background corner
        // Title text near the top centre is white.
        int white = 0;
        // Counts near-white pixels in a 100×26 band at the top centre. More than 20 are required
        // so that a few stray antialiased pixels cannot pass as a title.
        for (int y = 10; y < 36; y++)
            for (int x = 150; x < 250; x++)
                if (bmp.GetPixel(x, y) is { Red: > 200, Green: > 200, Blue: > 200 }) white++;
        Assert.True(white > 20, $"{white} white title pixels");
    }

    [Fact]
    public void CompositeLayer_ListsOnlyInsideAFrame_ClearedOnNextBegin_ResetDoesNotCount()
    {
        var layer = new CompositeRenderLayer3D();
        // A new layer is not in a frame, so the list getter and `EndFrame` both throw. A second
        // `BeginFrame` inside a frame throws as well.
        Assert.Throws<InvalidOperationException>(() => layer.SceneCommands);
        Assert.Throws<InvalidOperationException>(() => layer.EndFrame());
        layer.BeginFrame();
        Assert.Throws<InvalidOperationException>(() => layer.BeginFrame());
        layer.SceneCommands.Add(new RenderCommand3D { Type = RenderCommandType3D.DrawMesh });
        layer.BackgroundCommands.Add(new RenderCommand { Type = RenderCommandType.FillRect });
        var first = layer.EndFrame();
        // The first frame is numbered 1 and holds exactly the one scene command and the one
        // background command added; the overlay list is empty.
        Assert.Equal((1ul, 1, 1, 0), (first.FrameNumber, first.SceneCommands.Count, first.BackgroundCommands.Count, first.OverlayCommands.Count));
        Assert.False(layer.InFrame);

        layer.BeginFrame();
        // The returned frame shares its lists with the layer, so the next `BeginFrame` empties
        // them. A caller must consume a frame before starting the next one.
        Assert.Equal(0, first.SceneCommands.Count); // the lists are reused
        // `Reset` inside an open frame leaves the layer able to begin again without advancing
        // `FrameNumber`, so the next completed frame is numbered 2.
        layer.Reset();
        Assert.Equal(1ul, layer.FrameNumber);
        layer.BeginFrame();
        Assert.Equal(2ul, layer.EndFrame().FrameNumber);
    }

    [Fact]
    public void Overlay_SubtitleTakesTitleSlotWhenAlone_WatermarkAnchoredBottomRight()
    {
        var list = new RenderCommandList();
        new ChartOverlay3D { Subtitle = "sub", Watermark = "wm" }.Render(300, 200, list);
        // With no title, the subtitle takes the title slot at (300/2, 12). The watermark sits
        // right-aligned at (300 − 10, 200 − 20) = (290, 180).
        Assert.Equal(new Vec2(150, 12), list.Commands[0].P1);
        Assert.Equal((new Vec2(290, 180), TextAlignment.Right), (list.Commands[1].P1, list.Commands[1].TextAlignment));
        list.Clear();
        new ChartOverlay3D { Title = "t", Subtitle = "sub" }.Render(300, 200, list);
        // When a title is present, the subtitle becomes the second command and moves down 22
        // pixels to y = 34.
        Assert.Equal(new Vec2(150, 12 + 18 + 4), list.Commands[1].P1);
    }

    [Fact]
    public void ColourBar_LabelsRunMaxToMin_PixelToValueInvertsLayout()
    {
        // A 100-pixel bar in a 300-pixel viewport, centred vertically, runs from y 100 to 200.
        var bar = new ColorScaleBar3D { GradientSteps = 4, BarHeight = 100, IntermediateLabels = 1 };
        var list = new RenderCommandList();
        bar.Render(HeatmapPalette3D.Jet, -5, 5, 200, 300, list);
        var cmds = list.Commands.ToArray();
        // The commands are four gradient rectangles, one further command, and three labels: max,
        // one intermediate label, and min.
        Assert.Equal(4 + 1 + 3, cmds.Length);
        // The top step starts at the bar top (y 100) and takes the palette's colour at 1. The last
        // step takes the colour at 0.
        Assert.Equal(new Rect(164, 100, 20, 25.5), cmds[0].Bounds);
        Assert.Equal(ChartColor.FromRgb(128, 0, 0), cmds[0].FillColor);  // Jet at 1
        Assert.Equal(ChartColor.FromRgb(0, 0, 128), cmds[3].FillColor);  // Jet at 0
        // Labels run from the top down with one decimal place: max, middle, min.
        Assert.Equal(["5.0", "0.0", "-5.0"], cmds[5..].Select(c => c.Text));
        // The middle label sits at the bar centre (y 150), four pixels left of the bar's x = 164.
        Assert.Equal(new Vec2(160, 150), cmds[6].P1);
        // `PixelToValue` inverts the layout. y 100 is the top, giving 5. y 175 is three quarters
        // down, giving 5 − 0.75·10 = −2.5. y 99 is outside the bar, giving null.
        Assert.Equal(5, bar.PixelToValue(100, 300, -5, 5));
        Assert.Equal(-2.5, bar.PixelToValue(175, 300, -5, 5));
        Assert.Null(bar.PixelToValue(99, 300, -5, 5));
        list.Clear();
        bar.IsVisible = false;
        bar.Render(HeatmapPalette3D.Jet, 0, 1, 200, 300, list);
        Assert.Equal(0, list.Count);
    }

    [Fact]
    public void Annotations_OccludedDashes_BehindCameraAndHiddenSkipped()
    {
        var cam = new Camera3D { Position = new(0, 0, 5) };
        cam.Update(400, 300);
        var list = new RenderCommandList();
        Annotation3D[] anns =
        [
            new() { Text = "hit", WorldPosition = Vector3.Zero },
            new() { Text = "behind", WorldPosition = new(0, 0, 9) },
            new() { Text = "hidden", IsVisible = false },
        ];
        // The depth sampler returns 0.1 at every pixel, nearer than the anchor, so the leader is
        // drawn as occluded. The annotation behind the camera and the hidden one emit nothing.
        new AnnotationRenderer3D().Render(cam, 400, 300, anns, list, _ => 0.1f); // surface closer than the point
        var cmds = list.Commands.ToArray();
        Assert.Equal(6, cmds.Length); // leader, 2 arrow strokes, background, border, text
        // The leader runs from the projected anchor (200, 150) to the label at an offset of (+40,
        // −30).
        Assert.Equal((new Vec2(200, 150), new Vec2(240, 120), DashStyle.Dash), (cmds[0].P1, cmds[0].P2, cmds[0].DashStyle));
        Assert.Equal(anns[0].OccludedLineColor, cmds[0].StrokeColor);
        Assert.Equal(new Vec2(200, 150), cmds[1].P1); // arrow tip at the anchor
        Assert.Equal("hit", cmds[5].Text);

        list.Clear();
        // A depth sample of 1 lies beyond the anchor, so the same annotation's leader becomes
        // solid.
        new AnnotationRenderer3D().Render(cam, 400, 300, anns[..1], list, _ => 1f);
        Assert.Equal(DashStyle.Solid, list.Commands[0].DashStyle);
    }

    [Fact]
    public void Annotation_TextLiesInsideItsRectangle()
    {
        var cam = new Camera3D { Position = new(0, 0, 5) };
        cam.Update(400, 300);
        var list = new RenderCommandList();
        new AnnotationRenderer3D().Render(cam, 400, 300, [new Annotation3D { Text = "Ag", FontSize = 20 }], list);
        var box = list.Commands[3].Bounds; // after the leader and two arrow strokes
        using var bmp = Draw(list, 400, 300);
        var ys = (from y in Enumerable.Range(0, 300) from x in Enumerable.Range(0, 400)
                  where bmp.GetPixel(x, y).Red > 200 select y).ToList(); // white text only
        Assert.NotEmpty(ys);
        // "Ag" has both an ascender and a descender, so the highest and the lowest bright rows
        // must both fall inside the background rectangle.
        Assert.InRange(ys.Min(), box.Y, box.Bottom);
        Assert.InRange(ys.Max(), box.Y, box.Bottom);
    }

    [Fact]
    public void LinearTicks_SpanMinusOneToOneOnTheirAxisWithFormattedValues()
    {
        // Five Y-axis ticks for 0..100 are spread evenly over −1..1, and X and Z are fixed at 0.5
        // and −1. Tick 1 therefore sits at Y = −0.5, and each tick's priority equals its index.
        var ticks = AxisLabelProjector3D.GenerateLinearTicks(Axis3D.Y, 0, 100, 5, 0.5f, -1f, "F0");
        Assert.Equal(["0", "25", "50", "75", "100"], ticks.Select(t => t.Label));
        Assert.Equal(new Vector3(0.5f, -0.5f, -1f), ticks[1].WorldPosition);
        Assert.Equal(4, ticks[4].Priority);
        // With the defaults, Z ticks sit at X = Y = −1, and the second of two ticks is at +1. A
        // count of 1 is rejected.
        Assert.Equal(new Vector3(-1, -1, 1), AxisLabelProjector3D.GenerateLinearTicks(Axis3D.Z, 0, 1, 2)[1].WorldPosition);
        Assert.Throws<ArgumentOutOfRangeException>(() => AxisLabelProjector3D.GenerateLinearTicks(Axis3D.X, 0, 1, 1));
    }

    // A caller's source: a fixed number of frames of 3 points, then nothing.
    sealed class FrameSource(int frames) : IDataSource3D
    {
        /// <summary>
        /// Counts the frames already returned. Once it reaches `frames`, `Read` returns 0 from then
        /// on, and each frame n fills three points as (n, index, 0).
        /// </summary>
        int _sent;
        public int Read(Span<Vector3> buffer)
        {
            if (_sent == frames) return 0;
            _sent++;
            for (int i = 0; i < 3; i++) buffer[i] = new Vector3(_sent, i, 0);
            return 3;
        }
    }

    [Fact]
    public void Job7_FeedPullsFromSourceIntoBufferAndRenderSideReadsNewestFrame()
    {
        // Each slot holds 8 points, enough for one 3-point frame. A second `Start` on a running
        // feed throws.
        using var feed = new DataFeedManager3D(new FrameSource(4), slotCapacity: 8);
        feed.Start();
        Assert.Throws<InvalidOperationException>(() => feed.Start());
        // Waits up to 2 s for all 4 frames × 3 points = 12 samples.
        Assert.True(SpinWait.SpinUntil(() => feed.TotalSamplesRead == 12, 2000));
        Assert.True(feed.IsRunning); // still polling an idle source
        feed.Stop();
        Assert.False(feed.IsRunning);

        // Each publish replaces the previous one, so only the newest frame (X = 4) can be
        // acquired. Acquiring again with nothing newly published fails.
        Assert.True(feed.Buffer.TryAcquireRead(out var data, out int count));
        Assert.Equal(3, count);
        Assert.Equal([new Vector3(4, 0, 0), new Vector3(4, 1, 0), new Vector3(4, 2, 0)], data.ToArray());
        Assert.False(feed.Buffer.TryAcquireRead(out _, out _));
    }

    [Fact]
    public void Buffer_ProducerAndConsumerThreads_NoAcquiredFrameHoldsTwoValues()
    {
        // Each slot holds 16 points. The barrier releases both threads together so that they
        // overlap.
        var buf = new DataBuffer3D(16);
        int acquired = 0, mixed = 0;
        bool done = false;
        using var start = new Barrier(2);
        var producer = new Thread(() =>
        {
            start.SignalAndWait();
            // Every write fills all 16 points with the same value i. An acquired frame holding two
            // different values would therefore show the writer reaching a slot while it was being
            // read.
            for (int i = 1; i <= 200_000; i++) { buf.GetWriteSpan().Fill(new Vector3(i)); buf.PublishWrite(16); }
            Volatile.Write(ref done, true);
        });
        var consumer = new Thread(() =>
        {
            start.SignalAndWait();
            // The reader keeps going after the writer finishes until the last published frame has
            // been taken.
            while (!Volatile.Read(ref done) || buf.HasNewData)
                if (buf.TryAcquireRead(out var frame, out _))
                {
                    acquired++;
                    var first = frame[0];
                    Thread.SpinWait(50); // holds the frame a while, as a renderer would
                    foreach (var p in frame) if (p != first) { mixed++; break; }
                }
        });
        producer.Start();
        consumer.Start();
        Assert.True(producer.Join(60_000) && consumer.Join(60_000));
        Assert.True(acquired > 0);
        Assert.Equal(0, mixed);
    }

    [Fact]
    public void Buffer_ReadSlotSurvivesLaterWrites_NewestWins_CountChecked()
    {
        var buf = new DataBuffer3D(4);
        // Before anything is published, the current read slot is empty and there is nothing to
        // acquire.
        Assert.Equal(0, buf.GetCurrentRead(out _).Length);
        Assert.False(buf.TryAcquireRead(out _, out _));

        // Fills the first n points with v and publishes n as the frame's count.
        void Publish(float v, int n) { buf.GetWriteSpan()[..n].Fill(new Vector3(v)); buf.PublishWrite(n); }
        Publish(1, 2);
        Publish(2, 3);
        Assert.True(buf.HasNewData);
        // Only the newest publish (value 2, count 3) is acquired; the frame with value 1 is never
        // seen.
        Assert.True(buf.TryAcquireRead(out var read, out int count));
        Assert.Equal(3, count);
        Assert.All(read.ToArray(), p => Assert.Equal(new Vector3(2), p));

        Publish(3, 1);
        Publish(4, 4); // two more writes never touch the slot being read
        // The slot acquired earlier still holds value 2 with count 3.
        Assert.All(buf.GetCurrentRead(out int held).ToArray(), p => Assert.Equal(new Vector3(2), p));
        Assert.Equal(3, held);
        // The next acquire returns the newest frame, four points of value 4.
        Assert.True(buf.TryAcquireRead(out read, out count));
        Assert.Equal((4, new Vector3(4)), (count, read[3]));
        // A count above the capacity of 4 throws, and so does a capacity of 0.
        Assert.Throws<ArgumentOutOfRangeException>(() => buf.PublishWrite(5));
        Assert.Throws<ArgumentOutOfRangeException>(() => new DataBuffer3D(0));
    }
}
