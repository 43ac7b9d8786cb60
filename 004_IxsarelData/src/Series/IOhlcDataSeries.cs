namespace Ixsarel.Data.Series;

/// <summary>
/// Data series of open, high, low, close values. Enables candle and OHLC rendering.
/// </summary>
public interface IOhlcDataSeries : IDataSeries
{
    /// <summary>
    /// Each span runs parallel to XValues and holds Count items.
    /// </summary>
    System.ReadOnlySpan<double> OpenValues { get; }
    System.ReadOnlySpan<double> HighValues { get; }
    System.ReadOnlySpan<double> LowValues { get; }
    System.ReadOnlySpan<double> CloseValues { get; }
}
