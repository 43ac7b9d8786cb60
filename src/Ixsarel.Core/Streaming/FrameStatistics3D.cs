namespace Ixsarel.Core.Streaming;

/// <summary>
/// Per-frame timing and quality metrics, published after a 3D scene has been
/// rendered.  Consumed by UI overlays, telemetry, and performance monitoring tools.
/// </summary>
public readonly struct FrameStatistics3D
{
    /// <summary>Sequential frame counter.</summary>
    public readonly ulong FrameNumber;

    /// <summary>Total CPU time for this frame (ms).</summary>
    public readonly double CpuFrameTimeMs;

    /// <summary>GPU frame time (ms).</summary>
    public readonly double GpuFrameTimeMs;

    /// <summary>Total number of vertices submitted to the GPU this frame.</summary>
    public readonly int VertexCount;

    /// <summary>Number of distinct draw calls issued this frame.</summary>
    public readonly int DrawCallCount;

    /// <summary>
    /// Decimation ratio applied to intermediate cells this frame (0 &lt; r ≤ 1).
    /// 1.0 means no decimation.
    /// </summary>
    public readonly double DecimationRatio;

    /// <summary>Whether SSAO was rendered this frame.</summary>
    public readonly bool SsaoEnabled;

    /// <summary>Whether bloom was rendered this frame.</summary>
    public readonly bool BloomEnabled;

    /// <summary>Per-frame metrics captured after a 3D scene render completes.</summary>
    public FrameStatistics3D(
        ulong  frameNumber,
        double cpuFrameTimeMs,
        double gpuFrameTimeMs,
        int    vertexCount,
        int    drawCallCount,
        double decimationRatio,
        bool   ssaoEnabled,
        bool   bloomEnabled)
    {
        // The constructor does not check the ratio, so the stated range of 0 to 1 holds only if
        // callers keep to it.
        FrameNumber       = frameNumber;
        CpuFrameTimeMs    = cpuFrameTimeMs;
        GpuFrameTimeMs    = gpuFrameTimeMs;
        VertexCount       = vertexCount;
        DrawCallCount     = drawCallCount;
        DecimationRatio   = decimationRatio;
        SsaoEnabled       = ssaoEnabled;
        BloomEnabled      = bloomEnabled;
    }
}
