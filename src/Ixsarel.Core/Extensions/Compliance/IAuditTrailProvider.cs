namespace Ixsarel.Core.Extensions.Compliance;

/// <summary>
/// Provides tamper-evident audit logging with cryptographic hash chains.
/// Resolved through <see cref="IExtensionRegistry.Get{T}()"/>.
/// </summary>
public interface IAuditTrailProvider : IIxsarelExtension, IDisposable
{
    /// <summary>Appends a new audit entry.</summary>
    Task RecordAsync(AuditEntry entry, CancellationToken ct = default);

    /// <summary>Queries audit entries matching the filter.</summary>
    Task<IReadOnlyList<AuditEntry>> QueryAsync(AuditFilter filter, CancellationToken ct = default);

    /// <summary>Verifies the integrity of the audit chain within a date range.</summary>
    Task<AuditVerificationResult> VerifyIntegrityAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken ct = default);
}
