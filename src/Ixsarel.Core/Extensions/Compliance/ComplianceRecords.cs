namespace Ixsarel.Core.Extensions.Compliance;

/// <summary>What a compliance export covers; filled by the caller of an <see cref="IComplianceExporter"/>.</summary>
public sealed record ComplianceContext;

/// <summary>The outcome of a compliance export.</summary>
public sealed record ComplianceExportResult;

/// <summary>One entry of an audit trail.</summary>
public sealed record AuditEntry;

/// <summary>Which audit entries a query returns.</summary>
public sealed record AuditFilter;

/// <summary>The outcome of an audit chain integrity check.</summary>
public sealed record AuditVerificationResult;
