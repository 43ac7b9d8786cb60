using Ixsarel.Core.Axes.Ticks;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes
{
    public sealed class LogarithmicAxis : AxisCore
    {
        private readonly LogarithmicTickProvider _tickProvider = new();

        public override ITickProvider TickProvider => _tickProvider;

        /// <summary>
        /// Maps in log10 space; values at or below zero are clamped to double.Epsilon first, so 1
        /// to 1000 becomes 0 to 3, and the calculator takes each data value to log10 likewise.
        /// </summary>
        public override CoordinateCalculator CreateCoordinateCalculator(double viewportOffset)
        {
            double minLog = System.Math.Log10(System.Math.Max(VisibleRange.Min, double.Epsilon));
            double maxLog = System.Math.Log10(System.Math.Max(VisibleRange.Max, double.Epsilon));
            bool isVertical = Alignment is AxisAlignment.Left or AxisAlignment.Right;
            return new CoordinateCalculator(new DoubleRange(minLog, maxLog), viewportOffset,
                                            ViewportSize, isVertical, logarithmic: true);
        }
    }
}
