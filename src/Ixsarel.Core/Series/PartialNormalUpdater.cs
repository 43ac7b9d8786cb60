/*
 * Recomputes per-vertex normals for a grid of rows × cols vertices stored in one flat float array,
 * touching only rows that were reported as changed. Callers record changed rows with MarkDirty,
 * which grows a single min/max row range. They then call UpdateNormals, which takes height slopes
 * from neighbouring vertices, or UpdateFlatNormals, which uses one normal per cell. Either pass
 * widens the range by one row on each side, writes normals at float offsets 3–5 of each vertex,
 * clears the dirty state and returns the rows it wrote. GetUploadRange turns that row pair into a
 * float offset and count covering just that slice of the array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Numerics;
using Ixsarel.Core.Primitives;
namespace Ixsarel.Core.Series;

using Math = System.Math;
public sealed class PartialNormalUpdater
{
    /// <summary>
    /// Stride of one vertex in floats; every index below is (row * cols + col) * 12, so vertexData
    /// must use exactly this layout, with position at offsets 0–2.
    /// </summary>
    public const int FloatsPerVertex = 12;
    private readonly int _rows;
    private readonly int _cols;
    /// <summary>
    /// Inclusive range of changed rows, meaningful only while _hasDirty is true; otherwise it is
    /// held at int.MaxValue/int.MinValue.
    /// </summary>
    private int _dirtyRowMin;
    private int _dirtyRowMax;
    private bool _hasDirty;
    public PartialNormalUpdater(int rows, int cols)
    {
        // Both passes read neighbouring rows and columns, and the smooth pass spaces vertices 2/(n
        // - 1) apart, which a single row or column would turn into a division by zero.
        if (rows < 2) throw new ArgumentOutOfRangeException(nameof(rows), "At least 2 rows required.");
        if (cols < 2) throw new ArgumentOutOfRangeException(nameof(cols), "At least 2 columns required.");
        _rows = rows; _cols = cols;
        _dirtyRowMin = int.MaxValue; _dirtyRowMax = int.MinValue; _hasDirty = false;
    }
    public int Rows => _rows;
    public int Cols => _cols;
    public bool HasDirtyRows => _hasDirty;
    public int DirtyRowMin => _dirtyRowMin;
    public int DirtyRowMax => _dirtyRowMax;
    /// <summary>
    /// Merges the new inclusive range into the pending one as a single span: MarkDirty(5, 7) then
    /// MarkDirty(2, 3) leaves 2..7, so row 4 is recomputed too.
    /// </summary>
    public void MarkDirty(int rowMin, int rowMax)
    {
        if (rowMin < 0 || rowMin >= _rows) throw new ArgumentOutOfRangeException(nameof(rowMin));
        if (rowMax < rowMin || rowMax >= _rows) throw new ArgumentOutOfRangeException(nameof(rowMax));
        if (_hasDirty) { _dirtyRowMin = Math.Min(_dirtyRowMin, rowMin); _dirtyRowMax = Math.Max(_dirtyRowMax, rowMax); }
        else { _dirtyRowMin = rowMin; _dirtyRowMax = rowMax; _hasDirty = true; }
    }
    public void MarkDirty(int row) => MarkDirty(row, row);
    public void ClearDirty() { _dirtyRowMin = int.MaxValue; _dirtyRowMax = int.MinValue; _hasDirty = false; }
    /// <summary>
    /// Returns (-1, -1) and leaves the data alone when nothing is dirty. A normal depends on the
    /// rows above and below, so a change in row 5 also alters rows 4 and 6; hence the range grows
    /// by one row each way, clamped to the grid. For example, dirty rows 0..3 on 10 rows give (0,
    /// 4).
    /// </summary>
    public (int, int) UpdateNormals(float[] vertexData)
    {
        if (!_hasDirty) return (-1, -1);
        // This check comes after the dirty test, so a short array is not reported when there is
        // nothing to update.
        if (vertexData.Length < _rows * _cols * FloatsPerVertex) throw new ArgumentException("Vertex data is too short for the grid dimensions.", nameof(vertexData));
        int startRow = Math.Max(0, _dirtyRowMin - 1);
        int endRow = Math.Min(_rows - 1, _dirtyRowMax + 1);
        RecalculateSmoothNormals(vertexData, startRow, endRow);
        ClearDirty();
        return (startRow, endRow);
    }
    /// <summary>
    /// Same dirty handling, length check and one-row widening as UpdateNormals, but it writes
    /// per-cell flat normals.
    /// </summary>
    public (int, int) UpdateFlatNormals(float[] vertexData)
    {
        if (!_hasDirty) return (-1, -1);
        if (vertexData.Length < _rows * _cols * FloatsPerVertex) throw new ArgumentException("Vertex data is too short for the grid dimensions.", nameof(vertexData));
        int startRow = Math.Max(0, _dirtyRowMin - 1);
        int endRow = Math.Min(_rows - 1, _dirtyRowMax + 1);
        RecalculateFlatNormals(vertexData, startRow, endRow);
        ClearDirty();
        return (startRow, endRow);
    }
    /// <summary>
    /// Converts an inclusive row range into (float offset, float count) within vertexData. For
    /// example, cols = 4 and rows 2..3 give an offset of 2*4*12 = 96 and a count of 2*4*12 = 96.
    /// </summary>
    public (int, int) GetUploadRange(int startRow, int endRow)
    {
        int floatOffset = startRow * _cols * FloatsPerVertex;
        int floatCount = (endRow - startRow + 1) * _cols * FloatsPerVertex;
        return (floatOffset, floatCount);
    }
    private void RecalculateSmoothNormals(float[] vertexData, int startRow, int endRow)
    {
        // The grid is treated as spanning 2 units in each direction, so 5 columns give dx = 0.5.
        // Rows advance along z and columns along x.
        float dx = 2.0f / (_cols - 1);
        float dz = 2.0f / (_rows - 1);
        for (int row = startRow; row <= endRow; row++)
        {
            for (int col = 0; col < _cols; col++)
            {
                int idx = (row * _cols + col) * FloatsPerVertex;
                // Neighbour indices are clamped at the border, so an edge vertex reads itself as
                // one neighbour; the branches below then replace the central difference there.
                float hL = GetY(vertexData, row, Math.Max(col - 1, 0));
                float hR = GetY(vertexData, row, Math.Min(col + 1, _cols - 1));
                float hD = GetY(vertexData, Math.Max(row - 1, 0), col);
                float hU = GetY(vertexData, Math.Min(row + 1, _rows - 1), col);
                // Central difference over two spacings: with hL = 1, hR = 2 and dx = 0.5, dhdx = 1
                // / 1.0 = 1.
                float dhdx = (hR - hL) / (2.0f * dx);
                float dhdz = (hU - hD) / (2.0f * dz);
                // At a border the clamped neighbour equals the vertex itself, so the central
                // formula would halve the slope. A one-sided difference over one spacing is used
                // instead: at col 0 with h = 1, hR = 2 and dx = 0.5, this gives 2.
                if (col == 0) dhdx = (hR - GetY(vertexData, row, col)) / dx;
                else if (col == _cols - 1) dhdx = (GetY(vertexData, row, col) - hL) / dx;
                if (row == 0) dhdz = (hU - GetY(vertexData, row, col)) / dz;
                else if (row == _rows - 1) dhdz = (GetY(vertexData, row, col) - hD) / dz;
                // The height field y = h(x, z) has a normal proportional to (-dh/dx, 1, -dh/dz).
                // Because Y is fixed at 1, the vector is never zero and the normal always has a
                // positive Y.
                Vector3 normal = Vector3.Normalize(new Vector3(-dhdx, 1.0f, -dhdz));
                vertexData[idx + 3] = normal.X; vertexData[idx + 4] = normal.Y; vertexData[idx + 5] = normal.Z;
            }
        }
    }
    /// <summary>
    /// Each vertex receives the normal of the cell spanned by itself and its +row and +col
    /// neighbours. On the last row or column the clamped neighbour coincides with the vertex, so
    /// the cross product is zero and Normalize yields NaN; the check below then substitutes
    /// straight up (UnitY).
    /// </summary>
    private void RecalculateFlatNormals(float[] vertexData, int startRow, int endRow)
    {
        for (int row = startRow; row <= endRow; row++)
        {
            for (int col = 0; col < _cols; col++)
            {
                int rowP1 = Math.Min(row + 1, _rows - 1);
                int colP1 = Math.Min(col + 1, _cols - 1);
                Vector3 p00 = GetPosition(vertexData, row, col);
                Vector3 p10 = GetPosition(vertexData, rowP1, col);
                Vector3 p01 = GetPosition(vertexData, row, colP1);
                // If rows advance along +z and columns along +x, as the smooth pass's spacing
                // assumes, then cross(+z, +x) points along +Y for a flat grid, matching the smooth
                // pass.
                Vector3 edge1 = p10 - p00;
                Vector3 edge2 = p01 - p00;
                Vector3 faceNormal = Vector3.Normalize(Vector3.Cross(edge1, edge2));
                if (float.IsNaN(faceNormal.X)) faceNormal = Vector3.UnitY;
                int idx = (row * _cols + col) * FloatsPerVertex;
                vertexData[idx + 3] = faceNormal.X; vertexData[idx + 4] = faceNormal.Y; vertexData[idx + 5] = faceNormal.Z;
            }
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private float GetY(float[] vertexData, int row, int col) => vertexData[(row * _cols + col) * FloatsPerVertex + 1];
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Vector3 GetPosition(float[] vertexData, int row, int col)
    {
        int idx = (row * _cols + col) * FloatsPerVertex;
        return new Vector3(vertexData[idx], vertexData[idx + 1], vertexData[idx + 2]);
    }
}
