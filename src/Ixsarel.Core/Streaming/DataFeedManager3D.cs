namespace Ixsarel.Core.Streaming;

using System.Numerics;

/// <summary>
/// 3D data feed manager — pulls data from an <see cref="IDataSource3D"/> on a
/// dedicated high-priority thread and publishes it to a <see cref="DataBuffer3D"/>.
///
/// <para>
/// <b>Architecture overview:</b>
/// <code>
///   IDataSource3D  ──►  DataBuffer3D.GetWriteSpan()       [DataThread]
///                       DataBuffer3D.PublishWrite()
///                       DataBuffer3D.TryAcquireRead()      [RenderThread, lock-free]
/// </code>
/// </para>
/// </summary>
public sealed class DataFeedManager3D : IDisposable
{
    private readonly DataBuffer3D _buffer;
    private readonly IDataSource3D _source;
    private readonly CancellationTokenSource _cts = new();
    private readonly Thread _thread;

    /// <summary>
    /// The loop checks this flag as well as the token, so either one ends it.
    /// </summary>
    private volatile bool _running;
    private long _totalSamplesRead;

    // ── Constructor ───────────────────────────────────────────────────────

    /// <summary>
    /// Creates a feed manager that reads from <paramref name="source"/> and publishes
    /// to an embedded <see cref="DataBuffer3D"/>.
    /// </summary>
    /// <param name="source">Data source.</param>
    /// <param name="slotCapacity">Buffer slot capacity. See <see cref="DataBuffer3D.SlotCapacity"/>.</param>
    public DataFeedManager3D(IDataSource3D source, int slotCapacity)
    {
        ArgumentNullException.ThrowIfNull(source);
        _source   = source;
        _buffer   = new DataBuffer3D(slotCapacity);
        // As a background thread it will not keep the process alive if Stop is never called.
        _thread   = new Thread(FeedLoop)
        {
            IsBackground = true,
            Name = "Ixsarel.DataFeed3D",
            Priority = ThreadPriority.AboveNormal
        };
    }

    // ── Public API ───────────────────────────────────────────────────────

    /// <summary>The streaming buffer holding published data frames.</summary>
    public DataBuffer3D Buffer => _buffer;

    /// <summary><c>true</c> while the feed loop is actively running.</summary>
    public bool IsRunning => _running;

    /// <summary>Total number of points read from the source since construction.</summary>
    public long TotalSamplesRead => Interlocked.Read(ref _totalSamplesRead);

    /// <summary>
    /// Starts the feed thread. The loop runs until <see cref="Stop"/> is called.
    /// </summary>
    /// <exception cref="InvalidOperationException">The feed is already running.</exception>
    public void Start()
    {
        // A Thread can only be started once, so Start after Stop also throws, from Thread.Start.
        if (_running)
            throw new InvalidOperationException("Data feed is already running.");
        _running = true;
        _thread.Start();
    }

    /// <summary>Signals the feed thread to stop and waits up to two seconds for it to exit.</summary>
    public void Stop()
    {
        if (!_running) return;
        _running = false;
        _cts.Cancel();
        // The wait is bounded; if Source.Read blocks longer, Stop returns while the thread is
        // still running.
        _thread.Join(TimeSpan.FromSeconds(2));
    }

    /// <summary>Disposes the feed manager and stops the thread if running.</summary>
    public void Dispose()
    {
        Stop();
        // Disposed after Stop; the feed thread may still be alive if the join above timed out.
        _cts.Dispose();
    }

    // ── Feed loop ────────────────────────────────────────────────────────

    private void FeedLoop()
    {
        try
        {
            while (_running && !_cts.Token.IsCancellationRequested)
            {
                Span<Vector3> writeSpan = _buffer.GetWriteSpan();
                // Read fills the write slot directly, so the number of points it returns also
                // limits the frame size to SlotCapacity.
                int written = _source.Read(writeSpan);

                if (written > 0)
                {
                    // A return above SlotCapacity throws here and ends the loop through the
                    // finally block.
                    _buffer.PublishWrite(written);
                    Interlocked.Add(ref _totalSamplesRead, written);
                }
                else
                {
                    // No data available; yield to avoid a tight busy-wait.
                    Thread.Sleep(1);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown path
        }
        finally
        {
            // Clearing the flag on any exit lets IsRunning report a thread that ended on its own.
            _running = false;
        }
    }
}
