using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes.Ticks;

/// <summary>
/// Computes tick positions and labels for a visible range.
/// </summary>
public interface ITickProvider
{
    /// <summary>
    /// Implementations return an empty list when maxTicks is zero or negative.
    /// </summary>
    IReadOnlyList<TickInfo> GetTicks(DoubleRange range, int maxTicks);
}
