namespace Ixsarel.Core.Streaming;

using Math = System.Math;

using System.Collections;
using System.Numerics;

/// <summary>
/// Tracks which vertices in a 3D triangle mesh have changed since the last GPU
/// upload and computes the minimal set of per-vertex patches required to update
/// the GPU buffer without rebuilding the entire mesh.
///
/// <para>
/// <b>Single-responsibility principle:</b> this class only computes <i>what changed</i>.
/// Applying the patches to the GPU is left to the caller.
/// </para>
///
/// <para>
/// <b>Usage pattern (per-frame):</b>
/// <code>
///   _tracker.MarkDirty(changedRow, changedCol);   // mark changed vertices
///   var patches = _tracker.ComputePatches(…);       // diff: dirty set → patches
///   // upload patches to the GPU buffer
///   _tracker.ClearDirty();                           // reset dirty set
/// </code>
/// </para>
/// </summary>
public sealed class DeltaUpdateTracker3D
{
    // ── Constants ────────────────────────────────────────────────────────

    private const int kFloatsPerVertex = 12;     // pos(3) + normal(3) + color(4) + uv(2)

    // ── State ────────────────────────────────────────────────────────────

    private readonly int       _rows;
    private readonly int       _cols;
    /// <summary>
    /// Cell (r, c) is stored at bit r * _cols + c; for example, with 5 columns, (2, 3) is bit 13.
    /// </summary>
    private readonly BitArray  _dirtyGrid;         // 1 bit per (row, col) grid cell
    private readonly List<VertexPatch> _patches = new();

    // ── Constructor ───────────────────────────────────────────────────────

    /// <summary>
    /// Creates a delta tracker for a <paramref name="rows"/> × <paramref name="cols"/>
    /// vertex grid.
    /// </summary>
    /// <param name="rows">Number of rows in the vertex grid.</param>
    /// <param name="cols">Number of columns in the vertex grid.</param>
    /// <exception cref="ArgumentOutOfRangeException">Either dimension is &lt; 1.</exception>
    public DeltaUpdateTracker3D(int rows, int cols)
    {
        if (rows < 1) throw new ArgumentOutOfRangeException(nameof(rows));
        if (cols < 1) throw new ArgumentOutOfRangeException(nameof(cols));
        _rows     = rows;
        _cols     = cols;
        // The product rows * cols must fit in an int.
        _dirtyGrid = new BitArray(rows * cols);
    }

    // ── Properties ───────────────────────────────────────────────────────

    /// <summary>Number of rows in the tracked grid.</summary>
    public int Rows => _rows;

    /// <summary>Number of columns in the tracked grid.</summary>
    public int Cols => _cols;

    /// <summary>Total number of vertices that are currently marked dirty.</summary>
    public int DirtyCount
    {
        // Counting walks every bit, so it costs O(rows × cols) each time it is read.
        get
        {
            int count = 0;
            for (int i = 0; i < _dirtyGrid.Length; i++)
                if (_dirtyGrid[i]) count++;
            return count;
        }
    }

    /// <summary>
    /// <c>true</c> when there is at least one dirty vertex.
    /// </summary>
    public bool HasDirty
    {
        get
        {
            for (int i = 0; i < _dirtyGrid.Length; i++)
                if (_dirtyGrid[i]) return true;
            return false;
        }
    }

    // ── Dirty-marking API ─────────────────────────────────────────────────

    /// <summary>
    /// Marks a single vertex grid position as dirty so it will be included in the
    /// next <see cref="ComputePatches"/> call.
    /// </summary>
    public void MarkDirty(int row, int col)
    {
        ValidatePosition(row, col);
        _dirtyGrid[row * _cols + col] = true;
    }

    /// <summary>
    /// Marks all vertices in the rectangular sub-region [<paramref name="startRow"/>,
    /// <paramref name="endRow"/>] × [<paramref name="startCol"/>, <paramref name="endCol"/>]
    /// as dirty.
    /// </summary>
    public void MarkDirtyRegion(int startRow, int startCol, int endRow, int endCol)
    {
        // The region is clipped to the grid rather than validated, and an empty or inverted range
        // marks nothing.
        startRow = Math.Max(0, startRow);
        startCol = Math.Max(0, startCol);
        endRow   = Math.Min(_rows - 1, endRow);
        endCol   = Math.Min(_cols - 1, endCol);

        for (int r = startRow; r <= endRow; r++)
            for (int c = startCol; c <= endCol; c++)
                _dirtyGrid[r * _cols + c] = true;
    }

    /// <summary>
    /// Marks all vertices in the grid as dirty, forcing a full patch on the next
    /// update.  Use sparingly — this is equivalent to a full mesh rebuild.
    /// </summary>
    public void MarkAllDirty()
    {
        _dirtyGrid.SetAll(true);
    }

    /// <summary>
    /// Returns <c>true</c> if the vertex at (<paramref name="row"/>, <paramref name="col"/>)
    /// is currently marked dirty.
    /// </summary>
    public bool IsDirty(int row, int col)
    {
        ValidatePosition(row, col);
        return _dirtyGrid[row * _cols + col];
    }

    // ── Patch computation ─────────────────────────────────────────────────

    /// <summary>
    /// For all dirty vertices and their direct neighbours, computes new vertex attribute
    /// values from the provided Z-data and render settings, writes them into
    /// <paramref name="existingVertices"/>, then emits one <see cref="VertexPatch"/> per
    /// affected vertex.  Normals of the neighbours are recomputed as well so that
    /// lighting stays consistent across the patch boundary.
    /// </summary>
    /// <param name="zValues">Latest Z-data grid (may be larger than the tracked region).</param>
    /// <param name="existingVertices">
    /// Current full mesh vertex buffer — updated in place for the affected vertices and
    /// used to read positions of neighbours for normal computation.
    /// </param>
    /// <param name="palette">Active heatmap colour palette.</param>
    /// <param name="minZ">Minimum Z in the data for colour mapping.</param>
    /// <param name="maxZ">Maximum Z in the data for colour mapping.</param>
    /// <param name="heightScale">Z-to-Y displacement multiplier (replicated from render params).</param>
    /// <returns>
    /// Patch list, one entry per affected vertex.
    /// The same list object is reused across calls — do not retain the returned reference.
    /// </returns>
    public IReadOnlyList<VertexPatch> ComputePatches(
        double[][]                zValues,
        float[]                   existingVertices,
        Ixsarel.Core.Series.HeatmapPalette3D palette,
        double                    minZ,
        double                    maxZ,
        float                     heightScale = 1f)
    {
        // The list is reused, so clearing it here invalidates any list returned by the previous
        // call.
        _patches.Clear();
        double range = maxZ - minZ;
        // With a flat data range a divisor of 1 is used, so every t clamps to the low end and no
        // division by zero occurs.
        if (Math.Abs(range) < 1e-12) range = 1.0;

        // Collect all vertices that need redraw — dirty + their 1-ring neighbours.
        var affected = new HashSet<int>();
        // Marking one vertex affects up to nine: for example, an interior vertex brings in its
        // whole 3×3 block.
        for (int r = 0; r < _rows; r++)
        {
            for (int c = 0; c < _cols; c++)
            {
                if (!_dirtyGrid[r * _cols + c]) continue;

                // 1-ring neighbourhood (clipped at boundaries)
                for (int dr = -1; dr <= 1; dr++)
                {
                    for (int dc = -1; dc <= 1; dc++)
                    {
                        int nr = r + dr;
                        int nc = c + dc;
                        if (nr < 0 || nr >= _rows || nc < 0 || nc >= _cols) continue;
                        affected.Add(nr * _cols + nc);
                    }
                }
            }
        }

        // ── Recompute position/color for affected vertices ────────────────
        foreach (int vi in affected)
        {
            int row = vi / _cols;
            int col = vi % _cols;

            // zValues is indexed with the tracker's grid coordinates, so it must cover at least
            // Rows × Cols.
            double zRaw = zValues[row][col];
            float  px   = col;
            // X and Z are the integer grid column and row; only the height comes from the data,
            // scaled by heightScale.
            float  py   = (float)zRaw * heightScale;
            float  pz   = row;

            double t = Math.Clamp((zRaw - minZ) / range, 0.0, 1.0);
            var    color = Ixsarel.Core.Series.SurfaceMesh3DBuilder.PaletteColor3D(palette, t);

            // existingVertices must hold at least Rows × Cols × 12 floats, with the vertices in
            // row-major order.
            int off = vi * kFloatsPerVertex;
            existingVertices[off + 0] = px;
            existingVertices[off + 1] = py;
            existingVertices[off + 2] = pz;

            // Floats 3 to 5 are left alone here; normals are written in the next pass.
            existingVertices[off + 6] = color.R * (1f / 255f);
            existingVertices[off + 7] = color.G * (1f / 255f);
            existingVertices[off + 8] = color.B * (1f / 255f);
            existingVertices[off + 9] = color.A * (1f / 255f);

            existingVertices[off + 10] = _cols > 1 ? (float)col / (_cols - 1) : 0f;
            existingVertices[off + 11] = _rows > 1 ? (float)row / (_rows - 1) : 0f;
        }

        // ── Recompute normals for affected vertices ───────────────────────
        foreach (int vi in affected)
        {
            int   row     = vi / _cols;
            int   col     = vi % _cols;
            Vector3 n     = ComputeVertexNormal(existingVertices, row, col);
            int   off     = vi * kFloatsPerVertex;
            existingVertices[off + 3] = n.X;
            existingVertices[off + 4] = n.Y;
            existingVertices[off + 5] = n.Z;
        }

        // ── Emit patches ──────────────────────────────────────────────────
        foreach (int vi in affected)
        {
            int off   = vi * kFloatsPerVertex;
            var data  = new float[kFloatsPerVertex];
            // Each patch receives its own array copied from the updated buffer, so later changes
            // to the buffer do not affect emitted patches.
            Array.Copy(existingVertices, off, data, 0, kFloatsPerVertex);
            _patches.Add(new VertexPatch(vi, data));
        }

        return _patches;
    }

    /// <summary>
    /// Resets the dirty state so the next frame starts fresh.
    /// Call this after <see cref="ComputePatches"/> once the patches have been applied.
    /// </summary>
    public void ClearDirty()
    {
        // Clearing is separate from ComputePatches, so a failed upload can be retried on the same
        // dirty set.
        _dirtyGrid.SetAll(false);
    }

    // ── Normal computation helper ─────────────────────────────────────────

    private Vector3 ComputeVertexNormal(
        float[]  verts,
        int      row,
        int      col)
    {
        var center = ReadPos(verts, row, col);
        var accum  = Vector3.Zero;
        int valid  = 0;

        // The face normals of the four quadrants around the vertex are summed; any quadrant that
        // runs off the grid edge is skipped.
        TryAddFaceNormal(verts, ref accum, ref valid, center, row,   col-1, row-1, col-1, row-1, col  );
        TryAddFaceNormal(verts, ref accum, ref valid, center, row-1, col,   row-1, col+1, row,   col+1);
        TryAddFaceNormal(verts, ref accum, ref valid, center, row,   col+1, row+1, col+1, row+1, col  );
        TryAddFaceNormal(verts, ref accum, ref valid, center, row+1, col,   row+1, col-1, row,   col-1);

        float len = accum.Length();
        // Written as !(len > …) so that a NaN length also falls back to straight up.
        if (!(len > 1e-8f))
            return Vector3.UnitY;
        return accum / len;
    }

    private void TryAddFaceNormal(
        float[]  verts,
        ref Vector3 accum,
        ref int  count,
        Vector3  center,
        int r1, int c1,
        int r2, int c2,
        int r3, int c3)
    {
        if (r1 < 0 || r1 >= _rows || c1 < 0 || c1 >= _cols) return;
        if (r2 < 0 || r2 >= _rows || c2 < 0 || c2 >= _cols) return;
        if (r3 < 0 || r3 >= _rows || c3 < 0 || c3 >= _cols) return;

        var p1 = ReadPos(verts, r1, c1);
        var p2 = ReadPos(verts, r2, c2);
        // The third corner is bounds-checked but takes no part in the cross product.
        var n  = Vector3.Cross(p2 - center, p1 - center);
        accum += n;
        count++;
    }

    private Vector3 ReadPos(float[] verts, int row, int col)
    {
        int off = (row * _cols + col) * kFloatsPerVertex;
        return new Vector3(verts[off + 0], verts[off + 1], verts[off + 2]);
    }

    private void ValidatePosition(int row, int col)
    {
        // Casting to uint makes a negative index wrap to a large value, so a single comparison
        // covers both ends.
        if ((uint)row >= (uint)_rows)
            throw new ArgumentOutOfRangeException(nameof(row));
        if ((uint)col >= (uint)_cols)
            throw new ArgumentOutOfRangeException(nameof(col));
    }
}
