/*
 * Plain data for interaction: a mutable highlight record keyed by series, data and triangle index,
 * plus a picking scope.
 */
using System.Numerics;

namespace Ixsarel.Core.Rendering;

/// <summary>GPU highlight overlay entry.</summary>
public struct HighlightEntry
{
    public int SeriesIndex;
    public int DataIndex;
    public int TriangleIndex;
    public Vector4 HighlightColor;
    public float ScatterScale;
    public float OutlineWidth;
}

/// <summary>Picking mode.</summary>
public enum PickMode { Mesh, Scatter, All }
