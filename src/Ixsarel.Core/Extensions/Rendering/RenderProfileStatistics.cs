using System.Collections.Generic;

namespace Ixsarel.Core.Extensions.Rendering;

/// <summary>
/// Snapshot of profiling statistics across multiple render frames.
/// </summary>
public sealed record RenderProfileStatistics
{
    /// <summary>Number of frames included in the snapshot.</summary>
    public ulong FrameCount { get; init; }

    /// <summary>Average frame time in milliseconds.</summary>
    public double AvgFrameTimeMs { get; init; }

    /// <summary>Minimum frame time observed.</summary>
    public double MinFrameTimeMs { get; init; }

    /// <summary>Maximum frame time observed.</summary>
    public double MaxFrameTimeMs { get; init; }

    /// <summary>95th percentile frame time.</summary>
    public double P95FrameTimeMs { get; init; }

    /// <summary>99th percentile frame time.</summary>
    public double P99FrameTimeMs { get; init; }

    /// <summary>Average frames per second.</summary>
    public double AvgFps { get; init; }

    /// <summary>Per-operation timing breakdown within a frame.</summary>
    public IReadOnlyDictionary<string, double> OperationBreakdown { get; init; }
        = new Dictionary<string, double>();
}
