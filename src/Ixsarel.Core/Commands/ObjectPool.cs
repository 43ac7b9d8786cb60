/*
 * Keeps up to maxPooled objects in a fixed array of slots, each taken or filled with an atomic
 * exchange.
 */
namespace Ixsarel.Core.Commands
{
    public sealed class ObjectPool<T> where T : class
    {
        private readonly Func<T> _factory;
        private readonly T?[]    _items;

        public ObjectPool(Func<T> factory, int maxPooled = 16)
        {
            _factory = factory;
            _items   = new T?[maxPooled];
        }

        public T Rent()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                // Swapping in null takes the item and empties the slot in one step; when every
                // slot is empty, the factory makes a new object.
                var item = Interlocked.Exchange(ref _items[i], null);
                if (item is not null) return item;
            }
            return _factory();
        }

        public void Return(T item)
        {
            // The item goes into the first empty slot; if all slots are full it is dropped.
            for (int i = 0; i < _items.Length; i++)
                if (Interlocked.CompareExchange(ref _items[i], item, null) is null)
                    return;
        }
    }
}
