/*
 * Contracts for reducing a span to a target count and choosing a detail level.
 */
using System;

namespace Ixsarel.Core.LargeData;

public interface IDecimationStrategy<T>
{
    string Name { get; }
    DecimationResult<T> Decimate(ReadOnlySpan<T> source, int targetCount);
}

public interface ILevelOfDetailPolicy
{
    int SelectLevel(LevelOfDetailRequest request);
}
