namespace Ixsarel.Core.Streaming;

/// <summary>
/// Frame-time budget and decimation settings for keeping the 3D render loop at the
/// 30 FPS target.
///
/// <para>
/// <b>Decimation strategy:</b> The ratio is a value in (0, 1] that represents
/// the target fraction of intermediate grid cells to keep. <c>1.0</c> means no
/// decimation; <c>0.5</c> halves the number of intermediate points.
/// </para>
/// </summary>
public sealed class FrameBudget3D
{
    /// <summary>
    /// CPU frame-time budget in milliseconds (covers mesh rebuild, data update,
    /// simulation, and render-thread overhead).
    /// </summary>
    public double CpuBudgetMs { get; set; } = DefaultCpuBudgetMs;

    /// <summary>GPU frame-time budget in milliseconds.</summary>
    public double GpuBudgetMs { get; set; } = DefaultGpuBudgetMs;

    // ── Defaults ────────────────────────────────────────────────────────────────

    /// <summary>Default CPU budget (8 ms).</summary>
    public const double DefaultCpuBudgetMs = 8.0;
    /// <summary>Default GPU budget (12 ms).</summary>
    public const double DefaultGpuBudgetMs = 12.0;

    /// <summary>Lower bound for the decimation ratio.</summary>
    public double MinDecimationRatio { get; set; } = 0.10;

    /// <summary>Step size to reduce decimation quality by.</summary>
    public double DecimationStepDown { get; set; } = 0.10;

    /// <summary>Step size to increase decimation quality by.</summary>
    public double DecimationStepUp { get; set; } = 0.05;

    /// <summary>
    /// Number of consecutive over-budget frames before the ratio is decreased.
    /// Prevents single spikes from modifying the decimation level.
    /// </summary>
    public int OverBudgetThreshold { get; set; } = 3;
}
