using Ixsarel.Data.Series;

namespace Ixsarel.Python;

/// <summary>
/// Factory methods for creating DataSeries from Python (via pythonnet).
/// </summary>
public static class DataSeriesFactory {
    /// <summary>Create XY series from x and y arrays.</summary>
    public static XyDataSeries CreateXySeries(double[] x, double[] y) {
        var series = new XyDataSeries();
        // Arrays pass straight to AppendRange; x and y are paired by index, so length checks or
        // mismatches are left to that call.
        series.AppendRange(x, y);
        return series;
    }

    /// <summary>Create OHLC series from OHLC arrays.</summary>
    public static OhlcDataSeries CreateOhlcSeries(double[] x, double[] open, double[] high, double[] low, double[] close) {
        var series = new OhlcDataSeries();
        // Each bar draws its time and four prices from the same index across all five arrays.
        series.AppendRange(x, open, high, low, close);
        return series;
    }
}
