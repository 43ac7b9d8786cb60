using System;

namespace Ixsarel.Core.Metadata;

/// <summary>
/// Immutable time range descriptor for chart data spanning a period.
/// Immutable value-like type representing a time interval.
/// Uses UTC timestamps.
/// </summary>
public sealed record TimeRangeInfo
{
    /// <summary>Start of the time range in UTC.</summary>
    public DateTimeOffset StartUtc { get; init; }

    /// <summary>End of the time range in UTC.</summary>
    public DateTimeOffset EndUtc { get; init; }

    /// <summary>Duration of the range.</summary>
    public TimeSpan Duration => (EndUtc - StartUtc) is { TotalSeconds: > 0 } d ? d : TimeSpan.Zero;

    /// <summary>Original timezone offset information for display purposes.</summary>
    public string SourceTimezone { get; init; } = string.Empty;

    /// <summary>Sample rate in Hz, if the data is regularly sampled. Zero if irregular.</summary>
    public double SampleRateHz { get; init; }

    /// <summary>Whether the data is regularly sampled at a consistent rate.</summary>
    public bool IsRegularlySampled => SampleRateHz > 0;

    /// <summary>Whether this time range is valid (start before end).</summary>
    public bool IsValid => EndUtc > StartUtc;

    /// <summary>
    /// Canonical empty range. Prefer this over duplicating placeholder instances
    /// in chart/data layers that only know a range is unavailable.
    /// </summary>
    public static TimeRangeInfo Empty { get; } = new();

    /// <summary>Human-readable time range display.</summary>
    public override string ToString() =>
        IsValid
            ? $"{StartUtc:O} – {EndUtc:O} ({Duration.TotalSeconds:F3}s)"
            : "empty";
}
