/*
 * Immutable settings for a streaming 3D line drawn as a tube; callers override the defaults
 * through init-only properties, and record equality compares all five values.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series
{
    public sealed record StreamingLineConfig3D
    {
        public int TubeSides { get; init; } = 8;
        public float TubeRadius { get; init; } = 0.02f;
        public int MaxHistory { get; init; } = 10000;
        public ChartColor Color { get; init; } = ChartColor.FromRgb(70, 200, 130);
        public float Opacity { get; init; } = 1f;
    }
}
