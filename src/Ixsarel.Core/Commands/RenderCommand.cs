/*
 * Describes one drawing instruction whose properties can be set only during initialization. Unset
 * properties keep defaults such as a stroke thickness of 1.0 and a font size of 12.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Commands
{
    public sealed class RenderCommand
    {
        public RenderCommandType Type { get; init; }
        public Vec2 P1 { get; init; }
        public Vec2 P2 { get; init; }
        public Rect Bounds { get; init; }
        public Vec2[]? Points { get; init; }
        /// <summary>
        /// PointCount is kept apart from Points, so Points may be longer than the part in use, as
        /// arrays rented from PointArrayPool can be.
        /// </summary>
        public int PointCount { get; init; }
        public ChartColor StrokeColor { get; init; }
        public double StrokeThickness { get; init; } = 1.0;
        public ChartColor FillColor { get; init; }
        public DashStyle DashStyle { get; init; }
        public string? Text { get; init; }
        public double FontSize { get; init; } = 12.0;
        public string? FontFamily { get; init; }
        public TextAlignment TextAlignment { get; init; }
        /// <summary>
        /// SeriesIndex and DataPointIndex default to -1 rather than 0, so an unset index can't be
        /// mistaken for the first series or point.
        /// </summary>
        public int SeriesIndex { get; init; } = -1;
        public int DataPointIndex { get; init; } = -1;
        public object? Tag { get; init; }
    }
}
