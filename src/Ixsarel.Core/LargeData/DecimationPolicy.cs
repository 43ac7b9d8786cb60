namespace Ixsarel.Core.LargeData;

using Math = System.Math;

/// <summary>
/// Result of a decimation operation.
/// </summary>
/// <typeparam name="T">Element type.</typeparam>
public readonly struct DecimationResult<T>
{
    /// <summary>Gets the decimated data.</summary>
    public required T[] Data { get; init; }

    /// <summary>Gets the original element count before decimation.</summary>
    public required int OriginalCount { get; init; }

    /// <summary>Gets the decimated element count.</summary>
    public int OutputCount => Data.Length;

    /// <summary>Gets the reduction ratio (Original / Output).</summary>
    public double Ratio => OutputCount > 0 ? (double)OriginalCount / OutputCount : 1.0;
}

/// <summary>
/// Nth-point decimation strategy. Picks every Nth element from the source,
/// preserving order.
/// </summary>
/// <typeparam name="T">Element type.</typeparam>
public sealed class NthPointDecimation<T> : IDecimationStrategy<T>
{
    /// <inheritdoc />
    public string Name => "NthPoint";

    /// <inheritdoc />
    public DecimationResult<T> Decimate(ReadOnlySpan<T> source, int targetCount)
    {
        // A non-positive target or an already small source returns a full copy, never an empty
        // array.
        if (source.Length <= targetCount || targetCount <= 0)
            return new DecimationResult<T> { Data = source.ToArray(), OriginalCount = source.Length };

        // Integer division, so the output can exceed targetCount: 10 items toward 4 gives step 2
        // and 5 outputs.
        int step = Math.Max(1, source.Length / targetCount);
        // Ceiling division counts indices 0, step, 2*step and so on below Length, so the loop
        // always fills the array exactly.
        int outputSize = (source.Length + step - 1) / step;
        var result = new T[outputSize];
        int written = 0;

        for (int i = 0; i < source.Length && written < outputSize; i += step)
            result[written++] = source[i];

        if (written < outputSize)
            Array.Resize(ref result, written);

        return new DecimationResult<T> { Data = result, OriginalCount = source.Length };
    }
}
