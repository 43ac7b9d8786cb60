/*
 * Stores candles as five parallel arrays that share one count and grow together. The X extent
 * comes from x values and the Y extent from lows and highs rather than closes. YValues returns the
 * closes, so Y-only consumers see close prices. Plain x,y input becomes a flat candle through the
 * five-value Append. Each Append raises DataChanged once, so AppendRange of x,y pairs raises it
 * once per point, while the five-span AppendRange raises it once in total.
 */
using System;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Data.Series;

public sealed class OhlcDataSeries : IOhlcDataSeries
{
    private double[] _xs = new double[1024];
    private double[] _opens = new double[1024];
    private double[] _highs = new double[1024];
    private double[] _lows = new double[1024];
    private double[] _closes = new double[1024];
    private int _count;
    /// <summary>
    /// Extrema start inverted so the first appended value sets both ends; an empty series reports a
    /// range from double.MaxValue to double.MinValue.
    /// </summary>
    private double _xMin = double.MaxValue;
    private double _xMax = double.MinValue;
    private double _yMin = double.MaxValue;
    private double _yMax = double.MinValue;

    public int Count => _count;

    public DoubleRange XRange => new DoubleRange(_xMin, _xMax);

    public DoubleRange YRange => new DoubleRange(_yMin, _yMax);

    /// <summary>
    /// These spans view the internal arrays up to Count; a span taken before a growth keeps
    /// referring to the old array.
    /// </summary>
    public ReadOnlySpan<double> XValues => _xs.AsSpan(0, _count);

    public ReadOnlySpan<double> YValues => _closes.AsSpan(0, _count);

    public ReadOnlySpan<double> OpenValues => _opens.AsSpan(0, _count);

    public ReadOnlySpan<double> HighValues => _highs.AsSpan(0, _count);

    public ReadOnlySpan<double> LowValues => _lows.AsSpan(0, _count);

    public ReadOnlySpan<double> CloseValues => _closes.AsSpan(0, _count);

    public event EventHandler? DataChanged;

    public void Append(double x, double open, double high, double low, double close)
    {
        EnsureCapacity(_count + 1);

        _xs[_count] = x;
        _opens[_count] = open;
        _highs[_count] = high;
        _lows[_count] = low;
        _closes[_count] = close;
        _count++;

        if (x < _xMin) _xMin = x;
        if (x > _xMax) _xMax = x;
        if (low < _yMin) _yMin = low;
        if (high > _yMax) _yMax = high;

        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Appends a simple point by backfilling OHLC with the Y value.
    /// </summary>
    public void Append(double x, double y)
    {
        Append(x, y, y, y, y);
    }

    public void AppendRange(ReadOnlySpan<double> xs, ReadOnlySpan<double> ys)
    {
        if (xs.Length != ys.Length)
            throw new ArgumentException("xs and ys must have the same length.");
            
        for (int i = 0; i < xs.Length; i++)
        {
            Append(xs[i], ys[i]);
        }
    }

    public void AppendRange(ReadOnlySpan<double> xs, ReadOnlySpan<double> opens, 
                                 ReadOnlySpan<double> highs, ReadOnlySpan<double> lows, 
                                 ReadOnlySpan<double> closes)
    {
        // Length is taken from xs alone, and the other four spans are read at the same indices.
        // Because _count only moves after the loop, writes go to _count + i.
        int length = xs.Length;
        EnsureCapacity(_count + length);

        for (int i = 0; i < length; i++)
        {
            _xs[_count + i] = xs[i];
            _opens[_count + i] = opens[i];
            _highs[_count + i] = highs[i];
            _lows[_count + i] = lows[i];
            _closes[_count + i] = closes[i];

            double x = xs[i];
            double high = highs[i];
            double low = lows[i];

            if (x < _xMin) _xMin = x;
            if (x > _xMax) _xMax = x;
            if (low < _yMin) _yMin = low;
            if (high > _yMax) _yMax = high;
        }
        _count += length;

        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Clear()
    {
        // Count and extrema are reset, but capacity and old values stay in place until later
        // appends overwrite them.
        _count = 0;
        _xMin = double.MaxValue;
        _xMax = double.MinValue;
        _yMin = double.MaxValue;
        _yMax = double.MinValue;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    private void EnsureCapacity(int required)
    {
        if (required <= _xs.Length) return;

        // Capacity doubles from its current size until it fits: from 1024, requiring 1500 gives
        // 2048 and requiring 5000 gives 8192. Array.Resize keeps the existing elements.
        int newCapacity = _xs.Length;
        while (newCapacity < required)
        {
            newCapacity *= 2;
        }

        Array.Resize(ref _xs, newCapacity);
        Array.Resize(ref _opens, newCapacity);
        Array.Resize(ref _highs, newCapacity);
        Array.Resize(ref _lows, newCapacity);
        Array.Resize(ref _closes, newCapacity);
    }
}
