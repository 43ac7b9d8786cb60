using System.Collections.Generic;

namespace Ixsarel.Core.Extensions.Rendering;

/// <summary>
/// Per-frame timing breakdown captured by the profiler.
/// </summary>
public sealed record RenderFrameTiming
{
    /// <summary>Monotonic frame counter.</summary>
    public ulong FrameNumber { get; init; }

    /// <summary>Total wall-clock time for the entire frame in milliseconds.</summary>
    public double TotalFrameTimeMs { get; init; }

    /// <summary>Frame submission timestamp in platform ticks.</summary>
    public long TimestampTicks { get; init; }

    /// <summary>
    /// Individual operation timings (e.g., "TexturePreparation", "Draw", "Blit").
    /// Keys are operation names, values are elapsed milliseconds.
    /// </summary>
    public IReadOnlyDictionary<string, double> Timings { get; init; }
        = new Dictionary<string, double>();
}
