/*
 * Tests series storage, OHLC series and candlestick drawing, the resampler's modes and the
 * real-time feed. Storage tests trace value ranges and DataChanged counts through append, remove
 * and clear, and check that rejected input changes nothing. The drawing test renders a chart
 * surface to image bytes, decodes them and compares where pixels of the two candle colours fall.
 * Resampling tests compare exact output on small arrays and structural properties on a generated
 * wave. The feed test runs a timed producer, then checks trimming and that polling ends once the
 * feed is stopped.
 */
using Ixsarel.Core.Axes;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Data.RealTime;
using Ixsarel.Data.Resampling;
using Ixsarel.Data.Series;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

public class DataTests
{
    // ── Series storage ──────────────────────────────────────────

    [Fact]
    public void XySeries_AppendRemoveClear_KeepValuesRangesAndOneEventPerCall()
    {
        // Starts with three points; the handler counts one DataChanged per mutating call, whatever
        // the batch size.
        var s = DataSeriesFactory.CreateXySeries([0, 1, 2], [5, -3, 8]);
        int events = 0;
        s.DataChanged += (_, _) => events++;

        s.Append(3, 20);
        Assert.Equal(1, events);
        // A batch larger than the 1024 start capacity grows both arrays and raises one event.
        var bigX = Enumerable.Range(4, 1500).Select(i => (double)i).ToArray();
        var bigY = bigX.Select(x => -x).ToArray();
        // 1500 points after 4 give 1504; X spans 0..1503, Y's minimum is -1503, and its maximum is
        // 20 from the single appended point.
        s.AppendRange(bigX, bigY);
        Assert.Equal(2, events);
        Assert.Equal(1504, s.Count);
        Assert.Equal((0.0, 1503.0), (s.XRange.Min, s.XRange.Max));
        Assert.Equal((-1503.0, 20.0), (s.YRange.Min, s.YRange.Max));
        Assert.Equal(-1503, s.YValues[1503]);

        // Removing the block that held the Y maximum (index 3) and the old X minimum rebuilds both ranges.
        s.RemoveRange(0, 4);
        Assert.Equal(3, events);
        Assert.Equal(1500, s.Count);
        // The first remaining point is former index 4, (4, -4), so the Y maximum drops from 20 to
        // -4 and the X minimum rises to 4.
        Assert.Equal((4.0, -4.0), (s.XValues[0], s.YValues[0]));
        Assert.Equal((4.0, 1503.0), (s.XRange.Min, s.XRange.Max));
        Assert.Equal((-1503.0, -4.0), (s.YRange.Min, s.YRange.Max));

        s.RemoveRange(10, 5); // middle block: the tail shifts left
        // X values now start at 4, so index 10 holds former index 15, x = 19; the count falls from
        // 1500 to 1495.
        Assert.Equal((19.0, 1495), (s.XValues[10], s.Count));

        s.Clear();
        // Clear raises one event, the fifth, and leaves both ranges invalid.
        Assert.Equal(5, events);
        Assert.Equal(0, s.Count);
        Assert.False(s.XRange.IsValid);
        Assert.False(s.YRange.IsValid);
        s.Append(7, 1);
        // After Clear, a single point rebuilds each range as a degenerate 7..7.
        Assert.Equal((7.0, 7.0), (s.XRange.Min, s.XRange.Max));
    }

    /// <summary>
    /// The cases are a negative start, a negative count, and start plus count past the end (2 + 2
    /// &gt; 3).
    /// </summary>
    [Theory]
    [InlineData(-1, 1)]
    [InlineData(0, -1)]
    [InlineData(2, 2)]
    public void XySeries_RejectsBadInput_WithoutChangingData(int start, int count)
    {
        var s = DataSeriesFactory.CreateXySeries([1, 2, 3], [4, 5, 6]);
        int events = 0;
        s.DataChanged += (_, _) => events++;

        Assert.Throws<ArgumentOutOfRangeException>(() => s.RemoveRange(start, count));
        // Arrays of unequal length are refused with ArgumentException, both on append and in the
        // factory; no event fires and the data stays as built.
        Assert.Throws<ArgumentException>(() => s.AppendRange([1, 2], [1]));
        Assert.Throws<ArgumentException>(() => DataSeriesFactory.CreateXySeries([1, 2], [1]));
        Assert.Equal(0, events);
        Assert.Equal(3, s.Count);
        Assert.Equal((1.0, 3.0), (s.XRange.Min, s.XRange.Max));
    }

    [Fact]
    public void OhlcSeries_FromFactory_KeepsFiveArrays_ClosesAsY_AndLowToHighRange()
    {
        var s = DataSeriesFactory.CreateOhlcSeries(
            [1, 2, 3], open: [10, 12, 11], high: [15, 13, 20], low: [9, 7, 10], close: [12, 11, 19]);
        int events = 0;
        s.DataChanged += (_, _) => events++;

        Assert.Equal(3, s.Count);
        Assert.Equal([10.0, 12, 11], s.OpenValues.ToArray());
        Assert.Equal([15.0, 13, 20], s.HighValues.ToArray());
        Assert.Equal([9.0, 7, 10], s.LowValues.ToArray());
        Assert.Equal([12.0, 11, 19], s.CloseValues.ToArray());
        Assert.Equal(s.CloseValues.ToArray(), s.YValues.ToArray());
        Assert.Equal((1.0, 3.0), (s.XRange.Min, s.XRange.Max));
        // The Y range spans the lowest low (7) to the highest high (20), not just the closes.
        Assert.Equal((7.0, 20.0), (s.YRange.Min, s.YRange.Max));

        s.Append(4, 19, 25, 18, 24);
        // The two-argument Append sets all four prices to 3, so the Y minimum drops to 3, while 25
        // stays the maximum from the previous bar's high.
        s.Append(5, 3); // a flat bar: all four prices are 3
        Assert.Equal(2, events);
        Assert.Equal((3.0, 3.0, 3.0, 3.0), (s.OpenValues[4], s.HighValues[4], s.LowValues[4], s.CloseValues[4]));
        Assert.Equal((3.0, 25.0), (s.YRange.Min, s.YRange.Max));

        // A batch past the start capacity keeps the arrays aligned and raises one event.
        var xs = Enumerable.Range(100, 1100).Select(i => (double)i).ToArray();
        var opens = xs.Select(x => x + 1).ToArray();
        var highs = xs.Select(x => x + 3).ToArray();
        var lows = xs.Select(x => x - 3).ToArray();
        var closes = xs.Select(x => x + 2).ToArray();
        // 1100 bars after 5 give 1105; the last has x = 100 + 1099 = 1199, open 1200, high 1202,
        // low 1196 and close 1201, so 1202 becomes the new Y maximum.
        s.AppendRange(xs, opens, highs, lows, closes);
        Assert.Equal(3, events);
        Assert.Equal(1105, s.Count);
        Assert.Equal((1199.0, 1200.0, 1202.0, 1196.0, 1201.0),
            (s.XValues[1104], s.OpenValues[1104], s.HighValues[1104], s.LowValues[1104], s.CloseValues[1104]));
        Assert.Equal((3.0, 1202.0), (s.YRange.Min, s.YRange.Max));

        s.Clear();
        // Clear counts as the fourth event and leaves the Y range invalid.
        Assert.Equal((0, 4), (s.Count, events));
        Assert.False(s.YRange.IsValid);
    }

    [Fact]
    public void CandlestickSeries_WithOhlcData_DrawsThroughChartSurface()
    {
        // One rising bar then one falling bar.
        var ohlc = DataSeriesFactory.CreateOhlcSeries([0, 1], [10, 30], [35, 32], [5, 8], [30, 12]);
        using var surface = new ChartSurface { Width = 300, Height = 200 };
        surface.AddAxis(new NumericAxis { Id = "x", Alignment = AxisAlignment.Bottom });
        surface.AddAxis(new NumericAxis { Id = "y", Alignment = AxisAlignment.Left });
        var candles = new FastCandlestickRenderableSeries { DataSeries = ohlc, XAxisId = "x", YAxisId = "y" };
        surface.AddSeries(candles);

        // The surface is rendered to encoded image bytes and decoded back into a bitmap so that
        // individual pixels can be read.
        using var bmp = SKBitmap.Decode(surface.RenderToBytes());
        var bull = Pixels(bmp, candles.BullishFill);
        var bear = Pixels(bmp, candles.BearishFill);
        // Each fill colour covers more than 50 pixels, and the rising bar at x = 0 lies left of
        // the falling bar at x = 1.
        Assert.True(bull.Count > 50 && bear.Count > 50);
        Assert.True(bull.Average(p => p.X) < bear.Average(p => p.X));
    }

    private static List<(int X, int Y)> Pixels(SKBitmap bmp, ChartColor c)
    {
        var hits = new List<(int, int)>();
        for (int y = 0; y < bmp.Height; y++)
            for (int x = 0; x < bmp.Width; x++)
            {
                var p = bmp.GetPixel(x, y);
                // A pixel matches when red, green and blue are each within 7 of the colour; alpha
                // is not compared.
                if (Math.Abs(p.Red - c.R) < 8 && Math.Abs(p.Green - c.G) < 8 && Math.Abs(p.Blue - c.B) < 8)
                    hits.Add((x, y));
            }
        return hits;
    }

    // ── Resampling ──────────────────────────────────────────────

    private static (double[] X, double[] Y) Wave(int n)
    {
        var xs = Enumerable.Range(0, n).Select(i => (double)i).ToArray();
        // y = 10·sin(0.7x) + 0.1x oscillates with a slow drift, so each bucket has distinct peaks
        // and troughs.
        return (xs, xs.Select(x => Math.Sin(x * 0.7) * 10 + x * 0.1).ToArray());
    }

    /// <summary>
    /// Projecting to tuples lets Assert.Equal compare whole outputs element by element.
    /// </summary>
    private static (double, double)[] Pairs(ResampledPoint[] r) => r.Select(p => (p.X, p.Y)).ToArray();

    [Fact]
    public void Resample_EachMode_ReducesAsItsRuleSays()
    {
        double[] xs = [0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11];
        double[] ys = [3, 9, 1, 4, 2, 2, 8, 0, 5, 6, 7, 1];

        // None returns all 12 points despite target 3. In the next two asserts, the first bucket
        // has y 3, 9, 1, 4: MinMax keeps max 9 at x 1 and min 1 at x 2, and Average gives (1.5,
        // 17/4 = 4.25).
        Assert.Equal(12, DataResampler.Resample(xs, ys, 3, ResamplingMode.None).Length);

        // MinMax: three buckets of four, min and max of each in index order.
        Assert.Equal([(1.0, 9.0), (2, 1), (6, 8), (7, 0), (10, 7), (11, 1)],
            Pairs(DataResampler.Resample(xs, ys, 3, ResamplingMode.MinMax)));

        // Average: mean X and mean Y of each bucket; the first and last points are not kept.
        Assert.Equal([(1.5, 4.25), (5.5, 3.0), (9.5, 4.75)],
            Pairs(DataResampler.Resample(xs, ys, 3, ResamplingMode.Average)));

        // LTTB keeps the first and last point and one pick per inner bucket.
        var (wx, wy) = Wave(200);
        // 200 points reduced to 20: the first and last points plus 18 inner picks.
        var lttb = DataResampler.Resample(wx, wy, 20, ResamplingMode.LargestTriangleThreeBuckets);
        Assert.Equal(20, lttb.Length);
        Assert.Equal((0.0, wy[0]), (lttb[0].X, lttb[0].Y));
        Assert.Equal((199.0, wy[199]), (lttb[19].X, lttb[19].Y));
        for (int i = 1; i < 19; i++)
        {
            Assert.True(lttb[i].X > lttb[i - 1].X);
            // Every inner pick is an original point: its X is an integer index, so its Y must
            // equal the wave value at that index.
            Assert.Equal(wy[(int)lttb[i].X], lttb[i].Y);
        }
    }

    /// <summary>
    /// MinMax: 6 points against target 4 (6 ≤ 8) are copied; LTTB: 8 points against target 8;
    /// Average: target 1 is fewer than two.
    /// </summary>
    [Theory]
    [InlineData(ResamplingMode.MinMax, 6, 4)]        // n <= 2 x target: MinMax copies
    [InlineData(ResamplingMode.LargestTriangleThreeBuckets, 8, 8)]  // n <= target
    [InlineData(ResamplingMode.Average, 8, 1)]       // fewer than two targets
    public void Resample_ReturnsEveryPoint_WhenNothingToReduce(ResamplingMode mode, int n, int target)
    {
        var (xs, ys) = Wave(n);
        Assert.Equal(xs.Zip(ys).ToArray(), Pairs(DataResampler.Resample(xs, ys, target, mode)));
    }

    [Fact]
    public void Lttb_LastInnerBucket_MeasuresAgainstLastDataPoint()
    {
        // One inner bucket (indices 1..3). Against the last point (14, 10) the largest triangle
        // is at (13, 0); against (0, 0) it would be (11, 5).
        double[] xs = [10, 11, 12, 13, 14];
        double[] ys = [0, 5, 0, 0, 10];
        // Doubled triangle areas against (10, 0) and (14, 10) are 10 for (11, 5), 20 for (12, 0)
        // and 30 for (13, 0), so (13, 0) is picked.
        Assert.Equal([(10.0, 0.0), (13, 0), (14, 10)],
            Pairs(DataResampler.Resample(xs, ys, 3, ResamplingMode.LargestTriangleThreeBuckets)));
    }

    // ── Real-time feed ──────────────────────────────────────────

    [Theory]
    [InlineData(3)]
    [InlineData(0)] // no trimming
    public async Task DataFeed_PollsAppendsTrimsRaisesAndStops(int maxPoints)
    {
        var series = new XyDataSeries();
        // MaxPoints 0 means no trimming; 3 keeps only the newest three points.
        using var feed = new DataFeedManager(series) { MaxPoints = maxPoints };
        int produced = 0, updates = 0, maxSeen = 0;
        var enough = new TaskCompletionSource();
        // The handler runs off the test thread, so the update count uses Interlocked; the sixth
        // update completes the wait, and maxSeen records the largest count seen at any update.
        feed.DataUpdated += (_, _) =>
        {
            maxSeen = Math.Max(maxSeen, series.Count);
            if (Interlocked.Increment(ref updates) == 6) enough.TrySetResult();
        };

        // The producer returns (i, 2i) with i rising from 0, and the feed polls it every 5 ms.
        feed.StartFeed(() => { double i = produced++; return (i, i * 2); }, TimeSpan.FromMilliseconds(5));
        Assert.True(feed.IsRunning);
        // Starting a feed that is already running throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => feed.StartFeed(() => (0, 0), TimeSpan.FromMilliseconds(5)));
        // Waits up to 30 seconds for six updates, so a stalled feed fails the test instead of
        // hanging it.
        Assert.True(await Task.WhenAny(enough.Task, Task.Delay(30_000)) == enough.Task, "feed did not tick");
        await feed.StopFeedAsync();
        Assert.False(feed.IsRunning);

        int total = produced;
        int expected = maxPoints > 0 ? maxPoints : total;
        Assert.Equal(expected, series.Count);
        // With trimming, the count reached exactly the cap; without it, each update added one
        // point, so the largest count equals the number of updates.
        Assert.Equal(maxPoints > 0 ? maxPoints : updates, maxSeen);
        for (int i = 0; i < expected; i++)
            Assert.Equal((double)(total - expected + i), series.XValues[i]);
        Assert.Equal(2 * series.XValues[0], series.YValues[0]);

        // An unchanged producer count after a 30 ms wait shows the feed no longer polls once
        // stopped.
        await Task.Delay(30);
        Assert.Equal(total, produced);
    }
}
