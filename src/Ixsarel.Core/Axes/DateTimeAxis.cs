/*
 * Keeps the base linear coordinate mapping and takes every tick from one DateTimeTickProvider
 * instance.
 */
using Ixsarel.Core.Axes.Ticks;

namespace Ixsarel.Core.Axes
{
    public sealed class DateTimeAxis : AxisCore
    {
        private readonly DateTimeTickProvider _tickProvider = new();

        public override ITickProvider TickProvider => _tickProvider;
    }
}
