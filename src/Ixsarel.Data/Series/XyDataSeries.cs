/*
 * Stores x,y points in two parallel growable arrays with a shared count and keeps the min and max
 * of each axis. Appends widen the extrema incrementally. RemoveRange rescans the remaining points
 * instead, because a removed point may have held an extreme. Every mutating call raises
 * DataChanged once; DataFeedManager appends and trims through this class.
 */
using System;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Data.Series;

/// <summary>
/// Represents a sequence of 2D data points with tracked valid ranges.
/// </summary>
public sealed class XyDataSeries : IDataSeries
{
    private double[] _xs = new double[1024];
    private double[] _ys = new double[1024];
    private int _count;

    /// <summary>
    /// Extrema start inverted so the first point sets both ends; an empty series reports a range
    /// from double.MaxValue to double.MinValue.
    /// </summary>
    private double _xMin = double.MaxValue;
    private double _xMax = double.MinValue;
    private double _yMin = double.MaxValue;
    private double _yMax = double.MinValue;

    public int Count => _count;

    public DoubleRange XRange => new DoubleRange(_xMin, _xMax);

    public DoubleRange YRange => new DoubleRange(_yMin, _yMax);


    public ReadOnlySpan<double> XValues => _xs.AsSpan(0, _count);

    public ReadOnlySpan<double> YValues => _ys.AsSpan(0, _count);


    public event EventHandler? DataChanged;


    public void Append(double x, double y)
    {
        EnsureCapacity(_count + 1);
        _xs[_count] = x;
        _ys[_count] = y;
        _count++;

        UpdateExtrema(x, y);
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AppendRange(ReadOnlySpan<double> xs, ReadOnlySpan<double> ys)
    {
        if (xs.Length != ys.Length)
            throw new ArgumentException("xs and ys must have the same length.");

        EnsureCapacity(_count + xs.Length);
        // Copying happens before _count advances, so the slice from _count onward is the free tail
        // that EnsureCapacity has just made large enough.
        xs.CopyTo(_xs.AsSpan(_count));
        ys.CopyTo(_ys.AsSpan(_count));

        for (int i = 0; i < xs.Length; i++)
        {
            UpdateExtrema(xs[i], ys[i]);
        }

        _count += xs.Length;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Clear()
    {
        _count = 0;
        _xMin = double.MaxValue;
        _xMax = double.MinValue;
        _yMin = double.MaxValue;
        _yMax = double.MinValue;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }


    public void RemoveRange(int startIndex, int count)
    {
        if (startIndex < 0 || count < 0 || startIndex + count > _count)
            throw new ArgumentOutOfRangeException();

        // Points after the removed block shift left. With Count 10, RemoveRange(0, 3) copies
        // indices 3 to 9 onto 0 to 6 and leaves Count 7; removing up to the end copies nothing.
        int tailLength = _count - startIndex - count;
        if (tailLength > 0)
        {
            Array.Copy(_xs, startIndex + count, _xs, startIndex, tailLength);
            Array.Copy(_ys, startIndex + count, _ys, startIndex, tailLength);
        }
        _count -= count;
        RecalculateExtrema();
        DataChanged?.Invoke(this, EventArgs.Empty);
    }


    private void EnsureCapacity(int required)
    {
        if (required <= _xs.Length) return;
        // Capacity doubles until it covers the required size, and Array.Resize keeps the existing
        // values.
        int newCapacity = _xs.Length;
        while (newCapacity < required) newCapacity *= 2;
        Array.Resize(ref _xs, newCapacity);
        Array.Resize(ref _ys, newCapacity);
    }

    private void UpdateExtrema(double x, double y)
    {
        if (x < _xMin) _xMin = x;
        if (x > _xMax) _xMax = x;
        if (y < _yMin) _yMin = y;
        if (y > _yMax) _yMax = y;
    }

    /// <summary>
    /// This full scan costs one pass over Count points on every RemoveRange call.
    /// </summary>
    private void RecalculateExtrema()
    {
        _xMin = double.MaxValue;
        _xMax = double.MinValue;
        _yMin = double.MaxValue;
        _yMax = double.MinValue;
        for (int i = 0; i < _count; i++) UpdateExtrema(_xs[i], _ys[i]);
    }
}
