using System;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Data.Series;

/// <summary>
/// Interface for XY data points (e.g. Line, Scatter). XValues and YValues are spans, so callers
/// read them without copying.
/// </summary>
public interface IDataSeries
{
    /// <summary>
    /// XValues and YValues always hold Count items each.
    /// </summary>
    int Count { get; }
    DoubleRange XRange { get; }
    DoubleRange YRange { get; }
    ReadOnlySpan<double> XValues { get; }
    ReadOnlySpan<double> YValues { get; }
    void Append(double x, double y);
    /// <summary>
    /// Both spans pair up point by point, one x with one y.
    /// </summary>
    void AppendRange(ReadOnlySpan<double> xs, ReadOnlySpan<double> ys);
    void Clear();
    /// <summary>
    /// Raised after every change to the data, including Clear.
    /// </summary>
    event EventHandler DataChanged;
}

/// <summary>
/// Data series of open, high, low, close values. Enables candle and OHLC rendering.
/// </summary>
public interface IOhlcDataSeries : IDataSeries
{
    /// <summary>
    /// Each span runs parallel to XValues and holds Count items.
    /// </summary>
    ReadOnlySpan<double> OpenValues { get; }
    ReadOnlySpan<double> HighValues { get; }
    ReadOnlySpan<double> LowValues { get; }
    ReadOnlySpan<double> CloseValues { get; }
    /// <summary>
    /// This overload takes one x with four prices per point; the inherited two-value Append stays
    /// available.
    /// </summary>
    void Append(double x, double open, double high, double low, double close);
}
