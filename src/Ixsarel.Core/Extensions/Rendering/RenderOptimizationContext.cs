namespace Ixsarel.Core.Extensions.Rendering;

/// <summary>
/// Context describing the current rendering pipeline state for optimisation decisions.
/// </summary>
public sealed record RenderOptimizationContext
{
    /// <summary>The rendering backend identifier (e.g. "CPU-Only").</summary>
    public required string RendererBackend { get; init; }

    /// <summary>Number of active chart series.</summary>
    public int SeriesCount { get; init; }

    /// <summary>Total data points across all series.</summary>
    public long TotalDataPoints { get; init; }

    /// <summary>Viewport width in pixels.</summary>
    public double ViewportWidth { get; init; }

    /// <summary>Viewport height in pixels.</summary>
    public double ViewportHeight { get; init; }

    /// <summary>Target frame rate (e.g. 60).</summary>
    public double TargetFps { get; init; } = 60.0;

    /// <summary>Whether the current scene includes real-time streaming data.</summary>
    public bool IsRealTimeStreaming { get; init; }

    /// <summary>Arbitrary extension properties.</summary>
    public IReadOnlyDictionary<string, object?> Properties { get; init; }
        = new Dictionary<string, object?>();
}
