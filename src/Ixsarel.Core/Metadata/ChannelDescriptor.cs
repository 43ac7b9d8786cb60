namespace Ixsarel.Core.Metadata;

/// <summary>
/// Immutable descriptor for a single data channel within a dataset.
/// This is the fundamental metadata unit that Ixsarel's chart auto-binding
/// system iterates over to discover available dimensions.
/// </summary>
public sealed record ChannelDescriptor
{
    /// <summary>
    /// Internal name of the channel (e.g., "elevation", "speed").
    /// This is the stable identifier used to look up the channel.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Human-readable display name shown in chart axes and data cursors.
    /// When empty, <see cref="Name"/> is used instead.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Physical unit of measurement for this channel.
    /// Required for chart auto-labeling and axis formatting.
    /// </summary>
    public UnitDescriptor Unit { get; init; } = UnitDescriptor.Dimensionless;

    /// <summary>
    /// The semantic role of this channel, used by chart auto-binding
    /// to determine which axis or visualization this channel maps to.
    /// </summary>
    public ChannelRole Role { get; init; }

    /// <summary>
    /// The data type of this channel's values.
    /// Used for formatting and chart axis scaling.
    /// </summary>
    public ChannelDataType DataType { get; init; } = ChannelDataType.Float64;

    /// <summary>
    /// Minimum known value for this channel, or <c>double.NaN</c> if unknown.
    /// Useful for axis bounds when no data has been loaded yet.
    /// </summary>
    public double MinValue { get; init; } = double.NaN;

    /// <summary>
    /// Maximum known value for this channel, or <c>double.NaN</c> if unknown.
    /// </summary>
    public double MaxValue { get; init; } = double.NaN;

    /// <summary>
    /// Optional description for tooltips or data dictionary displays.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Returns <see cref="DisplayName"/> if set, otherwise <see cref="Name"/>.
    /// Used by chart axis labels and data cursor readouts.
    /// </summary>
    public string EffectiveDisplayName =>
        string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;

    /// <summary>Whether this channel has a known value range.</summary>
    public bool HasKnownRange => !double.IsNaN(MinValue) && !double.IsNaN(MaxValue);

    /// <inheritdoc />
    public override string ToString() => $"{EffectiveDisplayName} ({Unit.Symbol})";
}
