using System;
using System.Collections.Generic;

namespace Ixsarel.Core.Metadata;

/// <summary>
/// Structured provenance metadata for a chart or data source.
/// Immutable value-like type representing source attribution.
/// Supports both first-party (.NET instrument drivers) and third-party (browser
/// Web Serial) data inputs.
/// </summary>
public sealed record SourceProvenance
{
    /// <summary>Unique identifier for the data source (e.g., instrument serial, file path).</summary>
    public string SourceId { get; init; } = string.Empty;

    /// <summary>Human-readable source type (e.g., "UsbDeviceSerial", "ExternalWebSerial", "ImportedCsv").</summary>
    public string SourceType { get; init; } = string.Empty;

    /// <summary>Original file path or endpoint URL, if applicable.</summary>
    public string FilePath { get; init; } = string.Empty;

    /// <summary>Format the data was imported from (e.g., "CSV", "JSON", "binary").</summary>
    public string Format { get; init; } = string.Empty;

    /// <summary>Version of the producing software/instrument firmware.</summary>
    public string ProducerVersion { get; init; } = string.Empty;

    /// <summary>When the data was acquired/sampled.</summary>
    public DateTimeOffset? AcquiredAtUtc { get; init; }

    /// <summary>When the source file was last modified.</summary>
    public DateTimeOffset? ModifiedAtUtc { get; init; }

    /// <summary>When this engine imported/ingested the data.</summary>
    public DateTimeOffset ImportedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>Optional notes about data processing applied at ingestion time.</summary>
    public IReadOnlyList<string> ProcessingNotes { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Canonical unknown provenance descriptor.
    /// Use this instead of scattering <c>null</c> through pipeline diagnostics.
    /// </summary>
    public static SourceProvenance Unknown { get; } = new()
    {
        SourceType = "Unknown"
    };

    /// <summary>
    /// Returns human-readable diagnostic text: the source ID followed by the
    /// source type in brackets, or only the bracketed type when no ID is set.
    /// </summary>
    public override string ToString()
    {
        // IsNullOrEmpty also covers a SourceId explicitly initialized to null. Example: SourceId
        // "COM3" with SourceType "UsbDeviceSerial" gives "COM3 [UsbDeviceSerial]", and Unknown
        // gives "[Unknown]". A null SourceType renders as "[]" because interpolation writes null
        // as nothing.
        return string.IsNullOrEmpty(SourceId)
            ? $"[{SourceType}]"
            : $"{SourceId} [{SourceType}]";
    }
}
