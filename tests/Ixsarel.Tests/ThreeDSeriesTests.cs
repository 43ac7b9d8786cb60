/*
 * Builds each 3D series type from a small dataset and checks the commands its `OnDraw3D` emits.
 * `Make` returns a series together with the expected commands. The theory draws each one into a
 * 640×480 camera pass and compares command type and counts, index range and vertex finiteness. It
 * then redraws and hides the series. The other tests check the packed instance, particle and
 * volume data and the cylindrical polar winding. They also check that the streaming line and
 * waterfall history buffers keep their newest entries when their limits change.
 */
using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Series;

namespace Ixsarel.Tests;

public class ThreeDSeriesTests
{
    // Expected command: type, vertex count, index count, particle/instance count, floats per particle.
    record Cmd(RenderCommandType3D Type, int Vertices, int Indices = 0, int Particles = 0, int ParticleFloats = 0);

    static (I3DRenderableSeries Series, Cmd[] Expected) Make(string name)
    {
        // X, Y and Z share an index, so the i-th entries form one point.
        double[] xs = [0, 1, 2, 3, 4], ys = [1, 2, 3, 2, 1], zs = [0, 0.5, 1, 1.5, 2];
        switch (name)
        {
            case "Surface": // 3×4 grid: 12 vertices, 2·2·3 cells × 6 indices; wireframe 9 + 8 segments
                var surface = new XYZSurfaceSeries3D();
                surface.SetData([[0, 1, 2, 3], [1, 2, 3, 4], [2, 3, 4, 5]], 0, 5);
                // 12 vertices × 6 indices per cell gives 36 indices. 17 wireframe segments × 2
                // vertices gives 34 line vertices.
                return (surface, [new(RenderCommandType3D.DrawMesh, 12, 36), new(RenderCommandType3D.DrawLines3D, 34)]);
            case "Scatter":
                var scatter = new ScatterSeries3D();
                scatter.SetData(xs, ys, zs, [0, 0.25, 0.5, 0.75, 1]);
                // 5 particles of 12 floats each, with W values spread over 0..1.
                return (scatter, [new(RenderCommandType3D.DrawParticles, 0, 0, 5, 12)]);
            case "Bubble":
                var bubble = new BubbleSeries3D();
                bubble.SetData(xs[..4], ys[..4], zs[..4]);
                return (bubble, [new(RenderCommandType3D.DrawParticles, 0, 0, 4, 8)]);
            case "Bar": // one unit box, instanced per bar
                var bar = new BarSeries3D();
                bar.SetData(xs[..3], ys[..3], zs[..3]);
                // A 24-vertex, 36-index box drawn as 3 instances of 10 floats each.
                return (bar, [new(RenderCommandType3D.DrawInstances, 24, 36, 3, 10)]);
            case "Ribbon": // two vertices per point, six indices per segment, one mesh per channel
                var ribbon = new RibbonSeries3D();
                ribbon.AddChannel([new(0, 0, 0), new(1, 0, 0), new(2, 1, 0), new(3, 1, 1), new(4, 0, 1)]);
                ribbon.AddChannel([new(0, 0, 2), new(1, 1, 2), new(2, 0, 2)]);
                ribbon.AddChannel([new(0, 0, 3)]); // too short: no geometry
                // 5 points give 10 vertices and 4 segments × 6 = 24 indices. 3 points give 6
                // vertices and 12 indices.
                return (ribbon, [new(RenderCommandType3D.DrawMesh, 10, 24), new(RenderCommandType3D.DrawMesh, 6, 12)]);
            case "StreamingLine": // history 4 of 6 points, 8 sides: 4 rings, 3 bands × 8 quads
                var line = new StreamingLineSeries3D { Config = new StreamingLineConfig3D { MaxHistory = 4 } };
                for (int i = 0; i < 6; i++) line.Enqueue(new Vector3(i, i % 2, 0));
                // Only the last 4 of 6 points are kept: 4 rings × 8 sides = 32 vertices and 3
                // bands × 8 quads × 6 = 144 indices.
                return (line, [new(RenderCommandType3D.DrawMesh, 32, 144)]);
            case "Waterfall": // rows of 5, 3 and 5 bins: 2 vertices per bin, 6 indices per bin gap
                var waterfall = new WaterfallSeries3D();
                waterfall.PushFrame([-120, -60, 0, -60, -120]);
                waterfall.PushFrame([-100, -50, -10]);
                waterfall.PushFrame([-90, -30, -20, -40, -80]);
                // 13 bins × 2 = 26 vertices. Gaps of 4 + 2 + 4 = 10, × 6 = 60 indices.
                return (waterfall, [new(RenderCommandType3D.DrawMesh, 26, 60)]);
            case "Polar": // 5 angles × 3 heights; wireframe 5·2 + 4·3 segments
                var polar = new PolarSurface3D { Config = new PolarSurfaceConfig3D { ShowWireframe = true } };
                polar.SetData([[1, 2, 1], [1, 2, 1], [1, 3, 1], [1, 2, 1], [1, 2, 1]]);
                // 5 × 3 = 15 vertices and 4 × 2 quads × 6 = 48 indices. 22 wireframe segments × 2
                // gives 44 line vertices.
                return (polar, [new(RenderCommandType3D.DrawMesh, 15, 48), new(RenderCommandType3D.DrawLines3D, 44)]);
            case "Volumetric": // a quad the GPU raymarches into, carrying the voxel payload
                var volume = new VolumetricHeatmapSeries3D();
                volume.SetData(new float[4, 3, 2]);
                return (volume, [new(RenderCommandType3D.DrawMesh, 4, 6)]);
        }
        // Only the names listed in the theory are handled.
        throw new ArgumentException(name);
    }

    [Theory]
    [InlineData("Surface")]
    [InlineData("Scatter")]
    [InlineData("Bubble")]
    [InlineData("Bar")]
    [InlineData("Ribbon")]
    [InlineData("StreamingLine")]
    [InlineData("Waterfall")]
    [InlineData("Polar")]
    [InlineData("Volumetric")]
    public void Job3_OnDraw3D_EmitsTheDocumentedCommandWithCountsAgreeingWithData(string name)
    {
        var (series, expected) = Make(name);
        var cam = new Camera3D();
        cam.Update(640, 480);
        // The pass carries a highlight key and a nonzero elapsed time so that those code paths run
        // during drawing.
        var pass = new RenderPassData3D
        {
            ViewportRect = new Rect(0, 0, 640, 480),
            Camera = cam,
            Lighting = new LightingParams { Highlights = [new SelectionKey(0, 1, -1)] },
            Series = [series],
            ElapsedSinceLastFrame = TimeSpan.FromMilliseconds(16),
            FrameIndex = 7,
        };
        var list = new RenderCommandList3D();
        series.OnDraw3D(list, pass);

        Assert.Equal(expected.Length, list.Count);
        for (int c = 0; c < expected.Length; c++)
        {
            var cmd = list.Commands[c];
            var e = expected[c];
            // Floats per particle are not read from the command. The expected value is copied to
            // both sides, and `ParticleFloats` is checked only through the data length below.
            Assert.Equal(e, new Cmd(cmd.Type, cmd.VertexCount, cmd.IndexCount, cmd.ParticleCount,
                e.Particles > 0 ? e.ParticleFloats : 0));
            if (e.Vertices > 0)
            {
                // Vertex buffers may be longer than needed, so only the first vertices × 12 floats
                // are required to exist and be finite.
                Assert.True(cmd.VertexData!.Length >= e.Vertices * 12);
                Assert.All(cmd.VertexData[..(e.Vertices * 12)], f => Assert.True(float.IsFinite(f)));
            }
            if (e.Indices > 0)
            {
                // The index count must form whole triangles, and every index must fall within the
                // expected vertex count.
                Assert.Equal(0, e.Indices % 3);
                Assert.All(cmd.Indices![..e.Indices], i => Assert.InRange(i, 0u, (uint)e.Vertices - 1));
            }
            if (e.Particles > 0)
                Assert.True(cmd.ParticleData!.Length >= e.Particles * e.ParticleFloats);
        }

        // Drawing again without changes re-emits the same commands; hiding emits none.
        list.Clear();
        series.OnDraw3D(list, pass);
        Assert.Equal(expected.Length, list.Count);
        list.Clear();
        series.IsVisible = false;
        series.OnDraw3D(list, pass);
        Assert.Equal(0, list.Count);
    }

    /// <summary>
    /// Elapsed time is the only parameter, because the bubble pulse depends on it.
    /// </summary>
    static RenderPassData3D Pass(double elapsedMs) => new()
    {
        ViewportRect = new Rect(0, 0, 100, 100), Camera = new Camera3D(), Lighting = new LightingParams(),
        Series = [], ElapsedSinceLastFrame = TimeSpan.FromMilliseconds(elapsedMs), FrameIndex = 0,
    };

    [Fact]
    public void InstanceAndParticleData_CarryPositionsColoursAndSizesFromTheData()
    {
        var list = new RenderCommandList3D();
        var bar = new BarSeries3D { Config = new BarConfig3D { BarWidth = 0.5f, BarDepth = 0.25f, Opacity = 0.5f } };
        bar.SetData([2], [-4], [3], [ChartColor.FromRgb(255, 0, 0)]);
        bar.OnDraw3D(list, Pass(0));
        // centre at half height, size |y|, alpha scaled by opacity
        Assert.Equal([2f, -2f, 3f, 0.5f, 4f, 0.25f, 1f, 0f, 0f, 0.5f], list.Commands[0].ParticleData![..10]);

        var bubble = new BubbleSeries3D { Config = new BubbleConfig3D { EnablePulse = true, PulseFrequency = 2, PulseAmplitude = 0.5f } };
        bubble.SetData([1], [2], [3], [ChartColor.FromRgb(0, 255, 0)], [0.2f]);
        bubble.OnDraw3D(list, Pass(125)); // sin(2π·2·0.125) = 1 → radius × 1.5
        // Each particle is position, colour rgba, then radius: 0.2 × 1.5 = 0.3.
        Assert.Equal([1f, 2f, 3f, 0f, 1f, 0f, 1f, 0.3f], list.Commands[1].ParticleData![..8]);

        var scatter = new ScatterSeries3D { Config = new ScatterConfig3D { Palette = HeatmapPalette3D.Rainbow, MaxW = 10 } };
        scatter.SetData([0, 1], [0, 1], [0, 1], [0, 10]);
        scatter.OnDraw3D(list, Pass(0));
        var p = list.Commands[2].ParticleData!;
        // Particles are 12 floats with colour at offset 6, so particle 1's colour is at floats
        // 18–20.
        Assert.Equal((1f, 0f, 0f), (p[6], p[7], p[8]));   // W = MinW → red
        Assert.Equal((1f, 0f, 1f), (p[18], p[19], p[20])); // W = MaxW → magenta

        var volume = new VolumetricHeatmapSeries3D();
        var voxels = new float[4, 3, 2];
        voxels[1, 2, 1] = 0.75f;
        volume.SetData(voxels);
        volume.OnDraw3D(list, Pass(0));
        var payload = Assert.IsType<VolumeDataPayload>(list.Commands[3].Tag);
        Assert.Equal((4, 3, 2, 1024), (payload.Width, payload.Height, payload.Depth, payload.TransferFunction.Length));
        // The index is z·12 + y·4 + x for a 4-wide, 3-high grid, so (x 1, y 2, z 1) is 12 + 8 + 1
        // = 21.
        Assert.Equal(0.75f, payload.VoxelData[1 * 12 + 2 * 4 + 1]); // Z-major [z][y][x]

        // A new config's range, palette and opacity reach the next payload.
        var inferno = payload.TransferFunction[..4];
        volume.Config = volume.Config with { MinValue = -5, MaxValue = 5, Palette = HeatmapPalette3D.Viridis, Opacity = 0.5f };
        volume.OnDraw3D(list, Pass(0));
        payload = Assert.IsType<VolumeDataPayload>(list.Commands[4].Tag);
        Assert.Equal((-5.0, 5.0), (payload.MinValue, payload.MaxValue));
        // The new palette changes the first entry's colour, and opacity 0.5 halves its alpha.
        Assert.NotEqual(inferno[..3], payload.TransferFunction[..3]);
        Assert.Equal(inferno[3] * 0.5f, payload.TransferFunction[3]);
    }

    [Fact]
    public void PolarCylindrical_NormalsAndFrontFacesPointAwayFromTheAxis()
    {
        // Cylindrical mode with radius 1 everywhere on a 5-angle × 3-height grid.
        var polar = new PolarSurface3D { Config = new PolarSurfaceConfig3D { Mode = PolarMode3D.Cylindrical } };
        polar.SetData([[1, 1, 1], [1, 1, 1], [1, 1, 1], [1, 1, 1], [1, 1, 1]]);
        var list = new RenderCommandList3D();
        polar.OnDraw3D(list, Pass(0));
        var (v, t) = (list.Commands[0].VertexData!, list.Commands[0].Indices!);
        Vector3 P(uint i) => new(v[i * 12], v[i * 12 + 1], v[i * 12 + 2]);

        // Vertex 7 is angle index 2 and height index 1 (7 = 2·3 + 1). Its normal's x component at
        // offset 3 must be −1.
        Assert.Equal(-1f, v[7 * 12 + 3], 4); // the vertex at angle π, mid height, sits at x = -1: its normal is -X
        var outward = (P(t[0]) + P(t[1]) + P(t[2])) with { Y = 0 };
        // The first triangle's centroid, flattened to Y = 0, points away from the axis. Its face
        // normal must point the same way for the front face to be outward.
        Assert.True(Vector3.Dot(Vector3.Cross(P(t[1]) - P(t[0]), P(t[2]) - P(t[0])), outward) > 0);
    }

    [Fact]
    public void RingBuffers_KeepTheNewestEntriesInOrder()
    {
        var line = new StreamingLineSeries3D { Config = new StreamingLineConfig3D { MaxHistory = 3, TubeRadius = 0.1f } };
        for (int i = 0; i < 5; i++) line.AddPoint(new Vector3(i, 0, 0));
        var list = new RenderCommandList3D();
        line.OnDraw3D(list, Pass(0));
        var v = list.Commands[0].VertexData!;
        // Ring p is centred on the p-th oldest kept point: x = 2, 3, 4.
        for (int ring = 0; ring < 3; ring++)
            Assert.Equal(2f + ring, v[ring * 8 * 12], 4);

        var waterfall = new WaterfallSeries3D { Config = new WaterfallConfig3D { MaxRows = 2, FrameSpacing = 0.5f } };
        // In these assertions the bin values map linearly to heights: −120, −90, −60, −30 and 0
        // give 0, 0.25, 0.5, 0.75 and 1.
        waterfall.PushFrame([-120, -120]);
        waterfall.PushFrame([-60, -60]);
        waterfall.PushFrame([0, 0]);
        waterfall.OnDraw3D(list, Pass(0));
        var w = list.Commands[1].VertexData!;
        Assert.Equal(8, list.Commands[1].VertexCount); // 2 rows × 2 bins × top/bottom
        Assert.Equal((1f, 0f), (w[1], w[2]));            // newest row at z = 0, full height
        // The older row is drawn 0.5 behind the newest one, which is the `FrameSpacing`.
        Assert.Equal((0.5f, 0.5f), (w[4 * 12 + 1], w[4 * 12 + 2])); // older row behind it

        // Raising MaxRows, then lowering it, keeps the newest rows first.
        float[] Heights(int rows)
        {
            var l = new RenderCommandList3D();
            waterfall.OnDraw3D(l, Pass(0));
            // Rows are 4 vertices apart (2 bins × top and bottom), so float f·48 + 1 is the height
            // of row f's first vertex.
            return Enumerable.Range(0, rows).Select(f => l.Commands[0].VertexData![f * 4 * 12 + 1]).ToArray();
        }
        waterfall.Config = waterfall.Config with { MaxRows = 3 };
        waterfall.PushFrame([-30, -30]);
        // The newest row comes first: −30, then 0, then −60 from before the limit was raised.
        Assert.Equal([0.75f, 1f, 0.5f], Heights(3));
        waterfall.Config = waterfall.Config with { MaxRows = 2 };
        waterfall.PushFrame([-90, -90]);
        // Lowering the limit to 2 and pushing −90 leaves −90 and −30.
        Assert.Equal([0.25f, 0.75f], Heights(2));

        // Raising the history, then lowering it, keeps the newest points in order.
        float[] DrawLine()
        {
            var l = new RenderCommandList3D();
            line.OnDraw3D(l, Pass(0));
            return l.Commands[0].VertexData!;
        }
        line.Config = line.Config with { MaxHistory = 4 };
        line.AddPoint(new Vector3(5, 0, 0));
        v = DrawLine();
        // The points kept are 2, 3, 4 and 5 after the history rises to 4.
        for (int ring = 0; ring < 4; ring++)
            Assert.Equal(2f + ring, v[ring * 8 * 12], 4);
        line.Config = line.Config with { MaxHistory = 2 };
        line.AddPoint(new Vector3(6, 0, 0));
        v = DrawLine();
        // A history of 2 keeps only 5 and 6.
        Assert.Equal((5f, 6f), (v[0], v[8 * 12]));
        // A repeated point still gives a finite tube.
        line.AddPoint(new Vector3(6, 0, 0));
        // The repeated point makes a zero-length last segment, and its rings must still be finite.
        Assert.All(DrawLine().Take(2 * 8 * 12), f => Assert.True(float.IsFinite(f)));
    }
}
