using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes.Ticks;

using Math = System.Math;

/// <summary>
/// Generates evenly-spaced ticks for a numeric axis using "nice" numbers (1, 2, 5 × 10^n).
/// </summary>
public sealed class NumericTickProvider : ITickProvider
{
    public IReadOnlyList<TickInfo> GetTicks(DoubleRange range, int maxTicks)
    {
        if (!range.IsValid || maxTicks <= 0) return [];

        // For example, range 0–97 with maxTicks 10 gives a raw step of 9.7, which rounds up to 10,
        // so ticks fall at 0, 10, …, 90.
        double niceStep = NiceNumber(range.Diff / maxTicks, ceil: true);
        // The first tick is the smallest multiple of the step at or above Min. Each tick is a whole
        // multiple n of the step, so the zero tick is exactly 0 (n = -0 from Ceiling gives 0 too).

        var ticks = new List<TickInfo>();
        // The bounds use tolerances of half a step and 1% of a step against rounding.
        for (double n = Math.Ceiling(range.Min / niceStep); n * niceStep <= range.Max + niceStep * 0.5; n++)
        {
            double v = n == 0 ? 0 : n * niceStep;
            if (v < range.Min - niceStep * 0.01) continue;
            if (v > range.Max + niceStep * 0.01) break;
            ticks.Add(new TickInfo(v, FormatTick(v, niceStep), isMajor: true));
        }

        return ticks;
    }

    /// <summary>Rounds a range to a "nice" number: 1, 2, or 5 × 10^k.</summary>
    internal static double NiceNumber(double x, bool ceil)
    {
        // Degenerate input such as a zero-width range gives a step of 1 rather than NaN.
        if (x <= 0 || double.IsNaN(x) || double.IsInfinity(x)) return 1;
        double exp = Math.Floor(Math.Log10(x));
        // frac lies in [1, 10), for example 0.037 gives exp −2 and frac 3.7, so ceil picks 5 and
        // the result is 0.05.
        double frac = x / Math.Pow(10, exp);
        double nice = ceil
            ? (frac <= 1 ? 1 : frac <= 2 ? 2 : frac <= 5 ? 5 : 10)
            : (frac < 1.5 ? 1 : frac < 3 ? 2 : frac < 7 ? 5 : 10);
        return nice * Math.Pow(10, exp);
    }

    private static string FormatTick(double value, double step)
    {
        // Decimals follow the step size, e.g. a step of 0.05 gives 2 decimals and a step of 10 or
        // more gives 0.
        int decimals = Math.Max(0, -(int)Math.Floor(Math.Log10(step)));
        return value.ToString($"F{decimals}");
    }
}
