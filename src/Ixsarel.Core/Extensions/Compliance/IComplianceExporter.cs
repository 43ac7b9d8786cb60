namespace Ixsarel.Core.Extensions.Compliance;

/// <summary>
/// Exports compliance records for a specific regulatory standard.
/// All registered exporters are resolved through <see cref="IExtensionRegistry.GetAll{T}()"/>.
/// </summary>
public interface IComplianceExporter : IIxsarelExtension, IDisposable
{
    /// <summary>Regulatory standard this exporter implements (e.g., "GAMP5", "IEC62304").</summary>
    string ComplianceStandard { get; }

    /// <summary>Supported compliance capabilities.</summary>
    ComplianceCapability Capabilities { get; }

    /// <summary>Checks if this exporter can handle the given compliance context.</summary>
    bool CanExport(ComplianceContext context);

    /// <summary>Performs the compliance export operation.</summary>
    Task<ComplianceExportResult> ExportAsync(ComplianceContext context, CancellationToken ct = default);
}
