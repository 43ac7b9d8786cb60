using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Math;

/// <summary>
/// Maps data values of one axis to canvas pixels. The visible range spans the viewport, which
/// starts at viewportOffset; on a vertical axis larger values stand at smaller pixel Y.
/// </summary>
public sealed class CoordinateCalculator
{
    private readonly double _min;
    private readonly double _scale;
    private readonly double _offset;
    private readonly double _size;
    private readonly bool _isVertical;

    public CoordinateCalculator(DoubleRange visibleRange, double viewportOffset, double viewportSize, bool isVertical)
    {
        _min = visibleRange.Min;
        _scale = visibleRange.Diff == 0 ? 0 : viewportSize / visibleRange.Diff;
        _offset = viewportOffset;
        _isVertical = isVertical;
        _size = viewportSize;
    }

    public double GetCoordinate(double dataValue)
    {
        double pixels = (dataValue - _min) * _scale;
        return _isVertical ? _offset + _size - pixels : _offset + pixels;
    }
}
