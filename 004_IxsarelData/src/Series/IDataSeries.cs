using System;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Data.Series;

/// <summary>
/// Read-only interface for XY data points (e.g. Line, Scatter).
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
    /// <summary>
    /// Raised after every change to the data, including Clear.
    /// </summary>
    event EventHandler? DataChanged;
}
