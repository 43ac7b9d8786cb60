using Ixsarel.Core.Axes.Ticks;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes;

/// <summary>
/// A linear numeric axis with automatic nice tick computation.
/// </summary>
public sealed class NumericAxis : AxisCore
{
    /// <summary>
    /// One provider instance is kept per axis, so repeated tick queries reuse it.
    /// </summary>
    private readonly NumericTickProvider _tickProvider = new();
    public override ITickProvider TickProvider => _tickProvider;
}
