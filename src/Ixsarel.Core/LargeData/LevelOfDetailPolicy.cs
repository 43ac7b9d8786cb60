namespace Ixsarel.Core.LargeData;

using Math = System.Math;

/// <summary>
/// Determines which pre-computed LOD level to use based on viewport dimensions.
/// </summary>
public readonly struct LevelOfDetailRequest
{
    /// <summary>Gets the total number of source data points.</summary>
    public required long TotalRecordCount { get; init; }

    /// <summary>Gets the number of available pre-computed LOD levels.</summary>
    public required int AvailableLevels { get; init; }

    /// <summary>Gets the viewport width in pixels.</summary>
    public required double ViewportWidth { get; init; }

    /// <summary>Gets the viewport height in pixels.</summary>
    public required double ViewportHeight { get; init; }

    /// <summary>Gets the maximum rendered point count.</summary>
    public long MaxRenderedPoints { get; init; }

    /// <summary>Gets the zoom level multiplier (1.0 = fit-to-viewport).</summary>
    public double ZoomLevel { get; init; } = 1.0;

    /// <summary>Gets the memory budget in bytes.</summary>
    public long MemoryBudgetBytes { get; init; }

    /// <summary>Initializes a request with default values.</summary>
    public LevelOfDetailRequest()
    {
    }
}

/// <summary>
/// Finds the most appropriate level-of-detail based on the viewport size.
/// </summary>
public sealed class DefaultLevelOfDetailPolicy : ILevelOfDetailPolicy
{
    /// <inheritdoc />
    public int SelectLevel(LevelOfDetailRequest request)
    {
        // With one level or no data only level 0 can be chosen.
        if (request.AvailableLevels <= 1 || request.TotalRecordCount <= 0)
            return 0;

        // Target: the max rendered points, or the viewport area when not set.
        long targetPoints = request.MaxRenderedPoints > 0
            ? request.MaxRenderedPoints
            : (long)(request.ViewportWidth * request.ViewportHeight);

        // A zero or negative viewport with no MaxRenderedPoints leaves no target, so full detail
        // is returned.
        if (targetPoints <= 0) return 0;

        // Number of source points per target point.
        double pointsPerTarget = (double)request.TotalRecordCount / targetPoints;

        // This check runs before the zoom adjustment, so zoom never raises the level here.
        if (pointsPerTarget <= 1.0) return 0; // Full detail at this zoom level.

        // Zoom factor increases requested detail.
        if (request.ZoomLevel > 1.0)
            pointsPerTarget /= request.ZoomLevel;

        // Each LOD level is a power of 2.
        int level = (int)Math.Ceiling(Math.Log2(Math.Max(pointsPerTarget, 1.0)));
        // Level n halves n times: 10,000,000 points for a 1000x1000 viewport gives ratio 10,
        // ceil(log2 10) = 4, clamped to the highest available level.
        return Math.Clamp(level, 0, request.AvailableLevels - 1);
    }
}

/// <summary>
/// Enforces memory budget constraints for large dataset operations.
/// </summary>
public sealed class MemoryBudget
{
    /// <summary>
    /// Updated only through Interlocked so concurrent Allocate and Release calls do not lose
    /// counts.
    /// </summary>
    private long _currentBytes;

    /// <summary>Gets the maximum allowed bytes.</summary>
    public long MaxBytes { get; }

    /// <summary>Gets the currently allocated bytes.</summary>
    public long CurrentBytes => Interlocked.Read(ref _currentBytes);

    /// <summary>Gets the remaining available bytes.</summary>
    public long RemainingBytes => MaxBytes > 0 ? MaxBytes - CurrentBytes : long.MaxValue;

    /// <summary>Gets the utilization percentage (0..1).</summary>
    public double Utilization => MaxBytes > 0 ? (double)CurrentBytes / MaxBytes : 0.0;

    /// <summary>
    /// Initializes a memory budget with the given maximum bytes.
    /// </summary>
    /// <param name="maxBytes">Maximum allowed bytes. 0 means unlimited.</param>
    public MemoryBudget(long maxBytes)
    {
        MaxBytes = Math.Max(0, maxBytes);
    }

    /// <summary>
    /// Checks whether an allocation of the given size would exceed the budget.
    /// </summary>
    public bool CanAllocate(long bytes)
    {
        // A MaxBytes of zero means unlimited.
        if (MaxBytes <= 0) return true;
        // Only a snapshot; another thread can allocate between this check and Allocate.
        return CurrentBytes + bytes <= MaxBytes;
    }

    /// <summary>
    /// Attempts to allocate the given number of bytes.
    /// </summary>
    /// <returns><c>true</c> if the allocation succeeded; <c>false</c> if it would exceed the budget.</returns>
    public bool Allocate(long bytes)
    {
        // The bytes are added even when the result exceeds the budget, so a false return still
        // requires a matching Release.
        long newTotal = Interlocked.Add(ref _currentBytes, bytes);
        return MaxBytes <= 0 || newTotal <= MaxBytes;
    }

    /// <summary>
    /// Releases previously allocated bytes.
    /// </summary>
    public void Release(long bytes)
    {
        // Over-releasing would leave a negative count; it is reset to zero, though the read and
        // the exchange are not one atomic step.
        long newTotal = Interlocked.Add(ref _currentBytes, -bytes);
        if (newTotal < 0)
            Interlocked.Exchange(ref _currentBytes, 0);
    }

    /// <summary>Resets the budget to zero.</summary>
    public void Reset() => Interlocked.Exchange(ref _currentBytes, 0);

    /// <summary>Gets a human-readable summary.</summary>
    public override string ToString() =>
        MaxBytes > 0
            ? $"MemoryBudget({CurrentBytes / (1024.0 * 1024):F1} / {MaxBytes / (1024.0 * 1024):F1} MB, {Utilization:P0})"
            : "MemoryBudget(unlimited)";

    /// <summary>Default budget for mobile/embedded profiles (256 MB).</summary>
    public static MemoryBudget Default256Mb { get; } = new(256 * 1024 * 1024);

    /// <summary>Default budget for desktop profiles (1 GB).</summary>
    public static MemoryBudget Default1Gb { get; } = new(1024 * 1024 * 1024);

    /// <summary>No memory limit.</summary>
    public static MemoryBudget Unlimited { get; } = new(0);
}
