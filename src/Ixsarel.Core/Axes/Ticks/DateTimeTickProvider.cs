/*
 * Builds date-time ticks for a range held as OLE Automation dates. ChooseInterval picks the finest
 * interval whose tick count stays within 1.5 × maxTicks. RoundDown snaps the start back to a
 * coarser calendar boundary, and Advance steps on from there, so ticks fall on whole multiples
 * within that boundary. Ticks lying outside the range by more than 1% of range.Diff are dropped.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes.Ticks;

/// <summary>
/// Generates tick positions for a DateTime axis using appropriate intervals.
/// Selects granularity based on the visible time span.
/// </summary>
public sealed class DateTimeTickProvider : ITickProvider
{
    private enum TimeInterval
    {
        Millisecond100, Second1, Second5, Second15, Second30,
        Minute1, Minute5, Minute15, Minute30,
        Hour1, Hour4, Hour12,
        Day1, Week1,
        Month1, Month3,
        Year1
    }

    public IReadOnlyList<TickInfo> GetTicks(DoubleRange range, int maxTicks)
    {
        if (!range.IsValid || maxTicks <= 0) return [];

        // Range values are OADates, counted in days with the fraction as time of day; FromOADate
        // converts them here, and ToOADate converts each tick back.
        var from = DateTime.FromOADate(range.Min);
        var to = DateTime.FromOADate(range.Max);
        var span = to - from;

        var (interval, format) = ChooseInterval(span, maxTicks);
        // Starting from the coarser boundary rather than the range start keeps ticks aligned; for
        // example, 15-second ticks begin at the whole minute.
        var t = RoundDown(from, interval);

        var ticks = new List<TickInfo>();
        for (var cur = t; cur <= Advance(to, interval); cur = Advance(cur, interval))
        {
            double oa = cur.ToOADate();
            // Steps between the rounded-down start and the range start are skipped; for example,
            // Day1 ticks walk forward from the 1st of the month.
            if (oa < range.Min - range.Diff * 0.01) continue;
            if (oa > range.Max + range.Diff * 0.01) break;
            ticks.Add(new TickInfo(oa, cur.ToString(format), isMajor: true));
        }

        return ticks;
    }

    private static (TimeInterval interval, string format) ChooseInterval(TimeSpan span, int maxTicks)
    {
        // Candidate intervals sorted by size
        (TimeInterval Interval, string Format, double Seconds)[] candidates =
        [
            (TimeInterval.Millisecond100, "HH:mm:ss.fff", 0.1),
            (TimeInterval.Second1,        "HH:mm:ss",     1),
            (TimeInterval.Second5,        "HH:mm:ss",     5),
            (TimeInterval.Second15,       "HH:mm:ss",    15),
            (TimeInterval.Second30,       "HH:mm:ss",    30),
            (TimeInterval.Minute1,        "HH:mm",       60),
            (TimeInterval.Minute5,        "HH:mm",      300),
            (TimeInterval.Minute15,       "HH:mm",      900),
            (TimeInterval.Minute30,       "HH:mm",     1800),
            (TimeInterval.Hour1,          "HH:mm",     3600),
            (TimeInterval.Hour4,          "MMM dd HH:mm", 14400),
            (TimeInterval.Hour12,         "MMM dd HH:mm", 43200),
            (TimeInterval.Day1,           "MMM dd",  86400),
            (TimeInterval.Week1,          "MMM dd",  604800),
            (TimeInterval.Month1,         "yyyy MMM", 2592000),
            (TimeInterval.Month3,         "yyyy MMM", 7776000),
            (TimeInterval.Year1,          "yyyy",     31536000),
        ];

        double viewSec = span.TotalSeconds;
        foreach (var (iv, fmt, secs) in candidates)
        {
            // Example: a 45-second span with maxTicks 5 allows 7.5 ticks. A 0.1 s interval needs
            // 450, 1 s needs 45, 5 s needs 9 and 15 s needs 3, so Second15 is chosen. Months count
            // as 30 days and years as 365.
            if (viewSec / secs <= maxTicks * 1.5)
                return (iv, fmt);
        }
        // Reached only when even yearly ticks would exceed 1.5 × maxTicks.
        return (TimeInterval.Year1, "yyyy");
    }

    /// <summary>
    /// Each case rounds down to the next coarser unit: tenths of a second, then the minute, hour,
    /// midnight, the 1st of the month and 1 January. Week ticks therefore run from the 1st of the
    /// starting month, not from a fixed weekday.
    /// </summary>
    private static DateTime RoundDown(DateTime dt, TimeInterval interval) => interval switch
    {
        TimeInterval.Millisecond100 => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, (dt.Millisecond / 100) * 100),
        TimeInterval.Second1        => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0),
        TimeInterval.Second5 or TimeInterval.Second15 or TimeInterval.Second30 => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0),
        TimeInterval.Minute1 or TimeInterval.Minute5 or TimeInterval.Minute15 or TimeInterval.Minute30 => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0),
        TimeInterval.Hour1 or TimeInterval.Hour4 or TimeInterval.Hour12 => new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0),
        TimeInterval.Day1 or TimeInterval.Week1 => new DateTime(dt.Year, dt.Month, 1),
        TimeInterval.Month1 or TimeInterval.Month3 => new DateTime(dt.Year, 1, 1),
        TimeInterval.Year1          => new DateTime(dt.Year, 1, 1),
        _ => dt
    };

    /// <summary>
    /// Month and year steps use calendar arithmetic, so their lengths vary; the other intervals add
    /// fixed durations.
    /// </summary>
    private static DateTime Advance(DateTime dt, TimeInterval interval) => interval switch
    {
        TimeInterval.Millisecond100 => dt.AddMilliseconds(100),
        TimeInterval.Second1        => dt.AddSeconds(1),
        TimeInterval.Second5        => dt.AddSeconds(5),
        TimeInterval.Second15       => dt.AddSeconds(15),
        TimeInterval.Second30       => dt.AddSeconds(30),
        TimeInterval.Minute1        => dt.AddMinutes(1),
        TimeInterval.Minute5        => dt.AddMinutes(5),
        TimeInterval.Minute15       => dt.AddMinutes(15),
        TimeInterval.Minute30       => dt.AddMinutes(30),
        TimeInterval.Hour1          => dt.AddHours(1),
        TimeInterval.Hour4          => dt.AddHours(4),
        TimeInterval.Hour12         => dt.AddHours(12),
        TimeInterval.Day1           => dt.AddDays(1),
        TimeInterval.Week1          => dt.AddDays(7),
        TimeInterval.Month1         => dt.AddMonths(1),
        TimeInterval.Month3         => dt.AddMonths(3),
        TimeInterval.Year1          => dt.AddYears(1),
        _ => dt.AddDays(1)
    };
}
