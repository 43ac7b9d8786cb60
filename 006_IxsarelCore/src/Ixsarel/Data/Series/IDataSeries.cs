using System;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Data.Series;

/// <summary>
/// XValues and YValues are spans, so callers read them without copying.
/// </summary>
public interface IDataSeries
{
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
    event EventHandler DataChanged;
}

public interface IOhlcDataSeries : IDataSeries
{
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
