namespace Ixsarel.Core.Extensions.Replay;

/// <summary>
/// Context passed to <see cref="IReplayPolicy.CreateSessionAsync"/> describing
/// how the recording should be replayed. Stored as a record for value-based
/// comparison.
/// </summary>
public sealed record ReplayContext
{
    /// <summary>Identifier of the recording to replay.</summary>
    public required string RecordingId { get; init; }

    /// <summary>Domain tag (e.g. <c>"Financial"</c>) to determine the correct replay pipeline.</summary>
    public string DomainTag { get; init; } = string.Empty;

    /// <summary>Optional start offset in seconds for partial replay.</summary>
    public double? StartOffsetSeconds { get; init; }

    /// <summary>Optional end offset in seconds for partial replay.</summary>
    public double? EndOffsetSeconds { get; init; }

    /// <summary>Whether the replay must be deterministic (required for certain commercial pipelines).</summary>
    public bool RequireDeterministic { get; init; }

    /// <summary>Whether the replay must be attestation-verified before rendering.</summary>
    public bool RequireAttestation { get; init; }

    /// <summary>Source identifiers to filter replay to.</summary>
    public IReadOnlyList<string> SourceIds { get; init; } = [];

    /// <summary>Arbitrary key-value extension properties.</summary>
    public IReadOnlyDictionary<string, object?> Properties { get; init; }
        = new Dictionary<string, object?>();
}
