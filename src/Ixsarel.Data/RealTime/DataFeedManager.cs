/*
 * Appends points from a caller-supplied producer to an XyDataSeries on a PeriodicTimer. When
 * MaxPoints is exceeded it trims the oldest points, and it raises DataUpdated after each tick.
 * StartFeed sets up the timer and cancellation and starts the loop. StopFeedAsync cancels, awaits
 * and releases them, after which the feed can be started again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixsarel.Data.Series;

namespace Ixsarel.Data.RealTime;

public sealed class DataFeedManager : IDisposable
{
    private readonly XyDataSeries _dataSeries;
    private PeriodicTimer? _timer;
    private CancellationTokenSource? _cts;
    private Task? _feedTask;
    private bool _disposed;

    public DataFeedManager(XyDataSeries dataSeries)
    {
        _dataSeries = dataSeries ?? throw new ArgumentNullException(nameof(dataSeries));
    }

    public int MaxPoints { get; set; }


    public void StartFeed(Func<(double x, double y)> dataProducer, TimeSpan interval)
    {
        if (IsRunning)
            throw new InvalidOperationException("Feed is already running. Stop it before starting a new one.");

        // _timer is assigned before RunFeedLoop runs because the loop reads it at its first await;
        // the first point arrives one interval after start, not immediately.
        _cts = new CancellationTokenSource();
        _timer = new PeriodicTimer(interval);
        _feedTask = RunFeedLoop(dataProducer, _cts.Token);
    }


    public async Task StopFeedAsync()
    {
        if (_cts is null || _feedTask is null)
            return;

        await _cts.CancelAsync();
        try
        {
            // Cancellation ends the wait with OperationCanceledException, which is swallowed here;
            // any other exception thrown by the producer is rethrown.
            await _feedTask;
        }
        catch (OperationCanceledException) { }
        _timer?.Dispose();
        _timer = null;
        _cts.Dispose();
        _cts = null;
        _feedTask = null;
    }

    public bool IsRunning => _feedTask is not null && !_feedTask.IsCompleted;

    public event EventHandler? DataUpdated;

    private async Task RunFeedLoop(
        Func<(double x, double y)> producer,
        CancellationToken ct)
    {
        while (await _timer!.WaitForNextTickAsync(ct))
        {
            var (x, y) = producer();

            _dataSeries.Append(x, y);
            // Zero or negative MaxPoints disables trimming. With MaxPoints 100 and Count 101,
            // excess is 1 and only index 0 is dropped.
            if (MaxPoints > 0 && _dataSeries.Count > MaxPoints)
            {
                int excess = _dataSeries.Count - MaxPoints;
                _dataSeries.RemoveRange(0, excess);
            }
            DataUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _cts?.Cancel();
        _timer?.Dispose();
        _cts?.Dispose();
    }
}
