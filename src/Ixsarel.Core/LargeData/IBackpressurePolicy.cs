/*
 * A policy contract that maps queued count and batch size to accept, drop, decimate or pause.
 */
namespace Ixsarel.Core.LargeData;

public interface IBackpressurePolicy
{
    string Name { get; }
    BackpressureAction Evaluate(long queuedCount, int batchSize);
    void Reset();
}

public enum BackpressureAction
{
    Accept,
    Drop,
    Decimate,
    Pause
}
