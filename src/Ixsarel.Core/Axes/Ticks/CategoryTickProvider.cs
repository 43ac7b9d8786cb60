/*
 * Places a major tick at each integer category index and takes the text from the label list. When
 * at least twice maxTicks categories are visible, it ticks only every step-th index.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Axes.Ticks;

using Math = System.Math;

/// <summary>
/// Generates tick positions for a category axis where each category is centered at an integer.
/// </summary>
public sealed class CategoryTickProvider : ITickProvider
{
    private readonly IReadOnlyList<string> _labels;

    public CategoryTickProvider(IReadOnlyList<string> labels)
    {
        _labels = labels;
    }

    public IReadOnlyList<TickInfo> GetTicks(DoubleRange range, int maxTicks)
    {
        if (_labels.Count == 0 || maxTicks <= 0) return [];

        var ticks = new List<TickInfo>();
        int start = Math.Max(0, (int)Math.Floor(range.Min));
        int end = Math.Min(_labels.Count - 1, (int)Math.Ceiling(range.Max));
        // Integer division, with a minimum of 1. For example, ten labels with range -0.5 to 9.5
        // span indices 0..9; with maxTicks 4 the step is 2, giving ticks at 0, 2, 4, 6 and 8,
        // which is five ticks, more than maxTicks.
        int step = Math.Max(1, (end - start + 1) / maxTicks);

        for (int i = start; i <= end; i += step)
        {
            string label = i < _labels.Count ? _labels[i] : i.ToString();
            ticks.Add(new TickInfo(i, label, isMajor: true));
        }

        return ticks;
    }
}
