/*
 * Appends commands to a buffer that starts with 4096 slots and doubles whenever it is full. Clear
 * only resets the count, so the grown buffer and its old references stay for reuse.
 */
namespace Ixsarel.Core.Commands
{
    public sealed class RenderCommandList
    {
        private RenderCommand[] _buffer = new RenderCommand[4096];
        private int _count;

        /// <summary>
        /// A span taken before an Add that grows the buffer still reads the old array.
        /// </summary>
        public ReadOnlySpan<RenderCommand> Commands => _buffer.AsSpan(0, _count);
        public int Count                            => _count;

        public void Add(RenderCommand cmd)
        {
            if (_count == _buffer.Length)
                Array.Resize(ref _buffer, _buffer.Length * 2);
            _buffer[_count++] = cmd;
        }

        public void Clear() => _count = 0;
    }
}
