using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Math;

/// <summary>
/// Maps data values of one axis to canvas pixels. The visible range spans the viewport, which
/// starts at viewportOffset; on a vertical axis larger values stand at smaller pixel Y. With
/// logarithmic set, the range is in log10 space and data values are taken to log10 first.
/// </summary>
public sealed class CoordinateCalculator
{
    private readonly double _min;
    private readonly double _scale;
    private readonly double _offset;
    private readonly double _size;
    private readonly bool _isVertical;
    private readonly bool _logarithmic;

    public CoordinateCalculator(DoubleRange visibleRange, double viewportOffset, double viewportSize, bool isVertical, bool logarithmic = false)
    {
        _min = visibleRange.Min;
        _scale = visibleRange.Diff == 0 ? 0 : viewportSize / visibleRange.Diff;
        _offset = viewportOffset;
        _isVertical = isVertical;
        _size = viewportSize;
        _logarithmic = logarithmic;
    }

    public double GetCoordinate(double dataValue)
    {
        if (_logarithmic) dataValue = System.Math.Log10(System.Math.Max(dataValue, double.Epsilon));
        double pixels = (dataValue - _min) * _scale;
        return _isVertical ? _offset + _size - pixels : _offset + pixels;
    }
}
