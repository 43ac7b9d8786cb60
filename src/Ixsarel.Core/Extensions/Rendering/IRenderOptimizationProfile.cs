using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Rendering;

/// <summary>
/// Pluggable rendering optimization profile that adjusts drawing parameters
/// based on hardware, workload, and theme context.
/// </summary>
public interface IRenderOptimizationProfile : IIxsarelExtension, IDisposable
{
    /// <summary>Human-readable profile name.</summary>
    string ProfileName { get; }

    /// <summary>Priority when multiple profiles are active (higher wins).</summary>
    int Priority { get; }

    /// <summary>Gets the optimisation capabilities provided by this profile.</summary>
    RenderOptimizationCapability Capabilities { get; }

    /// <summary>Determines whether this profile can optimise the given context.</summary>
    bool CanApply(RenderOptimizationContext context);

    /// <summary>Gets the optimisation settings this profile recommends as hints.</summary>
    IReadOnlyDictionary<string, object> GetOptimisationHints();

    /// <summary>Applies the optimisation settings.</summary>
    Task ApplyAsync(RenderOptimizationContext context, CancellationToken ct = default);

    /// <summary>Reverts optimisations applied by this provider.</summary>
    Task RevertAsync(CancellationToken ct = default);
}

/// <summary>Capabilities a render optimization profile can provide.</summary>
[Flags]
public enum RenderOptimizationCapability
{
    /// <summary>No optimizations.</summary>
    None = 0,
    /// <summary>Adaptive decimation.</summary>
    AdaptiveDecimation = 1 << 0,
    /// <summary>GPU acceleration hints.</summary>
    GpuAcceleration = 1 << 1,
    /// <summary>Instanced drawing batch optimisation.</summary>
    InstancedDrawing = 1 << 2,
    /// <summary>Multi-threaded command recording hints.</summary>
    MultiThreadedRecording = 1 << 3,
    /// <summary>Draw command batching with texture sorting.</summary>
    CommandBatching = 1 << 4,
    /// <summary>Viewport culling for off-screen geometry.</summary>
    ViewportCulling = 1 << 5,
    /// <summary>Level-of-detail geometry simplification.</summary>
    LevelOfDetail = 1 << 6,
    /// <summary>Dirty region tracking to minimise re-draws.</summary>
    DirtyRegionTracking = 1 << 7,
    /// <summary>Vertex buffer caching for static geometry.</summary>
    VertexBufferCaching = 1 << 8,
}

/// <summary>Rendering profiling extension for GPU/CPU performance measurement.</summary>
public interface IRenderProfiler : IIxsarelExtension, IDisposable
{
    /// <summary>Gets whether active profiling is enabled.</summary>
    bool IsActive { get; }

    /// <summary>Begins a new frame measurement cycle.</summary>
    void BeginFrame(ulong frameNumber);

    /// <summary>Completes the current frame measurement and records statistics.</summary>
    void EndFrame();

    /// <summary>Records a timed region within the current frame.</summary>
    void RecordTiming(string name, double durationMs);

    /// <summary>Gets the current profiling statistics.</summary>
    RenderProfileStatistics GetStatistics();

    /// <summary>Gets the most recent N frame timings.</summary>
    IReadOnlyList<RenderFrameTiming> GetRecentFrames(int maxFrames = 120);

    /// <summary>Starts capturing profiling data.</summary>
    void Start();

    /// <summary>Stops capturing profiling data.</summary>
    void Stop();

    /// <summary>Resets all captured profiling data.</summary>
    void Reset();
}
