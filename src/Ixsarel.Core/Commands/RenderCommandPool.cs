/*
 * Shares up to 16 reusable command lists across the process. Return clears each list before
 * pooling it, so the next Rent hands it out empty.
 */
namespace Ixsarel.Core.Commands
{
    public static class RenderCommandPool
    {
        private static readonly ObjectPool<RenderCommandList> _pool =
            new(() => new RenderCommandList(), maxPooled: 16);

        public static RenderCommandList Rent() => _pool.Rent();

        public static void Return(RenderCommandList list)
        {
            list.Clear();
            _pool.Return(list);
        }
    }
}
