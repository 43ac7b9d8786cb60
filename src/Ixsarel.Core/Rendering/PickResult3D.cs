using System.Numerics;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Result of a 3D ray pick.
/// <see cref="None"/> represents a miss (negative indices, distance <see cref="float.MaxValue"/>).
/// </summary>
public readonly struct PickResult3D
{
    /// <summary>Index of the series that was hit. Negative on miss.</summary>
    public int SeriesIndex { get; init; }

    /// <summary>Index of the data item that was hit. Negative on miss.</summary>
    public int DataIndex { get; init; }

    /// <summary>World-space position of the hit.</summary>
    public Vector3 HitPosition { get; init; }

    /// <summary>Index of the triangle that was hit, or -1 for scatter points and misses.</summary>
    public int TriangleIndex { get; init; }

    /// <summary>Distance along the ray to the hit.</summary>
    public float Distance { get; init; }

    /// <summary>True when this result represents a hit.</summary>
    public bool IsHit => SeriesIndex >= 0;

    /// <summary>The "no hit" result.</summary>
    public static readonly PickResult3D None = new()
    {
        SeriesIndex   = -1,
        DataIndex     = -1,
        TriangleIndex = -1,
        Distance      = float.MaxValue
    };
}
