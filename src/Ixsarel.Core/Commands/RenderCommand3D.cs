using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Commands;

/// <summary>
/// 3D GPU render command. Used for mesh geometry, lines, points, instance rendering.
/// </summary>
public sealed class RenderCommand3D
{
    public RenderCommandType3D Type { get; init; }
    /// <summary>
    /// Defaults to identity so commands that set no transform draw in world space.
    /// </summary>
    public Matrix4x4 ModelMatrix { get; init; } = Matrix4x4.Identity;
    public float[]? VertexData { get; init; }
    /// <summary>
    /// Counts are stored separately from arrays, which may be longer than the data in use.
    /// </summary>
    public int VertexCount { get; init; }
    public uint[]? Indices { get; init; }
    public int IndexCount { get; init; }
    public float[]? ParticleData { get; init; }
    public int ParticleCount { get; init; }
    public Rect ClipRect { get; init; }
    public object? Tag { get; init; }
    /// <summary>
    /// -1 marks a command not tied to a series or data point.
    /// </summary>
    public int SeriesIndex { get; init; } = -1;
    public int DataPointIndex { get; init; } = -1;
}

/// <summary>
/// 3D render command types for GPU pipelines.
/// </summary>
public enum RenderCommandType3D
{
    /// <summary>Draw a triangle mesh with lighting (surface, box plot, pie tops).</summary>
    DrawMesh,
    /// <summary>Draw particles with point sprites (scatter series).</summary>
    DrawParticles,
    /// <summary>Draw 3D wireframe lines (axis grid, box edges).</summary>
    DrawLines3D,
    /// <summary>Draw instanced geometry (bar chart bars, pie wedges).</summary>
    DrawInstances,
    /// <summary>Set the MVP matrix for subsequent draw commands.</summary>
    SetMvpMatrix,
    /// <summary>Set lighting parameters (direction, ambient, specular).</summary>
    SetLightingParams,
    /// <summary>Push a 3D clip plane.</summary>
    PushClip3D,
    /// <summary>Pop the last 3D clip plane.</summary>
    PopClip3D
}

/// <summary>
/// Command list for 3D render passes. Uses the same allocation-free pattern as RenderCommandList.
/// </summary>
public sealed class RenderCommandList3D
{
    private const int kInitialCapacity = 256;
    /// <summary>
    /// Array is never shrunk; Clear keeps capacity and references for reuse.
    /// </summary>
    private RenderCommand3D[] _buffer = new RenderCommand3D[kInitialCapacity];
    private int _count;

    /// <summary>Zero-allocation span view of all recorded commands.</summary>
    public ReadOnlySpan<RenderCommand3D> Commands => _buffer.AsSpan(0, _count);

    /// <summary>Number of commands currently recorded.</summary>
    public int Count => _count;

    /// <summary>Appends a command, growing the backing buffer if needed.</summary>
    public void Add(RenderCommand3D cmd)
    {
        // Capacity doubles when full, e.g. 256 to 512, keeping Add amortized constant time.
        if (_count == _buffer.Length)
            Array.Resize(ref _buffer, _buffer.Length * 2);

        _buffer[_count++] = cmd;
    }

    /// <summary>Resets count to zero without releasing the backing buffer.</summary>
    public void Clear() => _count = 0;

    /// <summary>Resets count and zeros the backing buffer, releasing object references.</summary>
    public void ClearAndRelease()
    {
        // The whole buffer is zeroed, so slots left from an earlier Clear or a larger frame are
        // released too.
        Array.Clear(_buffer);
        _count = 0;
    }
}
