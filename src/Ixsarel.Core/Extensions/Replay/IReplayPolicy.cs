using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Replay;

/// <summary>
/// A pluggable replay/playback policy that controls how historical sessions
/// are played back, paused, sped up, and rewound within Ixsarel charts.
/// </summary>
public interface IReplayPolicy : IIxsarelExtension, IDisposable
{
    /// <summary>Gets the human-readable name of the policy.</summary>
    string PolicyName { get; }

    /// <summary>Gets the capabilities provided by this policy.</summary>
    ReplayCapability Capabilities { get; }

    /// <summary>
    /// Determines whether this policy can handle the given data source.
    /// </summary>
    bool CanHandle(ReplayContext context);

    /// <summary>
    /// Creates a replay session for the given context.
    /// </summary>
    Task<IReplaySession> CreateSessionAsync(ReplayContext context, CancellationToken ct = default);
}

/// <summary>
/// A running replay session bound to a specific data source.
/// </summary>
public interface IReplaySession : IDisposable
{
    /// <summary>Gets the session identifier.</summary>
    string SessionId { get; }

    /// <summary>Gets the current playback state.</summary>
    ReplaySessionState State { get; }

    /// <summary>Gets the current cursor position in seconds from session start.</summary>
    double CursorSeconds { get; }

    /// <summary>Gets the total duration of the replay in seconds.</summary>
    double DurationSeconds { get; }

    /// <summary>Gets or sets the playback speed multiplier (1.0 = realtime).</summary>
    double PlaybackSpeed { get; set; }

    /// <summary>Begins or resumes playback from the current cursor position.</summary>
    Task PlayAsync(CancellationToken ct = default);

    /// <summary>Pauses playback at the current cursor position.</summary>
    Task PauseAsync(CancellationToken ct = default);

    /// <summary>Stops playback and resets the cursor to the beginning.</summary>
    Task StopAsync(CancellationToken ct = default);

    /// <summary>Seeks to a specific timestamp.</summary>
    Task SeekAsync(double timestampSeconds, CancellationToken ct = default);

    /// <summary>Advances the session by the specified elapsed real time.</summary>
    Task AdvanceAsync(double elapsedRealSeconds, CancellationToken ct = default);

    /// <summary>Raised when the cursor moves to a new position.</summary>
    event Action<double>? CursorMoved;

    /// <summary>Raised when the session state changes.</summary>
    event Action<ReplaySessionState>? StateChanged;
}

/// <summary>Capabilities a replay policy can provide.</summary>
[Flags]
public enum ReplayCapability
{
    /// <summary>No specific capabilities.</summary>
    None = 0,
    /// <summary>Forward playback at normal speed.</summary>
    BasicPlayback = 1 << 0,
    /// <summary>Reverse playback.</summary>
    ReversePlayback = 1 << 1,
    /// <summary>Deterministic event ordering.</summary>
    DeterministicOrdering = 1 << 2,
    /// <summary>Attestation of replay data for audit.</summary>
    Attestation = 1 << 3,
    /// <summary>Multi-source synchronisation.</summary>
    MultiSourceSync = 1 << 4,
    /// <summary>Frame-accurate seeking.</summary>
    FrameAccurateSeeking = 1 << 5,
    /// <summary>Looping playback.</summary>
    Looping = 1 << 6,
    /// <summary>Trigger/marker event recording during replay.</summary>
    Markers = 1 << 7,
    /// <summary>Diff comparison between replay and live data.</summary>
    DiffComparison = 1 << 8,
}

/// <summary>States a replay session can be in.</summary>
public enum ReplaySessionState
{
    /// <summary>Session created but not yet started.</summary>
    Idle,
    /// <summary>Actively playing back.</summary>
    Playing,
    /// <summary>Paused at the current cursor position.</summary>
    Paused,
    /// <summary>Stopped; cursor reset to beginning.</summary>
    Stopped,
    /// <summary>Playback completed; cursor at end.</summary>
    Completed,
    /// <summary>Session encountered an error.</summary>
    Faulted,
}
