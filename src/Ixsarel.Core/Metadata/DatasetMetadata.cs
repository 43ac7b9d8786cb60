namespace Ixsarel.Core.Metadata;

/// <summary>
/// Complete metadata for a dataset, providing everything needed to discover and auto-bind to chart components without reading any data.
/// </summary>
public sealed record DatasetMetadata
{
    /// <summary>
    /// Unique stable identifier for this dataset instance.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Human-readable name (e.g., "Highway 1 Survey 2026").
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Optional description or notes about this dataset.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// All channels (series) in this dataset. Each channel describes one column of numeric data with its name, unit, role, and value range.
    /// </summary>
    public required IReadOnlyList<ChannelDescriptor> Channels { get; init; }

    /// <summary>
    /// Time range of data, as UTC start and end times.
    /// </summary>
    public TimeRangeInfo TimeRange { get; init; } = TimeRangeInfo.Empty;

    /// <summary>
    /// Coordinate reference system for spatial data.
    /// </summary>
    public CoordinateReferenceInfo CoordinateReference { get; init; } = CoordinateReferenceInfo.None;

    /// <summary>
    /// Source provenance for tracking the origin and creation of this dataset.
    /// </summary>
    public SourceProvenance Provenance { get; init; } = SourceProvenance.Unknown;

    /// <summary>
    /// Total number of records in the dataset.
    /// </summary>
    public long TotalRecordCount { get; init; }

    /// <summary>
    /// Optional domain tag for media-agnostic categorization (e.g., "geophysics_ground", "geophysics_airborne").
    /// </summary>
    public string DomainTag { get; init; } = string.Empty;

    /// <summary>
    /// Extensible property bag for format-specific and domain-specific fields that don't fit in the predefined schema.
    /// Prefer existing properties for standard fields. Use this for custom extensions. Keys should be namespaced.
    /// </summary>
    public IReadOnlyDictionary<string, object> Properties { get; init; }
        = new Dictionary<string, object>();

    /// <summary>
    /// Find a channel by name.
    /// </summary>
    /// <returns>The matching channel, or <c>null</c> if not found.</returns>
    public ChannelDescriptor? FindChannel(string name)
    {
        // A null name throws instead of returning null. An empty string is accepted and matches
        // only a channel whose Name is empty.
        ArgumentNullException.ThrowIfNull(name);

        for (int i = 0; i < Channels.Count; i++)
        {
            // Ordinal comparison is case-sensitive, so "Elevation" does not find "elevation", and
            // DisplayName is never searched. With duplicate names the first in list order wins.
            if (string.Equals(Channels[i].Name, name, StringComparison.Ordinal))
                return Channels[i];
        }

        // Also reached when Channels is empty.
        return null;
    }

    /// <summary>
    /// Find the first channel with a given semantic role.
    /// Example: <c>FindChannelByRole(ChannelRole.Latitude)</c>.
    /// </summary>
    public ChannelDescriptor? FindChannelByRole(ChannelRole role)
    {
        for (int i = 0; i < Channels.Count; i++)
        {
            // When several channels share a role, only the first in Channels order is returned, so
            // list order decides which column a chart binds to.
            if (Channels[i].Role == role)
                return Channels[i];
        }

        // No channel has this role, and callers must handle the null.
        return null;
    }

    /// <summary>
    /// Returns a human-readable summary.
    /// </summary>
    public override string ToString() =>
        $"{Name} ({Channels.Count} channels, {TotalRecordCount} records)";
}
