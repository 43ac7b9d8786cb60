namespace Ixsarel.Core.Streaming;

using System.Numerics;

/// <summary>
/// Triple-buffered streaming ring-buffer for 3D point data.
///
/// <para>
/// <b>Designed for 30+ FPS real-time feed:</b>
/// <list type="bullet">
/// <item><description>
/// Writer (data thread) writes the latest frame into the write buffer.
/// </description></item>
/// <item><description>
/// Reader (render thread) reads the most-recently-published buffer (read buffer).
/// </description></item>
/// <item><description>
/// Write & read buffers are swapped through the ready slot; neither blocks the other.
/// </description></item>
/// </list>
/// </para>
///
/// <para>
/// The buffer is fixed-capacity (set at construction). If the published count exceeds
/// capacity, <see cref="PublishWrite"/> throws <see cref="ArgumentOutOfRangeException"/>.
/// </para>
/// </summary>
public sealed class DataBuffer3D
{
    // ── Triple-buffer state ───────────────────────────────────────────────

    private readonly Vector3[][] _slots;     // one backing array per slot
    /// <summary>
    /// A slot's backing array is always SlotCapacity long; only _lengths says how many of its
    /// points are valid.
    /// </summary>
    private readonly int[]       _lengths;   // logical length per slot

    /// <summary>
    /// The three indices always form a permutation of 0, 1 and 2, so producer and consumer never
    /// hold the same slot.
    /// </summary>
    private volatile int _writeSlot;          // slot the producer writes into
    private volatile int _readySlot;          // slot ready for next consumer, plus kNewData once published
    private volatile int _readSlot;           // slot currently held by consumer

    // Carried in _readySlot, so the signal that the producer has published new data moves with
    // the slot in the same exchange and is never set or cleared apart from it.
    private const int kNewData = 4;

    // ── Constructor ───────────────────────────────────────────────────────

    /// <summary>Creates a triple-buffered streaming ring using three slots of <paramref name="slotCapacity"/>.</summary>
    /// <param name="slotCapacity">
    /// Maximum number of Vector3 points per slot. Must be &gt; 0.
    /// Set this to at least the expected maximum frame size.
    /// </param>
    public DataBuffer3D(int slotCapacity)
    {
        // A capacity of zero would let every slot hold no points at all.
        if (slotCapacity <= 0)
            throw new ArgumentOutOfRangeException(nameof(slotCapacity), "Must be > 0.");

        SlotCapacity = slotCapacity;
        _slots = new Vector3[3][];
        _lengths = new int[3];

        for (int i = 0; i < 3; i++)
            _slots[i] = new Vector3[slotCapacity];

        // Slot 2 starts as the read slot with length 0, so GetCurrentRead returns an empty span
        // before the first publish.
        _writeSlot = 0;
        _readySlot = 1;
        _readSlot = 2;
    }

    // ── Properties ───────────────────────────────────────────────────────

    /// <summary>Per-slot capacity set at construction (read-only).</summary>
    public int SlotCapacity { get; }

    /// <summary>
    /// <c>true</c> when the producer has published data that the consumer hasn't
    /// seen yet. Checked by the render thread before reading.
    /// </summary>
    public bool HasNewData => (_readySlot & kNewData) != 0;

    // ── Producer API (data thread) ────────────────────────────────────────

    /// <summary>
    /// Returns a <see cref="Span{T}"/> over the write slot (up to <see cref="SlotCapacity"/>
    /// elements). The caller fills this span and then calls <see cref="PublishWrite"/>.
    /// </summary>
    public Span<Vector3> GetWriteSpan() => _slots[_writeSlot].AsSpan();

    /// <summary>
    /// Commits the written count and publishes the buffer to the consumer.
    /// Must be called after writing into <see cref="GetWriteSpan"/>.
    /// </summary>
    /// <param name="count">Number of valid Vector3 points written (≤ <see cref="SlotCapacity"/>).</param>
    public void PublishWrite(int count)
    {
        // A count of zero is accepted and publishes an empty frame.
        if (count < 0 || count > SlotCapacity)
            throw new ArgumentOutOfRangeException(nameof(count));

        // The length is stored before the swap, so the slot keeps its count once it becomes the
        // ready slot.
        _lengths[_writeSlot] = count;

        // Swap write and ready pointers — producer takes over the old ready slot, and the new
        // ready slot carries the new-data flag.
        _writeSlot = Interlocked.Exchange(ref _readySlot, _writeSlot | kNewData) & ~kNewData;
    }

    // ── Consumer API (render thread) ──────────────────────────────────────

    /// <summary>
    /// Acquires the most recently published data. Returns the new span and count.
    /// If no new data is available, returns an empty span and a count of zero.
    ///
    /// <para>
    /// The producer will not overwrite the returned span until the next
    /// <see cref="TryAcquireRead"/> call — so it is safe to read during
    /// the current frame.
    /// </para>
    /// </summary>
    /// <param name="data">Span over the most recent valid data.</param>
    /// <param name="count">Number of valid Vector3 points in the span.</param>
    /// <returns><c>true</c> if new data was available; otherwise <c>false</c>.</returns>
    public bool TryAcquireRead(out ReadOnlySpan<Vector3> data, out int count)
    {
        // Without new data the read slot stays where it is, so a repeated call never hands back an
        // older frame.
        if (!HasNewData)
        {
            // No new data — hand out an empty span (no swap).
            data = ReadOnlySpan<Vector3>.Empty;
            count = 0;
            return false;
        }

        // Swap ready + read slots — consumer takes the freshest data and leaves the flag clear.
        // If the producer publishes several times between reads, only the newest frame is returned
        // and the earlier ones are overwritten.
        _readSlot = Interlocked.Exchange(ref _readySlot, _readSlot) & ~kNewData;

        count = _lengths[_readSlot];
        data  = _slots[_readSlot].AsSpan(0, count);
        return true;
    }

    /// <summary>
    /// Returns the data currently held by the consumer (the read buffer)
    /// without requesting a new fetch. Useful for single-stage render
    /// pipelines that redraw without waiting for new data.
    /// </summary>
    public ReadOnlySpan<Vector3> GetCurrentRead(out int count)
    {
        // This returns the slot taken by the last successful TryAcquireRead, and is empty until
        // the first one.
        count = _lengths[_readSlot];
        return _slots[_readSlot].AsSpan(0, count);
    }
}
