namespace Ixsarel.Core.Streaming;

using Ixsarel.Core.Series;

/// <summary>Result of an asynchronous 3D mesh build.</summary>
public readonly struct AsyncMeshResult
{
    /// <summary>Constructs an async mesh result from pre-built vertex and index arrays.</summary>
    public AsyncMeshResult(float[] vertices, uint[] indices, MeshBuildResult result)
    {
        // The arrays are stored by reference, not copied.
        Vertices = vertices;
        Indices  = indices;
        Result   = result;
    }

    /// <summary>Packed 12-float-per-vertex buffer, ready for GPU upload.</summary>
    public float[] Vertices { get; }

    /// <summary>Triangle index buffer.</summary>
    public uint[] Indices { get; }

    /// <summary>Metadata returned by <see cref="SurfaceMesh3DBuilder.Build"/>.</summary>
    public MeshBuildResult Result { get; }
}
