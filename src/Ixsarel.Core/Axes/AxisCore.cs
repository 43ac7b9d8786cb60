/*
 * Holds an axis's visible range and derives tick marks and pixel mapping from it, while subclasses
 * supply the tick provider and may replace the mapping. AutoRange scans the given series and picks
 * the X extent for Top or Bottom axes or the Y extent for any other alignment. It stores that
 * extent in DataRange and, unless HasExplicitVisibleRange is set, pads it by GrowByFraction into
 * VisibleRange, whose setter raises VisibleRangeChanged. CalculateTicks and
 * CreateCoordinateCalculator read VisibleRange when called, so they reflect the latest ranging.
 */
using Ixsarel.Core.Axes.Ticks;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Axes
{
    public abstract class AxisCore
    {
        private DoubleRange _visibleRange = DoubleRange.Empty;
        private string      _id           = "DefaultAxis";

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public DoubleRange VisibleRange
        {
            get => _visibleRange;
            set
            {
                // Assigning a range with the same Min and Max leaves the field unchanged and
                // raises no event.
                if (_visibleRange.Min != value.Min || _visibleRange.Max != value.Max)
                {
                    _visibleRange = value;
                    VisibleRangeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>The full data extent, set by AutoRange.</summary>
        public DoubleRange DataRange      { get; protected set; } = DoubleRange.Empty;

        /// <summary>When true, AutoRange() will not overwrite VisibleRange.</summary>
        public bool HasExplicitVisibleRange { get; set; } = false;

        /// <summary>Padding fraction applied when auto-ranging.</summary>
        public double GrowByFraction { get; set; } = 0.05;

        public event EventHandler? VisibleRangeChanged;

        public double         ViewportSize { get; set; }
        public AxisAlignment  Alignment    { get; set; }

        public abstract ITickProvider TickProvider { get; }

        public IReadOnlyList<TickInfo> CalculateTicks(int maxTicks = 10)
            => TickProvider.GetTicks(VisibleRange, maxTicks);

        public CoordinateCalculator CreateCoordinateCalculator() => CreateCoordinateCalculator(0);

        public virtual CoordinateCalculator CreateCoordinateCalculator(double viewportOffset)
        {
            // Left and Right axes map vertically; every other alignment, including Top and Bottom,
            // maps horizontally.
            bool isVertical = Alignment is AxisAlignment.Left or AxisAlignment.Right;
            return new CoordinateCalculator(VisibleRange, viewportOffset, ViewportSize, isVertical);
        }

        public void AutoRange(IEnumerable<IDataSeries> allSeries)
        {
            // The minimums start at double.MaxValue, so minX still holding it afterwards means no
            // series contributed any data.
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;

            foreach (var s in allSeries)
            {
                // Empty series are skipped, so their XRange and YRange never widen the extent.
                if (s.Count == 0) continue;
                var xr = s.XRange;
                var yr = s.YRange;
                if (xr.Min < minX) minX = xr.Min;
                if (xr.Max > maxX) maxX = xr.Max;
                if (yr.Min < minY) minY = yr.Min;
                if (yr.Max > maxY) maxY = yr.Max;
            }

            // When there are no series or only empty ones, DataRange and VisibleRange keep their
            // previous values.
            if (minX == double.MaxValue) return;

            var range = Alignment is AxisAlignment.Top or AxisAlignment.Bottom
                ? new DoubleRange(minX, maxX)
                : new DoubleRange(minY, maxY);

            DataRange = range;
            if (!HasExplicitVisibleRange)
                VisibleRange = range.GrowBy(GrowByFraction);
        }
    }
}
