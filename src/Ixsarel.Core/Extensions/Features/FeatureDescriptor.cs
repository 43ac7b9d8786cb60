namespace Ixsarel.Core.Extensions.Features;

/// <summary>
/// Describes a single named feature controlled by feature toggles.
/// </summary>
public sealed record FeatureDescriptor
{
    /// <summary>Unique feature key (e.g., 'replay.deterministic').</summary>
    public required string Key { get; init; }

    /// <summary>Friendly feature name for UI display.</summary>
    public required string DisplayName { get; init; }

    /// <summary>Feature description.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Subscription tier required to enable this feature.</summary>
    public ExtensionTier RequiredTier { get; init; }

    /// <summary>Group category (e.g., 'Replay', 'Rendering', 'Compliance').</summary>
    public string Category { get; init; } = string.Empty;
}
