/*
 * Builds ticks from a list of category labels. SetLabels replaces the labels and builds a fresh
 * tick provider, while the TickProvider getter creates one lazily if none exists yet.
 */
using Ixsarel.Core.Axes.Ticks;

namespace Ixsarel.Core.Axes
{
    public sealed class CategoryAxis : AxisCore
    {
        private readonly List<string>          _labels       = new();
        private          CategoryTickProvider? _tickProvider;

        public IList<string> Labels => _labels;

        public void SetLabels(IEnumerable<string> labels)
        {
            _labels.Clear();
            _labels.AddRange(labels);
            _tickProvider = new CategoryTickProvider(_labels);
        }

        public override ITickProvider TickProvider
            => _tickProvider ??= new CategoryTickProvider(_labels);
    }
}
