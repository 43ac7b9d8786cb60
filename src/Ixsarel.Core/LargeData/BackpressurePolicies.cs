namespace Ixsarel.Core.LargeData;

using Math = System.Math;

/// <summary>
/// Threshold-based backpressure policy that switches from Accept to Decimate
/// when the ingestion queue passes a configurable depth.
/// </summary>
public sealed class ThresholdBackpressurePolicy : IBackpressurePolicy
{
    private readonly long _decimateThreshold;
    private readonly long _dropThreshold;

    /// <inheritdoc />
    public string Name => "Threshold";

    /// <summary>
    /// Initializes a threshold policy.
    /// </summary>
    /// <param name="decimateThreshold">Queue depth at which decimation begins.</param>
    /// <param name="dropThreshold">Queue depth at which batches are dropped.</param>
    public ThresholdBackpressurePolicy(long decimateThreshold, long dropThreshold)
    {
        // Clamped to at least 1 so a zero or negative threshold cannot make every batch decimate
        // from an empty queue.
        _decimateThreshold = Math.Max(1, decimateThreshold);
        // Drop always sits strictly above decimate, so a Decimate band of at least one item always
        // exists even if the arguments are swapped.
        _dropThreshold = Math.Max(_decimateThreshold + 1, dropThreshold);
    }

    /// <inheritdoc />
    public BackpressureAction Evaluate(long queuedCount, int batchSize)
    {
        // The incoming batch is counted, so with thresholds 1000 and 2000 a queue of 900 plus a
        // batch of 100 already decimates.
        if (queuedCount + batchSize >= _dropThreshold)
            return BackpressureAction.Drop;
        if (queuedCount + batchSize >= _decimateThreshold)
            return BackpressureAction.Decimate;
        return BackpressureAction.Accept;
    }

    /// <inheritdoc />
    public void Reset()
    {
        // Stateless — nothing to reset.
    }
}

/// <summary>
/// No-op backpressure policy that always accepts. Use for test/validation scenarios.
/// </summary>
public sealed class NoBackpressurePolicy : IBackpressurePolicy
{
    /// <summary>Gets the singleton instance.</summary>
    public static NoBackpressurePolicy Instance { get; } = new();

    /// <inheritdoc />
    public string Name => "None";

    /// <inheritdoc />
    public BackpressureAction Evaluate(long queuedCount, int batchSize) =>
        BackpressureAction.Accept;

    /// <inheritdoc />
    public void Reset()
    {
        // Stateless.
    }
}
