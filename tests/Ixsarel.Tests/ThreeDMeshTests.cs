/*
 * Tests the surface-mesh pipeline: SurfaceMesh3DBuilder turns a grid of Z values into an
 * interleaved vertex buffer and triangle indices, with a wireframe built from those vertices. Each
 * vertex takes 12 floats: position at offsets 0–2, normal at 3–5, RGBA colour at 6–9 and UV at
 * 10–11. Further tests check the async and preview builders against the sync result, incremental
 * normal and vertex patching after height edits, scattered-data interpolation onto a grid, and
 * Delaunay triangulation of scattered points. Builders write into ref arrays, and the incremental
 * updaters expect a buffer already filled in the same layout.
 */
using System.Numerics;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Core.Streaming;

namespace Ixsarel.Tests;

public class ThreeDMeshTests
{
    /// <summary>
    /// Each vertex is 12 floats, with the position at offsets 0–2.
    /// </summary>
    static Vector3 Pos(float[] v, int i) => new(v[i * 12], v[i * 12 + 1], v[i * 12 + 2]);
    static Vector3 Nrm(float[] v, int i) => new(v[i * 12 + 3], v[i * 12 + 4], v[i * 12 + 5]);

    static void Near(Vector3 e, Vector3 a, float tol = 1e-4f) =>
        Assert.True(Vector3.Distance(e, a) < tol, $"expected {e}, got {a}");

    /// <summary>
    /// Returns rows × cols jagged rows whose value at [r][c] is f(r, c).
    /// </summary>
    static double[][] Ramp(int rows, int cols, Func<int, int, double> f) =>
        Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, cols).Select(c => f(r, c)).ToArray()).ToArray();

    [Fact]
    public async Task Job4_PreviewThenFullBuild_GivesAGridMeshFromTheSameData()
    {
        var config = new XYZSurfaceConfig3D { ZValues = Ramp(10, 10, (r, c) => r + c), MinZ = 0, MaxZ = 18 };
        var builder = new AsyncMeshBuilder3D();
        // The preview is returned at once through the out parameter, while the task completes with
        // the full build.
        var full = await builder.BuildWithPreviewAsync(config, out var preview);
        // MeshBuildResult holds (vertices, indices): 4 × 4 samples give 16 vertices and 3 × 3
        // cells × 6 give 54; the full 10 × 10 gives 100 and 9 × 9 × 6 gives 486.
        Assert.Equal(new MeshBuildResult(16, 54), preview.Result); // rows/cols 0, 4, 8, 9
        Assert.Equal(new MeshBuildResult(100, 486), full.Result);
        // Both span the same domain: last vertex at (1, top, 1).
        Near(new Vector3(1, 1, 1), Pos(full.Vertices, 99));
        Near(new Vector3(1, 1, 1), Pos(preview.Vertices, 15));
    }

    [Fact]
    public void Build_MapsGridToUnitSquareHeightsToScaleAndPaletteToColour()
    {
        var config = new XYZSurfaceConfig3D
        {
            ZValues = [[0, 5, 10, 20], [0, 5, 10, -5], [0, 5, 10, 10]],
            MinZ = 0, MaxZ = 10, HeightScale = 2, Palette = HeatmapPalette3D.Rainbow,
        };
        float[] v = null!;
        uint[] idx = null!;
        // Build fills the null ref arrays and returns the counts; 3 × 4 samples give 12 vertices
        // and 2 × 3 cells × 6 give 36 indices.
        var result = SurfaceMesh3DBuilder.Build(config, ref v, ref idx);
        Assert.Equal(new MeshBuildResult(12, 36), result);
        // x runs -1..1 across columns and z runs -1..1 down rows, while heights map MinZ..MaxZ
        // onto -HeightScale..+HeightScale; 0 gives -2, 5 gives 0 and column 1 sits at x = -1/3.
        Near(new Vector3(-1, -2, -1), Pos(v, 0));
        Near(new Vector3(-1f / 3, 0, -1), Pos(v, 1));
        Near(new Vector3(1, 2, -1), Pos(v, 3));   // 20 clamps to MaxZ
        Near(new Vector3(1, -2, 0), Pos(v, 7));   // -5 clamps to MinZ
        Near(new Vector3(1, 2, 1), Pos(v, 11));
        Assert.Equal((1f, 0f, 0f, 1f), (v[6], v[7], v[8], v[9]));              // min → red
        Assert.Equal((1f, 0f, 1f), (v[3 * 12 + 6], v[3 * 12 + 7], v[3 * 12 + 8])); // max → magenta
        Assert.Equal((1f, 1f), (v[11 * 12 + 10], v[11 * 12 + 11]));             // uv

        // Every triangle faces up, the way the normals of a height field point.
        for (int t = 0; t < 12; t++)
        {
            // Each triangle's cross product must point up, which shows the winding matches the
            // upward normals.
            var (a, b, c) = ((int)idx[t * 3], (int)idx[t * 3 + 1], (int)idx[t * 3 + 2]);
            var face = Vector3.Cross(Pos(v, b) - Pos(v, a), Pos(v, c) - Pos(v, a));
            Assert.True(face.Y > 0 && Nrm(v, a).Y > 0);
        }

        float[] untouched = [42];
        // A single-row grid has no cells, so Build returns Empty and leaves the buffers as they
        // were.
        Assert.Equal(MeshBuildResult.Empty, SurfaceMesh3DBuilder.Build(config with { ZValues = [[1, 2]] }, ref untouched, ref idx));
        Assert.Equal([42f], untouched);
    }

    [Fact]
    public void Build_SmoothAndFlatNormalsFollowTheSlope()
    {
        // z = column: heights -1, 0, 1 over x = -1, 0, 1 → slope 1, normal ∝ (-1, 1, 0).
        var config = new XYZSurfaceConfig3D { ZValues = Ramp(3, 3, (r, c) => c), MinZ = 0, MaxZ = 2 };
        float[] v = null!;
        uint[] idx = null!;
        var slope = Vector3.Normalize(new Vector3(-1, 1, 0));
        // The plane z = column is uniform, so every smooth normal equals the slope normal.
        SurfaceMesh3DBuilder.Build(config, ref v, ref idx);
        for (int i = 0; i < 9; i++) Near(slope, Nrm(v, i));
        SurfaceMesh3DBuilder.Build(config with { SmoothNormals = false }, ref v, ref idx);
        // With flat normals, vertex 0 still takes the slope from its own cell.
        Near(slope, Nrm(v, 0));
        Near(Vector3.UnitY, Nrm(v, 8)); // clamped last corner falls back to up
    }

    [Fact]
    public void BuildWireframe_EmitsRowThenColumnSegmentsInWireColour()
    {
        var config = new XYZSurfaceConfig3D { ZValues = Ramp(3, 4, (r, c) => r * c), MaxZ = 6 };
        float[] v = null!, w = null!;
        uint[] idx = null!;
        SurfaceMesh3DBuilder.Build(config, ref v, ref idx);
        // 3 rows of 3 segments and 4 columns of 2 segments make 17 segments, or 34 line vertices;
        // row segments fill w[0..17] and column segments fill w[18..33].
        int count = SurfaceMesh3DBuilder.BuildWireframe(v, 3, 4, ChartColor.FromRgb(0, 255, 0), ref w);
        Assert.Equal(34, count);
        Assert.Equal((Pos(v, 0), Pos(v, 1)), (Pos(w, 0), Pos(w, 1)));      // first row segment
        Assert.Equal((Pos(v, 10), Pos(v, 11)), (Pos(w, 16), Pos(w, 17)));  // last row segment
        Assert.Equal((Pos(v, 0), Pos(v, 4)), (Pos(w, 18), Pos(w, 19)));   // first column segment
        Assert.Equal((Pos(v, 7), Pos(v, 11)), (Pos(w, 32), Pos(w, 33)));   // last column segment
        // The wire colour goes into the same colour offsets, 6–9, as in the surface vertices.
        Assert.Equal((0f, 1f, 0f, 1f), (w[6], w[7], w[8], w[9]));
        // A single row gives nothing to draw and a count of 0.
        Assert.Equal(0, SurfaceMesh3DBuilder.BuildWireframe(v, 1, 4, default, ref w));
    }

    [Fact]
    public async Task AsyncBuild_MatchesSyncBuildAndHonoursCancellation()
    {
        var config = new XYZSurfaceConfig3D { ZValues = Ramp(5, 6, (r, c) => Math.Sin(r + c)), MinZ = -1 };
        float[] v = null!;
        uint[] idx = null!;
        SurfaceMesh3DBuilder.Build(config, ref v, ref idx);
        var async = await new AsyncMeshBuilder3D().BuildAsync(config);
        Assert.Equal(v, async.Vertices);
        Assert.Equal(idx, async.Indices);

        using var cts = new CancellationTokenSource();
        // The token is cancelled before the call, so the build throws rather than returning a
        // mesh.
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new AsyncMeshBuilder3D().BuildAsync(config, cts.Token));
        // BuildPreview rejects 1 as its second argument.
        Assert.Throws<ArgumentOutOfRangeException>(() => new AsyncMeshBuilder3D().BuildPreview(config, 1));
        var tiny = new AsyncMeshBuilder3D().BuildPreview(config with { ZValues = [[1]] });
        Assert.False(tiny.Result.HasGeometry);
        Assert.Empty(tiny.Vertices);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PartialNormals_OverDirtyRowsAndNeighbours_MatchAFullRebuild(bool smooth)
    {
        // The two configs differ only in row 3, whose heights gain 2 per column.
        var before = new XYZSurfaceConfig3D { ZValues = Ramp(6, 4, (r, c) => r * 0.5 + c), MaxZ = 10, SmoothNormals = smooth };
        var after = before with { ZValues = Ramp(6, 4, (r, c) => r * 0.5 + c + (r == 3 ? 2 * c : 0)) };
        float[] v = null!, fresh = null!;
        uint[] idx = null!;
        SurfaceMesh3DBuilder.Build(before, ref v, ref idx);
        SurfaceMesh3DBuilder.Build(after, ref fresh, ref idx);
        // Only the y position at offset 1 is copied into the old buffer, so row 3 has new heights
        // but stale normals.
        for (int c = 0; c < 4; c++) v[(3 * 4 + c) * 12 + 1] = fresh[(3 * 4 + c) * 12 + 1]; // new row-3 heights

        var updater = new PartialNormalUpdater(6, 4);
        // With no dirty rows UpdateNormals does nothing and reports (-1, -1).
        Assert.Equal((-1, -1), updater.UpdateNormals(v));
        updater.MarkDirty(3);
        // Marking row 3 recomputes rows 2..4, the dirty row and its neighbours, whose normals
        // depend on row 3's heights.
        var span = smooth ? updater.UpdateNormals(v) : updater.UpdateFlatNormals(v);
        Assert.Equal((2, 4), span);
        Assert.False(updater.HasDirtyRows);
        Assert.Equal(Enumerable.Range(0, 24).Select(i => Nrm(fresh, i)), Enumerable.Range(0, 24).Select(i => Nrm(v, i)));
        // GetUploadRange(2, 4) returns the float offset of row 2, 2 × 4 × 12 = 96, and the float
        // length of three rows, 144.
        Assert.Equal((2 * 4 * 12, 3 * 4 * 12), updater.GetUploadRange(2, 4));

        updater.MarkDirty(1);
        updater.MarkDirty(4, 5); // spans merge to 1..5
        Assert.Equal((1, 5), (updater.DirtyRowMin, updater.DirtyRowMax));
        // Row 6 is past the last row of a 6-row grid.
        Assert.Throws<ArgumentOutOfRangeException>(() => updater.MarkDirty(6));
        // A buffer of 10 floats does not match 6 × 4 vertices of 12 floats each.
        Assert.Throws<ArgumentException>(() => updater.UpdateNormals(new float[10]));
    }

    [Fact]
    public void DeltaTracker_PatchesDirtyVerticesAndTheirRingWithUpwardNormals()
    {
        var tracker = new DeltaUpdateTracker3D(3, 4);
        var z = Ramp(3, 4, (r, c) => c); // height = column: slope 1 along +X
        var verts = new float[3 * 4 * 12];
        tracker.MarkAllDirty();
        // Marking every vertex dirty fills the whole buffer from z, using the range 0..3 and a
        // height scale of 2.
        tracker.ComputePatches(z, verts, HeatmapPalette3D.Rainbow, 0, 3, heightScale: 2);
        tracker.ClearDirty();
        Assert.False(tracker.HasDirty);

        tracker.MarkDirty(0, 0);
        var patches = tracker.ComputePatches(z, verts, HeatmapPalette3D.Rainbow, 0, 3, heightScale: 2);
        // Vertex (0, 0) and its row, column and diagonal neighbours are patched, because their
        // normals depend on its height.
        Assert.Equal(new[] { 0, 1, 4, 5 }, patches.Select(p => p.VertexIndex).Order());
        var p5 = patches.Single(p => p.VertexIndex == 5).Data; // row 1, col 1
        // Vertex 5 is at (column 1, height 1 × 2, row 1), and its patch holds the same 12 floats
        // as the buffer.
        Assert.Equal((1f, 2f, 1f), (p5[0], p5[1], p5[2]));
        Assert.Equal(verts[60..72], p5);
        // Interior vertex on a height field rising 2 per column: normal ∝ (-2, 1, 0), pointing up.
        Near(Vector3.Normalize(new Vector3(-2, 1, 0)), new Vector3(p5[3], p5[4], p5[5]));
        Near(Vector3.Normalize(new Vector3(-2, 1, 0)), Nrm(verts, 11)); // far corner: only the row-1/col-1 quadrant

        tracker.ClearDirty();
        // Rows -5..2 clip to 0..2 and columns 0..9 clip to 0..3; the test then expects 2 dirty
        // vertices.
        tracker.MarkDirtyRegion(-5, 2, 0, 9); // clipped to row 0, cols 2..3
        Assert.Equal(2, tracker.DirtyCount);
        // Row 3 is out of range for a 3-row tracker.
        Assert.Throws<ArgumentOutOfRangeException>(() => tracker.MarkDirty(3, 0));
    }

    [Fact]
    public void Rbf_InterpolatesExactlyAtDataPoints_FallbackWeightsNearestFour()
    {
        double[] x = [0, 1, 0, 1, 0.5], zc = [0, 0, 1, 1, 0.5], val = [1, 2, 3, 4, 10];
        // The result is indexed [row][column], with rows along z and columns along x; each data
        // point lies on a grid node, so exact interpolation returns its value there.
        var grid = RbfInterpolator.Interpolate(x, zc, val, 3, 3, 0, 1, 0, 1);
        Assert.Equal(3, grid.Length);
        Assert.Equal(1, grid[0][0], 6);
        Assert.Equal(2, grid[0][2], 6);
        Assert.Equal(3, grid[2][0], 6);
        Assert.Equal(4, grid[2][2], 6);
        Assert.Equal(10, grid[1][1], 6);

        // 10,000 points on a 100 × 100 lattice with value x + z switch to inverse-distance weighting.
        var lx = new double[10_000];
        var lz = new double[10_000];
        var lv = new double[10_000];
        for (int i = 0; i < 10_000; i++) { lx[i] = i % 100; lz[i] = i / 100; lv[i] = lx[i] + lz[i]; }
        var idw = RbfInterpolator.Interpolate(lx, lz, lv, 3, 3, 0, 99, 0, 99);
        Assert.Equal(0, idw[0][0], 9);
        Assert.Equal(198, idw[2][2], 9);
        Assert.Equal(99, idw[1][1], 9); // centre 49.5: four equidistant neighbours average to 99

        // Value and coordinate arrays must have the same length, and the grid size must be
        // positive.
        Assert.Throws<ArgumentException>(() => RbfInterpolator.Interpolate(x, zc, val[..4], 2, 2, 0, 1, 0, 1));
        Assert.Throws<ArgumentException>(() => RbfInterpolator.Interpolate(x, zc, val, 0, 2, 0, 1, 0, 1));
    }

    [Fact]
    public void Delaunay_CoversTheHullWithEmptyCircumcircles()
    {
        double[] x = [0, 4, 4, 0, 1, 3, 2.2], zc = [0, 0, 3, 3, 1, 2, 0.4];
        var tri = new DelaunayTriangulator();
        int count = tri.Triangulate(x, zc);
        // Seven points with four on the hull give 2 × 7 − 4 − 2 = 8 triangles.
        Assert.Equal(2 * 7 - 4 - 2, count); // 2n − hull − 2
        var idx = tri.Indices.ToArray();
        Assert.Equal(count * 3, idx.Length);

        double area = 0;
        for (int t = 0; t < count; t++)
        {
            var (a, b, c) = ((int)idx[t * 3], (int)idx[t * 3 + 1], (int)idx[t * 3 + 2]);
            area += Math.Abs((x[b] - x[a]) * (zc[c] - zc[a]) - (x[c] - x[a]) * (zc[b] - zc[a])) / 2;
            // Circumcircle through a, b, c holds no other point.
            double d = 2 * (x[a] * (zc[b] - zc[c]) + x[b] * (zc[c] - zc[a]) + x[c] * (zc[a] - zc[b]));
            double sa = x[a] * x[a] + zc[a] * zc[a], sb = x[b] * x[b] + zc[b] * zc[b], sc = x[c] * x[c] + zc[c] * zc[c];
            double ux = (sa * (zc[b] - zc[c]) + sb * (zc[c] - zc[a]) + sc * (zc[a] - zc[b])) / d;
            double uz = (sa * (x[c] - x[b]) + sb * (x[a] - x[c]) + sc * (x[b] - x[a])) / d;
            double r2 = (x[a] - ux) * (x[a] - ux) + (zc[a] - uz) * (zc[a] - uz);
            for (int p = 0; p < x.Length; p++)
                Assert.True((x[p] - ux) * (x[p] - ux) + (zc[p] - uz) * (zc[p] - uz) >= r2 - 1e-6);
        }
        // Summed triangle areas equal the 4 × 3 hull area of 12 only when the triangles tile it
        // exactly.
        Assert.Equal(12, area, 6); // the 4 × 3 hull, with no overlap or gap
        Assert.Equal(7, tri.PointCount);
        // Two points cannot form a triangle, so they are rejected.
        Assert.Throws<ArgumentException>(() => tri.Triangulate([0, 1], [0, 1]));
    }
}
