namespace Ixsarel.Core.Extensions;

/// <summary>
/// Immutable metadata describing an extension. Returned by
/// <see cref="IIxsarelExtension.Descriptor"/>.
/// </summary>
public sealed record ExtensionDescriptor
{
    /// <summary>
    /// Records compare Tags by list reference, so descriptors with equal tag contents in different
    /// lists are not equal; Version compares by value.
    /// </summary>
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string Description { get; init; } = string.Empty;
    public Version Version { get; init; } = new(1, 0, 0);
    public ExtensionTier Tier { get; init; } = ExtensionTier.Community;
    public string Author { get; init; } = string.Empty;
    public IReadOnlyList<string> Tags { get; init; } = [];
}

/// <summary>
/// Thrown when a commercial or enterprise feature is accessed without the
/// corresponding license tier. Indicates that the caller should prompt
/// the user to upgrade and visit <c>https://ixsarel.example/upgrade</c>.
/// </summary>
public sealed class LicenseRequiredException : InvalidOperationException
{
    /// <summary>The minimum license tier required to access the feature.</summary>
    public ExtensionTier RequiredTier { get; }

    /// <summary>The feature identifier that was denied.</summary>
    public string FeatureId { get; }

    /// <summary>
    /// Both constructors set RequiredTier and FeatureId, so handlers can read the tier and feature
    /// without parsing the message.
    /// </summary>
    public LicenseRequiredException(ExtensionTier requiredTier, string featureId)
        : base(
            $"A valid {requiredTier} license is required for '{featureId}'. " +
            "Visit https://ixsarel.example/upgrade for licensing options.")
    {
        RequiredTier = requiredTier;
        FeatureId = featureId;
    }

    /// <summary>
    /// The custom message replaces the generated text entirely; the tier and feature id are still
    /// carried on the exception.
    /// </summary>
    public LicenseRequiredException(
        ExtensionTier requiredTier,
        string featureId,
        string message) : base(message)
    {
        RequiredTier = requiredTier;
        FeatureId = featureId;
    }
}
