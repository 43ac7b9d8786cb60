/*
 * Puts major ticks at the powers of 10 inside the range. When fewer than half of maxTicks majors
 * fit, it adds minor ticks at 2 and 5 times each power and sorts everything by value.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes.Ticks;

using Math = System.Math;

/// <summary>
/// Generates tick positions for a logarithmic axis at powers of 10.
/// </summary>
public sealed class LogarithmicTickProvider : ITickProvider
{
    public IReadOnlyList<TickInfo> GetTicks(DoubleRange range, int maxTicks)
    {
        // Logarithms need positive values, so a range that reaches zero or below yields no ticks.
        if (!range.IsValid || range.Min <= 0 || maxTicks <= 0) return [];

        var ticks = new List<TickInfo>();

        double logMin = Math.Floor(Math.Log10(range.Min));
        double logMax = Math.Ceiling(Math.Log10(range.Max));

        // Major ticks at powers of 10
        for (double p = logMin; p <= logMax; p++)
        {
            double v = Math.Pow(10, p);
            if (v >= range.Min && v <= range.Max)
                ticks.Add(new TickInfo(v, FormatValue(v), isMajor: true));
        }

        // Minor ticks at 2×, 5× intermediate values if space allows
        if (ticks.Count < maxTicks / 2)
        {
            // Example: range 3 to 2000 with maxTicks 10 gives majors 10, 100 and 1000. Three is
            // below 5, so minors 5, 20, 50, 200, 500 and 2000 are added.
            for (double p = logMin; p <= logMax; p++)
            {
                double baseVal = Math.Pow(10, p);
                foreach (double mult in new[] { 2.0, 5.0 })
                {
                    double v = baseVal * mult;
                    if (v >= range.Min && v <= range.Max)
                        ticks.Add(new TickInfo(v, FormatValue(v), isMajor: false));
                }
            }
            ticks.Sort((a, b) => a.DataValue.CompareTo(b.DataValue));
        }

        return ticks;
    }

    /// <summary>
    /// Whole numbers of 1 or more use N0 with group separators; other values keep up to four
    /// significant digits.
    /// </summary>
    private static string FormatValue(double value) =>
        value >= 1 && value == Math.Floor(value)
            ? value.ToString("N0")
            : value.ToString("G4");
}
