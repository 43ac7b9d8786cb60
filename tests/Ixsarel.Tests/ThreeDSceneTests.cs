/*
 * Tests for the per-frame scene helpers: the background gradient quad, the grid floor and axis
 * gizmo, back-face winding, transparency ordering and WBOIT, silhouette edges, ambient occlusion
 * baking, the SSAO kernel and blur, tone mapping and the post-process stack. Most helpers return
 * flat interleaved float arrays, which `V` reads four floats at a time. The quad uses 7 floats per
 * vertex with colour at offset 3. Lines, gizmo and silhouette vertices use 12 floats with colour
 * at offset 6.
 */
using System.Numerics;
using Ixsarel.Core.Rendering;
using static Ixsarel.Core.Rendering.SilhouetteExtractor3D;

namespace Ixsarel.Tests;

public class ThreeDSceneTests
{
    /// <summary>
    /// Reads four consecutive floats starting at `vertex * stride + at`. For example, V(quad, 7, 0,
    /// 3) returns floats 3..6.
    /// </summary>
    static Vector4 V(float[] d, int stride, int vertex, int at) =>
        new(d[vertex * stride + at], d[vertex * stride + at + 1], d[vertex * stride + at + 2], d[vertex * stride + at + 3]);

    [Fact]
    public void Job5_SceneHelpersPrepareAFrame_BackgroundSortedTransparencyAndPostChain()
    {
        var bg = new BackgroundConfig3D { TopColor = new(0, 0, 1, 1), BottomColor = new(1, 0, 0, 1) };
        var quad = BackgroundRenderer3D.GenerateGradientQuad(bg);
        // 42 floats are 6 vertices (two triangles) × 7 floats: position xyz, then colour rgba.
        Assert.Equal(42, quad.Length);
        // Vertex 0 is the top-left corner (−1, 1, 0) and carries `TopColor`.
        Assert.Equal((new Vector4(-1, 1, 0, 0), bg.TopColor), (new Vector4(quad[0], quad[1], quad[2], 0), V(quad, 7, 0, 3)));

        // From a camera at z = 5 the distances are 4, 8 and 6. Ordered farthest first, that gives
        // indices 1, 2, 0.
        var order = TransparencySorter3D.SortBackToFront([new(0, 0, 1), new(0, 0, -3), new(0, 0, -1)], new Vector3(0, 0, 5));
        Assert.Equal([1, 2, 0], order);

        var active = PostProcessStack3D.CreateDefault().GetActiveEffects().Select(e => e.Name);
        Assert.Equal(["Bloom", "ToneMapping", "FXAA"], active);
        // Reinhard maps x to x/(1+x), so 1 becomes 0.5.
        Assert.Equal(new Vector3(0.5f), ToneMapping3D.Reinhard(new Vector3(1)));
    }

    [Fact]
    public void Background_SolidIgnoresBottom_SkyCurvesTheBlend_GridFadesAndMarksMajors()
    {
        var bg = new BackgroundConfig3D { TopColor = new(0, 0, 1, 1), BottomColor = new(1, 0, 0, 1) };
        var quad = BackgroundRenderer3D.GenerateGradientQuad(bg);
        // The bottom-row vertices 1 and 5 take `BottomColor`.
        Assert.Equal(bg.BottomColor, V(quad, 7, 1, 3)); // (-1, -1)
        Assert.Equal(bg.BottomColor, V(quad, 7, 5, 3));
        var solid = BackgroundRenderer3D.GenerateGradientQuad(bg with { Style = BackgroundGradientStyle3D.Solid });
        Assert.All(Enumerable.Range(0, 6), v => Assert.Equal(bg.TopColor, V(solid, 7, v, 3)));
        Assert.Equal(bg.TopColor, BackgroundRenderer3D.InterpolateColor(bg with { Style = BackgroundGradientStyle3D.Solid }, 0.5f));
        // The linear blend at 0.5 is (0,0,1)·0.5 + (1,0,0)·0.5. The sky hemisphere style weights
        // the bottom colour 0.75 at the same point.
        Assert.Equal(new Vector4(0.5f, 0, 0.5f, 1), BackgroundRenderer3D.InterpolateColor(bg, 0.5f));
        Assert.Equal(new Vector4(0.75f, 0, 0.25f, 1),
            BackgroundRenderer3D.InterpolateColor(bg with { Style = BackgroundGradientStyle3D.SkyHemisphere }, 0.5f));

        // An extent of 1 with spacing 0.5 places lines at −1, −0.5, 0, 0.5 and 1, which is 5 in
        // each direction. Every second line is major.
        var grid = new GridFloorConfig3D
        {
            Extent = 1, GridSpacing = 0.5f, FloorY = -2, FadeDistance = 2, MajorLineFrequency = 2,
            LineColor = new(1, 1, 1, 1), MajorLineColor = new(1, 0, 0, 1),
        };
        var lines = BackgroundRenderer3D.GenerateGridLines(grid);
        Assert.Equal(5 * 2 * 2 * 12, lines.Length); // 5 lines each way, 2 vertices, 12 floats
        Assert.Equal((-1f, -2f, -1f), (lines[0], lines[1], lines[2]));
        // Alpha here equals 1 − distance/FadeDistance: 1 − 1/2 = 0.5 and 1 − 0.5/2 = 0.75.
        Assert.Equal(new Vector4(1, 0, 0, 0.5f), V(lines, 12, 0, 6));  // major, at distance 1 of fade 2
        Assert.Equal(new Vector4(1, 1, 1, 0.75f), V(lines, 12, 2, 6)); // minor, at 0.5
        Assert.Equal((1f, -2f, -1f), (lines[12], lines[13], lines[14]));      // first line runs along X
        Assert.Equal((-1f, -2f, 1f), (lines[11 * 12], lines[11 * 12 + 1], lines[11 * 12 + 2])); // then along Z
        Assert.Empty(BackgroundRenderer3D.GenerateGridLines(grid with { Enabled = false }));
        // A disabled grid or a zero spacing yields no lines.
        Assert.Empty(BackgroundRenderer3D.GenerateGridLines(grid with { GridSpacing = 0 }));

        var gizmo = BackgroundRenderer3D.GenerateAxisGizmo(new Vector3(1, 2, 3), new AxisGizmoConfig3D { ArrowLength = 2 });
        // 72 floats are 3 axes × 2 vertices × 12 floats. The Y arrow ends at the origin plus 2 in
        // Y and is green.
        Assert.Equal(72, gizmo.Length);
        Assert.Equal((1f, 4f, 3f), (gizmo[3 * 12], gizmo[3 * 12 + 1], gizmo[3 * 12 + 2])); // Y tip
        Assert.Equal(new Vector4(0, 1, 0, 1), V(gizmo, 12, 3, 6));
    }

    /// <summary>
    /// Builds 12-float vertices in the y = 0 plane: position (X, 0, Z), normal (0, 1, 0), colour
    /// (1, 1, 1, A), then two zeros.
    /// </summary>
    static float[] Verts(params (float X, float Z, float A)[] v) =>
        v.SelectMany(p => new[] { p.X, 0, p.Z, 0, 1, 0, 1, 1, 1, p.A, 0, 0 }).ToArray();

    [Fact]
    public void BackFaceCulling_FlipsOnlyOppositelyWoundTriangles_AndTransparencyDisablesCulling()
    {
        var v = Verts((0, 0, 1), (1, 0, 1), (0, 1, 1), (1, 1, 1));
        uint[] idx = [0, 1, 2, 1, 2, 3]; // second triangle wound the other way
        Assert.False(BackFaceCulling.ValidateCcwWinding(v, idx));
        // `EnsureCcwWinding` fixes the single wrong triangle in place by swapping its last two
        // indices, so 1, 2, 3 becomes 1, 3, 2.
        Assert.Equal(1, BackFaceCulling.EnsureCcwWinding(v, idx));
        Assert.Equal([0u, 1, 2, 1, 3, 2], idx);
        Assert.True(BackFaceCulling.ValidateCcwWinding(v, idx));
        // The reversed copy swaps the last two indices of every triangle, and `idx` itself is left
        // unchanged.
        Assert.Equal([0u, 2, 1, 1, 2, 3], BackFaceCulling.CreateReversedWindingIndices(idx));
        Assert.False(BackFaceCulling.ValidateCcwWinding(v, [0, 1, 9])); // out of range fails validation
        uint[] bad = [0, 2, 9];
        Assert.Equal(0, BackFaceCulling.EnsureCcwWinding(v, bad)); // ...and is skipped when fixing

        // Alpha 1 on all four vertices is opaque; one vertex at 0.5 makes the mesh transparent.
        // Culling stays at `Back` only when both flags are false.
        Assert.False(BackFaceCulling.IsTransparent(v, 4));
        Assert.True(BackFaceCulling.IsTransparent(Verts((0, 0, 1), (1, 0, 0.5f)), 2));
        Assert.Equal(CullMode3D.Back, BackFaceCulling.ResolveCullMode(false, false));
        Assert.Equal(CullMode3D.None, BackFaceCulling.ResolveCullMode(false, true));
        Assert.Equal(CullMode3D.None, BackFaceCulling.ResolveCullMode(true, false));
    }

    [Fact]
    public void Transparency_WboitWeightAndCompositeAndAlphaPartition()
    {
        // Here the weight falls as the first argument grows. (1, 0.5) gives 0.01.
        Assert.Equal(187.5f, TransparencySorter3D.ComputeWboitWeight(0.5f, 0.5f), 3);
        Assert.Equal(0.01f, TransparencySorter3D.ComputeWboitWeight(1f, 0.5f));
        Assert.True(TransparencySorter3D.ComputeWboitWeight(0.1f, 1f) > TransparencySorter3D.ComputeWboitWeight(0.6f, 1f));
        var c = TransparencySorter3D.CompositeWboit(0.6f, 0.3f, 3f, 1.2f, 0.25f);
        // The first two components are accumulation divided by 1.2 (0.6/1.2 = 0.5, 0.3/1.2 =
        // 0.25), and the fourth is 1 − 0.25. A zero fourth argument yields all zeros.
        Assert.True(Vector4.Distance(new Vector4(0.5f, 0.25f, 1f, 0.75f), c) < 1e-5f, c.ToString());
        Assert.Equal(Vector4.Zero, TransparencySorter3D.CompositeWboit(1, 1, 1, 0, 0));
        // Alphas of 1 and above are opaque. 0.5 and NaN both go to the transparent list. Sorting
        // an empty position list throws.
        var (opaque, transparent) = TransparencySorter3D.PartitionByAlpha([1f, 0.5f, 2f, float.NaN]);
        Assert.Equal([0, 2], opaque);
        Assert.Equal([1, 3], transparent);
        Assert.Throws<ArgumentException>(() => TransparencySorter3D.SortBackToFront([], Vector3.Zero));
    }

    [Fact]
    public void Silhouette_EdgesBetweenFrontAndBackFacesAndFrontBoundaries()
    {
        // T0 faces the camera (+Z); T1 shares edge 1–2 and faces away.
        Vector3[] pos = [new(0, 0, 0), new(1, 0, 0), new(0, 1, 0), new(1, 1, 0)];
        uint[] idx = [0, 1, 2, 1, 2, 3];
        // Each edge maps to the triangles on either side of it, with −1 where there is none. Edge
        // 1–2 is shared by T0 and T1, and edge 2–3 borders only T1.
        var graph = BuildAdjacencyGraph(idx);
        Assert.Equal((0, 1), graph[new Edge(2, 1)]);
        Assert.Equal((1, -1), graph[new Edge(3, 2)]);

        var edges = ExtractSilhouetteEdges(pos, idx, new Vector3(0.3f, 0.3f, 5));
        // From +Z, T0 is the front face. Its two boundary edges count, plus the edge it shares
        // with the back-facing T1.
        Assert.Equal(new[] { (0, 1), (0, 2), (1, 2) }, edges.Select(e => (e.V0, e.V1)).Order());
        // From behind, T1 is the front one: its two boundary edges plus the shared edge.
        var back = ExtractSilhouetteEdges(pos, idx, new Vector3(0.3f, 0.3f, -5));
        Assert.Equal(new[] { (1, 2), (1, 3), (2, 3) }, back.Select(e => (e.V0, e.V1)).Order());

        var lines = EdgesToLineVertices(edges, pos, new Vector4(1, 0, 0, 1));
        // 3 edges × 2 vertices × 12 floats. lines[36] is vertex 3, the second end of edge 1.
        Assert.Equal(3 * 2 * 12, lines.Length);
        Assert.Equal(pos[edges[1].V1], new Vector3(lines[36], lines[37], lines[38]));
        Assert.Equal(new Vector4(1, 0, 0, 1), V(lines, 12, 5, 6));
        // An index count that is not a multiple of 3 is rejected.
        Assert.Throws<ArgumentException>(() => BuildAdjacencyGraph([0, 1]));
    }

    [Fact]
    public void AmbientOcclusion_CeilingOccludesWithinReach_AndKernelNoiseBlurFollowTheirRules()
    {
        // A floor vertex under a wide ceiling (two triangles at y = 1).
        Vector3[] pos = [Vector3.Zero, new(-50, 1, -50), new(50, 1, -50), new(50, 1, 50), new(-50, 1, 50)];
        Vector3[] nrm = [Vector3.UnitY, -Vector3.UnitY, -Vector3.UnitY, -Vector3.UnitY, -Vector3.UnitY];
        uint[] idx = [1, 2, 3, 1, 3, 4];
        var near = AmbientOcclusionBaker3D.Bake(pos, nrm, idx, new() { RayCount = 8 });
        // The upward-facing floor vertex under a ceiling at height 1 is fully occluded (0). The
        // downward-facing ceiling corners see nothing and stay at 1.
        Assert.Equal(0f, near[0]);
        Assert.Equal(1f, near[1]); // nothing below the ceiling corners
        var far = AmbientOcclusionBaker3D.Bake(pos, nrm, idx, new() { RayCount = 8, MaxDistance = 0.5f });
        // With `MaxDistance` 0.5 the ceiling is out of reach, so the floor vertex is unoccluded. A
        // normal array shorter than the positions throws.
        Assert.Equal(1f, far[0]);
        Assert.Throws<ArgumentException>(() => AmbientOcclusionBaker3D.Bake(pos, nrm[..2], idx));

        var kernel = SsaoKernelGenerator.GenerateKernel(16);
        Assert.Equal(kernel, SsaoKernelGenerator.GenerateKernel(16)); // fixed seed
        // Kernel samples lie in the +Z hemisphere within the unit sphere, and their lengths grow
        // from 0.1 to above 0.8 by the last sample.
        Assert.All(kernel, k => Assert.True(k.Z >= 0 && k.Length() <= 1.0001f));
        Assert.Equal(0.1f, kernel[0].Length(), 4); // scale ramps from 0.1
        Assert.True(kernel[15].Length() > 0.8f);
        var noise = SsaoKernelGenerator.GenerateNoiseTexture();
        Assert.Equal(16, noise.Length);
        // The 16 noise vectors lie in the XY plane, with both components within ±1.
        Assert.All(noise, n => Assert.True(n.Z == 0 && MathF.Abs(n.X) <= 1 && MathF.Abs(n.Y) <= 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => SsaoKernelGenerator.GenerateKernel(0));

        // Blur averages only neighbours at the same depth.
        var blurred = SsaoKernelGenerator.BilateralBlur([0f, 1f, 0.5f], [0f, 0f, 1f], 3, 1, 1);
        // The first two pixels share depth 0 and average to 0.5. The third is at a different depth
        // and keeps its own 0.5.
        Assert.Equal([0.5f, 0.5f, 0.5f], blurred);
        // With a last argument of 0, the two pixels of the 2×1 image pass through unchanged, and
        // the third input value is not in the output.
        Assert.Equal([0f, 1f], SsaoKernelGenerator.BilateralBlur([0f, 1f, 7f], [0f, 0f, 0f], 2, 1, 0));
    }

    [Fact]
    public void ToneMapping_ReinhardAcesLuminanceAndBloomExtraction()
    {
        // Reinhard works per channel: 3/(1+3) = 0.75 and 0 stays 0.
        Assert.Equal(new Vector3(0.5f, 0.75f, 0f), ToneMapping3D.Reinhard(new Vector3(1, 3, 0)));
        // ACES gives 0 for 0, 2.54/3.16 for 1, and clamps 100 to 1.
        var aces = ToneMapping3D.AcesFilmic(new Vector3(0, 1, 100));
        Assert.Equal(0f, aces.X);
        Assert.Equal(2.54f / 3.16f, aces.Y, 4);
        Assert.Equal(1f, aces.Z); // clamped
        Assert.Equal(1f, ToneMapping3D.Luminance(Vector3.One), 5);
        // White has luminance 1, which is below a threshold of 1.5, so nothing is extracted. Input
        // 2 with a threshold of 1 yields about 1 per channel.
        Assert.Equal(Vector3.Zero, ToneMapping3D.ExtractBloom(Vector3.One, 1.5f));
        Assert.True(Vector3.Distance(Vector3.One, ToneMapping3D.ExtractBloom(new Vector3(2), 1f)) < 1e-5f);
    }

    [Fact]
    public void PostProcessStack_SortsByOrder_RejectsDuplicates_TogglesAndRemoves()
    {
        var stack = new PostProcessStack3D();
        stack.AddEffect(new ChromaticAberrationEffect3D { Enabled = true });
        stack.AddEffect(new FxaaEffect3D());
        stack.AddEffect(new BloomEffect3D());
        stack.AddEffect(new ToneMappingEffect3D());
        // Effects are added out of order but come back sorted by `Order`, and adding a second
        // Bloom throws.
        Assert.Equal([100, 200, 300, 400], stack.GetAllEffects().Select(e => e.Order));
        Assert.Throws<InvalidOperationException>(() => stack.AddEffect(new BloomEffect3D()));

        var tone = stack.GetEffect<ToneMappingEffect3D>("ToneMapping")!;
        Assert.Equal(ToneMappingOperator.AcesFilmic, tone.Operator);
        // A name lookup with the wrong effect type returns null.
        Assert.Null(stack.GetEffect<BloomEffect3D>("ToneMapping"));
        tone.Enabled = false;
        // With tone mapping disabled, the list shows the remaining enabled effects in order,
        // including chromatic aberration, which was switched on explicitly.
        Assert.Equal(["Bloom", "FXAA", "ChromaticAberration"], stack.GetActiveEffects().Select(e => e.Name));
        Assert.True(stack.RemoveEffect("FXAA"));
        Assert.False(stack.RemoveEffect("FXAA"));
        Assert.Equal(3, stack.EffectCount);
        // Disabling the whole stack empties the active list while keeping the 3 registered
        // effects.
        stack.Enabled = false;
        Assert.Empty(stack.GetActiveEffects());
    }
}
