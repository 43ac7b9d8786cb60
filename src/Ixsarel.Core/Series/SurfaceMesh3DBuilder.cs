/*
 * Turns a grid of Z values into packed triangle-mesh data, twelve floats per vertex, plus an
 * optional line list for a wireframe overlay. Build fills positions and palette colours first; the
 * smooth or flat normal pass then reads those positions back from the same array, so it must run
 * after them. Index generation depends only on the grid size. BuildWireframe takes an array that
 * Build has already filled for the same rows and columns and copies its positions and UVs into
 * line pairs. The caller owns the output arrays, which are grown only when they are too short and
 * are otherwise reused.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Generates mesh vertex and index data from an <see cref="XYZSurfaceConfig3D"/>.
/// </summary>
public static class SurfaceMesh3DBuilder
{
    /// <summary>
    /// Floats per vertex: pos(3) + normal(3) + color(4) + uv(2) = 12.
    /// </summary>
    internal const int FloatsPerVertex = 12;

    /// <summary>
    /// Builds surface mesh data for the given configuration.
    /// </summary>
    /// <param name="config">Surface configuration with Z values and rendering properties.</param>
    /// <param name="vertexData">Output vertex data [positions + normals + colors + uvs], packed floats.</param>
    /// <param name="indices">Output index data (triangle list).</param>
    /// <returns>The build result with vertex/index counts.</returns>
    public static MeshBuildResult Build(XYZSurfaceConfig3D config, ref float[] vertexData, ref uint[] indices)
    {
        // Z values are indexed as ZValues[row][column], so each row of vertices comes from one
        // inner array.
        int rows = config.Rows;
        int cols = config.Cols;

        // A grid with a single row or column has no cells to triangulate. It returns before the
        // arrays are touched, so the ref arguments keep their old contents.
        if (rows < 2 || cols < 2)
            return MeshBuildResult.Empty;

        // Each grid point is one vertex and each cell is two triangles. Example: 3 rows by 4
        // columns gives 12 vertices and 2*3*6 = 36 indices.
        int vertexCount = rows * cols;
        int indexCount = (rows - 1) * (cols - 1) * 6;
        int totalFloats = vertexCount * FloatsPerVertex;

        // Grow arrays if needed
        if (vertexData == null || vertexData.Length < totalFloats)
            vertexData = new float[totalFloats];
        // Arrays that are already big enough are reused as they are, so they can be longer than
        // the data written. Readers must use the counts in the result, not the array lengths.
        if (indices == null || indices.Length < indexCount)
            indices = new uint[indexCount];

        // Compute normalized Z range inverse for fast normalization
        double minZ = config.MinZ;
        // When MaxZ equals MinZ, the range of 1 maps every value at MinZ to 0. The whole surface
        // then sits at the bottom height and takes the palette's first colour.
        double range = config.MaxZ - config.MinZ;
        if (range == 0.0) range = 1.0;
        double invRange = 1.0 / range;
        float heightScale = config.HeightScale;

        // ---- Generate positions + colors ----
        ComputePositionsAndColors(config, vertexData, rows, cols, minZ, invRange, heightScale);

        // ---- Generate normals ----
        if (config.SmoothNormals)
            ComputeSmoothNormals(vertexData, rows, cols);
        else
            ComputeFlatNormals(vertexData, rows, cols);

        // ---- Generate indices ----
        GenerateIndices(indices, rows, cols);

        return new MeshBuildResult(vertexCount, indexCount);
    }

    private static void ComputePositionsAndColors(
        XYZSurfaceConfig3D config,
        float[] vertexData,
        int rows, int cols,
        double minZ, double invRange,
        float heightScale)
    {
        // Each inner array must hold at least cols values and the outer array at least rows;
        // otherwise the indexing below throws.
        var zValues = config.ZValues;
        // u runs from 0 to 1 across the columns and v across the rows.
        // Example: with 5 columns, c = 2 gives u = 0.5.
        float uStep = 1.0f / (cols - 1);
        float vStep = 1.0f / (rows - 1);

        for (int r = 0; r < rows; r++)
        {
            double[] rowData = zValues[r];
            float v = r * vStep;
            // Rows are spread evenly over Z from -1 to 1 and columns over X from -1 to 1, so the
            // surface always fills a 2 by 2 footprint whatever its cell count.
            float vNormPos = 2.0f * v - 1.0f;

            int rowBase = r * cols * FloatsPerVertex;

            for (int c = 0; c < cols; c++)
            {
                double z = rowData[c];
                double normalizedZ = (z - minZ) * invRange;
                normalizedZ = Math.Clamp(normalizedZ, 0.0, 1.0);

                float u = c * uStep;
                float uNormPos = 2.0f * u - 1.0f;
                // Heights are clamped to [0, 1] and then mapped to [-heightScale, heightScale].
                // Example: with MinZ 0, MaxZ 10, z 7.5 and scale 0.5, normalizedZ is 0.75 and posY
                // is 0.25.
                float posY = (float)(normalizedZ * 2.0 - 1.0) * heightScale;

                // Color from heatmap palette
                ChartColor color = PaletteColor3D(config.Palette, normalizedZ);

                // Vertex (r, c) starts at float (r * cols + c) * 12, the same layout GetY,
                // GetPosition and CopyPositionWithColor read.
                int offset = rowBase + c * FloatsPerVertex;

                // Position: X = uNormPos, Y = Z (height), Z = vNormPos (horizontal)
                vertexData[offset + 0] = uNormPos;
                vertexData[offset + 1] = posY;
                vertexData[offset + 2] = vNormPos;

                // Normal: placeholder (will be overwritten)
                vertexData[offset + 3] = 0f;
                // Straight up is left here only until one of the normal passes overwrites it.
                vertexData[offset + 4] = 1f;
                vertexData[offset + 5] = 0f;

                // Color: RGBA floats
                vertexData[offset + 6] = color.R * (1f / 255f);
                vertexData[offset + 7] = color.G * (1f / 255f);
                vertexData[offset + 8] = color.B * (1f / 255f);
                vertexData[offset + 9] = color.A * (1f / 255f);

                // UV
                vertexData[offset + 10] = u;
                // Float 10 holds u (across columns) and float 11 holds v (across rows).
                vertexData[offset + 11] = v;
            }
        }
    }

    /// <summary>
    /// Builds each normal from the height gradient, using central differences inside the grid and
    /// one-sided differences on its borders. It reads Y values already written, so it needs
    /// positions in place first.
    /// </summary>
    internal static void ComputeSmoothNormals(float[] vertexData, int rows, int cols)
    {
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                int idx = (r * cols + c) * FloatsPerVertex;
                float y = vertexData[idx + 1];

                // Neighbour lookups are clamped to the grid; the border branches below then swap
                // in one-sided slopes, so a clamped neighbour never enters the central difference
                // at an edge.
                float yLeft = GetY(vertexData, r, Math.Max(c - 1, 0), cols);
                float yRight = GetY(vertexData, r, Math.Min(c + 1, cols - 1), cols);
                float yDown = GetY(vertexData, Math.Max(r - 1, 0), c, cols);
                float yUp = GetY(vertexData, Math.Min(r + 1, rows - 1), c, cols);

                // dx and dz are the spacings between grid points in the -1..1 footprint. Example:
                // 5 columns gives dx = 0.5, and the central difference spans 2 * dx = 1.0.
                float dx = 2.0f / (cols - 1);
                float dz = 2.0f / (rows - 1);
                float dydx = (yRight - yLeft) / (2.0f * dx);
                float dydz = (yUp - yDown) / (2.0f * dz);

                if (c == 0) dydx = (yRight - y) / dx;
                else if (c == cols - 1) dydx = (y - yLeft) / dx;
                if (r == 0) dydz = (yUp - y) / dz;
                else if (r == rows - 1) dydz = (y - yDown) / dz;

                // For a height field y = f(x, z), the vector (-dy/dx, 1, -dy/dz) is perpendicular
                // to the surface, so flat ground gives (0, 1, 0).
                Vector3 n = Vector3.Normalize(new Vector3(-dydx, 1f, -dydz));
                vertexData[idx + 3] = n.X;
                vertexData[idx + 4] = n.Y;
                vertexData[idx + 5] = n.Z;
            }
        }
    }

    /// <summary>
    /// Gives each vertex the normal of the triangle it forms with its next-row and next-column
    /// neighbours.
    /// </summary>
    internal static void ComputeFlatNormals(float[] vertexData, int rows, int cols)
    {
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                // On the last row or column the clamped neighbour is the vertex itself. The cross
                // product is then zero and normalizes to NaN, so those vertices fall back to UnitY
                // below.
                int nr = Math.Min(r + 1, rows - 1);
                int nc = Math.Min(c + 1, cols - 1);

                Vector3 v0 = GetPosition(vertexData, r, c, cols);
                Vector3 v1 = GetPosition(vertexData, nr, c, cols);
                Vector3 v2 = GetPosition(vertexData, r, nc, cols);

                // The next-row edge points along +Z and the next-column edge along +X, and Z cross
                // X is +Y, so a flat grid yields upward normals.
                Vector3 normal = Vector3.Normalize(Vector3.Cross(v1 - v0, v2 - v0));
                if (float.IsNaN(normal.X)) normal = Vector3.UnitY;

                int idx = (r * cols + c) * FloatsPerVertex;
                vertexData[idx + 3] = normal.X;
                vertexData[idx + 4] = normal.Y;
                vertexData[idx + 5] = normal.Z;
            }
        }
    }

    /// <summary>
    /// Writes two triangles per cell. Example: with 3 columns, cell (0, 0) uses s0 = 0, s1 = 1, s2
    /// = 3, s3 = 4, giving triangles (0, 3, 1) and (1, 3, 4).
    /// </summary>
    internal static void GenerateIndices(uint[] indices, int rows, int cols)
    {
        int idx = 0;
        for (int r = 0; r < rows - 1; r++)
        {
            int r0 = r * cols;
            int r1 = (r + 1) * cols;
            for (int c = 0; c < cols - 1; c++)
            {
                uint s0 = (uint)(r0 + c);
                uint s1 = (uint)(r0 + c + 1);
                uint s2 = (uint)(r1 + c);
                uint s3 = (uint)(r1 + c + 1);

                // Both triangles share the diagonal s1 to s2 and list their corners in the same
                // rotational order, so the whole surface has a consistent winding.
                indices[idx++] = s0;
                indices[idx++] = s2;
                indices[idx++] = s1;
                indices[idx++] = s1;
                indices[idx++] = s2;
                indices[idx++] = s3;
            }
        }
    }

    /// <summary>
    /// Builds wireframe edge vertex data (GL_LINES pairs) from the solid mesh vertex data.
    /// Emits horizontal and vertical grid lines along row/column boundaries.
    /// </summary>
    /// <param name="solidVertexData">Pre-built solid mesh float data (output of <see cref="Build"/>).</param>
    /// <param name="rows">Grid rows.</param>
    /// <param name="cols">Grid columns.</param>
    /// <param name="wireColor">Color for wireframe lines.</param>
    /// <param name="wireVertexData">Output line vertex buffer (2 verts per edge).</param>
    /// <returns>Number of vertices in the wire buffer.</returns>
    public static int BuildWireframe(float[] solidVertexData, int rows, int cols,
        ChartColor wireColor, ref float[] wireVertexData)
    {
        // solidVertexData must have been built by Build with these same rows and columns; the
        // copies below index it by row and column.
        if (rows < 2 || cols < 2) return 0;

        // Horizontal lines: (rows) × (cols-1) segments, 2 verts each
        int horizSegments = rows * (cols - 1);
        // Vertical lines: (rows-1) × cols segments, 2 verts each
        int vertSegments = (rows - 1) * cols;
        // Example: 3 rows by 4 columns gives 3*3 = 9 horizontal plus 2*4 = 8 vertical segments,
        // which is 34 vertices.
        int totalWireVerts = (horizSegments + vertSegments) * 2;
        int wireFloats = totalWireVerts * FloatsPerVertex;

        if (wireVertexData == null || wireVertexData.Length < wireFloats)
            wireVertexData = new float[wireFloats];

        float wr = wireColor.R * (1f / 255f);
        float wg = wireColor.G * (1f / 255f);
        float wb = wireColor.B * (1f / 255f);
        float wa = wireColor.A * (1f / 255f);

        int wi = 0;

        // Horizontal lines (along columns)
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols - 1; c++)
            {
                // Copy position from solid vertex, with wire color
                CopyPositionWithColor(solidVertexData, r, c, cols, wireVertexData, ref wi, wr, wg, wb, wa);
                CopyPositionWithColor(solidVertexData, r, c + 1, cols, wireVertexData, ref wi, wr, wg, wb, wa);
            }
        }

        // Vertical lines (along rows)
        for (int r = 0; r < rows - 1; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                CopyPositionWithColor(solidVertexData, r, c, cols, wireVertexData, ref wi, wr, wg, wb, wa);
                CopyPositionWithColor(solidVertexData, r + 1, c, cols, wireVertexData, ref wi, wr, wg, wb, wa);
            }
        }

        // The count is in vertices; multiply by FloatsPerVertex to get the floats written.
        return totalWireVerts;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetY(float[] data, int row, int col, int cols)
    {
        return data[(row * cols + col) * FloatsPerVertex + 1];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector3 GetPosition(float[] data, int row, int col, int cols)
    {
        int idx = (row * cols + col) * FloatsPerVertex;
        return new Vector3(data[idx], data[idx + 1], data[idx + 2]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyPositionWithColor(float[] src, int row, int col, int cols,
        float[] dst, ref int writeIdx,
        float r, float g, float b, float a)
    {
        int srcIdx = (row * cols + col) * FloatsPerVertex;
        // writeIdx counts whole vertices, so each call advances the destination by 12 floats.
        int dstIdx = writeIdx * FloatsPerVertex;

        dst[dstIdx + 0] = src[srcIdx + 0];
        dst[dstIdx + 1] = src[srcIdx + 1];
        dst[dstIdx + 2] = src[srcIdx + 2];
        // Line vertices get a fixed up normal instead of the solid normal, while position and UV
        // are copied through.
        dst[dstIdx + 3] = 0f;
        dst[dstIdx + 4] = 1f;
        dst[dstIdx + 5] = 0f;
        dst[dstIdx + 6] = r;
        dst[dstIdx + 7] = g;
        dst[dstIdx + 8] = b;
        dst[dstIdx + 9] = a;
        dst[dstIdx + 10] = src[srcIdx + 10];
        dst[dstIdx + 11] = src[srcIdx + 11];
        writeIdx++;
    }

    /// <summary>
    /// Maps a normalized value in [0, 1] to a color of the given palette.
    /// </summary>
    internal static ChartColor PaletteColor3D(HeatmapPalette3D palette, double t)
    {
        // Clamping here makes every palette function below safe to receive t outside [0, 1]. Any
        // palette value not matched falls back to mid grey.
        t = Math.Clamp(t, 0, 1);
        return palette switch
        {
            HeatmapPalette3D.Viridis => ViridisColor(t),
            HeatmapPalette3D.Thermal => ThermalColor(t),
            HeatmapPalette3D.Rainbow => RainbowColor(t),
            HeatmapPalette3D.Inferno => InfernoColor(t),
            HeatmapPalette3D.Diverging => DivergingColor(t),
            HeatmapPalette3D.Jet => JetColor(t),
            _ => ChartColor.FromRgb(128, 128, 128),
        };
    }

    private static ChartColor ThermalColor(double t)
    {
        // Four quarter segments run black to blue, blue to red, red to yellow and yellow to white.
        // Example: t = 0.375 gives s = 0.5 and (127, 0, 100), as the byte casts truncate.
        if (t < 0.25) { double s = t / 0.25; return ChartColor.FromRgb(0, 0, (byte)(s * 200)); }
        if (t < 0.5) { double s = (t - 0.25) / 0.25; return ChartColor.FromRgb((byte)(s * 255), 0, (byte)(200 - s * 200)); }
        if (t < 0.75) { double s = (t - 0.5) / 0.25; return ChartColor.FromRgb(255, (byte)(s * 255), 0); }
        { double s = (t - 0.75) / 0.25; return ChartColor.FromRgb(255, 255, (byte)(s * 255)); }
    }

    private static ChartColor RainbowColor(double t)
    {
        // The hue runs only up to 300 degrees, so the top end stops at magenta instead of wrapping
        // back to red.
        double h = t * 300;
        double c = 1, xVal = c * (1 - Math.Abs(h / 60 % 2 - 1));
        double r1, g1, b1;
        // This is the HSV-to-RGB sector table at full saturation and value. Example: t = 0.5 gives
        // h = 150 and xVal = 0.5, which is (0, 255, 127).
        if (h < 60) { r1 = c; g1 = xVal; b1 = 0; }
        else if (h < 120) { r1 = xVal; g1 = c; b1 = 0; }
        else if (h < 180) { r1 = 0; g1 = c; b1 = xVal; }
        else if (h < 240) { r1 = 0; g1 = xVal; b1 = c; }
        else { r1 = xVal; g1 = 0; b1 = c; }
        return ChartColor.FromRgb((byte)(r1 * 255), (byte)(g1 * 255), (byte)(b1 * 255));
    }

    private static ChartColor ViridisColor(double t)
    {
        if (t < 0.5)
        {
            double s = t / 0.5;
            // Two linear segments pass through (68, 1, 84) at t = 0, (101, 145, 140) at t = 0.5
            // and (253, 231, 37) at t = 1.
            return ChartColor.FromRgb((byte)(68 + s * 33), (byte)(1 + s * 144), (byte)(84 + s * 56));
        }
        {
            double s = (t - 0.5) / 0.5;
            return ChartColor.FromRgb((byte)(101 + s * 152), (byte)(145 + s * 86), (byte)(140 - s * 103));
        }
    }

    private static ChartColor InfernoColor(double t)
    {
        if (t < 0.33) { double s = t / 0.33; return ChartColor.FromRgb((byte)(s * 120), 0, (byte)(s * 160)); }
        // The last segment divides by 0.34 instead of 0.33, so t = 1 reaches s = 1 and ends at
        // (255, 255, 60).
        if (t < 0.66) { double s = (t - 0.33) / 0.33; return ChartColor.FromRgb((byte)(120 + s * 135), (byte)(s * 80), (byte)(160 - s * 160)); }
        { double s = (t - 0.66) / 0.34; return ChartColor.FromRgb(255, (byte)(80 + s * 175), (byte)(s * 60)); }
    }

    private static ChartColor DivergingColor(double t)
    {
        // Blue at 0 fades to white at 0.5 and then to red at 1.
        if (t < 0.5) { double s = t / 0.5; return ChartColor.FromRgb((byte)(s * 255), (byte)(s * 255), 255); }
        { double s = (t - 0.5) / 0.5; return ChartColor.FromRgb(255, (byte)(255 - s * 255), (byte)(255 - s * 255)); }
    }

    private static ChartColor JetColor(double t)
    {
        // Five segments run from dark blue (0, 0, 128) through blue, cyan, yellow and red to dark
        // red (128, 0, 0) at t = 1.
        if (t < 0.125) { double s = t / 0.125; return ChartColor.FromRgb(0, 0, (byte)(128 + s * 127)); }
        if (t < 0.375) { double s = (t - 0.125) / 0.25; return ChartColor.FromRgb(0, (byte)(s * 255), 255); }
        if (t < 0.625) { double s = (t - 0.375) / 0.25; return ChartColor.FromRgb((byte)(s * 255), 255, (byte)(255 - s * 255)); }
        if (t < 0.875) { double s = (t - 0.625) / 0.25; return ChartColor.FromRgb(255, (byte)(255 - s * 255), 0); }
        { double s = (t - 0.875) / 0.125; return ChartColor.FromRgb((byte)(255 - s * 127), 0, 0); }
    }

    /// <summary>
    /// AVX2 batch normalization: computes (value - min) * invRange for each element of a span.
    /// Falls back to scalar for remaining elements.
    /// </summary>
    /// <param name="values">Raw Z values.</param>
    /// <param name="min">Data minimum.</param>
    /// <param name="invRange">Inverse of the data range.</param>
    internal static void NormalizeAvx2(Span<float> values, float min, float invRange)
    {
        // Spans shorter than one 8-float vector, or machines without AVX2, take the scalar loop,
        // which gives the same results.
        if (Avx2.IsSupported && values.Length >= 8)
        {
            var vMin = Vector256.Create(min);
            var vInvRange = Vector256.Create(invRange);

            ref float readStart = ref MemoryMarshal.GetReference(values);
            // The vector loop covers the largest multiple of 8 elements and writes each result
            // back in place. Example: 20 values give 16 in two vector steps and 4 in the scalar
            // tail.
            int simdLength = values.Length - (values.Length % 8);

            for (int i = 0; i < simdLength; i += 8)
            {
                ref float dataRef = ref Unsafe.Add(ref readStart, i);
                var vData = Vector256.LoadUnsafe(in dataRef);
                var vNorm = Avx.Multiply(Avx.Subtract(vData, vMin), vInvRange);
                vNorm.StoreUnsafe(ref dataRef);
            }

            for (int i = simdLength; i < values.Length; i++)
                values[i] = (values[i] - min) * invRange;
            return;
        }

        // Scalar fallback
        for (int i = 0; i < values.Length; i++)
            values[i] = (values[i] - min) * invRange;
    }
}
