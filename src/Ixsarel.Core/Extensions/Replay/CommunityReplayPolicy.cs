/*
 * Creates replay sessions for contexts that demand neither determinism nor attestation, each one a
 * new in-memory session holding a cursor, a duration and a speed. Nothing moves on its own:
 * callers drive time by calling AdvanceAsync while the session is Playing. Every state change goes
 * through SetState, which raises StateChanged only when the state really differs, and cursor
 * changes raise CursorMoved. After Dispose, the other operations that check the flag throw
 * ObjectDisposedException.
 */
namespace Ixsarel.Core.Extensions.Replay;

using Math = System.Math;

/// <summary>
/// Community-tier replay policy that provides basic forward-only replay
/// with configurable playback speed. No attestation and
/// no deterministic guarantees — those require a licensed pipeline.
/// </summary>
public sealed class CommunityReplayPolicy : IReplayPolicy
{
    /// <summary>
    /// Set from 0 to 1 once by Dispose through Interlocked.Exchange; checked by CreateSessionAsync.
    /// </summary>
    private int _disposed;

    /// <inheritdoc />
    public string PolicyName => "Community Replay";

    /// <inheritdoc />
    public ReplayCapability Capabilities => ReplayCapability.BasicPlayback;

    /// <inheritdoc />
    public bool CanHandle(ReplayContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Both flags must be false; if either is set, this policy declines the context.
        return !context.RequireDeterministic && !context.RequireAttestation;
    }

    /// <inheritdoc />
    public Task<IReplaySession> CreateSessionAsync(
        ReplayContext context,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        ObjectDisposedException.ThrowIf(_disposed != 0, this);

        return Task.FromResult<IReplaySession>(new CommunityReplaySession(context));
    }

    public Task InitializeAsync(CancellationToken ct = default)
        => Task.CompletedTask;

    public Task ShutdownAsync(CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Sessions already created keep their own disposal flags and remain usable.
    /// </summary>
    public void Dispose()
        => Interlocked.Exchange(ref _disposed, 1);

    /// <summary>
    /// Returns the metadata describing this policy.
    /// </summary>
    public ExtensionDescriptor Descriptor { get; } = new()
    {
        Id = "com.lanrinia.ixsarel.community.replay",
        Name = "Community Replay",
        Description = "Basic forward-only replay with configurable speed.",
        Version = new Version(1, 0, 0),
        Tier = ExtensionTier.Community,
        Author = "Lanrinia",
        Tags = ["replay", "community"]
    };
}

/// <summary>
/// Basic forward-only replay session with a single cursor and speed control.
/// </summary>
internal sealed class CommunityReplaySession : IReplaySession
{
    private readonly double _duration;
    private double _cursor;
    private ReplaySessionState _state;
    private int _disposed;
    private double _playbackSpeed = 1.0;

    internal CommunityReplaySession(ReplayContext context)
    {
        SessionId = Guid.NewGuid().ToString("N");
        // The end offset itself becomes the duration, not end minus start: start 10 and end 30
        // give cursor 10 and duration 30.
        _duration = context.EndOffsetSeconds ?? 60.0;
        _cursor = context.StartOffsetSeconds ?? 0.0;
    }

    /// <inheritdoc />
    public string SessionId { get; }

    /// <inheritdoc />
    public ReplaySessionState State => _state;

    /// <inheritdoc />
    public double CursorSeconds => _cursor;

    /// <inheritdoc />
    public double DurationSeconds => _duration;

    /// <inheritdoc />
    public double PlaybackSpeed
    {
        get => _playbackSpeed;
        // Sign is dropped, then the value is bounded: -2 becomes 2, 0 becomes 0.1, 10 becomes 4.
        set => _playbackSpeed = Math.Clamp(Math.Abs(value), 0.1, 4.0);
    }

    /// <inheritdoc />
    public event Action<double>? CursorMoved;

    /// <inheritdoc />
    public event Action<ReplaySessionState>? StateChanged;

    /// <inheritdoc />
    public Task PlayAsync(CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        SetState(ReplaySessionState.Playing);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task PauseAsync(CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        // Pausing from any state other than Playing changes nothing and raises no event.
        if (_state == ReplaySessionState.Playing)
        {
            SetState(ReplaySessionState.Paused);
        }
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        // Resets to zero rather than to the context's start offset; StateChanged fires before
        // CursorMoved.
        _cursor = 0.0;
        SetState(ReplaySessionState.Stopped);
        CursorMoved?.Invoke(_cursor);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task SeekAsync(double timestampSeconds, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        // With a negative duration, Math.Clamp throws ArgumentException because its minimum would
        // exceed its maximum.
        _cursor = Math.Clamp(timestampSeconds, 0.0, _duration);
        CursorMoved?.Invoke(_cursor);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Advances the cursor by the specified elapsed real-time delta.
    /// </summary>
    public Task AdvanceAsync(double elapsedRealSeconds, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        if (_state != ReplaySessionState.Playing)
        {
            return Task.CompletedTask;
        }

        // Elapsed real time is scaled by speed: 0.5 s at speed 2 moves the cursor 1.0 s.
        _cursor += elapsedRealSeconds * _playbackSpeed;
        // Overshoot is cut to the duration and the session completes; CursorMoved still fires
        // afterwards with the final position.
        if (_cursor >= _duration)
        {
            _cursor = _duration;
            SetState(ReplaySessionState.Completed);
        }

        CursorMoved?.Invoke(_cursor);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Only the first call proceeds, so Stopped is raised at most once by disposal.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }
        SetState(ReplaySessionState.Stopped);
    }

    private void SetState(ReplaySessionState newState)
    {
        // Skipping equal states keeps repeated PlayAsync calls from raising duplicate StateChanged
        // events.
        if (_state == newState)
        {
            return;
        }
        _state = newState;
        StateChanged?.Invoke(newState);
    }
}
